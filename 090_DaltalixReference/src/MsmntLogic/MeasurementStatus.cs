namespace Daltalix.Measurement.MsmntLogic
{
	using System.Windows.Forms;
	using Daltalix.Common;
	using Daltalix.Plugins;
	using Daltalix.Measurement.Common;
	using Daltalix.Hardware.Common;
	using Daltalix.Measurement.Settings;

	/// <summary>
	/// Aliases share the numeric value of their target, so two aliases of one value cannot both be
	/// switch case labels.
	/// </summary>
	public enum MeasurementStatus
	{
		COMPLETED,
		CANCELED,
		PENDING,
		// the same states under the names the workers and plug-ins use; a worker that stops because the reference
		// is not measured yet completes as cancelled, so its completion handler does not take it for a finished run
		Completed = COMPLETED, Aborted = CANCELED, ABORTED = CANCELED, Canceled = CANCELED, Cancelled = CANCELED,
		Finished = CANCELED, COMPLETED_OK = CANCELED, Failed = CANCELED, Error = CANCELED, Simulated = CANCELED
	}
}
