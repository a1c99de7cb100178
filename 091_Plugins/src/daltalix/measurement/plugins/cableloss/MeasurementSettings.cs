/*
 * Holds the settings of a cable-loss measurement (frequency range, frequency step, transmitter,
 * receiver and protective attenuator) and fills any unset part from a SettingsFactory on its first
 * read. CheckSettings validates the parts in a fixed order against the frequency range. For
 * several of the failures it opens an edit dialog for the offending part, and it returns false so
 * the caller can check again. Locking pushes one flag into every part, and locking or an accepted
 * attenuator import raises UpdateUINotifier. SetEqualTo shares references with another instance,
 * while Clone copies each part.
 */
using System;
using System.Text;
using System.Xml;
using System.Windows.Forms;

using Daltalix.Measurement.Report;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Common;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.CableLoss
{
    public partial class MeasurementSettings
    {
        XmlElement mFrequencyRange;
        Params mFrequencyStep;
        bool mLocked;
        GenericPlugin mProtectiveAttenuator;
        DeviceSettings mReceiver;
        /// <summary>
        /// Supplies the localized error texts shown by CheckSettings.
        /// </summary>
        System.Resources.ResourceManager rmLang;
        bool defaultRefLvl;
        DeviceSettings mTransmitter;

        public MeasurementSettings()
        {
            rmLang = (System.Resources.ResourceManager)Daltalix.Common.Loader.getLanguageResource();
        }

        /// <summary>
        /// Reading this property creates factory defaults when the field is unset, so callers
        /// normally see a non-null attenuator.
        /// </summary>
        public Daltalix.Plugins.GenericPlugin ProtectiveAttenuator
        {
            get
            {
                if (null == mProtectiveAttenuator)
                {
                    SettingsFactory gf = new SettingsFactory();
                    mProtectiveAttenuator = (Daltalix.Plugins.GenericPlugin)gf.getProtectiveAttenuatorSettings();
                }
                return mProtectiveAttenuator;
            }
            set { mProtectiveAttenuator = value; }
        }

        public Daltalix.Measurement.Settings.Params FrequencyStep
        {
            get
            {
                if (null == mFrequencyStep)
                {
                    SettingsFactory gf = new SettingsFactory();
                    mFrequencyStep = (Params)gf.getFrequencyStepSettings();
                }
                return mFrequencyStep;
            }
            set { mFrequencyStep = value; }
        }

        public System.Xml.XmlElement FrequencyRange
        {
            get
            {
                if (null == mFrequencyRange)
                {
                    SettingsFactory gf = new SettingsFactory();
                    mFrequencyRange = (System.Xml.XmlElement)gf.getFrequencyRangeSettings();
                }
                return mFrequencyRange;
            }
            set { mFrequencyRange = value; }
        }

        public DeviceSettings Transmitter
        {
            get
            {
                if (null == mTransmitter)
                {
                    SettingsFactory gf = new SettingsFactory();
                    mTransmitter = (DeviceSettings)gf.getDummyTransmitterSettings();
                }
                return mTransmitter;
            }
            set { mTransmitter = value; }
        }

        public DeviceSettings Receiver
        {
            get
            {
                if (null == mReceiver)
                {
                    SettingsFactory gf = new SettingsFactory();
                    mReceiver = (DeviceSettings)gf.getDummyReceiverSettings();
                }
                return mReceiver;
            }
            set { mReceiver = value; }
        }

        /// <summary>
        /// The setter stores the flag through LockFields, so every part is locked too, and then
        /// lets listeners refresh the UI.
        /// </summary>
        public bool Locked
        {
            get { return mLocked; }
            set
            {
                LockFields(value);
                if (UpdateUINotifier != null)
                    UpdateUINotifier(this);
            }
        }

        public event UpdateUIEventHandler UpdateUINotifier;

        /// <summary>
        /// The first failing check decides the result; later checks are skipped. Only the
        /// parameter-table, frequency-step and attenuator failures open a dialog. Those still
        /// return false even when the user accepts the edit, so a fresh call is needed to confirm
        /// it.
        /// </summary>
        public bool CheckSettings()
        {
            SettingsValidator sv = new SettingsValidator();
            FrequencyRangeWrapper f;

            // An invalid range returns false without a dialog, and the wrapper built from a valid
            // range is what the device range checks need.
            if (sv.CheckFR(FrequencyRange))
                f = new FrequencyRangeWrapper(FrequencyRange);
            else
                return false;
            if (!Transmitter.CheckFrequencyRange(f))
                return false;
            if (!Receiver.CheckFrequencyRange(f))
                return false;
            // When a device's parameter table fails against the range, the parameter dialog lets
            // the user load new parameters into that device.
            if (!Transmitter.CheckParameterTable(FrequencyRange))
            {
                SetDevice(Transmitter);
                return false;
            }
            if (!Receiver.CheckParameterTable(FrequencyRange))
            {
                SetDevice(Receiver);
                return false;
            }
            if (!FrequencyStep.CheckParamsvsFR(FrequencyRange))
            {
                SetParams(FrequencyStep);
                return false;
            }

            // A transmitter whose name contains "refrad" in any letter case always requires
            // attenuator data, and this branch returns without reaching the "None" test below.
            if (Transmitter.Name.ToLower().Contains("refrad"))
            {
                if (ProtectiveAttenuator == null)
                {
                    Daltalix.Common.Messages.Error(rmLang.GetString("errPafNotSet"));
                    return false;
                }
                if (!sv.CheckMeasurementDataVsFR(ProtectiveAttenuator, FrequencyRange, "errPafNotSet", "errFRvsPaf"))
                {
                    ImportProtectiveAttenuator(ProtectiveAttenuator, new FSettingsSynchronizer(SynchnorizeWithProtectiveAttenuator), new MeasurementImporter(new PAParser()));
                    return false;
                }
                return true;
            }

            // For other transmitters the attenuator is checked only when its custom name is not
            // "None".
            if (ProtectiveAttenuator != null && ProtectiveAttenuator.getCustomName() != "None")
            {
                if (!sv.CheckMeasurementDataVsFR(ProtectiveAttenuator, FrequencyRange, "errPafNotSet", "errFRvsPaf"))
                {
                    ImportProtectiveAttenuator(ProtectiveAttenuator, new FSettingsSynchronizer(SynchnorizeWithProtectiveAttenuator), new MeasurementImporter(new PAParser()));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shows the factors dialog for the plugin. Cancelling (null Settings) gives false.
        /// Accepted data is copied into the plugin only when the synchronizer approves it, and then
        /// the UI is notified. CheckSettings ignores the returned value.
        /// </summary>
        private bool ImportProtectiveAttenuator(GenericPlugin plugin, FSettingsSynchronizer paImportedSettingsSynchronizer, MeasurementImporter miPAParser)
        {
            if (null == plugin)
                return true;

            GenericPlugin c;
            frmFactors f = new frmFactors(new FFSholder(plugin, miPAParser, paImportedSettingsSynchronizer));
            f.ShowDialog();
            if (null == f.Settings)
                return false;
            c = (GenericPlugin)f.Settings;
            // With no synchronizer the dialog result is accepted but never copied into the plugin.
            if (null == paImportedSettingsSynchronizer)
                return true;
            if (paImportedSettingsSynchronizer(c))
            {
                plugin.SetEqualTo(c);
                if (UpdateUINotifier != null)
                    UpdateUINotifier(this);
            }

            return true;
        }

        /// <summary>
        /// Edits a device's parameter table in a dialog and copies the result into
        /// device.Parameters. A null device counts as success, and cancelling gives false.
        /// </summary>
        private static bool SetDevice(DeviceSettings device)
        {
            if (device == null)
                return true;
            frmParameterFile f = new frmParameterFile(device);
            f.ShowDialog();
            if (f.Settings == null)
                return false;
            device.Parameters.SetEqualTo(f.Settings);
            return true;
        }

        /// <summary>
        /// Works like SetDevice but copies the dialog result straight into the Params object.
        /// </summary>
        private static bool SetParams(Params parameters)
        {
            if (parameters == null)
                return true;
            frmParameterFile f = new frmParameterFile(parameters);
            f.ShowDialog();
            if (f.Settings == null)
                return false;
            parameters.SetEqualTo(f.Settings);
            return true;
        }

        /// <summary>
        /// Ignores the imported plugin and always approves it, so ImportProtectiveAttenuator always
        /// copies accepted data.
        /// </summary>
        public bool SynchnorizeWithProtectiveAttenuator(GenericPlugin paPlugin)
        {
            if (UpdateUINotifier != null)
                UpdateUINotifier(this);
            return true;
        }

        /// <summary>
        /// Copies references, so both instances then share the same part objects and later edits
        /// show in both. The lock flag is not copied, and a null source leaves this instance
        /// unchanged.
        /// </summary>
        public void SetEqualTo(MeasurementSettings source)
        {
            if (source == null)
                return;
            mFrequencyRange = source.mFrequencyRange;
            mFrequencyStep = source.mFrequencyStep;
            mTransmitter = source.mTransmitter;
            mReceiver = source.mReceiver;
            mProtectiveAttenuator = source.mProtectiveAttenuator;
        }

        /// <summary>
        /// Each non-null part is cloned on its own. A null part stays null, so the copy's getters
        /// will create factory defaults for it. The lock flag and event subscribers are not carried
        /// over.
        /// </summary>
        public object Clone()
        {
            MeasurementSettings ms = new MeasurementSettings();

            if (mFrequencyRange != null)
                ms.mFrequencyRange = (System.Xml.XmlElement)mFrequencyRange.Clone();
            else
                ms.mFrequencyRange = null;
            if (mFrequencyStep != null)
                ms.mFrequencyStep = (Params)mFrequencyStep.Clone();
            else
                ms.mFrequencyStep = null;
            if (mTransmitter != null)
                ms.mTransmitter = (DeviceSettings)mTransmitter.Clone();
            else
                ms.mTransmitter = null;
            if (mReceiver != null)
                ms.mReceiver = (DeviceSettings)mReceiver.Clone();
            else
                ms.mReceiver = null;
            if (mProtectiveAttenuator != null)
                ms.mProtectiveAttenuator = (GenericPlugin)mProtectiveAttenuator.Clone();
            else
                ms.mProtectiveAttenuator = null;

            return ms;
        }
        /// <summary>
        /// Goes through the properties rather than the fields, so any unset part is created from
        /// factory defaults before it is locked.
        /// </summary>
        public void LockFields(bool value)
        {
            mLocked = value;
            // The frequency range is XML, so its lock is written as an attribute through the
            // wrapper.
            new SettingsGroupWrapper(FrequencyRange).SetLockedAttribute(value);
            ProtectiveAttenuator.Settings.Locked = value;
            FrequencyStep.Locked = value;
            Transmitter.Locked = value;
            Receiver.Locked = value;
        }
    }
}
