using System.Xml;

namespace Daltalix.Measurement.Settings.settingswrappers
{
    // The missing half of MeasurementDescriptionWrapper: the constructor and the parameters of a
    // <MeasurementDescription> (element names as the plug-in templates write them).
    public partial class MeasurementDescriptionWrapper
    {
        private readonly SettingsParameterWrapper orderNoParameter;
        private readonly SettingsParameterWrapper certNoParameter;
        private readonly SettingsParameterWrapper Engineer;
        private readonly SettingsParameterWrapper CalDate;
        private readonly SettingsParameterWrapper _SiteTemperature;
        private readonly SettingsParameterWrapper _SiteHumidity;
        private readonly SettingsParameterWrapper _ControlTemperature;
        private readonly SettingsParameterWrapper _ControlHumidity;
        private readonly SettingsParameterWrapper SiteParameter;
        private readonly SettingsParameterWrapper TitleParameter;
        private readonly SettingsParameterWrapper MethodParameter;
        private readonly SettingsParameterWrapper TransmitCable;
        private readonly SettingsParameterWrapper ReceiveCable;
        private readonly SettingsParameterWrapper TransmitAttenuator;
        private readonly SettingsParameterWrapper ReceiveAttenuator;
        private readonly SettingsParameterWrapper remark1Parameter;
        private readonly SettingsParameterWrapper remark2Parameter;
        private readonly SettingsParameterWrapper remark3Parameter;
        private readonly SettingsParameterWrapper CustomerAddress;
        private readonly SettingsParameterWrapper Remark;

        public MeasurementDescriptionWrapper(XmlElement description) : base(description)
        {
            orderNoParameter = GetParameter("ReferenceNo");
            certNoParameter = GetParameter("ReportNo");
            Engineer = GetParameter("Engineer");
            CalDate = GetParameter("Date");
            _SiteTemperature = GetParameter("SiteTemperature");
            _SiteHumidity = GetParameter("SiteHumidity");
            _ControlTemperature = GetParameter("ControlTemperature");
            _ControlHumidity = GetParameter("ControlHumidity");
            SiteParameter = GetParameter("Site");
            TitleParameter = GetParameter("Title");
            MethodParameter = GetParameter("Method");
            TransmitCable = GetParameter("TransmitCable");
            ReceiveCable = GetParameter("ReceiveCable");
            TransmitAttenuator = GetParameter("TransmitAttenuator");
            ReceiveAttenuator = GetParameter("ReceiveAttenuator");
            remark1Parameter = GetParameter("Remark1");
            remark2Parameter = GetParameter("Remark2");
            remark3Parameter = GetParameter("Remark3");
            CustomerAddress = GetParameter("CustomerAddress");
            Remark = GetParameter("Remark");
        }
    }
}
