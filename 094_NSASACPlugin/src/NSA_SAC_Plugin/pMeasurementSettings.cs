/*
 * Settings panel of the NSA/SAC plugin that fills the shared parameter grid with the entries the
 * chosen site-validation standard needs. Assigning PluginRoot subscribes the base class's UI
 * handler to the plugin's MeasurementSettings change notifier. UpdateUI reads the standard from
 * the ScanNorm group, adds factor-file holders that depend on it, then appends the common
 * settings. While no root is set, pmset returns a new default object and DriverPool returns null.
 */
using System.Collections;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Base;
using Daltalix.Plugins;
using Daltalix.Hardware.Common;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    public class pMeasurementSettings : Daltalix.Measurement.Gui.pMeasurementSettings
    {
        private frmNSA_SAC pluginRoot;

        public frmNSA_SAC PluginRoot
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                pluginRoot = value;

                // Each non-null assignment adds a subscription on that root's settings; assigning
                // null adds nothing and leaves any earlier subscription in place.
                if (pluginRoot != null)
                {
                    ((PluginSettings)((frmNSA_SAC)PluginRoot).Settings).MeasurementSettings.UpdateUINotifier += new UpdateUIEventHandler(base.MeasurementSettings_UpdateUINotifier);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return pluginRoot;
            }
        }

        private MeasurementSettings pmset()
        {
            // Without a root a new default MeasurementSettings is returned each time, so the grid
            // shows defaults and edits are not stored on any plugin.
            if (PluginRoot == null)
            {
                return new MeasurementSettings();
            }
            return ((PluginSettings)((frmNSA_SAC)PluginRoot).Settings).MeasurementSettings;
        }

        public DeviceDriverPool DriverPool
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Returns null rather than an empty pool when no root is set, so callers must
                // check for null.
                return (PluginRoot != null ? ((frmNSA_SAC)PluginRoot).DriverPool : null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public pMeasurementSettings()
        {
        }

        /// <summary>
        /// Fills the grid with the settings the chosen standard uses: its factor files, the frequency range and step,
        /// the distance, the antennas, the limit and the protective attenuator.
        /// </summary>
        public override void UpdateUI()
        {
            // The base refresh runs first; the grid data built below is then assigned as a whole
            // new list.
            base.UpdateUI();

            MeasurementSettings settings = pmset();
            ArrayList gd = new ArrayList();

            SettingsGroupWrapper scanNorm = new SettingsGroupWrapper(settings.ScanNorm);
            gd.Add(scanNorm);
            // The comparisons below are exact, case-sensitive string matches against Constants. A
            // value that matches none of them still gets the scan norm plus the seven common
            // entries, 8 in all.
            string standard = scanNorm.GetParameter(Constants.SCANNORM_XMLELEMENT).Value.ToString();

            // Only ARC gets the dual antenna factor, whose holder carries an FSettingsSynchronizer
            // built from SynchnorizeWithDAF.
            if (standard == Constants.ARC_SCAN)
                gd.Add(new FFSholder(settings.DualAntennaFactor, new MeasurementImporter(new DAFParser()), new FSettingsSynchronizer(settings.SynchnorizeWithDAF)));

            // Both the current and the _old spellings of these four standards get transmit and
            // receive antenna factor files, each read with AFParser and with no synchronizer.
            if (standard == Constants.CISPR_SCAN || standard == Constants.CISPR_SCAN_old
                || standard == Constants.ANSIC634_SCAN || standard == Constants.ANSIC634_SCAN_old
                || standard == Constants.EN_SCAN || standard == Constants.EN_SCAN_old
                || standard == Constants.ANSIC635_SCAN || standard == Constants.ANSIC635_SCAN_old)
            {
                gd.Add(new FFSholder(settings.TransmitAntennaFactor, new MeasurementImporter(new AFParser()), null));
                gd.Add(new FFSholder(settings.ReceiveAntennaFactor, new MeasurementImporter(new AFParser()), null));
            }

            // ANSI C63.5 also gets the GSCF factor, read with DAFParser. For example, it then
            // lists the scan norm, two antenna factors, GSCF and the seven common entries, 11 in
            // all.
            if (standard == Constants.ANSIC635_SCAN || standard == Constants.ANSIC635_SCAN_old)
                gd.Add(new FFSholder(settings.GSCFactor, new MeasurementImporter(new DAFParser()), null));

            // The site reference factor is read with GSCFParser.
            if (standard == Constants.SITEREFERENCE_SCAN)
                gd.Add(new FFSholder(settings.SiteReferenceFactor, new MeasurementImporter(new GSCFParser()), null));

            // The common entries follow in this fixed order for every standard; FrequencyStep and
            // Limit are added as they are, without a SettingsGroupWrapper.
            gd.Add(new SettingsGroupWrapper(settings.FrequencyRange));
            gd.Add(settings.FrequencyStep);
            gd.Add(new SettingsGroupWrapper(settings.MeasurementDistance));
            gd.Add(new SettingsGroupWrapper(settings.TransmitAntenna));
            gd.Add(new SettingsGroupWrapper(settings.ReceiveAntenna));
            gd.Add(settings.Limit);
            gd.Add(new FFSholder(settings.ProtectiveAttenuator, new MeasurementImporter(new PAParser()), new FSettingsSynchronizer(settings.SynchnorizeWithProtectiveAttenuator)));

            // The lock flag is copied onto the grid before the new data is assigned.
            pParameters.IgnoreFieldsLock = IgnoreFieldsLock;
            pParameters.GridData = gd;
        }
    }
}
