using System.Collections.Generic;

namespace Daltalix.Measurement.Common
{
    /// <summary>
    /// Class used for copying <see cref="Trace"/> data for post-precessing.
    /// </summary>
    public class TraceCopyObject : IMeasurementData
    {
        /// <summary>
        /// List of x (input) data points.
        /// </summary>
        protected List<double> xData;
        /// <summary>
        /// List of y (output) data points.
        /// </summary>
        protected List<double> yData;
        /// <summary>
        /// Unit string for y data.
        /// </summary>
        private string yDataUnit;
        /// <summary>
        /// Unit string for x data.
        /// </summary>
        private string xDataUnit;
        /// <summary>
        /// Comment string.
        /// </summary>
        protected string comment;
		private int traceNumber;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TraceCopyObject()
        {
            // Comment starts empty rather than null.
            comment = string.Empty;
            xData = new List<double>();
            yData = new List<double>();
            // New traces default to dBm over MHz. Change the units when the data is in another
            // scale.
            YDataUnit = "dBm";
            XDataUnit = "MHz";
        }

        /// <summary>
        /// Gets a value of the first x-data point.
        /// </summary>
        /// <returns></returns>
        public double GetStartFrequency()
        {
            if (xData.Count > 0)
            {
                return xData[0];
            }

            // An empty trace gives NaN, not zero. Test it with double.IsNaN, because every
            // comparison with NaN is false.
            return double.NaN;
        }

        /// <summary>
        /// Gets a value of the last x-data point.
        /// </summary>
        /// <returns></returns>
        public double GetStopFrequency()
        {
            if (xData.Count > 0)
            {
                return xData[xData.Count - 1];
            }

            return double.NaN;
        }

        /// <summary>
        /// List of x-data points.
        /// </summary>
        public List<double> XData
        {
            get { return xData; }
            // Replacing one list alone can leave x and y of different lengths, and Count follows
            // only x.
            set { xData = value; }
        }
        
        /// <summary>
        /// List of y-data points.
        /// </summary>
        public List<double> YData
        {
            get { return yData; }
            set { yData = value; }
        }
        /// <summary>
        /// Total number of data points (count of x or y data).
        /// </summary>
        public long Count
        {
            get
            {
                // Based on x only. Code that indexes YData up to Count needs y to be at least as
                // long.
                return xData.Count;
            }
        }

        /// <summary>
        /// Comment string.
        /// </summary>
        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        /// <summary>
        /// Gets or sets a unit for y data.
        /// </summary>
        public string YDataUnit
        {
            get { return yDataUnit; }
            set { yDataUnit = value; }
        }
        /// <summary>
        /// Gets or sets a unit for x data.
        /// </summary>
        public string XDataUnit
        {
            get { return xDataUnit; }
            set { xDataUnit = value; }
        }
        /// <summary>
        /// Adds an x/y value to an object.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void Add(double x, double y)
        {
            // Appending both together keeps x and y the same length and aligned by index.
            xData.Add(x);
            yData.Add(y);
        }

		/// <summary>
		/// Gets or sets a trace number.
		/// </summary>
		public int TraceNumber
		{
			get { return traceNumber; }
			set { traceNumber = value; }
		}
    }
}
