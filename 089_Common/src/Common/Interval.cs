using System;

namespace Daltalix.Measurement.Common
{
    /// <summary>
    /// Used for determining data intervals (post-processing).
    /// Holds the start and stop data point values.
    /// </summary>
    public class Interval
    {
        ///<summary>Start of the interval</summary>
        private double start;
        ///<summary>End of the interval</summary>
        private double stop;

        ///<summary>
        ///Interval constructor.
        ///</summary>
        ///<param name="start">The start value of the interval.</param>
        ///<param name="stop">The end value of the interval.</param>
        public Interval(double start, double stop)
        {
            // Equal start and stop are rejected too, so an interval never has zero length.
            if (start < stop)
            {
                this.start = start;
                this.stop = stop;
            }
            else throw new Exception("Start of the inverval must be smaller than interval end.");
        } //end of constructor

        ///<summary>
        ///The start of the interval.
        ///</summary>
        public double Start
        {
            get { return start; }
        }

        ///<summary>
        ///The end of the interval.
        ///</summary>
        public double Stop
        {
            get { return stop; }
        }

        ///<summary>
        ///Function to calculate the intersection of two intervals.
        ///</summary>
        ///<param name="i2">The second interval</param>
        ///<returns>The intersection of two intervals.</returns>
        public Interval GetIntersection(Interval i2)
        {
            // A null interval or no overlap gives null. [1,5] with [3,8] gives [3,5].
            if (i2 != null)
            {
                double start = Math.Max(Start, i2.Start);
                double stop = Math.Min(Stop, i2.Stop);
                // This check comes first because the constructor would throw on an empty or
                // touching overlap. [1,3] and [3,5] give null.
                if (start < stop)
                {
                    return new Interval(start, stop);
                }
            }
            return null;
        } //end of Intersection

    } //end of Interval
}
