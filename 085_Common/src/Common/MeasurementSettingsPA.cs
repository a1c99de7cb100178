/*
 * Extends the base settings with a protective attenuator plugin and checks it against the
 * frequency range. The attenuator is required when the transmitter name contains "refrad" in any
 * letter case. Otherwise it is checked only when its custom name is something other than "None". A
 * failed check opens the factors dialog, with SynchnorizeWithProtectiveAttenuator as the handler
 * that decides whether the edited data is applied.
 */
using System.Windows.Forms;

using Daltalix.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Base
{
    public class MeasurementSettingsPA : MeasurementSettingsBase
    {
        // Members 
        private GenericPlugin protectiveAttenuator;

        public override bool CheckSettings()
        {
            if (!base.CheckSettings())
                return false;
            
            SettingsValidator validator = new SettingsValidator();

            // Lower-casing the name first makes Refrad, REFRAD and similar variants take this
            // branch as well.
            if (Transmitter.Name.ToLower().Contains("refrad"))
            {
                // check  PAF present
                if (ProtectiveAttenuator == null) 
                {
                    Messages.Error(resourceManager.GetString("errPafNotSet"));
                    return false;
                }
                else
                {// check PAF vs FR
                    if (!validator.CheckMeasurementDataVsFR(ProtectiveAttenuator, FrequencyRange, "errPafNotSet", "errFRvsPaf"))
                    {
                        OpenFactorsFileDialog(ProtectiveAttenuator,
                                              SynchnorizeWithProtectiveAttenuator,
                                              new MeasurementImporter(new PAParser()));
                        return false;
                    }
                }
            }
            else
            {
                // if a PAF other than none is set, it should match 
                if (ProtectiveAttenuator != null)
                {
                    // Exactly "None" means no attenuator is in use; the comparison is
                    // case-sensitive.
                    if (ProtectiveAttenuator.getCustomName() != "None")
                    {
                        if (!validator.CheckMeasurementDataVsFR(ProtectiveAttenuator, FrequencyRange, "errPafNotSet", "errFRvsPaf"))
                        {
                            OpenFactorsFileDialog(ProtectiveAttenuator,
                                                  SynchnorizeWithProtectiveAttenuator,
                                                  new MeasurementImporter(new PAParser()));
                            return false;
                        }
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Returns true when there is no plugin, or when the dialog yields Settings, even if the
        /// handler is null or rejects them. In those cases nothing is copied. Only a handler
        /// returning true leads to the copy into the existing plugin and a UI refresh.
        /// </summary>
        protected bool OpenFactorsFileDialog(GenericPlugin measurement, FSettingsSynchronizer handler, MeasurementImporter parser)
        {
            if (measurement == null)
                return true; // none is used 

            frmFactors dlg = new frmFactors(new FFSholder(measurement, parser, handler));
            dlg.ShowDialog();
            if (dlg.Settings != null)
            {
                if (handler != null && handler(dlg.Settings))
                {
                    measurement.SetEqualTo(dlg.Settings);
                    NotifyUIUpdate();
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Ignores its argument and always accepts. Because OpenFactorsFileDialog notifies again
        /// after copying, subscribers hear once before the copy and once after it.
        /// </summary>
        public bool SynchnorizeWithProtectiveAttenuator(GenericPlugin paPlugin)
        {
            NotifyUIUpdate(); 
            return true;
        }

        public GenericPlugin ProtectiveAttenuator
        {
            get
            {
                if (protectiveAttenuator == null)
                {
                    SettingsFactory factory = new SettingsFactory();
                    protectiveAttenuator = factory.getProtectiveAttenuatorSettings();
                }
                return protectiveAttenuator;
            }
            set { protectiveAttenuator = value; }
        }

        public void SetEqualTo(MeasurementSettingsPA source)
        {
            if (source != null)
            {
                base.SetEqualTo(source);
                this.protectiveAttenuator = source.protectiveAttenuator;
            }
        }

        /// <summary>
        /// base.Clone here is the MeasurementSettingsBase version. The cast selects the base
        /// SetEqualTo overload, which takes those fresh copies over by reference.
        /// </summary>
        public new object Clone()
        {
            var result = new MeasurementSettingsPA();
            ((MeasurementSettingsBase)result).SetEqualTo((MeasurementSettingsBase)base.Clone());
            result.protectiveAttenuator = (this.protectiveAttenuator == null) ? null : (GenericPlugin)this.protectiveAttenuator.Clone();
            return result;
        }

        public override void LockFields(bool value)
        {
            base.LockFields(value);
            ProtectiveAttenuator.Settings.Locked = value;
        }
    }
}
