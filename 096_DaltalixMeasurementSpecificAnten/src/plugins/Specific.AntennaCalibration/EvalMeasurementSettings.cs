/*
 * Holds one set of AF measurement settings plus a dictionary of further AF settings keyed by
 * evaluation ID, each entry being a clone of this object taken when addNewSettings first sees that
 * ID. SwitchEvalSettings copies a stored entry back into this object with SetEqualTo and remembers
 * the position. This object's own fields therefore act as the currently selected entry. An entry
 * must be added before a switch to its position can have any effect.
 */
using Daltalix.Measurement.Settings;
using System.Xml;
using Daltalix.Common;

namespace Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses
{
    public class EvalMeasurementSettings : AFMeasurementSettings
    {
        public EvalMeasurementSettings() : base(true)
        {
            // Starts empty. addNewSettings and SwitchEvalSettings call ContainsKey on this field,
            // so assigning null through SettingsList makes them throw.
            settingsList = new SerializableDictionary<string, AFMeasurementSettings>();
        }

        public override XmlElement MeasurementDistance
        {
            set
            {
                measurementDistance = value;

            }
            get
            {
                // Built lazily on first read, with Distance set to 1000 through the wrapper.
                // Assigning null through the setter makes the next read build the default again.
                if (measurementDistance == null)
                {
                    Daltalix.Measurement.Settings.SettingsFactory sf = new Daltalix.Measurement.Settings.SettingsFactory();
                    measurementDistance = sf.getMeasurementDistanceSettings();
                    MeasurementDistanceWrapper md = new MeasurementDistanceWrapper(measurementDistance);
                    md.Distance = 1000;
                }
                return measurementDistance;
            }
        }
        /// <summary>
        /// Настройки измерячемых элементов.
        /// </summary>
        private SerializableDictionary<string, AFMeasurementSettings> settingsList;

        /// <summary>
        /// Настройки измерячемых элементов.
        /// </summary>
        public SerializableDictionary<string, AFMeasurementSettings> SettingsList
        {
            get
            {
                return settingsList;
            }
            set 
            { 
                settingsList = value; 
            }
        }

        public void addNewSettings(string positionID)
        {
            // Several position IDs can map to one evaluation ID. Only the first call creates the
            // entry, and later calls leave it untouched.
            string id = Constants.GetEvaluationIDFromPosID(positionID);

            if (settingsList.ContainsKey(id))
                return;

            // The clone is a snapshot of this object's current fields, and FrequencyStep is then
            // assigned explicitly onto it.
            AFMeasurementSettings settings = (AFMeasurementSettings)this.Clone();
            settings.FrequencyStep = FrequencyStep;
            settingsList.Add(id, settings);
        }


        private string currentPosId;

        public void SwitchEvalSettings(string positionID)
        {
            // Positions of any other measurement type are ignored, leaving both the fields and
            // CurrentPositionId unchanged.
            if (Constants.GetMeasurementTypeFromPosID(positionID) != MEASUREMENT_TYPE.EVAL)
                return;

            string id = Constants.GetEvaluationIDFromPosID(positionID);

            // An ID that was never added also changes nothing, so CurrentPositionId still names
            // the previous position.
            if (settingsList.ContainsKey(id))
            {
                this.SetEqualTo(settingsList[id]);
                currentPosId = positionID;
            }
        }

        public string CurrentPositionId
        {
            get
            {
                return currentPosId;
            }
        }

    }
}
