using System;
using Daltalix.Hardware.Common;
using log4net;
using Daltalix.Common;
using System.Xml;
using System.Windows.Forms;

namespace Daltalix.Measurement.Settings
{
	/// <summary>
	/// Class includes transmit antenna related settings
	/// </summary>
	public class TransmittAntennaWrapper
	{
		#region Serialized member variables
		private double _horizontalLower;
		private string _horizontalLowerString;

		private double _horizontalUpper;
		private string _horizontalUpperString;

		private double _verticalLower;
		private string _verticalLowerString;

		private double _verticalUpper;
		private string _verticalUpperString;
		#endregion

        #region Constructors
        /// <summary>
		/// Constructor
		/// </summary>
		public TransmittAntennaWrapper(XmlElement transmitAntenna)
		{
		    // Start every string as empty so the string properties are never null, even if reading
		    // the parameters fails below.
		    _horizontalLowerString = String.Empty;
            _horizontalUpperString = String.Empty;
            _verticalLowerString = String.Empty;
            _verticalUpperString = String.Empty;

            // Errors are reported and not rethrown, so the caller always gets an instance. Limits
            // not read before the failure stay 0 and their strings stay empty.
            try
            {
                if (transmitAntenna == null)
                {
                    string message = "Transmitt antenna data are not set in the constructor";
                    Exception ex = new Exception(message);
                    Log.Error(message, ex);
                    throw ex;
                }

                // Get units
                UnitConversion unitConversion = new UnitConversion();

                // Wrap the general group
                SettingsGroupWrapper wrappedTransmitAntenna = new SettingsGroupWrapper(transmitAntenna);

                // Wrap the parameters of the transmitt antenna
                {	// Lower value of the horizontal range limits in degree
                    // The limits are read in the order Hl, Hu, Vl, Vu. A missing or mistyped
                    // parameter throws here and skips every later one.
                    SettingsParameterWrapper parameter = (SettingsParameterWrapper)wrappedTransmitAntenna.GetParameter("Hl");
                    // The double is converted to the basic unit. The string keeps the raw
                    // parameter value with no conversion, so the two can differ in scale.
                    _horizontalLower = unitConversion.ConvertToBasicUnit(parameter.Value, parameter.Unit);
                    _horizontalLowerString = parameter.Value.ToString();
                }
                {	// Upper value of the horizontal range limits in degree
                    SettingsParameterWrapper parameter = (SettingsParameterWrapper)wrappedTransmitAntenna.GetParameter("Hu");
                    _horizontalUpper = unitConversion.ConvertToBasicUnit(parameter.Value, parameter.Unit);
                    _horizontalUpperString = parameter.Value.ToString();
                }
                {	// Lower value of the vertical range limits in degree
                    SettingsParameterWrapper parameter = (SettingsParameterWrapper)wrappedTransmitAntenna.GetParameter("Vl");
                    _verticalLower = unitConversion.ConvertToBasicUnit(parameter.Value, parameter.Unit);
                    _verticalLowerString = parameter.Value.ToString();
                }
                {	// Upper value of the vertical range limits in degree
                    SettingsParameterWrapper parameter = (SettingsParameterWrapper)wrappedTransmitAntenna.GetParameter("Vu");
                    _verticalUpper = unitConversion.ConvertToBasicUnit(parameter.Value, parameter.Unit);
                    _verticalUpperString = parameter.Value.ToString();
                }
            }
            catch (Exception ex)
	        {
                string message = "Can't wrap Transmitt antenna data";
                Messages.Error(message);
                Log.Error(message, ex);
	        }	
		}
		#endregion

		#region Properties

        /// <summary>
		/// Lower value of the horizontal range limits in degree
		/// </summary>
		public double HorizontalLower
		{
			get { return _horizontalLower; }
		}

		/// <summary>
		/// Lower value of the horizontal range limits in degree as string
		/// </summary>
		public string HorizontalLowerString
		{
			get { return _horizontalLowerString; }
		}

		/// <summary>
		/// Upper value of the horizontal range limits in degree
		/// </summary>
		public double HorizontalUpper
		{
			get { return _horizontalUpper; }
		}

		/// <summary>
		/// Upper value of the horizontal range limits in degree as string
		/// </summary>
		public string HorizontalUpperString
		{
			get { return _horizontalUpperString; }
		}

		/// <summary>
		/// Lower value of the vertical range limits in degree
		/// </summary>
		public double VerticalLower
		{
			get { return _verticalLower; }
		}

		/// <summary>
		/// Lower value of the vertical range limits in degree as string
		/// </summary>
		public string VerticalLowerString
		{
			get { return _verticalLowerString; }
		}

		/// <summary>
		/// Upper value of the vertical range limits in degree
		/// </summary>
		public double VerticalUpper
		{
			get { return _verticalUpper; }
		}

		/// <summary>
		/// Upper value of the vertical range limits in degree as string
		/// </summary>
		public string VerticalUpperString
		{
			get { return _verticalUpperString; }
		}
		#endregion
	}
}
