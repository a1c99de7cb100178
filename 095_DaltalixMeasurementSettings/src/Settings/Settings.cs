/*
 * Defines the event argument types raised when a settings parameter changes, a driver is selected,
 * result or intermediate data arrive, or a position changes. IntermediateDataEventArgs extends
 * ResultDataEventArgs: it shares its X/Y lists and keeps a max-hold trace beside the current
 * trace.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;

using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Settings
{
    #region Event Classes
    public class ParameterChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Stores the wrapper reference as given, with no null check.
        /// </summary>
        public ParameterChangedEventArgs(SettingsParameterWrapper parameter)
        {
            Parameter = parameter;
        }

        public SettingsParameterWrapper Parameter
        {
            get;
            set;
        }
    }

    public class DriverSelectedEventArgs : EventArgs
    {
        protected string driverName;
        public string DriverName
        {
            get { return driverName; }
            set { driverName = value; }
        }

        protected string driverType;
        public string DriverType
        {
            get { return driverType; }
            set { driverType = value; }
        }

        /// <summary>
        /// Both names start as empty strings rather than null.
        /// </summary>
        public DriverSelectedEventArgs()
        {
            driverName = string.Empty;
            driverType = string.Empty;
        }
    }

    /// <summary>
    /// Holds paired X and Y series, where entries at the same index form one point; the derived
    /// AddPoint relies on this alignment.
    /// </summary>
    public class ResultDataEventArgs : EventArgs, IMeasurementData
    {
        protected List<double> xData;
        protected List<double> yData;

        public ResultDataEventArgs()
        {
            XData = new List<double>();
            YData = new List<double>();
        }

        /// <summary>
        /// Keeps the caller's lists themselves rather than copies, so later changes made by either
        /// side are seen by both.
        /// </summary>
        public ResultDataEventArgs(List<double> x, List<double> y)
        {
            XData = new List<double>();
            YData = new List<double>();
            XData = x;
            YData = y;
        }


        public string XUnit
        {
            get;
            set;
        }

        public string YUnit
        {
            get;
            set;
        }

        public List<double> XData
        {
            get { return xData; }
            set { xData = value; }
        }

        public List<double> YData
        {
            get { return yData; }
            set { yData = value; }
        }

        /// <summary>
        /// Count of the set of X data points.
        /// </summary>
        public long Count
        {
            // Counts only the X list, so it equals the number of points only while YData has the
            // same length.
            get { return xData.Count; }
        }
    }

    public partial class IntermediateDataEventArgs : ResultDataEventArgs
    {
        #region Fields

        /// <summary>
        /// MAST and STATUS each have two aliases with the same underlying value, so code that
        /// compares or switches on this enum cannot tell an alias from its target.
        /// </summary>
        public enum SOURCETYPE 
        { 
            MAST, RECEIVER, NETWORK_ANALYZER, TRANSMITTER, POSITIONER, NA, CONSOLE, STATUS,
            Mast = MAST, SOURCEMONITOR = MAST, Device = STATUS, SOURCEMAIN = STATUS
        }

        private SOURCETYPE sourceType;
        private DeviceDescriptionWrapper deviceData;

        /// <summary>
        /// The max-hold lists are readonly and exposed only through getters, so callers change
        /// their contents but never replace them; AddPoint fills them.
        /// </summary>
        private readonly List<double> maxholdXData = new List<double>();
        private readonly List<double> maxholdYData = new List<double>();

        private List<double> iMeasXData = new List<double>();
        private List<double> iMeasYData = new List<double>();

        private double startFrequency;
        private double stopFrequency;
        #endregion

        #region Properties
        public SOURCETYPE DataSource
        {
            get
            {
                return sourceType;
            }
            set
            {
                sourceType = value;
            }
        }

        public DeviceDescriptionWrapper DeviceData
        {
            get
            {
                return deviceData;
            }
            set
            {
                deviceData = value;
            }
        }

        public List<double> MaxholdXData
        {
            get { return maxholdXData; }
        }

        public List<double> MaxholdYData
        {
            get { return maxholdYData; }
        }

        public List<double> IdealMeasurementXData
        {
            get { return iMeasXData; }
            set { iMeasXData = value; }
        }

        public List<double> IdealMeasurementYData
        {
            get { return iMeasYData; }
            set { iMeasYData = value; }
        }

        public double StartFrequency
        {
            get
            {
                return startFrequency;
            }
            set
            {
                startFrequency = value;
            }
        }

        public double StopFrequency
        {
            get
            {
                return stopFrequency;
            }
            set
            {
                stopFrequency = value;
            }
        }
        #endregion

        public void AddPoint(double x, double y)
        {
            AddPoint(x, y, false);
        }

        /// <summary>
        /// Upserts the point by exact double match on x: a new x is appended to both lists, and an
        /// existing x has its Y overwritten. With maxhold, the max-hold trace keeps the largest Y
        /// seen for each x; for example, (100, -50) then (100, -60) leaves the current Y at -60 and
        /// the max-hold Y at -50.
        /// </summary>
        public void AddPoint(double x, double y, bool maxhold)
        {
            // Contains and IndexOf are linear scans, so each call takes time proportional to the
            // number of points.
            if (!xData.Contains(x))
            {
                xData.Add(x);
                yData.Add(y);
            }
            else
                yData[xData.IndexOf(x)] = y;

            if (maxhold)
            {
                if (!maxholdXData.Contains(x))
                {
                    maxholdXData.Add(x);
                    maxholdYData.Add(y);
                }
                else
                {
                    int index = maxholdXData.IndexOf(x);
                    if (maxholdYData[index] < y)
                        maxholdYData[index] = y;
                }
            }
        }

        /// <summary>
        /// Empties only the current trace; max-hold data are kept, so the peak trace goes on
        /// building after a clear.
        /// </summary>
        public void ClearCurrentData()
        {
            xData.Clear();
            yData.Clear();
        }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        private readonly string posID;
        private System.Collections.ArrayList highlightPos;

        public PositionChangedEventArgs(string posid)
        {
            posID = posid;
        }

        public string PosID
        {
            get
            {
                return posID;
            }
        }

        /// <summary>
        /// Creates an empty list on first read, and again after null is assigned, so the getter
        /// never returns null.
        /// </summary>
        public System.Collections.ArrayList HighlighPositions
        {
            get
            {
                if (highlightPos == null)
                    highlightPos = new System.Collections.ArrayList();
                return highlightPos;
            }
            set
            {
                highlightPos = value;
            }
        }
    }

    #endregion

}
