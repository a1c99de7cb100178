using System;
using System.Collections.Generic;
using Daltalix.Measurement.Common;
using System.Windows.Forms;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Common.Algorithms
{
    public class Smoothing
    {
        #region Properties

        /// <summary>
        /// Each call creates a new form, so the caller owns it and must show and dispose it.
        /// </summary>
        public static Form GetParametersGUI()
        {
            return new frmSmoothing();
        }

        #endregion

        #region Functions

        /// <summary>
        /// Splits the trace into runs of equal X spacing and smooths each run on its own, so no
        /// window spans a change of step. Returns null for null input or fewer than two points.
        /// </summary>
        public static TraceCopyObject compute(TraceCopyObject data, double factor)
        {
            TraceCopyObject result = null;

            if (data != null)
            {
                // Cannot compute anything with one data point
                if (data.Count > 1)
                {
                    result = Utility.createEmptyTraceCopyObject(data);

                    // We need to look at the X data to see if the frequency span has changed.
                    // Create a list of these separately
                    List<SmoothingData> smoothingDataList = new List<SmoothingData>();
                    SmoothingData smoothingData = new SmoothingData();

                    // Start a new dataset from the first two points
                    smoothingData.YData.Add(data.YData[0]);
                    smoothingData.YData.Add(data.YData[1]);
                    smoothingData.startFrequency = data.XData[0];
                    smoothingData.stopFrequency = data.XData[1];
                    // The first two points always open the first run, and their spacing is the
                    // step that later points are checked against.
                    smoothingData.freqIncrement = data.XData[1] - data.XData[0];
                    smoothingDataList.Add(smoothingData);

                    for (int i = 2; i < data.Count; i++)
                    {
                        // Spacing counts as unchanged within a billionth of |X|, allowing for
                        // floating point error: at X = 1e6 the tolerance is 1e-3.
                        double separation = data.XData[i] - data.XData[i - 1];

                        // Have we got a change in separation?
                        if (Math.Abs(separation - smoothingData.freqIncrement) <= Math.Abs(data.XData[i]) * 1e-9)
                        {
                            smoothingData.stopFrequency = data.XData[i];
                            smoothingData.YData.Add(data.YData[i]);
                        }
                        else
                        {
                            // Start a new dataset
                            smoothingData = new SmoothingData();
                            // A run started here holds one point and takes the jump as its step,
                            // so the next point joins it only if it repeats that jump. A lone
                            // point smooths to itself because its window is one wide.
                            smoothingData.startFrequency = data.XData[i];
                            smoothingData.stopFrequency = data.XData[i];
                            smoothingData.freqIncrement = separation;
                            smoothingData.YData.Add(data.YData[i]);
                            smoothingDataList.Add(smoothingData);
                        }
                    }

                    // Add the smoothed data back
                    int index = 0;
                    // Smooth returns one value per input and runs are in input order, so index
                    // walks XData in step with the output.
                    foreach (SmoothingData dataset in smoothingDataList)
                    {
                        List<double> smoothedData = Smooth(dataset.YData, dataset.startFrequency, dataset.stopFrequency, dataset.freqIncrement, factor);
                        foreach (double newY in smoothedData)
                        {
                            result.Add(data.XData[index++], newY);
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// This does not compute evenly at the end of the span
        /// </summary>
        public static List<double> Smooth2(List<double> data, double startFrequency, double stopFrequency, double span, double factor)
        {
            // When factor is zero the same list instance is returned, not a copy, even if it is
            // null.
            if (factor == 0)
                return data;

            List<double> result = new List<double>();

            if (data != null)
            {
                // The number of point to smooth
                double mPoints = Math.Floor((stopFrequency - startFrequency) * factor / 100 / span);
                // Force an odd number so that we have an actual centre point
                if (mPoints % 2 == 0)
                {
                    mPoints++;
                }

                // The number of points either side of the centre point
                int mP = (int)Math.Floor(mPoints / 2);

                // Step through each data point and calculate the average
                for (int i = 0; i < data.Count; i++)
                {
                    // Near either end the window is cut short and averaged over the n points it
                    // still holds.
                    int left = Math.Max(0, i - mP);
                    int right = Math.Min(i + mP + 1, data.Count);
                    int n = right - left;
                    double avg = 0;
                    for (int j = left; j < right; j++)
                    {
                        avg += data[j];
                    }
                    result.Add(avg / n);
                }
            }
            
            return result;
        }

        /// <summary>
        /// This does not compute evenly at the end of the span
        /// </summary>
        public static List<double> Smooth(List<double> data, double startFrequency, double stopFrequency, double span, double factor)
        {
            if (factor == 0)
                return data;

            List<double> result = new List<double>();

            if (data != null)
            {
                // The number of point to smooth
                double mPoints = Math.Floor((stopFrequency - startFrequency) * factor / 100 / span);
                // Force an odd number so that we have an actual centre point
                if (mPoints % 2 == 0)
                {
                    // The window is factor percent of the run's width, counted in steps. From 100
                    // to 200 in steps of 1 with factor 10 this gives 10, made 11, so mP = 5.
                    mPoints++;
                }

                // The number of points either side of the centre point
                int mP = (int)Math.Floor(mPoints / 2);

                // Step through each data point and calculate the average
                for (int i = 0; i < data.Count; i++)
                {
                    
                    double avg = 0;
                    int start = i - mP;
                    int finish = i + mP + 1;
                    // Positions past either end reuse the first or last value, so every average
                    // has exactly mPoints terms.
                    for (int j = start; j < finish; j++)
                    {
                        if (j < 0)
                        {
                            avg += data[0];
                        }
                        else if (j >= data.Count)
                        {
                            avg += data[data.Count - 1];
                        }
                        else
                        {
                            avg += data[j];
                        }
                    }
                    result.Add(avg / mPoints);
                }
            }
            return result;
        }

        /// <summary>
        /// Variable amount of points being smoothed
        /// </summary>
        public static List<double> smooth1(List<double> data, double startFrequency, double stopFrequency, double span, double factor)
        {
            if (factor == 0)
                return data;

            List<double> result = new List<double>();

            if (data != null)
            {
                // The number of point to smooth
                double mPoints = Math.Floor((stopFrequency - startFrequency) * factor / 100 / span);
                // Force an odd number so that we have an actual centre point
                if (mPoints % 2 == 0)
                {
                    mPoints++;
                }

                // The window starts at one point and widens by two each step, so mP never exceeds
                // i and left never drops below zero.
                int n = 1;
                bool upshift = true;
                
                // Step through each data point and calculate the average
                for (int i = 0; i < data.Count; i++)
                {
                    double avg = 0;
                    int mP = (int)Math.Floor((double)n / 2);

                    int left = i - mP;
                    int right = i + mP + 1;
                    // Once the window would pass the end, it shrinks by two each step and never
                    // grows again.
                    if (right > data.Count)
                    {
                        n -= 2;
                        left++;
                        right--;
                        upshift = false;
                    }
                    for (int j = left; j < right; j++)
                    {
                        avg += data[j];
                    }
                    result.Add(avg / n);
                    // Growth stops at mPoints, which is odd, so n stays odd.
                    if (upshift && n < mPoints)
                    {
                        n += 2;
                    }
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// One run of evenly spaced points, holding its step, its first and last X, and its Y
        /// values in order.
        /// </summary>
        class SmoothingData
        {
            public double freqIncrement;
            public double startFrequency;
            public double stopFrequency;
            public List<double> YData;

            public SmoothingData()
            {
                YData = new List<double>();
            }
        }
    }
}
