/*
 * Fills the property grid of an experimental measurement's settings panel from the measurement
 * settings held by the plugin root form. UpdateUI gathers, in order, the frequency range and
 * receive antenna groups, two factor holders, the frequency step and a protective attenuator
 * holder, then gives the list to pParameters. Setting PluginRoot subscribes to the settings' UI
 * update notifier. Until a root is set, the MeasurementSettings property yields a fresh default
 * object.
 */
using System.Collections;
using Daltalix.Plugins;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Settings;
using Settings = Daltalix.Measurement.Settings;
using Daltalix.Measurement.Report;
using Daltalix.Hardware.Common;
using System.Windows.Forms;
using log4net;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
  public partial class pMeasurementSettings : Daltalix.Measurement.Gui.pMeasurementSettings
  {
    private frmExperimentalMeasurement pluginRoot;

    public override void UpdateUI()
    {
      ArrayList gridData;

      base.UpdateUI();

      gridData = new ArrayList();
      gridData.Add(new SettingsGroupWrapper(MeasurementSettings.FrequencyRange));
      gridData.Add(new SettingsGroupWrapper(MeasurementSettings.ReceiveAntenna));

      // The antenna factor and cable loss holders both import through AFParser and pass no
      // synchronizer.
      FFSholder ffs = new FFSholder(MeasurementSettings.ReceiveAntennaFactor, new MeasurementImporter(new AFParser()), null);
      gridData.Add(ffs);
      FFSholder cert = new FFSholder(MeasurementSettings.CableLossFactor, new MeasurementImporter(new AFParser()), null);
      gridData.Add(cert);

      gridData.Add(MeasurementSettings.FrequencyStep);

      // Only the protective attenuator holder gets a synchronizer, built from its own sync
      // setting, and it imports through PAParser.
      FFSholder paFFS = new FFSholder(MeasurementSettings.ProtectiveAttenuator, new MeasurementImporter(new PAParser()), new FSettingsSynchronizer(MeasurementSettings.SynchnorizeWithProtectiveAttenuator));
      gridData.Add(paFFS);

      pParameters.IgnoreFieldsLock = IgnoreFieldsLock;
      pParameters.GridData = gridData;
    }

    public frmExperimentalMeasurement PluginRoot
    {
      get
      {
        return pluginRoot;
      }
      set
      {
        pluginRoot = value;
        // A null root skips the subscription.
        if (pluginRoot != null)
          ((MeasurementSettings)pluginRoot.Settings.MeasurementSettings).UpdateUINotifier += MeasurementSettings_UpdateUINotifier;
      }
    }

    private MeasurementSettings MeasurementSettings
    {
      get
      {
        // Without a root, each read returns a new default object, so changes made to it are not
        // kept.
        if (pluginRoot == null)
          return new MeasurementSettings();
        return (MeasurementSettings)pluginRoot.Settings.MeasurementSettings;
      }
    }

    public DeviceDriverPool DriverPool
    {
      get
      {
        // The driver pool comes only from the root, so it is null until PluginRoot is set.
        if (pluginRoot != null)
          return pluginRoot.DriverPool;
        return null;
      }
    }

    public pMeasurementSettings()
    {
      InitializeComponent();
    }
  }
}
