/*
 * Reads one named parameter from an XML settings element and caches its value converted to the
 * basic unit, along with its original text. It also writes new values back to that same parameter.
 * A null element is logged and thrown. Any failure while reading or converting is logged and
 * swallowed, which leaves Value at 0 and ValueString empty.
 */
using System;
using System.Xml;
using Daltalix.Common;

namespace Daltalix.Measurement.Settings
{
    public class MeasurementParameterWrapper
    {
        readonly private double _value;
        readonly private string _valueString = String.Empty;
        readonly SettingsParameterWrapper _parameterValue;
        /// <summary>
        /// Unit text appended to values written back through the Value setter; it stays empty if
        /// reading failed.
        /// </summary>
        private string _unitString = String.Empty;

        #region Constructors

        public MeasurementParameterWrapper(string valueElementName, XmlElement element)
        {
            if (element != null)
            {
                UnitConversion unitConversion = new UnitConversion();

                try
                {
                    SettingsGroupWrapper settings = new SettingsGroupWrapper(element);
                    _parameterValue = (SettingsParameterWrapper)settings.GetParameter(valueElementName);

                    if (_parameterValue != null)
                    {
                        _value = unitConversion.ConvertToBasicUnit(_parameterValue.Value, _parameterValue.Unit);
                        // The unit is derived from the parameter's value text, not from the
                        // parameter's Unit property used on the line above.
                        _unitString = (string)UnitConversion.GetBasicUnit((string)UnitConversion.GetUnit(_parameterValue.Value.ToString()));
                        _valueString = _parameterValue.Value.ToString();
                    }
                }
                catch (Exception err)
                {
                    // The exception is not rethrown, so the object is still built with whatever
                    // fields were set before the failure.
                    Log.Error("Failed to read measurement parameter '" + valueElementName + "'", err);
                }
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
        public double Value
        {
            get { return _value; }
            // Only the parameter is updated, with text such as "2.5 Hz"; the getter keeps
            // returning the value read at construction.
            set { 
                if (_parameterValue != null)
                    _parameterValue.Value = value + " " + _unitString;}
        }

        public string ValueString
        {
            get { return _valueString; }
        }
        #endregion

    }
}
