/*
 * Holds the settings for a VSWR measurement: a height group, a frequency step and a frequency
 * range, each built from SettingsFactory on first read if unset. CheckSettings validates the range
 * and then the step before a measurement, and opens a parameter-file dialog when the step does not
 * fit the range. Locking is passed on to the range group and the step. UpdateUINotifier is raised
 * after a lock change and after synchronization so listeners can refresh.
 */
using System;
using System.Xml;
using Daltalix.Measurement;
using Daltalix.Measurement.Settings;
using System.Windows.Forms;
using Daltalix.Measurement.Gui;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses
{
    public class VSWRMeasurementSettings
    {
        private XmlElement height = null;
        public XmlElement Height
        {
            set
            {
                height = value;
            }
            get
            {
                // The default height group is built on first read and its "Height" parameter is
                // set to "2m"; assigning null makes the next read rebuild this default.
                if (height == null)
                {
                    SettingsFactory factory = new SettingsFactory();
                    height = factory.getHeightSettings();
                    ((SettingsParameterWrapper)new SettingsGroupWrapper(height).GetParameter("Height")).Value = "2m";
                }
                return height;
            }
        }

        private Params frequency_step;
        public Params FrequencyStep
        {
            set { frequency_step = value; }
            get
            {
                // Built only when read while unset, so CheckSettings and LockFields can use it
                // without a prior assignment.
                if (frequency_step == null)
                {
                    SettingsFactory factory = new SettingsFactory();
                    frequency_step = factory.getFrequencyStepSettings();
                }
                return frequency_step;
            }            
        }

        private XmlElement frequency_range;        
        public XmlElement FrequencyRange
        {
            set { frequency_range = value; }
            get
            {
                if (frequency_range == null)
                {
                    SettingsFactory factory = new SettingsFactory();
                    frequency_range = factory.getFrequencyRangeSettings();
                }
                return frequency_range;
            }
        }

        private bool locked;
        public bool Locked
        {
            get
            {
                return locked;
            }
            // Nothing is stored here directly: LockFields writes the locked field.
            set
            {
                LockFields(value);
                if (UpdateUINotifier != null)
                {
                    this.UpdateUINotifier(this);
                }
            }
        }
        
        public event UpdateUIEventHandler UpdateUINotifier;
        
        /// <summary>
        /// cheking settings before measurement
        /// </summary>
        /// <returns>true - continue measurement, false - not</returns>
        public bool CheckSettings()
        {
            // The range is checked first, and an invalid range returns false without looking at
            // the step.
            if (!(new SettingsValidator()).CheckFR(FrequencyRange))
            {
                return false;
            }
            if (!FrequencyStep.CheckParamsvsFR(FrequencyRange))
            {
                // The dialog may replace the step, but false is still returned, so the caller has
                // to run CheckSettings again to continue.
                ParamsSetFile(FrequencyStep);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when settings is null or when the dialog yields settings, which are copied
        /// into the passed Params in place. Returns false when the dialog closes without settings.
        /// </summary>
        private static bool ParamsSetFile(object settings)
        {
            object sett = settings;
            if (sett != null)
            {
                frmParameterFile pform = new frmParameterFile((Params)sett);
                pform.ShowDialog();
                if (pform.Settings != null)
                {
                    ((Params)sett).SetEqualTo(pform.Settings);
                    return true;
                }
                else
                {
                    return false;
                }
            }   
            return true;         
        }

        /// <summary>
        /// paPlugin is not read: the method only notifies listeners and returns true.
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
        /// References are shared, not copied, and locked is left as it was. A null source changes
        /// nothing.
        /// </summary>
        public void SetEqualTo(VSWRMeasurementSettings source)
        {
            if (source != null)
            {
                height = source.height;
                frequency_step = source.frequency_step;
                frequency_range = source.frequency_range;
            }
        }


        /// <summary>
        /// Fields that are null stay null in the copy, so the copy builds its own defaults when
        /// they are first read.
        /// </summary>
        public Object Clone()
        {
            VSWRMeasurementSettings tmp = new VSWRMeasurementSettings();
            if (height != null)
            {
                tmp.height = (XmlElement)height.Clone();
            }
            if (frequency_step != null)
            {
                tmp.frequency_step = (Params)frequency_step.Clone();
            }
            if (frequency_range != null)
            {
                tmp.frequency_range = (XmlElement)frequency_range.Clone();
            }
            return tmp;
        }


        /// <summary>
        /// Reading FrequencyRange and FrequencyStep here creates their defaults if they were unset.
        /// </summary>
        public void LockFields(bool value)
        {
            locked = value;
            new SettingsGroupWrapper(FrequencyRange).SetLockedAttribute(value);
            FrequencyStep.Locked = value;
        }

        
    }

}
