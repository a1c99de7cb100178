/*
 * Supplies default settings for a measurement plugin. The scan standard choices and the antenna
 * height groups are built here from inline XML literals. Antenna factors, attenuator, frequency
 * step and range, limits, distance and the dummy devices are forwarded to one common factory
 * created in the constructor. Each XML method parses its literal into a fresh XmlDocument and
 * returns the root element, so every call yields a separate tree that a caller can edit without
 * affecting other calls. Numeric values are stored as text with their unit, such as "150 cm", next
 * to unit and type attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    public class SettingsFactory
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every forwarding method in this
        /// class calls the same object.
        /// </summary>
        private readonly Daltalix.Measurement.Settings.SettingsFactory commonFactory;
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsFactory"/> class.
        /// </summary>
        public SettingsFactory()
        {
            commonFactory = new Daltalix.Measurement.Settings.SettingsFactory();
        }

        /// <summary>
        /// Gets the scan norm settings.
        /// </summary>
        /// <returns></returns>
        public XmlElement getScanNormSettings()
        {
            // Values lists the three selectable standards, and Value holds the preselected one,
            // which is the first entry.
            String newSettings = @"
                    <Scan>
                        <Standard editable='True'>
                            <Values>            
                                <Val>CISPR 16-1-4 (Site Reference)</Val>
                                <Val>CISPR 16-1-4 (NSA method)</Val>
                                <Val>ARC Transmission Loss Method</Val>                                
                            </Values>
                            <Value>CISPR 16-1-4 (Site Reference)</Value>
                        </Standard>                        
                    </Scan>
                    ";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(newSettings);
            // LoadXml drops the whitespace before the root because PreserveWhitespace is false by
            // default. The literal has no declaration or comment ahead of the root, so FirstChild
            // is the Scan element. Putting such a node before the root would make this cast throw
            // InvalidCastException.
            return (XmlElement)doc.FirstChild;
        }



     
        /// <summary>
        /// Gets the transmit antenna factor settings.
        /// </summary>
        /// <returns></returns>
        public GenericPlugin getTransmitAntennaFactorSettings()
        {
            // The antenna factor getters return GenericPlugin objects built by the common factory
            // rather than XML.
            return commonFactory.getTransmitAntennaFactorSettings();
        }

        /// <summary>
        /// Gets the receive antenna factor settings.
        /// </summary>
        /// <returns></returns>
        public GenericPlugin getReceiveAntennaFactorSettings()
        {
            return commonFactory.getReceiveAntennaFactorSettings();
        }
               

        

        /// <summary>
        /// Gets the site reference free space factor settings.
        /// </summary>
        /// <returns></returns>
        public GenericPlugin SiteReferenceFreeSpaceFactorSettings()
        {
            // Forwards to the common factory's getSiteReferenceFreeSpaceFactorSettings and returns
            // the same GenericPlugin type as the antenna factor getters.
            return commonFactory.getSiteReferenceFreeSpaceFactorSettings();            
        }

        /// <summary>
        /// Gets the protective attenuator settings.
        /// </summary>
        /// <returns></returns>
        public GenericPlugin getProtectiveAttenuatorSettings()
        {
            return commonFactory.getProtectiveAttenuatorSettings();
        }

        /// <summary>
        /// Gets the frequency step settings.
        /// </summary>
        /// <returns></returns>
        public Params getFrequencyStepSettings()
        {
            return commonFactory.getFrequencyStepSettings();
        }

        
        /// <summary>
        /// Overload that passes the caller's list of value pairs unchanged to the common factory's
        /// matching overload.
        /// </summary>
        public Params getFrequencyStepSettings(List<ValuesPair> list)
        {
            return commonFactory.getFrequencyStepSettings(list); ;
        }

        /// <summary>
        /// Gets the limit params.
        /// </summary>
        /// <returns></returns>
        public Params getLimitParams()
        {
            return commonFactory.getLimitParams();
        }



        /// <summary>
        /// Gets the transmitt antenna settings.
        /// </summary>
        /// <returns></returns>
        public XmlElement getTransmittAntennaSettings()
        {
            // Three fixed heights of 100, 150 and 200 cm. TransmittAntennaWrapper looks up the
            // Bottom, Middle and Top children by these exact names and converts each value with
            // UnitConversion, so the names here must stay in step with it.
            String newSettings = @"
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

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(newSettings);
            // Uses the same root-element extraction as getScanNormSettings, which relies on no
            // node preceding the root.
            return (XmlElement)doc.FirstChild;
        }



        /// <summary>
        /// Returns a single receive antenna height HR with bounds of 100 to 400 cm and a default of
        /// 150 cm. Unlike the ARC variant, it uses Max, Min and a locked attribute rather than
        /// three fixed heights.
        /// </summary>
        public XmlElement getReceiveAntennaCISPRSettings()
        {
            String newSettings = @"
                <ReceiveAntenna>
                    <HR unit='cm' type='System.Double' locked = 'false'>
                        <Max>400cm</Max>
                        <Min>100cm</Min>
                        <Value>150 cm</Value>
                    </HR>                                       
                </ReceiveAntenna>";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(newSettings);
            return (XmlElement)doc.FirstChild;
        }



        /// <summary>
        /// Gets the receive antenna ARC settings.
        /// </summary>
        /// <returns></returns>
        public XmlElement getReceiveAntennaARCSettings()
        {
            // Uses the same Bottom, Middle and Top layout and values as the transmit antenna
            // group, but under a ReceiveAntenna root.
            String newSettings = @"
                <ReceiveAntenna>
                   <Bottom unit='cm' type='System.Double' editable='True'>
                        <Value>100 cm</Value>
                   </Bottom>
                   <Middle unit='cm' type='System.Double' editable='True'>
                        <Value>150 cm</Value>
                   </Middle>
                   <Top unit='cm' type='System.Double' editable='True'>
                        <Value>200 cm</Value>
                   </Top>                                         
                </ReceiveAntenna>";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(newSettings);
            return (XmlElement)doc.FirstChild;
        }

        /// <summary>
        /// Gets the frequency range settings.
        /// </summary>
        /// <returns></returns>
        public XmlElement getFrequencyRangeSettings()
        {           
                // Frequency range and measurement distance come from the common factory as
                // XmlElements, the same return type as the locally built groups.
                return commonFactory.getFrequencyRangeSettings();            
        }

        /// <summary>
        /// Gets the measurement distance settings.
        /// </summary>
        /// <returns></returns>
        public XmlElement getMeasurementDistanceSettings()
        {
            return commonFactory.getMeasurementDistanceSettings();
        }



        /// <summary>
        /// Gets the dummy transmitter settings.
        /// </summary>
        /// <returns></returns>
        public DeviceSettings getDummyTransmitterSettings()
        {
            // The dummy transmitter, receiver and mast getters all forward to the common factory
            // and return DeviceSettings.
            return commonFactory.getDummyTransmitterSettings();
        }

        /// <summary>
        /// Gets the dummy receiver settings.
        /// </summary>
        /// <returns></returns>
        public DeviceSettings getDummyReceiverSettings()
        {
            return commonFactory.getDummyReceiverSettings();
        }

        /// <summary>
        /// Gets the dummy mast settings.
        /// </summary>
        /// <returns></returns>
        public DeviceSettings getDummyMastSettings()
        {
            return commonFactory.getDummyMastSettings();
        }
    }
}
