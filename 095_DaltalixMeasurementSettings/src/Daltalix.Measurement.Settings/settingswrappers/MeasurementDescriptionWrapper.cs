using Daltalix.Hardware.Common;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Settings.settingswrappers
{
    public partial class MeasurementDescriptionWrapper : SettingsGroupWrapper
    {
        /// <summary>
        /// Joins the two bounds with " to ", for example ("30 MHz", "1 GHz") gives "30 MHz to 1
        /// GHz". Neither bound is checked, and a null bound becomes empty, so (null, "1 GHz") gives
        /// " to 1 GHz".
        /// </summary>
        public static string FromatFrequencyRangeString(string from, string to)
        {
            return from + " to " + to;
        }

        #region " Wrapper parameters for exported XML-element "

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called Order Number
        /// </summary>
        public SettingsParameterWrapper OrderNoParameter
        {
            get { return orderNoParameter; }
        }

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called Cert Number
        /// </summary>
        public SettingsParameterWrapper CertNoParameter
        {
            get { return certNoParameter; }
        }

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called Engineer
        /// </summary>
        public SettingsParameterWrapper EngineerParameter
        {
            get { return Engineer; }
        }

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called Date of Calibration
        /// </summary>
        public SettingsParameterWrapper CalDateParameter
        {
            get { return CalDate; }
        }

        /// <summary>
        /// Site and control readings are kept as separate parameters. Temperature and humidity are
        /// each held twice, once per location.
        /// </summary>
        public SettingsParameterWrapper SiteTemperatureParameter
        {
            get { return _SiteTemperature; }
        }

        public SettingsParameterWrapper SiteHumidityParameter
        {
            get { return _SiteHumidity; }
        }

        public SettingsParameterWrapper ControlTemperatureParameter
        {
            get { return _ControlTemperature; }
        }

        public SettingsParameterWrapper ControlHumidityParameter
        {
            get { return _ControlHumidity; }
        }

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called Site
        /// </summary>
        public SettingsParameterWrapper Site
        {
            get { return SiteParameter; }
        }

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called Title
        /// </summary>
        public SettingsParameterWrapper Title
        {
            get { return TitleParameter; }
        }

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called Method
        /// </summary>
        public SettingsParameterWrapper Method
        {
            get { return MethodParameter; }
        }

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called TransmitCable
        /// </summary>
        public SettingsParameterWrapper TransmitCableParameter
        {
            get { return TransmitCable; }
        }

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called ReceiveCable
        /// </summary>
        public SettingsParameterWrapper ReceiveCableParameter
        {
            get { return ReceiveCable; }
        }

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called TransmitAttenuator
        /// </summary>
        public SettingsParameterWrapper TransmitAttenuatorParameter
        {
            get { return TransmitAttenuator; }
        }

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called ReceiveAttenuator
        /// </summary>
        public SettingsParameterWrapper ReceiveAttenuatorParameter
        {
            get { return ReceiveAttenuator; }
        }

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called Remark1
        /// </summary>
        public SettingsParameterWrapper Remark1Parameter
        {
            get { return remark1Parameter; }
        }
        /// <summary>
        /// A wrapper for parameter tag. The parameter is called Remark2
        /// </summary>
        public SettingsParameterWrapper Remark2Parameter
        {
            get { return remark2Parameter; }
        }

        /// <summary>
        /// A wrapper for parameter tag. The parameter is called Remark3
        /// </summary>
        public SettingsParameterWrapper Remark3Parameter
        {
            get { return remark3Parameter; }
        }

        public SettingsParameterWrapper CustomerAddressParameter
        {
            get { return CustomerAddress; }
        }

        /// <summary>
        /// This single Remark is a separate parameter from Remark1 to Remark3, so setting one never
        /// changes the others.
        /// </summary>
        public SettingsParameterWrapper RemarkParameter
        {
            get { return Remark; }
        }

        #endregion
    }
}
