/*
 * Answers device requests by writing the subclass's current position into the command's PositionID
 * parameter, returning the same command object.
 */
using Daltalix.Measurement.Settings;
using System.Xml.Serialization;
using Daltalix.Hardware.Common;
using log4net;

namespace Daltalix.Hardware.Common
{
	public abstract class PositionerDriver : DeviceDriver
	{
		protected abstract int getLastPosition();

		/// <summary>
		/// Parses the third character of a three-character id, e.g. "ab4" gives 4; a non-digit
		/// there throws, and null or other lengths give 0.
		/// </summary>
		protected static int PositionIdToNumber(string positionId)
		{
			if (positionId != null && positionId.Length == 3)
			{
				char t = positionId[2];
				return (int.Parse(t.ToString()));
			}
			return 0;
		}

		public override DeviceDescriptionWrapper request(DeviceDescriptionWrapper command)
		{
			SettingsParameterWrapper par = (SettingsParameterWrapper)
				command.GetParameter("PositionID");
			if (par != null)
			{
				par.Value = getLastPosition();
			}
			return command;
		}

		public int GetLastPositionExported()
		{
			return getLastPosition();
		}

		protected PositionerDriver()
		{
		}
	}
}
