/*
 * Holds named frequency/value tables and answers lookups by searching the chosen table for the
 * interval around a frequency. A stored row index is kept between calls so that rising-frequency
 * queries resume where the last one stopped. A query that misses is retried once from the first
 * interval. A name or frequency that can't be matched yields 0.
 */
using System;
using System.Collections.Generic;
using Daltalix.Common;

namespace Daltalix.Measurement.Specific.AntennaCalibration.antennas
{
    public class AntennaImpedance
    {
        /// <summary>
        /// Each table has one row per point, with the frequency in column 0 and the value in column
        /// 1. The forward scan only finds an interval if the rows are in ascending frequency order.
        /// </summary>
        private readonly Dictionary<string, double[,]> impedences;

        /// <summary>
        /// This is the row where the next scan starts, and it is never below 1 because each step
        /// also reads the row before it. One value serves all names, so it is reset whenever the
        /// requested name changes.
        /// </summary>
        protected int lastFoundIndex;
        protected string lastImpedance;

        #region Accessors

        public List<string> Impedances
        {
            get
            {
                var res = new List<string>();
                foreach (var kvp in impedences)
                {
                    res.Add(kvp.Key);
                }
                return res;
            }
        }

        #endregion

        /// <summary>
        /// If any argument is null, nothing is stored. Dictionary.Add throws on a name that is
        /// already present, so an existing table can't be replaced.
        /// </summary>
        public void AddImpedance(string impedance, List<double> frequencies, List<double> values)
        {
            if ((impedance != null) && (frequencies != null) && (values != null))
            {
                if (frequencies.Count != values.Count)
                {
                    throw new Exception("Impedance frequencies and values count is not equal");
                }
                var data = new double[frequencies.Count, 2];
                for (int i = 0; i < frequencies.Count; i++)
                {
                    data[i, 0] = frequencies[i];
                    data[i, 1] = values[i];
                }
                impedences.Add(impedance, data);
            }
        }

        public double GetValueForFrequency(string impedance, double freq)
        {
            double res = 0;

            if (impedences.ContainsKey(impedance))
            {
                if (lastImpedance != impedance)
                {
                    lastFoundIndex = 1;
                    lastImpedance = impedance;
                }

                res = GetValOnIndex(freq, impedences[impedance]);
                // NaN means no interval was found from the stored row onward. For example, with
                // rows 100, 200 and 300, a query of 250 leaves the index at 2, and a later query
                // of 150 misses from row 2 and is found on the retry from row 1.
                if (double.IsNaN(res))
                {
                    if (lastFoundIndex > 1)
                    {
                        lastFoundIndex = 1;
                        res = GetValOnIndex(freq, impedences[impedance]);
                    }
                    if (double.IsNaN(res))
                    {
                        // A frequency outside the table, or a table with fewer than two rows,
                        // gives 0.
                        res = 0.0;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Get value for the exact frequency
        /// </summary>
        /// <param name="d">reference frequency</param>
        /// <param name="res">two dimensional array where first element is frequency and second is related value</param>
        /// <returns>value interpolated for the given frequency</returns>
        private double GetValOnIndex(double d, double[,] res)
        {
            double ret = double.NaN;

            if (res != null)
            {
                for (int index = lastFoundIndex; index < res.GetLength(0); index++)
                {
                    // device frequency
                    double devF1 = res[index - 1, 0];
                    double devF2 = res[index, 0];

                    // both frequencies are equal
                    if (devF1 == d)
                    {
                        ret = res[index - 1, 1];
                        lastFoundIndex = index;
                        break;
                    }
                    if (devF2 == d)
                    {
                        ret = res[index, 1];
                        lastFoundIndex = index;
                        break;
                    }
                    // Exact matches are handled above, so this branch only sees a frequency
                    // strictly between two neighbouring rows.
                    if ((devF1 < d) && (d < devF2))
                    {
                        // device SWR 
                        double devS1 = res[index - 1, 1];
                        double devS2 = res[index, 1];

                        // create two points line
                        Daltalix.Common.Line _ln = new Daltalix.Common.Line(devF1, devF2, devS1, devS2);
                        // interpolate SWR
                        ret = _ln.computeY(d);
                        lastFoundIndex = index;
                        break;
                    }
                }
            }

            return ret;
        }

        public AntennaImpedance()
        {
            impedences = new Dictionary<string, double[,]>();
            lastFoundIndex = 1;
        }
    }
}
