/*
 * Maps the "Polarization" parameter of an XML settings element to a byte PolarizationUnit code and
 * its text. It also passes the parameter's Locked and Critical flags straight through. The
 * constructor reads the parameter once. The Value setter then keeps the cached code, the cached
 * text and the parameter in step.
 */
using System;
using System.Xml;
using Daltalix.Common;

namespace Daltalix.Measurement.Settings
{
    public class PolarizationWrapper
    {
        private byte _value;
        private string _valueString = String.Empty;
        private SettingsParameterWrapper _parameterValue;
        SettingsGroupWrapper _settings;

        #region Constructors

        public PolarizationWrapper(XmlElement element)
        {
            if (element != null)
            {
                _settings = new SettingsGroupWrapper(element);
                _parameterValue = (SettingsParameterWrapper)_settings.GetParameter("Polarization");

                _valueString= _parameterValue.Value.ToString();
                // Only the exact text "Horizontal" gives Horizontal; anything else, such as
                // "horizontal" or an empty string, gives Vertical.
                _value = (byte)(_valueString == "Horizontal" ? PolarizationUnit.Horizontal : PolarizationUnit.Vertical);
            }
            else
            {
                string message = "Parameter data are not set in the constructor";
                Exception e = new Exception(message);
                Log.Error(message, e);
                throw e;
            }
        } 
 
       #endregion

        #region Properties
        public byte Value
        {
            get { return _value;}
            set
            {
                _value = value;
                // Any code other than Horizontal is written as "Vertical".
                _valueString = value == (byte)PolarizationUnit.Horizontal ? "Horizontal" : "Vertical";
                _parameterValue.Value = _valueString;
            }
        }

        public string ValueString
        {
            get { return _valueString; }
            // Only the parameter changes; the cached text and code keep their old values, so both
            // getters return what they held before.
            set { _parameterValue.Value = value; }
        }


        public bool Locked
        {
            get { return _parameterValue.Locked; }
            set { _parameterValue.Locked = value; }
        }

        public bool Critical
        {
            get { return _parameterValue.Critical; }
            set { _parameterValue.Critical = value; }
        }
        #endregion
    }
}
