using System.Xml;
using Daltalix.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    public class TransmittAntennaWrapper
    {
        private readonly double bottomMtrValue;
        private readonly string bottomString;
        private readonly double middleMtrValue;
        private readonly string middleString;
        private readonly double topMtrValue;
        private readonly string topString;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransmittAntennaWrapper"/> class.
        /// </summary>
        /// <param name="transmitAntenna">The transmit antenna.</param>
        public TransmittAntennaWrapper(XmlElement transmitAntenna)
        {
            // Set before the try so a failed read leaves empty strings rather than null. The
            // double fields stay 0.
            bottomString = string.Empty;
            topString = string.Empty;
            middleString = string.Empty;
            try
            {
                // This exception is caught by the handler below, so a null element never leaves
                // the constructor. It yields zero heights and empty strings.
                if (transmitAntenna == null)
                {
                    var NotSetExcepction = "Transmitt antenna data are not set in the constructor";
                    var ex = new System.Exception(NotSetExcepction);
                    Log.Error(NotSetExcepction, ex);
                    throw ex;
                }
                var converter = new UnitConversion();

                var wrapper = new SettingsGroupWrapper(transmitAntenna);

                // Read in Bottom, Middle, Top order. If a lookup fails, the earlier heights keep
                // their values and the later ones stay 0 and empty.
                var parameter = wrapper.GetParameter("Bottom");
                // Converted using the unit stored with the parameter. The string field below keeps
                // the unconverted value.
                bottomMtrValue = converter.ConvertToBasicUnit(parameter.Value, parameter.Unit);
                bottomString = parameter.Value.ToString();

                parameter = wrapper.GetParameter("Middle");
                middleMtrValue = converter.ConvertToBasicUnit(parameter.Value, parameter.Unit);
                middleString = parameter.Value.ToString();

                parameter = wrapper.GetParameter("Top");
                topMtrValue = converter.ConvertToBasicUnit(parameter.Value, parameter.Unit);
                topString = parameter.Value.ToString();
            }
            catch (System.Exception ex)
            {
                // Errors are reported and logged but not rethrown, so callers may get a partly
                // filled object.
                var messege = "Can't wrap Transmitt antenna data";
                Messages.Error(messege);
                Log.Error(messege, ex);
            }
        }

        /// <summary>
        /// Gets the Bottom.
        /// </summary>
        /// <value>The Bottom.</value>
        public double Bottom
        {
            get { return bottomMtrValue; }
        }



        /// <summary>
        /// Gets the Bottom string.
        /// </summary>
        /// <value>The Bottom string.</value>
        public string BottomString
        {
            get { return bottomString; }
        }

        /// <summary>
        /// Gets the Middle.
        /// </summary>
        /// <value>The Middle.</value>
        public double Middle
        {
            get { return middleMtrValue; }
        }

        /// <summary>
        /// Gets the string with Middle with untits.
        /// </summary>
        /// <value>The Middle string.</value>
        public string MiddleString
        {
            get { return middleString; }
        }

        /// <summary>
        /// Gets the Top.
        /// </summary>
        /// <value>The Top.</value>
        public double Top
        {
            get { return topMtrValue; }
        }

        /// <summary>
        /// Gets the Top string.
        /// </summary>
        /// <value>The Top string.</value>
        public string TopString
        {
            get { return topString; }
        }
    }
}
