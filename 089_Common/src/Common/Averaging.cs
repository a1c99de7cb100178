/*
 * Averages a set of traces point by point. For each index of the first trace, the y values of all
 * traces are summed, divided by the trace count and rounded to three decimals; a null or empty
 * list returns null.
 */
using System;
using System.Collections.Generic;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Common.Algorithms
{
    public class Averaging
    {
        private static int numberOffDigitsAfterDot = 3;

        public static TraceCopyObject compute(List<TraceCopyObject> data)
        {
            TraceCopyObject trace = null;
            if (data != null && data.Count > 0)
            {
                trace = Utility.createEmptyTraceCopyObject(data[0]);
                for (int i = 0; i < data[0].Count; i++)
                {
                    double sum = 0;
                    double freq = 0;
                    foreach (TraceCopyObject obj in data)
                    {
                        sum = sum + obj.YData[i];
                        // x is overwritten on every pass, so the last trace's x at this index is
                        // kept; each trace needs at least as many points as the first.
                        freq = obj.XData[i];
                    }

                    trace.Add(freq, Math.Round(sum / data.Count, numberOffDigitsAfterDot));
                }
            }

            return trace;
        }
    }
}
