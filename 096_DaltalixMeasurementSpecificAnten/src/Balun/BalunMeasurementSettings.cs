/*
 * Settings panel for a balun measurement. UpdateUI fills the parameter grid with the frequency,
 * height, distance and auxiliary-antenna settings. When a parameter under the auxiliary antenna
 * element is edited, the antenna's settings are refilled from the antenna definitions. A change of
 * Type refills them from the type alone. A change of Model looks up the matching antenna and
 * refills them with its model and serial number.
 */
using System;
using System.Collections;
using System.Xml;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Settings.settingswrappers;
using Daltalix.Measurement.Specific.AntennaCalibration.antennas;
using Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses;

namespace Daltalix.Measurement.Specific.AntennaCalibration {
    public class pBalunMeasurementSettings : pMeasurementSettings {
        /// <summary>
        /// Routes every grid edit to MeasurementSettings_ParameterEdited, which acts only on
        /// auxiliary-antenna parameters.
        /// </summary>
        public pBalunMeasurementSettings() {
            ParameterEdited += MeasurementSettings_ParameterEdited;
        }

        public BalunMeasurementSettings Settings {
            set {
                balunsettings = value;
                if ( balunsettings != null ) balunsettings.UpdateUINotifier += MeasurementSettings_UpdateUINotifier;
            }
            get {
                // Until a value is set, each read returns a separate new default instance that is
                // not kept.
                return (balunsettings == null) ? new BalunMeasurementSettings() : balunsettings;
            }
        }

        /// <summary>
        /// Обновить интерфейс (вывести информацию об условиях измерений
        /// и о вычисленных  параметрах измерений
        /// </summary>
        public override void UpdateUI() {
            ArrayList list = new ArrayList();
            // Groups are wrapped in SettingsGroupWrapper. FrequencyStep is added to the list as
            // is.
            list.Add(new SettingsGroupWrapper(Settings.FrequencyRange));
            list.Add(Settings.FrequencyStep);
            list.Add(new SettingsGroupWrapper(Settings.Height));
            list.Add(new SettingsGroupWrapper(Settings.MeasurementDistance));
            list.Add(new SettingsGroupWrapper(Settings.AuxiliaryAntennaSettings));

            // Hands the panel's IgnoreFieldsLock flag to the grid together with the new list of
            // rows.
            pParameters.IgnoreFieldsLock = IgnoreFieldsLock;
            pParameters.GridData = list;
        }

        private BalunMeasurementSettings balunsettings;

        private void MeasurementSettings_ParameterEdited(object sender, ParameterChangedEventArgs e) {
            if ( (e == null) || (e.Parameter == null) ) return;
            // Only parameters whose parent element is named AuxiliaryAntenna are handled, and that
            // parent is then treated as an XmlElement.
            if ( e.Parameter.Parent.Name != "AuxiliaryAntenna" ) return;

            AntennaSettingsWrapper antennaSettings = new AntennaSettingsWrapper((XmlElement)e.Parameter.Parent);

            AntcalDefinitionsWrapper definitionsWrapper =
                (AntcalDefinitionsWrapper)Settings.AntennasDefinitions;

            string typeName = (string)antennaSettings.TypeParameter.Value;

            if ( e.Parameter.Name == "Type" ) {
                // A new type has no chosen model yet, so the model and serial number are passed as
                // null.
                settingsclasses.SettingsFactory.FillAntennaSettings(typeName, null, null, (XmlElement)e.Parameter.Parent,
                    definitionsWrapper);
            }

            else if ( e.Parameter.Name == "Model" ) {
                string modelName = (string)antennaSettings.ModelParameter.Value;
                // The antenna is found by the current type and model pair, so its serial number
                // can be written into the settings.
                Antenna antenna = (Antenna)definitionsWrapper.GetAntenna(typeName, modelName);

                settingsclasses.SettingsFactory.FillAntennaSettings(typeName, modelName, antenna.Sn, (XmlElement)e.Parameter.Parent,
                    definitionsWrapper);
            }
        }
    }
}
