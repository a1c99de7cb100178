/*
 * Driver for a signal-generating transmitter instrument, built on the DeviceDriver base class and
 * its command helpers (QueryCommand, WriteSafe, EnableSRQ). The constructor stores an XML
 * description of the configurable parameters and fixed device information. PreInit1 adjusts that
 * description from the instrument's reported options and identity. InitDevice resets the
 * instrument and selects the reference oscillator. StartMeasurement programs frequency, power and
 * RF state from the parameter wrapper, and every value goes to the instrument as text.
 */
using System;
using System.Timers;
using Daltalix.Hardware.Communication;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;




namespace Daltalix.Hardware.Drivers.Transmitter.PSG_Series
{
    /// <summary>
    /// The Driver attribute marks this class for whatever mechanism locates drivers by attribute.
    /// </summary>
    [Driver()]
    public class PSG_Series : DeviceDriver
    {
        public PSG_Series()
        {
            // The version and name are fixed here and are not read back from the instrument.
            version = "1.2";
            name = "Agilent PSG Series";
            // Default XML description. The address selection offers 1 to 30 or a network resource
            // string, with 29 selected. Power spans -20 to 16 dBm with a default of -10dBm. Delay
            // spans 0 to 100 s and defaults to ParameterFile. FrequencyRange is given a 20GHz
            // maximum here, but PreInit1 overwrites it. Entries marked editable='false' are meant
            // to be read-only, and customval='true' lets the user enter values outside the listed
            // choices.
            deviceDescription = "<Devicedescription>\r\n                                      <Parameters>\r\n                                        <IEC>                                         \r\n                                          <Values customval='true'>                                            \r\n                                            <Val>1</Val>\r\n                                            <Val>2</Val>\r\n                                            <Val>3</Val>\r\n                                            <Val>4</Val>\r\n                                            <Val>5</Val>\r\n                                            <Val>6</Val>\r\n                                            <Val>7</Val>\r\n                                            <Val>8</Val>\r\n                                            <Val>9</Val>\r\n                                            <Val>10</Val>\r\n                                            <Val>11</Val>\r\n                                            <Val>12</Val>\r\n                                            <Val>13</Val>\r\n                                            <Val>14</Val>\r\n                                            <Val>15</Val>\r\n                                            <Val>16</Val>\r\n                                            <Val>17</Val>\r\n                                            <Val>18</Val>\r\n                                            <Val>19</Val>\r\n                                            <Val>20</Val>\r\n                                            <Val>21</Val>\r\n                                            <Val>22</Val>\r\n                                            <Val>23</Val>\r\n                                            <Val>24</Val>\r\n                                            <Val>25</Val>\r\n                                            <Val>26</Val>\r\n                                            <Val>27</Val>\r\n                                            <Val>28</Val>\r\n                                            <Val>29</Val>\r\n                                            <Val>30</Val>\r\n                                            <Val>TCPIP0::192.168.10.10::inst0::INSTR</Val>\r\n                                          </Values>\r\n                                          <Value>29</Value>\r\n                                        </IEC>\r\n                                        <ForceInit type='System.Boolean'>\r\n                                          <Value>False</Value>\r\n                                        </ForceInit>                                        \r\n                                        <FrequencyMode editable='false'>\r\n                                            <Value>Single</Value>\r\n                                        </FrequencyMode>\r\n                                        <PowerLevel unit='dBm' type ='System.Double'>\r\n                                          <Min>-20dBm</Min>\r\n                                          <Max>16dBm</Max>\r\n                                          <Values customval='true'>\r\n                                            <Val>16dBm</Val>\r\n                                            <Val>10dBm</Val>\r\n                                            <Val>0dBm</Val>\r\n                                            <Val>-10dBm</Val>\r\n                                            <Val>ParameterFile</Val>\r\n                                          </Values>\r\n                                          <Value>-10dBm</Value>\r\n                                        </PowerLevel>\r\n                                        <Delay unit='s' type ='System.Double'>\r\n                                          <Min>0</Min>\r\n                                          <Max>100</Max>\r\n                                          <Values customval ='true'>\r\n                                            <Val>0.05s</Val>\r\n                                            <Val>ParameterFile</Val>\r\n                                          </Values>\r\n                                          <Value>ParameterFile</Value>\r\n                                        </Delay>                                       \r\n                                      </Parameters>\r\n                                      <DeviceInfo>                                       \r\n                                        <Manufacturer editable='false'>\r\n                                          <Value>Agilent Technologies</Value>\r\n                                        </Manufacturer>                                        \r\n                                         <Model editable='false'>\r\n                                            <Values>\r\n                                                <Val>E8241A</Val>\r\n                                                <Val>E8247C</Val>\r\n                                                <Val>E8257C</Val>\r\n                                                <Val>E8257D</Val>\r\n                                                <Val>E8267C</Val>                                                \r\n                                            </Values>\r\n                                            <Value>8267C</Value>\r\n                                         </Model>\r\n                                         <Type editable='false'>  \r\n                                            <Value>Transmitter</Value>\r\n                                         </Type>                                        \r\n                                        <FrequencyRange editable='false'>\r\n                                          <Min>250kHz</Min>\r\n                                          <Max>20GHz</Max>\r\n                                          <Value>250kHz - 20GHz</Value>\r\n                                        </FrequencyRange>\r\n                                        <Interface editable='true'>\r\n                                          <Values>\r\n                                            <Val>GPIB</Val>\r\n                                            <Val>TCPIP</Val>                                          \r\n                                          </Values>  \r\n                                          <Value>GPIB</Value>\r\n                                        </Interface>\r\n                                        <DriverChecked editable='false'>  \r\n                                          <Value>Checked QX131211</Value>\r\n                                        </DriverChecked>\r\n                                      </DeviceInfo>\r\n                                    </Devicedescription>";
        }

        /// <summary>
        /// Runs with the description wrapper and the instrument's parsed identification. It
        /// rewrites the frequency range and model in that description, so any value set in the XML
        /// above is replaced.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {

            // When no option matches, this value stays and the maximum remains 20GHz.
            String freqRangeMax = "20GHz";

            // The option reply is split by the shared parser and then scanned token by token.
            var parsedOptions = HardwareWorker.ParseOPTString(QueryCommand(":DIAG:INFO:OPT?"));
            foreach (string option in parsedOptions)
            {
                // Contains is a substring test, so a token such as "1540" also matches. Later
                // tokens override earlier ones. For example, options "540","520" end at 20GHz,
                // while "520","540" end at 40GHz.
                if (option.Contains("540")) freqRangeMax = "40GHz";
                if (option.Contains("520")) freqRangeMax = "20GHz";

            }

            // The lower bound is always 250kHz, and only the upper bound depends on the options.
            Utils.SetFrequencyRange(descWrapper, "250kHz", freqRangeMax);
            // The model shown to users comes from the identification reply, not from the fixed
            // list in the XML.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Brings the instrument to a known state before any measurement starts.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Service requests are enabled before the reset and clear, which follow it.
            EnableSRQ();
            WriteSafe("*RST");
            WriteSafe("*CLS");
            // The power state is switched off right after the reset. It stays off until
            // StartMeasurement sends the RF parameter's value with the same command.
            WriteSafe(":POW:STAT OFF;");
            String refFrequency = Utils.ReadParameterValue(parameters, "ReferenceOscilator");
            // If reading the parameter yields the "!N/A!" marker, no reference-oscillator command
            // is sent and the instrument keeps its post-reset source.
            if (!refFrequency.Equals("!N/A!"))
            {
                // The match is exact and case-sensitive. Only "Internal" selects INT, and any
                // other value, such as "internal" or "External", selects EXT.
                if (refFrequency.Equals("Internal"))
                {
                    WriteSafe("ROSC:SOUR INT;");
                }
                else WriteSafe("ROSC:SOUR EXT;");

            }
        }

        /// <summary>
        /// Interrupt has an empty body, so a call to it leaves the instrument unchanged.
        /// </summary>
        public override void Interrupt() { }





        /// <summary>
        /// Frequency and power are written only when a SingleFrequency parameter exists in the
        /// wrapper. The RF state is handled separately after that.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {

            // Only the presence of SingleFrequency is checked, not its value.
            if (parameters.GetParameter("SingleFrequency") != null)
            {

                // The Start value is concatenated into the command unchanged. For example, "1GHz"
                // produces "FREQ:CW 1GHz;".
                String tmp = Utils.ReadParameterValue(parameters, "Start", 0, true);
                WriteSafe("FREQ:CW " + tmp + ";");
                // PowerLevel is passed the same way. For example, "-10dBm" produces "POWER
                // -10dBm;".
                String powerLevel = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true);
                WriteSafe("POWER " + powerLevel + ";");
            }

            // The RF parameter is read outside the SingleFrequency branch, so it is applied even
            // when frequency and power are not written.
            String rfOn = Utils.ReadParameterValue(parameters, "RF");
            if (!rfOn.Equals("!N/A!"))
            {


                // The text of the parameter becomes the state argument. For example, "ON" produces
                // ":POW:STAT ON;".
                WriteSafe(":POW:STAT " + rfOn + ";");

            }

        }
    }
}
