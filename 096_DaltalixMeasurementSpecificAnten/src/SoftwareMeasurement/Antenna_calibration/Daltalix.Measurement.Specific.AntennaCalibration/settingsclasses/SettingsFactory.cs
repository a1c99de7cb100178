/*
 * Builds the XML settings elements for antenna calibration measurements. A few are parsed here
 * from inline XML templates, and the rest are passed through to a general settings factory held in
 * a field. Antenna elements start as an empty Type/Model/SN/Polarization/Impedance template. They
 * are then filled from an antenna definitions wrapper, which supplies the type and model choices
 * and, for the chosen antenna, the polarization and impedance. Each local template is parsed into
 * its own new XmlDocument, and the root element is returned.
 */
using System;
using System.Collections.Generic;
using Daltalix.Measurement.Specific.AntennaCalibration.antennas;
using Daltalix.Measurement.Settings;
using System.Xml;
using Daltalix.Measurement.Settings.settingswrappers;

namespace Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses
{
    public class SettingsFactory
    {
        /// <summary>
        /// General factory created once in the constructor; every pass-through method below uses
        /// this same instance.
        /// </summary>
        private readonly Daltalix.Measurement.Settings.SettingsFactory settingsFactory;
        public static readonly string GENERIC_ANTENNA_MODEL_NAME = "-";

        public SettingsFactory()
        {
            this.settingsFactory = new Daltalix.Measurement.Settings.SettingsFactory();
        }

        #region MeasurementConfiguration

        /// <summary>
        /// Procedure and TestSite are marked critical and locked and start with "-". The template's
        /// leading whitespace is not kept as a node, because XmlDocument drops insignificant
        /// whitespace by default. So FirstChild is the root element and the cast holds.
        /// </summary>
        public XmlElement getMeasurementConfigurationSettings()
        {
            string xml = @"
                    <MeasurementConfiguration>
                        <Procedure critical='true' locked='true'>                                        
                            <Value>-</Value>
                        </Procedure>
                        <TestSite critical='true' locked='true'>                                        
                            <Value>-</Value>
                        </TestSite>
                    </MeasurementConfiguration>";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            return (XmlElement) doc.FirstChild;
        }

        #endregion

        #region Antenna configuration

        public XmlElement getPolarizationSettings()
        {
            return this.settingsFactory.getPolarizationSettings();
        }

        /// <summary>
        /// The inner Height declares type System.Double and unit m, yet its default text is "1 m",
        /// with the unit written into the value.
        /// </summary>
        public XmlElement getHeightSettings()
        {
            string xml = @"
                    <Height>
                        <Height unit='m' type='System.Double'>
                            <Value>1 m</Value>
                        </Height>
                    </Height>";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            return (XmlElement)doc.FirstChild;
        }

        public XmlElement getTransmittAntennaHeightSettings()
        {
            return this.settingsFactory.getTransmittAntennaHeightSettings();
        }

        public XmlElement getReceiveAntennaHeightSettings()
        {
            return this.settingsFactory.getReceiveAntennaHeightSettings();
        }

        /// <summary>
        /// Fills an antenna template in place through its wrapper. It does nothing if xml or
        /// antennas is null, or if no antenna types are defined. A null type or model falls back to
        /// the first entry of its list. The serial number is written only when the type has at
        /// least one model and sn is not null.
        /// </summary>
        public static void FillAntennaSettings(string antennaType, string antennaModel, string sn, XmlElement xml, AntcalDefinitionsWrapper antennas)
        {
            if (xml == null || antennas==null)
                return;

            AntennaSettingsWrapper settings = null;
            List<string> impedances = null;
            List<string> models = null;
            Antenna antenna = null;

            settings = new AntennaSettingsWrapper(xml);

            if (antennas.AntennaTypes.Count <= 0)
                return;

            if (antennaType == null)
            {
                antennaType = antennas.AntennaTypes[0];
            }

            settings.TypeParameter.Values = antennas.AntennaTypes;
            settings.TypeParameter.Value = antennaType;

            // The model choices depend on the chosen type, so the type must be set before this
            // lookup.
            models = antennas.AntennaModels(antennaType);
            settings.ModelParameter.Values = models;

            if (models.Count > 0)
            {
                if (antennaModel == null)
                {
                    antennaModel = models[0];
                }

                settings.ModelParameter.Value = antennaModel;

                if (sn != null)
                {
                    settings.SnParameter.Value = sn;
                }
            }

            // If the type has no models and no model was given, the lookup runs with a null model.
            // When no antenna is found, Polarization and Impedance keep their template values.
            antenna = (Antenna)antennas.GetAntenna(antennaType, antennaModel);

            if (antenna == null)
                return;

            settings.Polarization.Value = antenna.Polarization;

            // Three impedance cases. With "-", the antenna offers the shared impedance list and
            // defaults to its first entry. With null, the choices are cleared and the value is set
            // empty. Any other value, for example "X", becomes the only choice, so Values is [X]
            // and Value is X.
            if (antenna.Impedance == "-")
            {
                impedances = ((AntennaImpedance)antennas.AntennaImpedance).Impedances;
                settings.ImpedanceParameter.Values = impedances;

                if (impedances.Count > 0)
                {
                    settings.ImpedanceParameter.Value = impedances[0];
                }
            }
            else if (antenna.Impedance == null)
            {
                settings.ImpedanceParameter.Values = null;
                settings.ImpedanceParameter.Value = "";
            }
            else
            {
                impedances = new List<string>();
                impedances.Add(antenna.Impedance);
                settings.ImpedanceParameter.Values = impedances;
                settings.ImpedanceParameter.Value = antenna.Impedance;
            }
        }

        /// <summary>
        /// A1, A2 and A3 differ only in the root element name of the antenna template.
        /// </summary>
        public XmlElement getA1Settings(AntcalDefinitionsWrapper antennas)
        {
            return getAntennaSettings(antennas, "A1");
        }

        public XmlElement getA2Settings(AntcalDefinitionsWrapper antennas)
        {
            return getAntennaSettings(antennas, "A2");
        }

        public XmlElement getA3Settings(AntcalDefinitionsWrapper antennas)
        {
            return getAntennaSettings(antennas, "A3");
        }

        /// <summary>
        /// Returns a new template filled with defaults, meaning the first type and the first model
        /// of that type.
        /// </summary>
        public XmlElement getAntennaSettings(AntcalDefinitionsWrapper antennas, string settingsName)
        {
            XmlElement xml = getAntennaSettings(settingsName);
            FillAntennaSettings(null, null, null, xml, antennas);
            return xml;
        }

        /// <summary>
        /// antennaName is spliced directly into the opening and closing tags, so it must be a valid
        /// XML name or LoadXml throws. In the template, Type and Impedance only accept listed
        /// values (customval false), while Model also allows custom entries.
        /// </summary>
        public XmlElement getAntennaSettings(string antennaName)
        {
            string xml = @"<" + antennaName + @">
                        <Type critical='false'>
                            <Values customval='false'>                                                                
                            </Values>               
                            <Value></Value>
                        </Type>
                        <Model critical='false'>
                            <Values customval='true'>                                
                            </Values>               
                            <Value></Value>
                        </Model>
                        <SN>                                  
                            <Value></Value>
                        </SN>
                        <Polarization critical='true' locked='true'>                                       
                            <Value></Value>
                        </Polarization>
                        <Impedance>
                            <Values customval='false'>                                
                            </Values>               
                            <Value></Value>
                        </Impedance>
                    </" + antennaName + @">";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            return (XmlElement) doc.FirstChild;
        }

        #endregion

        #region FrequencyConfiguration

        /// <summary>
        /// The remaining members pass straight through to the general factory and add no logic of
        /// their own.
        /// </summary>
        public XmlElement getMeasurementDistanceSettings()
        {
            return this.settingsFactory.getMeasurementDistanceSettings();
        }

        public Params getFrequencyStepSettings()
        {
            return this.settingsFactory.getFrequencyStepSettings();
        }

        public Params getFrequencyStepSettings(List<ValuesPair> list)
        {
            return this.settingsFactory.getFrequencyStepSettings(list);
        }

        #endregion

        #region Receiver

        public XmlElement getReceiveAntennaSettings()
        {
            return this.settingsFactory.getReceiveAntennaSettings();
        }

        public XmlElement getFrequencyRangeSettings()
        {
            return this.settingsFactory.getFrequencyRangeSettings();
        }

        /// <summary>
        /// Dummy device settings come unchanged from the general factory.
        /// </summary>
        public DeviceSettings getDummyTransmitterSettings()
        {
            return this.settingsFactory.getDummyTransmitterSettings();
        }

        public DeviceSettings getDummyReceiverSettings()
        {
            return this.settingsFactory.getDummyReceiverSettings();
        }

        public DeviceSettings getDummyMastSettings()
        {
            return this.settingsFactory.getDummyMastSettings();
        }
        #endregion
    }
}
