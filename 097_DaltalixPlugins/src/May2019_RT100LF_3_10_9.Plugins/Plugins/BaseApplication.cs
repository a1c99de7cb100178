/*
 * Declares what the host application offers plugins: registering and unregistering IMeasurement
 * instances, listing drivers, plugins and disallowed measurement names, reporting properties,
 * version and serial number, refreshing the UI, and setting or getting a measurement data copy
 * object.
 */
using Daltalix.Hardware.Common;

namespace Daltalix.Plugins
{
	public interface IBaseApplication
	{
		void registerPlugin ( IMeasurement plugin );
		void unregisterPlugin ( IMeasurement plugin );
		DeviceDriverPool GetAvailableDrivers ();
		PluginsPool GetAvailablePlugins ();
		BaseApplicationProperties GetProperties ();
		string GetVersion ();
		System.Collections.Generic.List<string> GetListOfNotAllowedMeasurementNames ();
		string GetSerialNumber ();
		void UpdateUI ();
		void SetMeasurementDataCopyObject( Daltalix.Measurement.Common.MeasurementDataCopyObject data );
		Daltalix.Measurement.Common.MeasurementDataCopyObject GetMeasurementDataCopyObject();
	}
}
