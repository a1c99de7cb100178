/*
 * Holds one frequency/uncertainty table together with the labels that describe the conditions it
 * applies to. Lookups return a stepped value rather than an interpolated one: a frequency between
 * two rows takes the value of the lower row. A stored row index lets successive lookups resume
 * their search, and a failed lookup is retried once from the start. The value found can be passed
 * on to VSWRUncertaintyComputations to produce VSWR limits.
 */
using System;
using Daltalix.Common;

namespace Daltalix.Measurement.Specific.AntennaCalibration.antennas
{
    // Uncertainty group
    public class AntennaUncertainty
    {
        /// <summary>
        /// A scan can leave this at 0, so it is raised back to 1 before it is used.
        /// </summary>
        protected int lastFoundIndex;

        private double[,] uncertainty;

        private string name;
        private string unit;
        private string polarization;
        private double[] height;
        private double[] distance;
        private string procedure;

        public AntennaUncertainty(double[,] uncertainty)
        {
            this.lastFoundIndex = 1;
            unit = "dB";
            Uncertainty = uncertainty;
        }

        public string GetParametersString()
        {
            string ret = "";

            if (polarization != null)
            {
                ret = ret + "Pol: " + polarization;
            }
            if (distance != null)
            {
                // Distance and height must each hold at least two elements. For example,
                // polarization "H" with distance {100, 300} gives "Pol: H Dist: 100 - 300cm".
                ret = ret + string.Format(" Dist: {0} - {1}cm", distance[0], distance[1]);
            }
            if (height != null)
            {
                ret = ret + string.Format(" Height: {0} - {1}cm", height[0], height[1]);
            }
            if (procedure != null)
            {
                ret = ret + " Proc: " + procedure;
            }
            return ret;
        }

        #region Accessors

        public double[,] Uncertainty
        {
            get { return uncertainty; }
            set { uncertainty = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        public string Polarization
        {
            get { return polarization; }
            set { polarization = value; }
        }

        public double[] TransmittAntennaHeightRange
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// Procedure in old calibration
        /// </summary>
        public string Procedure
        {
            get { return procedure; }
            set { procedure = value; }
        }

        public double[] DistanceRange
        {
            get { return distance; }
            set { distance = value; }
        }

        #endregion

        /// <summary>
        /// Get VSWR with uncertainty added as two separate limits
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public VSWRUncertaintyResult GetVSWRUncetaintyValue(double frequency, double val)
        {
            // The stepped table value found for the frequency is passed as beta together with the
            // measured value.
            double beta = GetUncertaintyValue(frequency);
            return VSWRUncertaintyComputations.VSWRUncertainty(val, beta);
        }

        /// <summary>
        /// Get uncertainty value for given frequency
        /// </summary>
        /// <param name="frequency">frequency to search in tables</param>
        /// <returns></returns>
        public virtual double GetUncertaintyValue(double frequency)
        {
            double ret = 0;

            ret = FindValueForFrequency(frequency);
            // double.Equals counts NaN as equal to NaN, so this test detects a failed scan. If the
            // retry also fails, NaN is returned, unlike the impedance lookup, which replaces it
            // with 0.
            if (ret.Equals(double.NaN))
            {
                if (lastFoundIndex > 1)
                {
                    lastFoundIndex = 1;
                    ret = FindValueForFrequency(frequency);
                }
            }

            return ret;
        }

        protected double FindValueForFrequency(double freq)
        {
            double ret = double.NaN;
            int i;

            if (uncertainty != null)
            {
                // A match on the lower row stores i - 1, which can be 0, and raising it to 1 keeps
                // the i - 1 read in range.
                lastFoundIndex = Math.Max(lastFoundIndex, 1);
                for (i = lastFoundIndex; i < uncertainty.GetLength(0); i++)
                {
                    // this is the interval, first point of beginning frequency
                    double f1 = uncertainty[i - 1, 0];
                    // the end frequency
                    double f2 = uncertainty[i, 0];

                    // this is precise between exists value
                    if (f1 == freq)
                    {
                        ret = uncertainty[i - 1, 1];
                        lastFoundIndex = i - 1;
                        break;
                    }
                    // precise between frequency for end frequency
                    if (f2 == freq)
                    {
                        ret = uncertainty[i, 1];
                        lastFoundIndex = i;
                        break;
                    }
                    // With rows (100, 0.5), (200, 0.7) and (300, 0.9), a query of 250 returns 0.7.
                    // The result is NaN instead if the upper row's value is NaN.
                    if ((f1 < freq) && (freq < f2))
                    {
                        if (double.IsNaN(uncertainty[i, 1]))
                        {
                            ret = double.NaN;
                        }
                        else
                        {
                            ret = uncertainty[i - 1, 1];
                        }
                        // Storing i - 1 makes the next scan check this same interval first.
                        lastFoundIndex = i - 1;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns true when every row's value is NaN, and also for a table with zero rows. The
        /// uncertainty table must not be null when this is read.
        /// </summary>
        public bool IsUndefined
        {
            get
            {
                int i;
                int s = 0;

                for (i = 0; i < uncertainty.GetLength(0); i++)
                {
                    if (!double.IsNaN(uncertainty[i, 1]))
                    {
                        return false;
                    }
                    s++;
                }
                if (s == uncertainty.GetLength(0))
                {
                    return true;
                }
                return false;
            }
        }
    }
}
