/*
 * Declares the handler signature for a measurement that has begun: the sender plus
 * MeasurementStartedEventArgs.
 */
namespace Daltalix.Measurement.MsmntLogic
{
	using System.Windows.Forms;
	using Daltalix.Common;
	using Daltalix.Plugins;
	using Daltalix.Measurement.Common;
	using Daltalix.Hardware.Common;
	using Daltalix.Measurement.Settings;

	public delegate void MeasurementStartedEvent(object sender, MeasurementStartedEventArgs ar);
}
