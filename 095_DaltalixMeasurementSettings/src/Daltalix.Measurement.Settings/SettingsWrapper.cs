using System;
using System.Xml;
namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// Wrapper with convenient methods to get access to frequency range data
    /// </summary>
    public class FrequencyRangeWrapper
    {
        // core variables
        private double startFreq;
        private double stopFreq;
        private string startUnit;
        private string stopUnit;
        private SettingsParameterWrapper startFreqParameter;
        private SettingsParameterWrapper stopFreqParameter;
        private Daltalix.Common.UnitConversion unitConversion;

        #region CONSTRUCTOR

        /// <summary>
        /// Constructs the object
        /// </summary>
        /// <param name="frequencyRange">XmlElement containning Frequnecy Range data</param>
        public FrequencyRangeWrapper(XmlElement frequencyRange)
        {
            // The error is logged before it is thrown, so the failure is recorded even if a caller
            // swallows it.
            if (frequencyRange == null)
            {
                string message = "Frequency range data are not set in the constructor";
                Exception err = new Exception(message);
                Daltalix.Common.Log.Error(message, err);
                throw err;
            }

            // NaN is only a placeholder until the parameters are read below.
            startFreq = double.NaN;
            stopFreq = double.NaN;
            // StartUnit and StopUnit are assigned only here, so both always report this constant.
            startUnit = Daltalix.Common.UnitConversion.FREQUENCY_UNIT;
            stopUnit = Daltalix.Common.UnitConversion.FREQUENCY_UNIT;
            SettingsGroupWrapper freqRange = new SettingsGroupWrapper(frequencyRange);
            unitConversion = new Daltalix.Common.UnitConversion();
            startFreqParameter = (SettingsParameterWrapper)freqRange.GetParameter("Start");
            stopFreqParameter = (SettingsParameterWrapper)freqRange.GetParameter("Stop");
            startFreq = Convert.ToDouble(startFreqParameter.ConvertedValue);
            stopFreq = Convert.ToDouble(stopFreqParameter.ConvertedValue);
        }
        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Start frequency
        /// </summary>
        public double Start
        {
            get { return startFreq; }
        }

        /// <summary>
        /// Sets the value for property Start
        /// </summary>
        /// <param name="value">Start frequency</param>
        public void SetStartFreq(string value)
        {
            // Value must be assigned before ConvertedValue is read, otherwise the cached start
            // would keep the old number.
            startFreqParameter.Value = value;
            startFreq = Convert.ToDouble(startFreqParameter.ConvertedValue);
        }

        /// <summary>
        /// Stop frequency
        /// </summary>
        public double Stop
        {
            get { return stopFreq; }
        }

        /// <summary>
        /// Sets the value for property <see cref="Stop"/>
        /// </summary>
        /// <param name="value">Stop frequency</param>
        public void SetStopFreq(string value)
        {
            // Value must be assigned before ConvertedValue is read, otherwise the cached stop
            // would keep the old number.
            stopFreqParameter.Value = value;
            stopFreq = Convert.ToDouble(stopFreqParameter.ConvertedValue);
        }

        /// <summary>
        /// Gets the measurement unit for start frequency
        /// </summary>
        public string StartUnit
        {
            get { return startUnit; }
        }

        /// <summary>
        /// Gets the measurement unit for stop frequency
        /// </summary>
        public string StopUnit
        {
            get { return stopUnit; }
        }

        /// <summary>
        /// Sets the frequency range
        /// </summary>
        /// <param name="lower">Lower range value</param>
        /// <param name="upper">Upper range value</param>
        public void SetRange(string lower, string upper)
        {
            // Both bounds go through the conversion before any limit is assigned, so a conversion
            // that throws leaves all four Min and Max values unchanged.
            unitConversion.ConvertToBasicUnit(lower, null);
            unitConversion.ConvertToBasicUnit(upper, null);
            // Start and stop get the same limits, so both ends of the range are held to one band.
            startFreqParameter.Min = lower;
            startFreqParameter.Max = upper;
            stopFreqParameter.Min = lower;
            stopFreqParameter.Max = upper;
        }

        /// <summary>
        /// Indicates whether the range frequency is locked
        /// </summary>
        public bool Locked
        {
            // The range counts as locked when either end is locked.
            get { return startFreqParameter.Locked || stopFreqParameter.Locked; }
        }
        #endregion
    }

    /// <summary>
    /// Wrapper with convenient methods to get access to measurement distance data
    /// </summary>
    public class MeasurementDistanceWrapper
    {
        // core variables
        private readonly double distance;
        private readonly string distanceString;
        private SettingsParameterWrapper distParam;

        #region CONSTRUCTOR

        /// <summary>
        /// Constructs the object
        /// </summary>
        /// <param name="measurementDistance">XmlElement containning Measurement Distance data</param>
        public MeasurementDistanceWrapper(XmlElement measurementDistance)
        {
            if (measurementDistance == null)
            {
                string message = "Measurement Distance data are not set in the constructor";
                Exception err = new Exception(message);
                Daltalix.Common.Log.Error(message, err);
                throw err;
            }

            SettingsGroupWrapper distRoot = new SettingsGroupWrapper(measurementDistance);
            distParam = (SettingsParameterWrapper)distRoot.GetParameter("Distance");
            Daltalix.Common.UnitConversion unitConversion = new Daltalix.Common.UnitConversion();
            // Keeps the text as entered, before any unit conversion.
            distanceString = distParam.Value.ToString();
            // The stored distance is in the basic unit, converted from the parameter's own unit.
            distance = unitConversion.ConvertToBasicUnit(distParam.Value, distParam.Unit);
        }
        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Gets or sets measurement distance
        /// </summary>
        public double Distance
        {
            get { return distance; }
            // The number is divided by 100 and written with a metre suffix, e.g. 250 becomes "2.5
            // m". The double is formatted with the current culture, so the decimal separator
            // follows it.
            set { distParam.Value = value / 100.0 + " m"; }
        }

        /// <summary>
        /// Gets measurement distance string as read by the user
        /// </summary>
        public string DistanceString
        {
            get { return distanceString; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use critical distance calculations of not
        /// </summary>
        public bool Critical
        {
            get { return distParam.Critical; }
            set { distParam.Critical = value; }
        }

        #endregion
    }
}
