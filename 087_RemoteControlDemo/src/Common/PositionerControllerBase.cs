/*
 * Returns a cached position and mirrors it each time the orientation switch reading differs from
 * the last one seen.
 */
using System.Xml.Serialization;

namespace Daltalix.Hardware.Common
{
	public abstract class PositionerControllerBase
	{
		protected int orientationSwitch = -1;
		protected int lastPosition = -1;
		public abstract int ReadOrientationSwitch();

		public int getLastPosition()
		{
			int switchState = ReadOrientationSwitch();
			if (switchState != orientationSwitch)
			{
				orientationSwitch = switchState;
				// Maps p to 7 - p, e.g. 2 becomes 5, and the initial -1 becomes 8.
				lastPosition = 6 - lastPosition + 1;
				return lastPosition;
			}
			return lastPosition;
		}
		protected PositionerControllerBase()
		{
		}
	}
}
