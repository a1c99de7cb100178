/*
 * Defines a receiver driver class whose only code is a parameterless constructor that sets two
 * inherited fields: a display name and an XML device description string. All other behaviour comes
 * from the base spectrum-analyzer class, which this class extends without overriding anything. The
 * description is built from string literals each time an instance is constructed, so every new
 * instance starts with identical text until something else reassigns the field. To change defaults
 * or choice lists, edit the literal here. The markup must stay well formed, because most elements
 * span several concatenated pieces and one dropped closing tag breaks the whole string.
 */
using System;

namespace Daltalix.Hardware.Drivers.Receiver.EXA_Spectrum_Analyzer_Keysight
{
    /// <summary>
    /// Subclass of the base analyzer that adds no members of its own; its only difference, as
    /// shown, is the pair of values assigned in its constructor. Code holding a base-class
    /// reference gets base behaviour throughout, except wherever the base reads the name or
    /// description fields. Element names inside the description only take effect where other code
    /// looks them up, since nothing in this class reads them.
    /// </summary>
    public class EXA_Spectrum_Analyzer_Keysight : EXA_Spectrum_Analyzer.EXA_Spectrum_Analyzer
    {
        /// <summary>
        /// Constructor: Initializes the Agilent N90xx Spectrum Analyzer
        /// </summary>
        public EXA_Spectrum_Analyzer_Keysight()
        {
            // Base constructors run before this body in C#, so this literal replaces any name the
            // base constructor may have assigned to the same inherited field. It is fixed text and
            // does not follow the Model value chosen in the description below.
            this.name = "Agilent N90xx Spectrum Analyzer Keysight";
            // Parameters holds the settable measurement options and DeviceInfo the instrument
            // facts, each DeviceInfo entry carrying an editable flag. Within an element, Val
            // entries list the offered choices and Value gives the default. Every default that has
            // a list appears in it, and each numeric default lies between its Min and Max. The
            // unit attribute names a scale while each literal carries its own suffix, so the Rbw
            // default 10kHz against unit MHz equals 0.01 MHz. Lists marked customval='true'
            // declare that other entries are allowed, and Auto or ParameterFile sit beside
            // numbers, so those lists are not purely numeric.
            this.deviceDescription = "<Devicedescription>\r\n" +
                                      "<Parameters>\r\n" +
                                        "<IEC>\r\n" +
                                         "<Values customval='true'>\r\n" +
                                            "<Val>1</Val>\r\n" +
                                            "<Val>2</Val>\r\n" +
                                            "<Val>3</Val>\r\n" +
                                            "<Val>4</Val>\r\n" +
                                            "<Val>5</Val>\r\n" +
                                            "<Val>6</Val>\r\n" +
                                            "<Val>7</Val>\r\n" +
                                            "<Val>8</Val>\r\n" +
                                            "<Val>9</Val>\r\n" +
                                            "<Val>10</Val> " +
                                            "<Val>TCPIP0::169.254.237.236::inst0::INSTR</Val>" +
                                          "</Values>\r\n" +
                                          "<Value>7</Value>\r\n" +
                                        "</IEC>\r\n" +
                                        "<ForceInit type='System.Boolean'>\r\n" +
                                          "<Value>False</Value>\r\n" +
                                        "</ForceInit>\r\n" +
                                        "<FrequencyMode>\r\n" +
                                          "<Values>\r\n" +
                                            "<Val>Single</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>Single</Value>\r\n" +
                                        "</FrequencyMode>\r\n" +
                                        "<Rbw unit='MHz' type='System.Double'>\r\n" +
                                          "<Min>1Hz</Min>\r\n" +
                                          "<Max>8MHz</Max>\r\n" +
                                          "<Values customval='true'>\r\n" +
                                            "<Val>1MHz</Val>\r\n" +
                                            "<Val>120kHz</Val>\r\n" +
                                            "<Val>100kHz</Val>\r\n" +
                                            "<Val>10kHz</Val>\r\n" +
                                            "<Val>9kHz</Val>\r\n" +
                                            "<Val>1kHz</Val>\r\n" +
                                            "<Val>100Hz</Val>\r\n" +
                                            "<Val>30Hz</Val>\r\n" +
                                            "<Val>10Hz</Val>\r\n" +
                                            "<Val>Auto</Val>\r\n" +
                                            "<Val>ParameterFile</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>10kHz</Value>\r\n" +
                                        "</Rbw>\r\n" +
                                        "<Vbw unit='MHz' type='System.Double'>\r\n" +
                                          "<Min>1Hz</Min>\r\n" +
                                          "<Max>50MHz</Max>\r\n" +
                                          "<Values customval='true'>\r\n" +
                                            "<Val>1MHz</Val>\r\n" +
                                            "<Val>100kHz</Val>\r\n" +
                                            "<Val>10kHz</Val>\r\n" +
                                            "<Val>1kHz</Val>\r\n" +
                                            "<Val>100Hz</Val>\r\n" +
                                            "<Val>30Hz</Val>\r\n" +
                                            "<Val>10Hz</Val>\r\n" +
                                            "<Val>Auto</Val>\r\n" +
                                            "<Val>ParameterFile</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>1kHz</Value>\r\n" +
                                        "</Vbw>\r\n" +
                                        "<Span unit='MHz' type='System.Double'>\r\n" +
                                          "<Values customval='true'>\r\n" +
                                            "<Val>1MHz</Val>\r\n" +
                                            "<Val>200kHz</Val>\r\n" +
                                            "<Val>100kHz</Val>\r\n" +
                                            "<Val>50kHz</Val>\r\n" +
                                            "<Val>10kHz</Val>\r\n" +
                                            "<Val>1kHz</Val>\r\n" +
                                            "<Val>500Hz</Val>\r\n" +
                                            "<Val>100Hz</Val>\r\n" +
                                            "<Val>10Hz</Val>\r\n" +
                                            "<Val>0Hz</Val>\r\n" +
                                            "<Val>ParameterFile</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>50kHz</Value>\r\n" +
                                        "</Span>\r\n" +
                                        "<SweepTime unit='s' type='System.Double'>\r\n" +
                                          "<Min>0s</Min>\r\n" +
                                          "<Max>6000s</Max>\r\n" +
                                          "<Values customval='true'>\r\n" +
                                            "<Val>0.1s</Val>\r\n" +
                                            "<Val>0.05s</Val>\r\n" +
                                            "<Val>0.001s</Val>\r\n" +
                                            "<Val>Auto</Val>\r\n" +
                                            "<Val>ParameterFile</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>Auto</Value>\r\n" +
                                        "</SweepTime>\r\n" +
                                        "<ReferenceLevel unit='dBm' type='System.Double'>\r\n" +
                                          "<Min>-250dBm</Min>\r\n" +
                                          "<Max>250dBm</Max>\r\n" +
                                          "<Values customval='true'>\r\n" +
                                            "<Val>20dBm</Val> \r\n" +
                                            "<Val>10dBm</Val> \r\n" +
                                            "<Val>0dBm</Val> \r\n" +
                                            "<Val>-10dBm</Val> \r\n" +
                                            "<Val>-20dBm</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>0dBm</Value>\r\n" +
                                        "</ReferenceLevel>\r\n" +
                                        "<InputAttenuator unit='dB' type='System.Double'>\r\n" +
                                          "<Min>0dB</Min>\r\n" +
                                          "<Max>60dB</Max>\r\n" +
                                          "<Values customval='true'>\r\n" +
                                            "<Val>10dB</Val>\r\n" +
                                            "<Val>20dB</Val>\r\n" +
                                            "<Val>30dB</Val> " +
                                            "<Val>ParameterFile</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>10dB</Value>\r\n" +
                                        "</InputAttenuator>" +
                                         "<Preamplifier>\r\n" +
                                          "<Values>\r\n" +
                                            "<Val>No</Val>\r\n" +
                                            "<Val>Low</Val> " +
                                            "<Val>Full</Val>" +
                                          "</Values>\r\n" +
                                          "<Value>No</Value>\r\n" +
                                        "</Preamplifier>\r\n" +
                                        "<Coupling>\r\n" +
                                          "<Values>\r\n" +
                                            "<Val>AC</Val>\r\n" +
                                            "<Val>DC</Val> " +
                                          "</Values>\r\n" +
                                          "<Value>DC</Value>\r\n" +
                                        "</Coupling>" +
                                        "<Detector>\r\n" +
                                          "<Values>\r\n" +
                                            "<Val>Normal</Val>\r\n" +
                                            "<Val>Average</Val>\r\n" +
                                            "<Val>Positive</Val>\r\n" +
                                            "<Val>Sample</Val>\r\n" +
                                            "<Val>Negative</Val>\r\n" +
                                            "<Val>Qpeak</Val>\r\n" +
                                            "<Val>Eaverage</Val>\r\n" +
                                            "<Val>Raverage</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>Average</Value>\r\n" +
                                        "</Detector>" +
                                      "</Parameters>\r\n" +
                                     "<DeviceInfo>\r\n" +
                                        "<Manufacturer editable='false'>\r\n" +
                                          "<Value>Keysight Technologies</Value>\r\n" +
                                        "</Manufacturer>\r\n" +
                                        "<Model editable='false'>\r\n" +
                                          "<Values>\r\n" +
                                                "<Val>N9010A</Val>\r\n" +
                                                "<Val>N9020A</Val>\r\n" +
                                                "<Val>N9038A</Val>\r\n" +
                                           "</Values>\r\n" +
                                           "<Value>N9010A</Value>\r\n" +
                                        "</Model>\r\n" +
                                        "<FrequencyRange editable='false'>\r\n" +
                                          "<Min>10Hz</Min>\r\n" +
                                          "<Max>26.5GHz</Max>\r\n" +
                                          "<Value>10Hz - 26.5GHz</Value>\r\n" +
                                        "</FrequencyRange>\r\n" +
                                        "<Type editable='false'>\r\n" +
                                          "<Value>SpectrumAnalyzer</Value>\r\n" +
                                        "</Type>\r\n" +
                                        "<Interface editable='true'> \r\n" +
                                           "<Values customval='false'>\r\n" +
                                            "<Val>GPIB</Val> " +
                                            "<Val>TCPIP</Val> " +
                                          "</Values> \r\n" +
                                          "<Value>GPIB</Value>\r\n" +
                                        "</Interface>\r\n" +
                                        "<DriverChecked editable='false'>" +
                                          "<Value>MK12012015 N9010A</Value>" +
                                        "</DriverChecked>\r\n" +
                                     "</DeviceInfo>\r\n" +
                                    "</Devicedescription>";
        }
    }
}
