/*
 * Holds identity fields for one device, upper-casing Manufacturer and Model whenever they are
 * assigned, and defines two exception types that carry only a message.
 */
using System;

namespace Daltalix.Hardware.Communication
{
    /// <summary>
    ///     <para>Class that stores information about a device, primarily derived from the response to the IDN command.</para>
    /// </summary>
    public class DeviceInfo
    {
        private string _manufacturer;
        private string _model;

        public string IDNResponse { get; set; }

        /// <summary>
        /// The setter routes through ToUpperValue, so assigning "abc" stores "ABC".
        /// </summary>
        public string Manufacturer
        {
            get { return _manufacturer; }
            set { _manufacturer = ToUpperValue(value); }
        }

        public string Model
        {
            get { return _model; }
            set { _model = ToUpperValue(value); }
        }

        public string SerialNo { get; set; }

        public string Version { get; set; }

        public string Interface { get; set; }

        public string Address { get; set; }
        public string Slot { get; set; }
        
        public DeviceInfo()
        {
            // Starting both at empty keeps these two non-null from construction, while the other
            // string properties start null.
            Manufacturer = string.Empty;
            Model = string.Empty;
        }

        /// <summary>
        /// String.ToUpper follows the current culture, and a null value throws
        /// NullReferenceException.
        /// </summary>
        private static string ToUpperValue(string value)
        {
            return value.ToUpper();
        }
    }

    public class DeviceErrorException : Exception
    {
        public DeviceErrorException(string message) : base(message)
        {
        }
    }

    public class DeviceInfoException : Exception
    {
        public DeviceInfoException(string message) : base(message)
        {
        }
    }
}
