/*
 * Holds four settable values for reaching a device: interface type and number, device address and
 * session type. Setters store values as given, with no checks, so strings may be null.
 */
namespace Daltalix.Hardware.Communication
{
	public class DeviceResource
	{
		private string deviceAddress;

		private short interfaceNumber;

		private string interfaceType;

		private string sessionType;

		public string InterfaceType
		{
			get
			{
				return interfaceType;
			}
			set
			{
				interfaceType = value;
			}
		}

		/// <summary>
		/// Being a short, any value from -32768 to 32767 is accepted, negatives included.
		/// </summary>
		public short InterfaceNumber
		{
			get
			{
				return interfaceNumber;
			}
			set
			{
				interfaceNumber = value;
			}
		}

		public string DeviceAddress
		{
			get
			{
				return deviceAddress;
			}
			set
			{
				deviceAddress = value;
			}
		}

		public string SessionType
		{
			get
			{
				return sessionType;
			}
			set
			{
				sessionType = value;
			}
		}
	}
}
