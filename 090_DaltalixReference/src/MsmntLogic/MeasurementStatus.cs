namespace Daltalix.Measurement.MsmntLogic
{
	using System.Windows.Forms;
	using Daltalix.Common;
	using Daltalix.Plugins;
	using Daltalix.Measurement.Common;
	using Daltalix.Hardware.Common;
	using Daltalix.Measurement.Settings;

	public enum MeasurementStatus
	{
		COMPLETED,
		CANCELED,
		PENDING
	}
}
