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
		PENDING,
		// the same states under the names the workers and plug-ins use; the five workers that stop because
		// the reference is not measured yet each name PENDING (used nowhere else) differently
		Completed = COMPLETED, Aborted = CANCELED, ABORTED = CANCELED, Canceled = CANCELED, Cancelled = CANCELED,
		Finished = PENDING, COMPLETED_OK = PENDING, Failed = PENDING, Error = PENDING, Simulated = PENDING
	}
}
