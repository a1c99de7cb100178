/*
 * Holds a positioner's state as a parameter collection, starting with PositionID at -1 and Moving
 * at false; the typed properties read and write those entries by name.
 */
using Daltalix.Measurement.Settings;
using System.Xml.Serialization;

namespace Daltalix.Hardware.Common
{
	public class PositionerStatus
	{
		private DeviceDescriptionWrapper mParameters;
		public PositionerStatus()
		{
			mParameters = new DeviceDescriptionWrapper();
			mParameters.AddParameter("PositionID", -1,
					typeof(int), null);
			mParameters.AddParameter("Moving", false,
					typeof(bool));
		}
		public bool Moving
		{
			get
			{
				return (bool)((SettingsParameterWrapper)
					mParameters.GetParameter("Moving")).Value;
			}
			set
			{
				((SettingsParameterWrapper)
					mParameters.GetParameter("Moving")).Value = value;
			}
		}
		/// <summary>
		/// The unboxing cast needs the stored value to be an int.
		/// </summary>
		public int Position
		{
			get
			{
				return (int)((SettingsParameterWrapper)
					mParameters.GetParameter("PositionID")).Value;
			}
			set
			{
				((SettingsParameterWrapper)
					mParameters.GetParameter("PositionID")).Value = value;
			}
		}
		/// <summary>
		/// Replacing the collection means the typed properties then read and write the new one's
		/// PositionID and Moving entries.
		/// </summary>
		public DeviceDescriptionWrapper Parameters
		{
			get
			{
				return mParameters;
			}
			set
			{
				mParameters = value;
			}
		}
	}
}
