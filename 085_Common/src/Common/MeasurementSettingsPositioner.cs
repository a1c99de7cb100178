/*
 * Adds a positioner device to the base settings, with the factory's none-positioner settings as
 * its default. It extends copying, cloning and locking to the positioner but adds no validation.
 */
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Base
{
    public class MeasurementSettingsPositioner : MeasurementSettingsBase
    {
        // Members 
        private DeviceSettings positioner;

        public DeviceSettings Positioner
        {
            get
            {
                if (positioner == null)
                {
                    SettingsFactory factory = new SettingsFactory();
                    positioner = factory.getNonePositionerSettings();
                }
                return positioner;
            }
            set
            {
                positioner = value;
            }
        }

        public void SetEqualTo(MeasurementSettingsPositioner source)
        {
            if (source != null)
            {
                base.SetEqualTo(source);
                this.positioner = source.positioner;
            }
        }

        /// <summary>
        /// Reached only through a MeasurementSettingsPositioner-typed reference, since it hides the
        /// base method. It takes over the cloned base members and then clones the positioner.
        /// </summary>
        public new object Clone()
        {
            var result = new MeasurementSettingsPositioner();

            ((MeasurementSettingsBase)result).SetEqualTo((MeasurementSettingsBase)base.Clone());

            result.positioner = (this.positioner == null) ? null : (DeviceSettings)this.positioner.Clone();
            return result;
        }

        /// <summary>
        /// Locks the positioner after the base members, first creating its default if it is still
        /// null.
        /// </summary>
        public override void LockFields(bool value)
        {
            base.LockFields(value);
            Positioner.Locked = value;
        }
    }
}
