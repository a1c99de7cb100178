/*
 * Builds the grid of parameters shown for an AF measurement from an AFMeasurementSettings object
 * and hands it to pParameters, using a new AFMeasurementSettings(true) instance whenever no
 * settings have been assigned.
 */
using System.Collections;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses;

namespace Daltalix.Measurement.Specific.AntennaCalibration
{
	public partial class pAFMeasurementSettings : pMeasurementSettings
	{
		private AFMeasurementSettings settings;

		public AFMeasurementSettings Settings
		{
			get
			{
				// With no assigned settings, each read returns a new instance that is not stored.
				if (settings == null)
				{
					return new AFMeasurementSettings(true);
				}
				return settings;
			}
			set
			{
				settings = value;
				// Assigning null subscribes nothing.
				if (settings != null)
				{
					settings.UpdateUINotifier += base.MeasurementSettings_UpdateUINotifier;
				}
			}
		}

		public pAFMeasurementSettings()
		{
			InitializeComponent();
		}

		public override void UpdateUI()
		{
			// Rows appear in the order added; receive antenna, transmit height and polarization
			// are skipped when null.
			ArrayList arrayList = new ArrayList();
			arrayList.Add(new SettingsGroupWrapper(Settings.FrequencyRange));
			// FrequencyStep is added as is, without a SettingsGroupWrapper.
			arrayList.Add(Settings.FrequencyStep);
			if (Settings.ReceiveAntenna != null)
			{
				arrayList.Add(new SettingsGroupWrapper(Settings.ReceiveAntenna));
			}
			if (Settings.TransmittAntennaHeight != null)
			{
				arrayList.Add(new SettingsGroupWrapper(Settings.TransmittAntennaHeight));
			}
			arrayList.Add(new SettingsGroupWrapper(Settings.MeasurementDistance));
			if (Settings.Polarization != null)
			{
				arrayList.Add(new SettingsGroupWrapper(Settings.Polarization));
			}
			arrayList.Add(new SettingsGroupWrapper(Settings.MeasurementConfiguration));
			// The lock flag is set before GridData is assigned.
			pParameters.IgnoreFieldsLock = base.IgnoreFieldsLock;
			pParameters.GridData = arrayList;
		}
	}
}
