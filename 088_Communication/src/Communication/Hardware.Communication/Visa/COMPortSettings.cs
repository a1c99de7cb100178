
/*
 * Holds serial line settings as plain integers with no range checks; a new instance starts at 4800
 * baud, 8 data bits and 1 stop bit.
 */
namespace Elvadex.Hardware.Visa
{
    public class COMPortSettings
    {
		private int baudrate;
		private int bits;
		private int stopBit;

        public COMPortSettings()
        {
            Baudrate = 4800;
            Bits = 8;
            StopBit = 1;
        }


		public int Baudrate
		{
			get { return baudrate; }
			set { baudrate = value; }
		}

		public int Bits
		{
			get { return bits; }
			set { bits = value; }
		}

		public int StopBit
		{
			get { return stopBit; }
			set { stopBit = value; }
		}
	}
}
