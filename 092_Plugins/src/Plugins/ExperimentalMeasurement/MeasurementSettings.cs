/*
 * Holds one complete set of measurement settings: frequency range and step, receive antenna and
 * its factor, cable loss, protective attenuator, and the transmitter, receiver and mast device
 * settings. Each property getter builds a default from a new SettingsFactory whenever its backing
 * field is null, so a null assigned through a setter is replaced on the next read. CheckSettings
 * validates these items in a fixed order. On the first failure it may open a dialog so the user
 * can correct that item, and then it returns false. UpdateUINotifier tells listeners to refresh
 * after a lock change or an accepted import.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Gui;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public class MeasurementSettings
    {
        /// <summary>
        /// Backing fields for the lazily built properties. SetEqualTo and Clone work on these
        /// directly, while LockFields and CheckSettings go through the properties and so force
        /// defaults into being.
        /// </summary>
        private GenericPlugin cablelossFactors;
        private XmlElement frSettings;
        private Params paramFreqSettings;
        /// <summary>
        /// Written only by LockFields and returned by the Locked getter. Clone and SetEqualTo do
        /// not carry it over.
        /// </summary>
        private bool mLocked = false;
        private DeviceSettings mastSettings;
        private GenericPlugin paSettings;
        private XmlElement wfrefSettings;
        private GenericPlugin reafFactors;
        private DeviceSettings rxSettings;
        private ResourceManager resourceMgr;
        private DeviceSettings txSettings;

        /// <summary>
        /// Raised by the Locked setter, by ImportFactor after it applies an accepted dialog result,
        /// and by SynchnorizeWithProtectiveAttenuator.
        /// </summary>
        public event UpdateUIEventHandler UpdateUINotifier;

        public MeasurementSettings()
        {
            // Used only to look up the text for the missing attenuator error in CheckSettings.
            resourceMgr = (ResourceManager)Loader.getLanguageResource();
        }

        #region Properties

        public GenericPlugin ReceiveAntennaFactor
        {
            get
            {
                if (this.reafFactors == null)
                {    
                    SettingsFactory settingsFactory = new SettingsFactory();
                    this.reafFactors = (GenericPlugin)settingsFactory.getReceiveAntennaFactorSettings();
                }
                return this.reafFactors;
            }
            set { this.reafFactors = value; }
        }

        public XmlElement ReceiveAntenna
        {
            get
            {
                if (this.wfrefSettings == null)
                {
                    SettingsFactory settingsFactory = new SettingsFactory();
                    this.wfrefSettings = (XmlElement)settingsFactory.getReceiveAntennaSettings();
                    // Only freshly created defaults get a minimum range of 0. A receive antenna
                    // element assigned through the setter keeps its own RangeMin.
                    new ReceiveAntennaWrapper(wfrefSettings).RangeMin = 0d;
                }
                return this.wfrefSettings;
            }
            set { this.wfrefSettings = value; }
        }

        public GenericPlugin CableLossFactor
        {
            get
            {
                if (cablelossFactors == null)
                {
                    SettingsFactory settingsFactory = new SettingsFactory();
                    this.cablelossFactors = (GenericPlugin)settingsFactory.getCableLossFactorSettings();
                }
                return this.cablelossFactors;
            }
            set { this.cablelossFactors = value; }
        }

        public GenericPlugin ProtectiveAttenuator
        {
            get
            {
                if (this.paSettings == null)
                {
                    SettingsFactory settingsFactory = new SettingsFactory();
                    this.paSettings = (GenericPlugin)settingsFactory.getProtectiveAttenuatorSettings();
                }
                return this.paSettings;
            }
            set { this.paSettings = value; }
        }

        public Params FrequencyStep
        {
            get
            {
                if (this.paramFreqSettings == null)
                {
                    SettingsFactory settingsFactory = new SettingsFactory();
                    this.paramFreqSettings = (Params)settingsFactory.getFrequencyStepSettings();
                }
                return this.paramFreqSettings;
            }
            set { this.paramFreqSettings = value; }
        }

        public XmlElement FrequencyRange
        {
            get
            {
                if (this.frSettings == null)
                {
                    SettingsFactory settingsFactory = new SettingsFactory();
                    this.frSettings = (XmlElement)settingsFactory.getFrequencyRangeSettings();
                }
                return this.frSettings;
            }
            set { this.frSettings = value; }
        }

        public DeviceSettings Transmitter
        {
            get
            {
                if (this.txSettings == null)
                {
                    SettingsFactory settingsFactory = new SettingsFactory();
                    this.txSettings = (DeviceSettings)settingsFactory.getDummyTransmitterSettings();
                }
                return this.txSettings;
            }
            set { this.txSettings = value; }
        }

        public DeviceSettings Receiver
        {
            get
            {
                if (this.rxSettings == null)
                {
                    SettingsFactory settingsFactory = new SettingsFactory();
                    this.rxSettings = (DeviceSettings)settingsFactory.getDummyReceiverSettings();
                }
                return this.rxSettings;
            }
            set { this.rxSettings = value; }
        }

        public DeviceSettings Mast
        {
            get
            {
                if (this.mastSettings == null)
                {
                    SettingsFactory settingsFactory = new SettingsFactory();
                    this.mastSettings = (DeviceSettings)settingsFactory.getDummyMastSettings();
                }
                return this.mastSettings;
            }
            set { this.mastSettings = value; }
        }

        public bool Locked
        {
            get { return this.mLocked; }
            // LockFields stores the new state and pushes it into every sub-setting before
            // listeners are notified, so handlers read the updated lock state.
            set
            {
                this.LockFields(value);
                if (this.UpdateUINotifier != null)
                {
                    this.UpdateUINotifier(this);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Checks run in order and stop at the first failure. The results of ImportFactor and
        /// InteractionWithPluginUI are ignored, so even after the user fixes the item in the dialog
        /// this call still returns false. The caller must call CheckSettings again to validate the
        /// corrected values.
        /// </summary>
        public bool CheckSettings()
        {
            SettingsValidator settingsValidator = new SettingsValidator();
            // Check Frequency Range
            if (!settingsValidator.CheckFR(this.FrequencyRange))
                return false;
            // Check Receive Antenna Factor to Frequency Range
            if (this.ReceiveAntennaFactor.getCustomName() != "None" && !settingsValidator.CheckMeasurementDataVsFR(this.ReceiveAntennaFactor, this.FrequencyRange, "errRafNotSet", "errFRvsRaf"))
            {
                // A factor whose custom name is "None" is skipped. Otherwise a mismatch with the
                // frequency range opens the factor dialog with an AFParser importer and no
                // synchronizer.
                this.ImportFactor(
                    this.ReceiveAntennaFactor,
                    null,
                    new MeasurementImporter(new AFParser()));
                return false;
            }
            // Check Cable Loss Factor to Frequency Range
            if (this.CableLossFactor.getCustomName() != "None" && !settingsValidator.CheckMeasurementDataVsFR(this.CableLossFactor, this.FrequencyRange, "errRafNotSet", "errFRvsRaf"))
            {
                // The cable loss factor follows the same path as the antenna factor, including the
                // AFParser importer.
                this.ImportFactor(
                    this.CableLossFactor,
                    null,
                    new MeasurementImporter(new AFParser()));
                return false;
            }
            // One wrapper around the frequency range is shared by both device range checks.
            FrequencyRangeWrapper frWrapper = new FrequencyRangeWrapper(this.FrequencyRange);
            // Check Transmitter vs Frequency Range
            if (!this.Transmitter.CheckFrequencyRange(frWrapper))
                return false;
            // Check Receiver vs Frequency Range
            if (!this.Receiver.CheckFrequencyRange(frWrapper))
                return false;
            // Check Transmitter parameters file vs Frequency Range
            if (!this.Transmitter.CheckParameterTable(this.FrequencyRange))
            {
                // A parameter table that does not fit the range opens the parameter file dialog
                // for that device. The Receiver and Mast checks below do the same.
                InteractionWithPluginUI(this.Transmitter);
                return false;
            }
            // Check Receiver parameters file vs Frequency Range
            if (!this.Receiver.CheckParameterTable(this.FrequencyRange))
            {
                InteractionWithPluginUI(this.Receiver);
                return false;
            }
            // Check Mast parameters file vs Frequency Range
            SettingsParameterWrapper heightScan = new DeviceDescriptionWrapper(this.Mast.Description).GetParameter("HeightScan");
            if (heightScan != null && heightScan.Value.Equals("ParameterFile") && !this.Mast.CheckParameterTable(this.FrequencyRange))
            {
                InteractionWithPluginUI(this.Mast);
                return false;
            }
            // Check Measurement Parameters vs Frequency Range
            if (!this.FrequencyStep.CheckParamsvsFR(this.FrequencyRange))
            {
                // FrequencyStep is a Params object, so it goes to the Params overload, which
                // copies the result into the object itself rather than into a Parameters member.
                InteractionWithPluginUI(this.FrequencyStep);
                return false;
            }

            // PAF Settings
            if (this.Transmitter.Name.ToLower().Contains("refrad"))
            {
                // A transmitter whose name contains "refrad" (any case) makes the attenuator
                // mandatory, and it is then checked even when its custom name is "None". The
                // getter has already filled the field, so this null test is true only if the
                // factory produced null.
                if (this.ProtectiveAttenuator == null)
                {
                    Messages.Error(resourceMgr.GetString("errPafNotSet"));
                    return false;
                }
                if (!settingsValidator.CheckMeasurementDataVsFR(this.ProtectiveAttenuator, this.FrequencyRange, "errPafNotSet", "errFRvsPaf"))
                {
                    // Attenuator imports use a PAParser and pass
                    // SynchnorizeWithProtectiveAttenuator as the synchronizer that must approve
                    // the new values.
                    this.ImportFactor(
                        this.ProtectiveAttenuator,
                        new FSettingsSynchronizer(SynchnorizeWithProtectiveAttenuator),
                        new MeasurementImporter(new PAParser()));
                    return false;
                }
            }
            else if (this.ProtectiveAttenuator != null && this.ProtectiveAttenuator.getCustomName() != "None" && !settingsValidator.CheckMeasurementDataVsFR(this.ProtectiveAttenuator, this.FrequencyRange, "errPafNotSet", "errFRvsPaf"))
            {
                // For other transmitters the attenuator is optional. It is checked only when it is
                // present and not named "None", and a mismatch goes through the same import path.
                this.ImportFactor(
                    this.ProtectiveAttenuator,
                    new FSettingsSynchronizer(SynchnorizeWithProtectiveAttenuator),
                    new MeasurementImporter(new PAParser()));
                return false;
            }

            // Reached only when every check above has passed.
            return true;
        }

        /// <summary>
        /// Shows frmFactors modally. A null Settings means the dialog was cancelled, so the method
        /// returns false and the plugin is left unchanged. Otherwise the result is applied when
        /// there is no synchronizer or the synchronizer returns true. The values are copied into
        /// the existing plugin object, so other references to it see them. The method also returns
        /// true when plugin is null or the synchronizer refuses.
        /// </summary>
        private bool ImportFactor(GenericPlugin plugin, FSettingsSynchronizer slave, MeasurementImporter importer)
        {
            if (plugin != null)
            {
                frmFactors pluginUI = new frmFactors(new FFSholder(plugin, importer, slave));
                pluginUI.ShowDialog();
                if (pluginUI.Settings == null)
                    return false;
                if ((slave == null) || slave(pluginUI.Settings))
                {
                    plugin.SetEqualTo(pluginUI.Settings);
                    if (UpdateUINotifier != null) this.UpdateUINotifier(this);
                }
            }
            return true;
        }

        /// <summary>
        /// A null argument returns true without showing a dialog, and a cancelled dialog returns
        /// false. Accepted values are copied into the device's Parameters, not into the device
        /// settings object itself.
        /// </summary>
        private static bool InteractionWithPluginUI(DeviceSettings settings)
        {
            if (settings == null)
                return true;
            frmParameterFile pfUI = new frmParameterFile(settings);
            pfUI.ShowDialog();
            if (pfUI.Settings == null)
                return false;
            settings.Parameters.SetEqualTo(pfUI.Settings);
            return true;
        }

        /// <summary>
        /// Same flow for a Params object: null returns true, cancel returns false, and an accepted
        /// result is copied into the argument.
        /// </summary>
        private static bool InteractionWithPluginUI(Params settings)
        {
            if (settings == null)
                return true;
            frmParameterFile pfUI = new frmParameterFile(settings);
            pfUI.ShowDialog();
            if (pfUI.Settings == null)
                return false;
            else
            {
                settings.SetEqualTo(pfUI.Settings);
                return true;
            }
        }

        /// <summary>
        /// Always returns true, so it never blocks an attenuator import. ImportFactor calls it
        /// before copying the new values, so listeners refreshed here still see the old attenuator.
        /// ImportFactor then raises the event a second time after the copy.
        /// </summary>
        public bool SynchnorizeWithProtectiveAttenuator(GenericPlugin paPlugin)
        {
            if (this.UpdateUINotifier != null)
            {
                this.UpdateUINotifier(this);
            }
            return true;
        }

        /// <summary>
        /// Copies references, not clones, so both objects share the same sub-setting instances
        /// afterwards and a change through either is visible in both. A null source does nothing.
        /// The lock state and event subscribers are not copied.
        /// </summary>
        public void SetEqualTo(MeasurementSettings source)
        {
            if (source != null)
            {
                this.paSettings = source.paSettings;
                this.frSettings = source.frSettings;
                this.wfrefSettings = source.wfrefSettings;
                this.paramFreqSettings = source.paramFreqSettings;
                this.reafFactors = source.reafFactors;
                this.cablelossFactors = source.cablelossFactors;
                this.txSettings = source.txSettings;
                this.rxSettings = source.rxSettings;
                this.mastSettings = source.mastSettings;
            }
        }

        /// <summary>
        /// Each non-null item is deep-copied through its own Clone. A null item is set to null on
        /// the copy, so the copy's getter will build a factory default on first read. The copy
        /// starts unlocked, has no event subscribers and loads its own resource manager.
        /// </summary>
        public object Clone()
        {
            MeasurementSettings s = new MeasurementSettings();
            if (this.paSettings != null) s.ProtectiveAttenuator = (GenericPlugin)this.paSettings.Clone();
            else s.ProtectiveAttenuator = null;
            if (this.reafFactors != null) s.ReceiveAntennaFactor = (GenericPlugin)this.reafFactors.Clone();
            else s.ReceiveAntennaFactor = null;
            if (this.wfrefSettings != null) s.ReceiveAntenna = (XmlElement)this.wfrefSettings.Clone();
            else s.ReceiveAntenna = null;
            if (this.cablelossFactors != null) s.CableLossFactor = (GenericPlugin)this.cablelossFactors.Clone();
            else s.CableLossFactor = null;
            if (this.paramFreqSettings != null) s.FrequencyStep = (Params)this.paramFreqSettings.Clone();
            else s.FrequencyStep = null;
            if (this.frSettings != null) s.FrequencyRange = (XmlElement)this.frSettings.Clone();
            else s.FrequencyRange = null;
            if (this.txSettings != null) s.Transmitter = (DeviceSettings)this.txSettings.Clone();
            else s.Transmitter = null;
            if (this.rxSettings != null) s.Receiver = (DeviceSettings)this.rxSettings.Clone();
            else s.Receiver = null;
            if (this.mastSettings != null) s.Mast = (DeviceSettings)this.mastSettings.Clone();
            else s.Mast = null;
            return (object)s;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reading each property here creates any missing item from the factory first, so locking
        /// fills in defaults. The two XML groups take a locked attribute through
        /// SettingsGroupWrapper, and the rest take it through their Locked members. No event is
        /// raised here; the Locked setter raises it.
        /// </summary>
        public void LockFields(bool value)
        {
            this.mLocked = value;

            new SettingsGroupWrapper(this.FrequencyRange).SetLockedAttribute(value);

            new SettingsGroupWrapper(this.ReceiveAntenna).SetLockedAttribute(value);

            this.ProtectiveAttenuator.Settings.Locked = value;
            this.FrequencyStep.Locked = value;
            this.Transmitter.Locked = value;
            this.Receiver.Locked = value;
            this.Mast.Locked = value;
        }

        #endregion Private Methods

    }
}
