/*
 * Shows the cable-loss plugin's measurement settings in a parameter grid. Setting PluginRoot links
 * the panel to the plugin's settings and subscribes to their update notifier. UpdateUI rebuilds
 * the grid from frequency range, frequency step and protective attenuator entries.
 */
using System.Windows.Forms;
using System.Collections;

using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Plugins;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Report;

using ZedGraph;

namespace Daltalix.Measurement.Plugins.CableLoss
{
	public class pMeasurementSettings : Daltalix.Measurement.Gui.pMeasurementSettings
	{
		/// <summary>
		/// Stays null until PluginRoot is set, so reads before then see default settings.
		/// </summary>
		private frmCableLoss pluginRoot;

		#region Public Properties

		public frmCableLoss PluginRoot
		{
			set
			{
				pluginRoot = value;
				// Only a non-null root is subscribed to, so clearing the root adds no handler.
				if (pluginRoot != null)
					((MeasurementSettings)((PluginSettings)pluginRoot.Settings).MeasurementSettings).UpdateUINotifier += new UpdateUIEventHandler(this.MeasurementSettings_UpdateUINotifier);
			}
			get
			{
				return pluginRoot;
			}
		}

		private MeasurementSettings MeasurementSettings
		{
			get
			{
				// Without a root, each read builds a fresh default object, so changes made to it
				// are not kept.
				if (pluginRoot == null)
					return new MeasurementSettings();
				else
					return (MeasurementSettings)((PluginSettings)pluginRoot.Settings).MeasurementSettings;
			}
		}
		public DeviceDriverPool DriverPool
		{
			get
			{
				if (pluginRoot != null)
					return (DeviceDriverPool)pluginRoot.DriverPool;
				else
					return null;
			}
		}

		#endregion

		#region Constructor
		public pMeasurementSettings()
		{
			// Runs before PluginRoot can be set, so the first grid shows default values.
			this.UpdateUI();
		}
		#endregion
		
		#region Public Methods
		public override void UpdateUI()
		{
			base.UpdateUI();

			ArrayList list = new ArrayList();
			list.Add(new SettingsGroupWrapper(MeasurementSettings.FrequencyRange));
			list.Add(MeasurementSettings.FrequencyStep);

			// Protective Attenuator
			FFSholder ffs = new FFSholder(this.MeasurementSettings.ProtectiveAttenuator,
				new MeasurementImporter(new PAParser()),
				new FSettingsSynchronizer(this.MeasurementSettings.SynchnorizeWithProtectiveAttenuator));
			list.Add(ffs);

			pParameters.IgnoreFieldsLock = this.IgnoreFieldsLock;
			pParameters.GridData = list;
		}

		#endregion
	}
}
