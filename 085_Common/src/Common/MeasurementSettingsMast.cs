/*
 * Adds a mast device to the protective-attenuator settings and extends validation, copying,
 * cloning and locking to it. CheckSettings runs the whole inherited chain first. It then checks
 * the mast's parameter table, but only when the HeightScan parameter in the mast description is
 * ParameterFile.
 */
using System.Windows.Forms;

using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Base
{
    public class MeasurementSettingsMast : MeasurementSettingsPA
    {
        // Members 
        private DeviceSettings mast;

        public DeviceSettings Mast
        {
            get
            {
                if (mast == null)
                {
                    SettingsFactory factory = new SettingsFactory();
                    mast = factory.getDummyMastSettings();
                }
                return mast;
            }
            set { mast = value; }
        }

        /// <summary>
        /// A missing HeightScan parameter, or any other value, lets the mast pass. A table mismatch
        /// opens the parameter dialog and returns false.
        /// </summary>
        public override bool CheckSettings()
        {
            if (!base.CheckSettings())
                return false;
            
            SettingsValidator validator = new SettingsValidator();
            SettingsParameterWrapper param = new DeviceDescriptionWrapper(Mast.Description).GetParameter("HeightScan");

            if (param != null)
            {
                if (param.Value.Equals("ParameterFile"))
                {
                    if (!Mast.CheckParameterTable(FrequencyRange))
                    {
                        OpenParameterFileDialog(Mast);
                        return false;
                    }
                }
            }

            return true;
        }

        public void SetEqualTo(MeasurementSettingsMast source)
        {
            if (source != null)
            {
                base.SetEqualTo(source);
                this.mast = source.mast;
            }
        }

        /// <summary>
        /// base.Clone here is MeasurementSettingsPA.Clone, so base and attenuator members arrive as
        /// fresh copies. The cast selects the MeasurementSettingsPA overload of SetEqualTo to take
        /// them over, and then the mast is cloned separately.
        /// </summary>
        public new object Clone()
        {
            var result = new MeasurementSettingsMast();

            ((MeasurementSettingsPA)result).SetEqualTo((MeasurementSettingsPA)base.Clone());

            result.mast = (this.mast == null) ? null : (DeviceSettings)this.mast.Clone();
            return result;
        }

        public override void LockFields(bool value)
        {
            base.LockFields(value);
            Mast.Locked = value;
        }
    }
}
