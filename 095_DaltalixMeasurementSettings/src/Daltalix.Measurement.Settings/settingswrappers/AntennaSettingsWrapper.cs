/*
 * Reads an antenna's settings group from an XML element and exposes its name and five parameters
 * as read-only properties. The constructor does every lookup once, and the properties only hand
 * back the stored references.
 */
using System;
using System.Xml;
using Daltalix.Common;

namespace Daltalix.Measurement.Settings.settingswrappers
{
    public class AntennaSettingsWrapper
    {
        private string _AntennaName;

        /// <summary>
        /// These are set only in the constructor, so each parameter reference stays fixed for the
        /// wrapper's lifetime.
        /// </summary>
        private readonly SettingsParameterWrapper _TypeParameter;
        private readonly SettingsParameterWrapper _ModelParameter;
        private readonly SettingsParameterWrapper _SnParameter;
        private readonly SettingsParameterWrapper _Polarization;
        private readonly SettingsParameterWrapper _ImpedanceParameter; 

        public AntennaSettingsWrapper(XmlElement element)
        {
            if (element != null)
            {
                // The element is parsed through SettingsGroupWrapper, so the name and each
                // parameter come from its Name and GetParameter lookups by fixed key strings.
                SettingsGroupWrapper wrapper = new SettingsGroupWrapper(element);
                _AntennaName = (string) wrapper.Name;
            
                _TypeParameter = (SettingsParameterWrapper)wrapper.GetParameter("Type");
                _ModelParameter = (SettingsParameterWrapper)wrapper.GetParameter("Model");
                _SnParameter = (SettingsParameterWrapper)wrapper.GetParameter("SN");
                _ImpedanceParameter = (SettingsParameterWrapper)wrapper.GetParameter("Impedance");
                _Polarization = (SettingsParameterWrapper)wrapper.GetParameter("Polarization");
            }
            else
            {
                // A null element is logged and then thrown, so every instance that gets built has
                // read its values from XML.
                _AntennaName = "A1";
                Exception e = new Exception("Parameter data are not set in the constructor");
                Log.Error("Parameter data are not set in the constructor", e);
                throw e;
            }
        }

        public SettingsParameterWrapper TypeParameter
        {
            get { return _TypeParameter; }
        }
        public SettingsParameterWrapper ModelParameter
        {
            get { return _ModelParameter; }
        }
        public SettingsParameterWrapper SnParameter
        {
            get { return _SnParameter; }
        }
        public SettingsParameterWrapper ImpedanceParameter
        {
            get { return _ImpedanceParameter; }
        }
        public SettingsParameterWrapper Polarization
        {
            get { return _Polarization; }
        }
        public string AntennaName
        {
            get { return _AntennaName; }
        }
    }
}
