using System;
using System.Collections.Generic;
using System.Data;
using log4net;
using Daltalix.Common;
using System.Xml.XPath;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// Wraps measurement position data stored in a table of a dataset
    /// </summary>
    public class MeasurementPositionWrapper
    {
        /// <summary>
        /// Measurement data table
        /// </summary>
        private readonly DataTable measureDataTable;
        
        /// <summary>
        /// Trace number of which data will be returned by GetValueForFrequency method
        /// </summary>
        private readonly int defaultTraceNumber;

        /// <summary>
        /// Id of measurement position (also the name of its data table)
        /// </summary>
        private readonly string positionID;

        /// <summary>
        /// Row from which the next frequency search starts
        /// </summary>
        private int searchFromPos;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="posID">See PositionID property.</param>
        /// <param name="dataset">Dataset that contains measurement data table.</param>
        public MeasurementPositionWrapper(string posID, DataSet dataset)
            : this(posID, dataset, -1)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="posID">See PositionID property.</param>
        /// <param name="dataset">Dataset that contains measurement data table.</param>
        /// <param name="traceNo">Trace from which results will be fetched. Value of -1
        /// means - use default trace number, as marked in the Traces table.</param>
        public MeasurementPositionWrapper(string posID, DataSet dataset, int traceNo)
        {
            if (dataset != null)
            {
                // The position id is also the name of its data table.
                if (dataset.Tables.Contains(posID))
                    measureDataTable = 
                        dataset.Tables[posID] as DataTable;
                else
                {
                    Log.log.Fatal(
                        "Position measurement data are not present in the dataset! " +
                        "[DirectMeasurtementWrapper.DirectMeasurtementWrapper]");
                    throw new Exception("Position measurement data are not present in " +
                        "the dataset! [DirectMeasurtementWrapper.DirectMeasurtementWrapper]");
                }

                // An explicit trace number is used as given and isn't checked against the Traces
                // table.
                defaultTraceNumber = (traceNo == -1) ?
                    GetDefaultTraceNumber(posID, dataset) : traceNo;

                // With a non-null dataset, -1 comes back only when posID is null.
                if (defaultTraceNumber == -1)
                {
                    Log.log.Fatal("Position measurement doesn't contains default trace!");
                    throw new Exception("Position measurement doesn't contains " +
                        "default trace!");
                }

                positionID = posID;
            }
            else
            {
                Log.log.Error(
                    "Dataset is not set in the constructor " +
                        "[DirectMeasurtementWrapper.DirectMeasurtementWrapper]");
                throw new Exception("Dataset is not set in the constructor " +
                    "[DirectMeasurtementWrapper.DirectMeasurtementWrapper]");
            }
        }

        /// <summary>
        /// Default trace number used to retrieve data
        /// </summary>
        public int DefaultTraceNumber
        {
            [System.Runtime.CompilerServices.MethodImpl(
               System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return defaultTraceNumber; }
        }

        /// <summary>
        /// Measurement position id
        /// </summary>
        public string PositionID
        {
            [System.Runtime.CompilerServices.MethodImpl(
               System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return positionID; }
        }

        /// <summary>
        /// Retrieves measurement result saved for specified frequency
        /// </summary>
        /// <param name="freq">Frequency for which measurement data will be returned.</param>
        /// <returns>Measurement value</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public double GetValueForFrequency(double freq)
        {
            double ret = double.NaN;
            ret = SearchFrequency(freq, ref searchFromPos);
            // Double.Equals treats NaN as equal to NaN, unlike ==, so this detects a miss. The
            // retry runs only when the search began past row 0, because a search from row 0 has
            // already covered every row.
            if (ret.Equals(Double.NaN) && searchFromPos > 0)
            {
                // not found after the last position, search again from the begining
                searchFromPos = 0;
                ret = SearchFrequency(freq, ref searchFromPos);
            }
            return ret;
        }
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private double SearchFrequency(double freq, ref int start)
        {
           double ret = double.NaN;
           // c always equals p, so a hit stores the matching row index. The next call restarts at
           // that row, so repeated or ascending frequencies skip the rows before it.
           int c = start;
           for (int p = c; p < measureDataTable.Rows.Count; p++)
           {
              DataRow row = measureDataTable.Rows[p];
              // This is an exact double comparison, so freq must equal the stored x value bit for
              // bit. A column that isn't double throws InvalidCastException here.
              if ((double)row["x"] == freq)
              {
                 // update caller's start position
                 start = c;
                 // An int indexer selects a column by ordinal, so the trace number is a column
                 // position in the position table.
                 ret = (double)row[this.defaultTraceNumber];
                 return ret; // <--- exit here!                 
              }
              c++;
           }         
           return ret;
        }

        /// <summary>
        /// Returns default trace number which has default=true column in database.
        /// </summary>
        /// <param name="posID">See PositionID property.</param>
        /// <param name="data">Dataset that contains measurement results.</param>
        /// <returns>No column value of the trace, or -1 if an argument is not set.</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetDefaultTraceNumber(string posID, DataSet data)
        {
            if (posID != null && data != null)
            {
               string errmsg = "";
               DataRow[] rows =
                  data.Tables["Traces"].Select(
                     "id = '" + posID.Replace("'", "''") + "' AND default = True");

                // Exactly one default row must exist; zero or several throw. The "no" column must
                // hold an int.
                if (rows.Length == 1)
                    return (int)rows[0]["no"];
                else
                {
                    errmsg = 
                       "Position measurement doesn't contains default trace! " +
                       "[MeasurtementPositionWrapper.GetDefaultTraceNumber]";
                    Log.log.Fatal(errmsg);
                    throw new System.Exception(errmsg);
                }
            }
            else return -1;
        }
    }

    /// <summary>
    /// Contains a list of frequencies supported by receiver.
    /// </summary>
    public class FrequenciesWrapper
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="data">Parameters dataset.</param>
        /// <param name="start">Start frequency.</param>
        /// <param name="stop">Stop frequency.</param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public FrequenciesWrapper(Params data, double start, double stop)
        {
            if (data != null)
            {
                decimal freqStart = 0;
                decimal freqStop = 0;
                decimal freqTemp = 0;
                if (data.Data.Columns.Contains(Params.FREQSTART_COL) &&
                    data.Data.Columns.Contains(Params.FREQSTOP_COL) &&
                    data.Data.Columns.Contains("FrequencyStep"))
                {
                    // Decimal stepping keeps repeated additions from drifting, as adding 0.1 ten
                    // times in double doesn't give exactly 1.0. The conversion from double keeps
                    // at most 15 significant digits.
                    freqStart = new decimal(start);
                    freqStop = new decimal(stop);
                    freqTemp = freqStart;
                }

                foreach (DataRow row in data.Data.Rows)
                {
                    decimal rowFreqStart = new decimal((double)row[Params.FREQSTART_COL]);
                    decimal rowFreqStop = new decimal((double)row[Params.FREQSTOP_COL]);
                    decimal rowFreqStep = new decimal((double)row["FrequencyStep"]);

                    // freqTemp moves off freqStart only after a value is added, so avValues is
                    // non-empty here. Before that, freqTemp stays at the requested start, and
                    // bands that don't contain it add nothing.
                    if (freqTemp != freqStart)
                    {
                        // continue with this band; skip its start if it was already added
                        if (decimal.ToDouble(rowFreqStart) == avValues[avValues.Count - 1])
                            freqTemp = rowFreqStart + rowFreqStep;
                        else
                            freqTemp = rowFreqStart;
                    }

                    // For example, bands 1–3 and 3–5 with step 1, start 2 and stop 4 give 2, 3, 4.
                    // The second band skips 3 because it was already added.
                    while (freqTemp >= rowFreqStart && freqTemp <= rowFreqStop &&
                        freqTemp <= freqStop)
                    {
                        avValues.Add(decimal.ToDouble(freqTemp));
                        freqTemp = freqTemp + rowFreqStep;
                    }
                }
            }
        }

        /// <summary>
        /// List of values.
        /// </summary>
        public List<double> Values
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return avValues; }
        }

        /// <summary>
        /// List of supported by receiver frequencies.
        /// </summary>
        private List<double> avValues = new List<double>();
    }
}
