/*
 * Supplies default settings for the cable-loss plugin, mostly by forwarding each call to one
 * general Daltalix.Measurement.Settings.SettingsFactory created in the constructor. Two methods
 * instead parse plugin-specific XML: the scan standard choice and the transmit antenna heights.
 * Each such call parses a new XmlDocument, so callers get an independent element that must be
 * imported with ImportNode before it is appended to another document.
 */
using System;
using System.Collections.Generic;
using Daltalix.Measurement.Settings;
using System.Xml;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.CableLoss
{
    public class SettingsFactory
    {
        /// <summary>
        /// Fully qualified because this class shares the name SettingsFactory; one instance is
        /// reused by every forwarding method.
        /// </summary>
        private readonly Daltalix.Measurement.Settings.SettingsFactory factory;

        public SettingsFactory()
        { 
            factory = new Daltalix.Measurement.Settings.SettingsFactory();
        }

        public XmlElement getScanNormSettings()
        {
            // Values lists the three selectable standards and Value preselects the first of them.
            string settings = @"
                    <Scan>
                        <Standard editable='True'>
                            <Values>            
                                <Val>CISPR 16-1-4 ed.2-2007 (Site Reference)</Val>
                                <Val>CISPR 16-1-4 ed.2-2007 (NSA method)</Val>
                                <Val>ARC Transmission Loss Method</Val>                                
                            </Values>
                            <Value>CISPR 16-1-4 ed.2-2007 (Site Reference)</Value>
                        </Standard>                        
                    </Scan>
                    ";
            XmlDocument init = new XmlDocument();
            // Leading whitespace in the verbatim string is dropped because PreserveWhitespace is
            // false by default, which keeps FirstChild the Scan element for the cast below.
            init.LoadXml(settings);
            return (XmlElement)init.FirstChild;
        }
        
        public GenericPlugin getTransmitAntennaFactorSettings()
        {
            return factory.getTransmitAntennaFactorSettings();
        }

        public GenericPlugin getReceiveAntennaFactorSettings()
        {
            return factory.getReceiveAntennaFactorSettings();
        }

        public GenericPlugin getProtectiveAttenuatorSettings()
        {
            return factory.getProtectiveAttenuatorSettings();
        }
        
        public Params getFrequencyStepSettings()
        {
            return factory.getFrequencyStepSettings();
        }

        /// <summary>
        /// Overload that passes a caller-supplied list of ValuesPair through to the general
        /// factory.
        /// </summary>
        public Params getFrequencyStepSettings(List<ValuesPair> list)
        {
            return factory.getFrequencyStepSettings(list);
        }

        public Params getLimitParams()
        {
            return factory.getLimitParams();
        }

        public XmlElement getTransmittAntennaSettings()
        {
            // Three antenna heights, 100, 150 and 200 cm; each is declared as System.Double in
            // unit cm while its Value text carries the " cm" suffix.
            string settings = @"
                    <TransmitAntenna>
                        <Bottom unit='cm' type='System.Double' editable='True'>
                            <Value>100 cm</Value>
                        </Bottom>
                        <Middle unit='cm' type='System.Double' editable='True'>
                            <Value>150 cm</Value>
                        </Middle>
                        <Top unit='cm' type='System.Double' editable='True'>
                            <Value>200 cm</Value>
                        </Top>                        
                    </TransmitAntenna>
                    ";
            XmlDocument init = new XmlDocument();
            init.LoadXml(settings);
            // Same whitespace handling as getScanNormSettings, so FirstChild is the
            // TransmitAntenna element.
            return (XmlElement)init.FirstChild;
        }

        public XmlElement getFrequencyRangeSettings()
        {
            return factory.getFrequencyRangeSettings();
        }

        public XmlElement getMeasurementDistanceSettings()
        {
            return factory.getMeasurementDistanceSettings();
        }

        public DeviceSettings getDummyTransmitterSettings()
        {
            return factory.getDummyTransmitterSettings();
        }

        public DeviceSettings getDummyReceiverSettings()
        {
            return factory.getDummyReceiverSettings();
        }         
    }
}
