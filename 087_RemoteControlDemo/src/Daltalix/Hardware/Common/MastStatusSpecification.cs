/*
 * Stores a mast's moving flag and height as named parameters inside a DeviceDescriptionWrapper,
 * which the Parameters property exposes. The constructor registers both parameters; the typed
 * properties then look them up by name.
 */
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Common;

namespace Daltalix.Hardware.Common
{
	public class MastStatusSpecification
	{
		DeviceDescriptionWrapper _data;

		#region Properties

		public bool MastMoving
		{
			get { return (bool)_data.GetParameter("Moving").Value; }
			set { _data.GetParameter("Moving").Value = value; }
		}

		public int MastHeight
		{
			get { return (int)_data.GetParameter("HeightScan").ConvertedValue; }
			set { _data.GetParameter("HeightScan").Value = value; }
		}

		public DeviceDescriptionWrapper Parameters
		{
			get { return _data; }
			set { _data = value; }
		}

		#endregion		

		public MastStatusSpecification()
		{
			_data = new DeviceDescriptionWrapper();

			_data.AddParameter("Moving", false, typeof(bool));
			// Height starts at -1 and carries the unit string "cm".
			_data.AddParameter("HeightScan", -1, typeof(int), "cm");
		}

		/// <summary>
		/// Chains to the default constructor so that both parameters exist before the property
		/// setters look them up.
		/// </summary>
		public MastStatusSpecification(int height, bool moving) : this()
		{
			MastHeight = height;
			MastMoving = moving;
		}
	}
}
