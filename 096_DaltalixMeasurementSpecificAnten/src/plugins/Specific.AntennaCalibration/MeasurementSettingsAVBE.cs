/*
 * Extends the AV settings with balun and evaluation sub-settings, both created on first access.
 * The frequency step is pushed into both sub-objects whenever it is set or either sub-object is
 * replaced. updateActiveMeasuremntType points frequencyRange at the range of whichever of the two
 * matches the active type. Clone builds an independent deep copy, including every per-position
 * evaluation entry. SetEqualTo instead shares the source's sub-objects by reference.
 */
using System.Xml;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses
{
    public class MeasurementSettingsAVBE : MeasurementSettingsAV
    {
        private BalunMeasurementSettings balunMeasurementSettings = null;
        /// <summary>
        /// Структура настроек для измерения прототипов ODI.
        /// </summary>
        private EvalMeasurementSettings evalMeasurementSettings = null;

        
        /// <summary>
        /// Both the base checks and the evaluation checks must pass. The balun settings are not
        /// checked here.
        /// </summary>
        public override bool CheckSettings()
        {
            if (!base.CheckSettings())
                return false;

            if (!EvalMeasurementSettings.CheckSettings())
                return false;

            return true;
        }

        /// <summary>
        /// Структура настроек для измерения коэффициента симметрии.
        /// </summary>
        public BalunMeasurementSettings BalunMeasurementSettings
        {
            get 
            {
                if (balunMeasurementSettings == null)
                {
                    balunMeasurementSettings = new BalunMeasurementSettings();
                }
                return balunMeasurementSettings;
            }
            set 
            { 
                balunMeasurementSettings = value;
                // Goes through the getter, so assigning null leaves a fresh default object that
                // still receives the current step.
                BalunMeasurementSettings.FrequencyStep = FrequencyStep;
                // Re-runs the selection with the current type, so frequencyRange refers to the
                // newly assigned object's range when BALUN or EVAL is active.
                updateActiveMeasuremntType(activeMeasurementType);
            }
        }

        public EvalMeasurementSettings EvalMeasurementSettings
        {
            get
            {
                if (evalMeasurementSettings == null)
                    evalMeasurementSettings = new EvalMeasurementSettings();
                return evalMeasurementSettings;
            }
            set
            {
                evalMeasurementSettings = value;
                EvalMeasurementSettings.FrequencyStep = FrequencyStep;
                updateActiveMeasuremntType(activeMeasurementType);
            }
        }

        public override Params FrequencyStep
        {
            get { return base.FrequencyStep; }
            set
            {
                // The base value is stored first and then propagated, so both sub-objects always
                // read the same step. Reading them here creates them if they are still null.
                base.FrequencyStep = value;
                BalunMeasurementSettings.FrequencyStep = FrequencyStep;
                EvalMeasurementSettings.FrequencyStep = FrequencyStep;
            }
        }

        public string ActivePositionID
        {
            get
            {
                return activePositionID;
            }
            set
            {
                activePositionID = value;
                // The switch runs before the type update, so for an EVAL position frequencyRange
                // is read from the settings just switched in.
                EvalMeasurementSettings.SwitchEvalSettings(activePositionID);
                MEASUREMENT_TYPE type = Constants.GetMeasurementTypeFromPosID(activePositionID);
                updateActiveMeasuremntType(type);
            }
        }

        protected void updateActiveMeasuremntType(MEASUREMENT_TYPE type)
        {
            base.updateActiveMeasuremntType(type);
            // Reads activeMeasurementType after the base call rather than the argument. BALUN and
            // EVAL replace frequencyRange, and every other type keeps what the base call chose.
            switch (activeMeasurementType)
            {
                case MEASUREMENT_TYPE.BALUN:
                    {
                        frequencyRange = (XmlElement)BalunMeasurementSettings.FrequencyRange;
                        break;
                    }
                case MEASUREMENT_TYPE.EVAL:
                    {
                        frequencyRange = (XmlElement)EvalMeasurementSettings.FrequencyRange;
                        break;
                    }
            }
        }

        public void SetEqualTo(MeasurementSettingsAVBE source)
        {
            if (source != null)
            {
                // Copies references, not values, so later edits through either object affect both.
                // Use Clone for an independent copy. A null source is ignored.
                afMeasurementSettings = source.afMeasurementSettings;
                vswrMeasurementSettings = source.vswrMeasurementSettings;
                balunMeasurementSettings = source.balunMeasurementSettings;
                evalMeasurementSettings = source.evalMeasurementSettings;
                updateActiveMeasuremntType(source.activeMeasurementType);
                transmitter = source.transmitter;
                receiver = source.receiver;
                mast = source.mast;
            }
        }

        public object Clone()
        {
            MeasurementSettingsAVBE ms = new MeasurementSettingsAVBE();
            ms.afMeasurementSettings = (AFMeasurementSettings)afMeasurementSettings.Clone();
            ms.vswrMeasurementSettings = (VSWRMeasurementSettings)vswrMeasurementSettings.Clone();
            // Uses the getter, so a still-null balun object is created with defaults and then
            // cloned.
            ms.balunMeasurementSettings = (BalunMeasurementSettings)BalunMeasurementSettings.Clone();
            ms.EvalMeasurementSettings.SetEqualTo((AFMeasurementSettings)EvalMeasurementSettings.Clone());
            // SetEqualTo only fills in the new object's own fields. This loop then gives it its
            // own clone of each per-position entry; with two stored IDs, for example, the copy
            // gets two new entries that share nothing with the original.
            foreach (string id in EvalMeasurementSettings.SettingsList.Keys)
                ms.EvalMeasurementSettings.SettingsList.Add(id, (AFMeasurementSettings)EvalMeasurementSettings.SettingsList[id].Clone());
            // Runs after the sub-objects are copied, so the copy's frequencyRange points at its
            // own ranges.
            ms.updateActiveMeasuremntType(activeMeasurementType);

            // Devices are cloned only when present, and a null device stays null in the copy.
            if (transmitter != null)
                ms.transmitter = (DeviceSettings)transmitter.Clone();
            else
                ms.transmitter = null;

            if (receiver != null)
                ms.receiver = (DeviceSettings)receiver.Clone();
            else
                ms.receiver = null;

            if (mast != null)
                ms.mast = (DeviceSettings)mast.Clone();
            else
                ms.mast = null;

            return ms;
        }

        public void LockFields(bool value)
        {
            base.LockFields(value);
            // Applies the lock to both sub-objects as well as to the base settings.
            BalunMeasurementSettings.Locked = value;
            EvalMeasurementSettings.Locked = value;
        }

        public override void SetFrequencyRange(double start, string startUnit, double stop, string stopUnit)
        {
            base.SetFrequencyRange(start, startUnit, stop, stopUnit);
            // The balun range is capped at a stop value of 300 in stopUnit, while the evaluation
            // range gets the full span. For example, a stop of 1000 gives the balun start to 300
            // and the evaluation start to 1000. A stop of 200 gives both start to 200.
            if (stop >= 300)
                MeasurementSettingsAV.SetFrequencyRange(start, startUnit, 300, stopUnit, (XmlElement)BalunMeasurementSettings.FrequencyRange);
            else
                MeasurementSettingsAV.SetFrequencyRange(start, startUnit, stop, stopUnit, (XmlElement)BalunMeasurementSettings.FrequencyRange);
            MeasurementSettingsAV.SetFrequencyRange(start, startUnit, stop, stopUnit, (XmlElement)EvalMeasurementSettings.FrequencyRange);
        }
    }
}
