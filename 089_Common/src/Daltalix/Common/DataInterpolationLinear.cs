/*
 * Looks up amplitudes at given frequencies from two parallel lists, kept by reference. An exact
 * match returns the stored amplitude, and a frequency between two neighbours returns a linear
 * interpolation of their amplitudes. A search position is kept between calls, so rising queries
 * scan forward from the last hit, and a failed scan restarts once from the beginning. NaN means no
 * pair of neighbours brackets the frequency.
 */
using System;
using System.Collections.Generic;
using Daltalix.Common;

namespace Daltalix.Measurement.Common
{
    public class DataInterpolationLinear
    {

        private readonly List<double> amplitudes;
        private readonly List<double> frequencies;
        /// <summary>
        /// Upper index of the last matched pair; it starts at 1, so the first pair compared is (0,
        /// 1).
        /// </summary>
        protected int lastFoundIndex;
        protected double lastImpedance;
        #region Constructor

        public DataInterpolationLinear(List<double> frequencies, List<double> amplitudes)
        {
            lastFoundIndex = 1;

            if (frequencies == null)
            {
                throw new ArgumentNullException("frequencies");
            }

            if (amplitudes == null)
            {
                throw new ArgumentNullException("amplitudes");
            }

            if (frequencies.Count == amplitudes.Count)
            {
                this.frequencies = frequencies;
                this.amplitudes = amplitudes;
            }
            else
            {
                throw new ArgumentException("Parameters must be of the same size.");
            }
        }
        #endregion

        public double GetValueForFrequency(double freq)
        {
            double retVal = loopThrough(freq);

            // A miss after an earlier hit may only mean the query moved backwards, so the scan
            // repeats from the start. For example, with frequencies 0, 100 and 200, a query of 150
            // ends at index 2; a later query of 50 misses from there and is found on the rescan
            // from index 1.
            if (double.IsNaN(retVal) && lastFoundIndex > 1)
            {
                lastFoundIndex = 1;
                retVal = loopThrough(freq);
            }

            return retVal;
        }

        private double loopThrough(double freq)
        {
            double freq0, freq1;
            int index = 0;
            double res = double.NaN, amp0 = 0, amp1 = 0;
            for (index = lastFoundIndex; index < frequencies.Count; index++)
            {
                freq0 = frequencies[index - 1];
                freq1 = frequencies[index];
                if (freq0 == freq)
                {
                    res = amplitudes[index - 1];
                    lastFoundIndex = index;
                    break;
                }

                if (freq1 == freq)
                {
                    res = amplitudes[index];
                    lastFoundIndex = index;
                    break;
                }

                // The bounds are strict because the equality checks above already catch endpoints.
                // Lists with fewer than two entries never enter the loop and give NaN.
                if (freq0 < freq && freq < freq1)
                {
                    amp0 = amplitudes[index - 1];
                    amp1 = amplitudes[index];
                    var line = new Line(freq0, freq1, amp0, amp1);
                    res = line.computeY(freq);
                    lastFoundIndex = index;
                    break;
                }
            }

            return res;
        }
    }
}
