using System;
using System.Resources;

using Daltalix.Common;
using System.Data;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// Base for wrappers that read a factor table. Column "x" holds frequencies, which the search
    /// expects in ascending order, and column traceNo holds the values.
    /// </summary>
    public class FactorsWrapper
    {
        protected int traceNo;

        protected DataTable factorsTable;

        protected System.Resources.ResourceManager resourceManager;

        /// <summary>
        /// Starts at 1 because each search step reads row i-1 as well as row i.
        /// </summary>
        protected int lastFoundIndex;

        /// <summary>
        /// Constructor
        /// </summary>
        public FactorsWrapper()
        {
            resourceManager = Daltalix.Common.Loader.getLanguageResource();
            traceNo = 1;
            lastFoundIndex = 1;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FactorsWrapper(DataTable factorsTable)
        {
            traceNo = 1;
            lastFoundIndex = 1;

            this.factorsTable = factorsTable;
        }

        /// <summary>
        /// Gets calibration factor value for specified frequency
        /// </summary>
        /// <param name="freq">frequency in MHz</param>
        /// <returns>factor value</returns>
        public double GetValueForFrequency(double freq)
        {
            double v;

            //optimization: antennas often use very narrow frequency range, i.e. test frequency does not change often...

            v = getValueForFrequency(freq, ref lastFoundIndex);

            // Equals is used here because NaN == NaN is false. A miss after starting past row 1
            // may mean the frequency lies below the cached position, so the search repeats from
            // row 1. Example: with x = 10, 20, 30, asking for 25 leaves the index at 2. Asking for
            // 15 then misses from there and is found on the retry.
            if( v.Equals( double.NaN ) )
            {
                if (lastFoundIndex > 1)
                {
                    lastFoundIndex = 1;
                    
                    v = getValueForFrequency(freq, ref lastFoundIndex);
                }
            }

            return v;
        }

        /// <summary>
        /// Gets calibration factor value for specified frequency
        /// </summary>
        /// <param name="freq">frequency in MHz</param>
        /// <param name="lastFoundIndex">index of last found correction factor</param>
        /// <returns>factor value</returns>
        private double getValueForFrequency(double freq, ref int lastFoundIndex)
        {
            // NaN is returned when freq lies outside the table's frequency range or the table has
            // fewer than two rows.
            double retVal = double.NaN;

            double prevFreq;
            double prevVal;
            double currFreq;
            double currVal;
            int i;

            //get starting index
            i = lastFoundIndex;

            //iterate through the table
            for (; i < factorsTable.Rows.Count; i++)
            {
                // Frequencies and values are unboxed, so these columns must hold doubles.
                prevFreq = (double)factorsTable.Rows[i - 1]["x"];
                currFreq = (double)factorsTable.Rows[i]["x"];

                // Matching uses exact equality, and a stored row is returned as is.
                if (prevFreq == freq)
                {
                    retVal = (double)factorsTable.Rows[i - 1][traceNo];
                    // Index i is cached even for a match on row i-1, so the next search still
                    // checks that row.
                    lastFoundIndex = i;
                    break;
                }
                else if (currFreq == freq)
                {
                    retVal = (double)factorsTable.Rows[i][traceNo];
                    lastFoundIndex = i;
                    break;
                }
                else if (prevFreq < freq && freq < currFreq)
                {
                    prevVal = (double)factorsTable.Rows[i - 1][traceNo];
                    currVal = (double)factorsTable.Rows[i][traceNo];

                    retVal = (new Line(prevFreq, currFreq, prevVal, currVal)).computeY(freq);
                    lastFoundIndex = i;
                    break;
                }
            }

            return retVal;

        }
    }
}
