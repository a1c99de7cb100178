/*
 * Builds read-only wrapper objects over measurement settings objects. Each public constructor
 * takes a settings object, logs and throws if it is null, then wraps each sub-setting in its own
 * wrapper type. Those wrappers are exposed through get-only properties. BalunSettingsWrapper
 * derives from VSWRSettingsWrapper and hides its properties. AFSettingsWrapper also wraps an
 * optional XML configuration element through MeasurementConfigurationSettingsWrapper, which looks
 * up two named parameters in a settings group.
 */
namespace Daltalix.Measurement.Specific.AntennaCalibration.setingwrappers
{
    using System;

    using Daltalix.Common;
    using Daltalix.Measurement.Settings;
    using Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses;

    /// <summary>
    /// Holds a frequency range and a height. Both are set once, in the constructor, and cannot be
    /// replaced afterwards because the fields are readonly.
    /// </summary>
    public class VSWRSettingsWrapper
    {
        private readonly FrequencyRangeWrapper frequencyRange;

        private readonly MeasurementParameterWrapper height;

        /// <summary>
        /// Leaves both fields null; only derived classes can call it, and BalunSettingsWrapper is
        /// built through it because it declares no constructor.
        /// </summary>
        protected VSWRSettingsWrapper()
        {
        }

        public VSWRSettingsWrapper(VSWRMeasurementSettings settings)
        {
            // The error is logged before the throw, so the failure is recorded even if a caller
            // catches the exception.
            if (settings == null)
            {
                Exception ex = new Exception("Parameter data are not set in the constructor");
                Log.Error("Parameter data are not set in the constructor", ex);
                throw ex;
            }
            frequencyRange = new FrequencyRangeWrapper(settings.FrequencyRange);
            // The label "Height" is passed together with the value, so the parameter wrapper
            // carries its own name.
            height = new MeasurementParameterWrapper("Height", settings.Height);
        }

        public FrequencyRangeWrapper FrequencyRange
        {
            get
            {
                return frequencyRange;
            }
        }

        public MeasurementParameterWrapper Height
        {
            get
            {
                return height;
            }
        }
    }

    /// <summary>
    /// Its properties are declared with new and so hide the base ones. A caller holding a
    /// VSWRSettingsWrapper reference reads the base fields, while one typed as BalunSettingsWrapper
    /// reads this class's fields.
    /// </summary>
    public class BalunSettingsWrapper : VSWRSettingsWrapper
    {
        private readonly MeasurementDistanceWrapper measurementDistance;

        private readonly FrequencyRangeWrapper frequencyRange;

        private readonly MeasurementParameterWrapper height;

        public MeasurementDistanceWrapper MeasurementDistance
        {
            get
            {
                return measurementDistance;
            }
        }

        public new FrequencyRangeWrapper FrequencyRange
        {
            get
            {
                return frequencyRange;
            }
        }

        public new MeasurementParameterWrapper Height
        {
            get
            {
                return height;
            }
        }
    }

    public class AFSettingsWrapper
    {
        protected FrequencyRangeWrapper frequencyRange;

        protected MeasurementDistanceWrapper measurementDistance;

        protected ReceiveAntennaWrapper receiveAntenna;

        protected MeasurementParameterWrapper transmittAntennaHeight;

        protected PolarizationWrapper polarization;

        protected MeasurementConfigurationSettingsWrapper measurementConfiguration;

        /// <summary>
        /// Leaves every field null; the fields are protected so that derived classes can assign
        /// them themselves.
        /// </summary>
        protected AFSettingsWrapper()
        {
        }

        public AFSettingsWrapper(AFMeasurementSettings settings)
        {
            if (settings == null)
            {
                Exception ex = new Exception("Parameter data are not set in the constructor");
                Log.Error(
                    "Parameter data are not set in the constructor", 
                    ex);
                throw ex;
            }
            frequencyRange = new FrequencyRangeWrapper(settings.FrequencyRange);
            measurementDistance = new MeasurementDistanceWrapper(settings.MeasurementDistance);
            receiveAntenna = new ReceiveAntennaWrapper(settings.ReceiveAntenna);
            transmittAntennaHeight = new MeasurementParameterWrapper(
                "Height", 
                settings.TransmittAntennaHeight);
            polarization = new PolarizationWrapper(settings.Polarization);
            // The configuration is optional: when the element is missing, no wrapper is built and
            // MeasurementConfiguration stays null.
            if (settings.MeasurementConfiguration != null)
            {
                measurementConfiguration =
                    new MeasurementConfigurationSettingsWrapper(settings.MeasurementConfiguration);
            }
        }

        public FrequencyRangeWrapper FrequencyRange
        {
            get
            {
                return frequencyRange;
            }
        }

        public MeasurementDistanceWrapper MeasurementDistance
        {
            get
            {
                return measurementDistance;
            }
        }

        public ReceiveAntennaWrapper ReceiveAntenna
        {
            get
            {
                return receiveAntenna;
            }
        }

        public MeasurementParameterWrapper TransmittAntennaHeight
        {
            get
            {
                return transmittAntennaHeight;
            }
        }

        public PolarizationWrapper Polarization
        {
            get
            {
                return polarization;
            }
        }

        /// <summary>
        /// Returns null when the settings had no configuration element, so callers must check
        /// before using it.
        /// </summary>
        public MeasurementConfigurationSettingsWrapper MeasurementConfiguration
        {
            get
            {
                return measurementConfiguration;
            }
        }
    }

    public class MeasurementConfigurationSettingsWrapper
    {
        private readonly SettingsParameterWrapper procedure;

        private readonly SettingsParameterWrapper testSite;

        /// <summary>
        /// Wraps the XML element in a settings group, then fetches the "Procedure" and "TestSite"
        /// parameters from that group by name.
        /// </summary>
        public MeasurementConfigurationSettingsWrapper(System.Xml.XmlElement settings)
        {
            SettingsGroupWrapper group = new SettingsGroupWrapper(settings);
            // A direct cast throws InvalidCastException if the returned object is not a
            // SettingsParameterWrapper, while a null result passes through as null.
            procedure = (SettingsParameterWrapper)group.GetParameter("Procedure");
            testSite = (SettingsParameterWrapper)group.GetParameter("TestSite");
        }

        public SettingsParameterWrapper Procedure
        {
            get
            {
                return procedure;
            }
        }

        public SettingsParameterWrapper TestSite
        {
            get
            {
                return testSite;
            }
        }
    }
}
