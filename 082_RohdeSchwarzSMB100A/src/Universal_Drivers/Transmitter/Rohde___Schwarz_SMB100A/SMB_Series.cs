/*
 * Drives an RF signal generator over SCPI-style text commands. The constructor only fills
 * inherited fields, chiefly an XML device description that declares the editable parameters, their
 * ranges and defaults, and fixed device information. PreInit1 then adjusts that description to the
 * model the instrument reports. InitDevice resets the instrument and applies the
 * reference-oscillator choice. StartMeasurement programs frequency and power for a
 * single-frequency run and switches the RF output. All instrument I/O goes through the inherited
 * WriteSafe and QueryCommand, and settings travel between methods only through
 * DeviceDescriptionWrapper parameters.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Transmitter.SMB_Series
{
    [Driver]
    public class SMB_Series : DeviceDriver
    {
        /// <summary>
        /// Performs no instrument I/O; it only sets the inherited version, name and
        /// deviceDescription fields.
        /// </summary>
        public SMB_Series()
        {
            version = "1.5";
            name = "Rohde&Schwarz SMB Series";
            // Verbatim XML string, so element text must be XML-escaped, which is why the
            // manufacturer is written "&amp;" here while the plain name field uses "&". It
            // declares: IEC address 1 to 30 with default 28; power -145 to 30 dBm with default -30
            // dBm; delay 0 to 100 s; reference Internal or External with default Internal; and a
            // 9kHz to 40GHz range that PreInit1 may narrow.
            deviceDescription = @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Min>1</Min>
                                          <Max>30</Max>
                                          <Values customval='true' type ='System.Double'>                                            
                                            <Val>1</Val>
                                            <Val>2</Val>
                                            <Val>3</Val>
                                            <Val>4</Val>
                                            <Val>5</Val>
                                            <Val>6</Val>
                                            <Val>7</Val>
                                            <Val>8</Val>
                                            <Val>9</Val>
                                            <Val>10</Val>
                                            <Val>11</Val>
                                            <Val>12</Val>
                                            <Val>13</Val>
                                            <Val>14</Val>
                                            <Val>15</Val>
                                            <Val>16</Val>
                                            <Val>17</Val>
                                            <Val>18</Val>
                                            <Val>19</Val>
                                            <Val>20</Val>
                                            <Val>21</Val>
                                            <Val>22</Val>
                                            <Val>23</Val>
                                            <Val>24</Val>
                                            <Val>25</Val>
                                            <Val>26</Val>
                                            <Val>27</Val>
                                            <Val>28</Val>
                                            <Val>29</Val>
                                            <Val>30</Val>
                                          </Values>
                                          <Value>28</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>                                        
                                        <FrequencyMode editable='false'>
                                            <Value>Single</Value>
                                        </FrequencyMode>
                                        <PowerLevel unit='dBm' type ='System.Double'>
                                          <Min>-145dBm</Min>
                                          <Max>30dBm</Max>
                                          <Values customval='true'>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-30dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>-30dBm</Value>
                                        </PowerLevel>
                                        <Delay unit='s' type ='System.Double'>
                                          <Min>0</Min>
                                          <Max>100</Max>
                                          <Values customval ='true'>
                                            <Val>0s</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0s</Value>
                                        </Delay>
                                        <ReferenceOscilator>
                                          <Values>
                                            <Val>Internal</Val>
                                            <Val>External</Val>                                            
                                          </Values>
                                          <Value>Internal</Value>
                                        </ReferenceOscilator>
                                      </Parameters>
                                      <DeviceInfo>                                       
                                        <Manufacturer editable='false'>
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>
                                                <Val>SMB100A</Val>
                                                <Val>SMC100A</Val>
                                            </Values>
                                            <Value>SMC100A</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>40GHz</Max>
                                          <Value>9kHz - 40GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='true'>
                                          <Values>
                                            <Val>GPIB</Val>
                                            <Val>TCPIP</Val>                                          
                                          </Values>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM190724, SMC100A</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }


        /// <summary>
        /// Receives the identity already parsed from the instrument and rewrites ranges in
        /// descWrapper before the parameters are used.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, Communication.DeviceInfo devIDNInfo)
        {
            // The *OPT? reply is handed straight to ParseOPTString; nothing from it is used in
            // this method.
            Communication.HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
            // Models matching neither case keep the constructor's ranges: 9kHz to 40GHz and -145
            // to 30 dBm.
            switch (devIDNInfo.Model)
            {

                case ("SMB100A"):
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "40GHz");
                    break;

                // SMC100A narrows both frequency, to 3.2 GHz, and power, to -120 through 19 dBm;
                // SMB100A changes only the frequency range and keeps the full power range.
                case ("SMC100A"):
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "3.2GHz");
                    Utils.SetParameterRange(descWrapper, "-120dBm", "19dBm", "PowerLevel");
                    break;
            }
            // Runs for every model, so Model is set to the reported string even when it is not one
            // of the two listed values.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // *RST must come before *CLS and before the oscillator command; reversed, the reset
            // would discard the source selection and leave status flags set.
            WriteSafe("*RST");
            WriteSafe("*CLS");

            // A result of "!N/A!" skips the oscillator command entirely, leaving whatever source
            // the reset established.
            string refOsc = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1d);
            if (!refOsc.Equals("!N/A!"))
            {
                // The comparison is exact, so any value other than "Internal", including a
                // differently cased one, selects the external reference.
                if (refOsc.Equals("Internal"))
                {
                    WriteSafe("ROSC:SOUR INT;");
                }
                else
                {
                    WriteSafe("ROSC:SOUR EXT;");
                }
            }
        }

        /// <summary>
        /// Sends nothing to the instrument, so an interrupt leaves the output in its current state.
        /// </summary>
        public override void Interrupt()
        {
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // A null wrapper returns before any command is sent, so the output state is not
            // touched.
            if (parameters == null)
            {
                return;
            }
            //SINGLE FREQUENCY MEASUREMENT
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // The read value is concatenated unchanged into the command text; if it comes back
                // as "1000000", the instrument receives "FREQUENCY 1000000;".
                string startFreq = Utils.ReadParameterValue(parameters, "Start", 0, true, 1d);
                WriteSafe("FREQUENCY " + startFreq + ";");

                // Read and sent the same way as the frequency, giving for example "POWER -30;" for
                // a -30 value.
                string power = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true, 1d);
                WriteSafe("POWER " + power + ";");

                // Output is enabled only after frequency and power are written, so the RF signal
                // appears at the requested settings rather than at the previous ones.
                WriteSafe(":OUTP:STAT ON;");
            }
           
            // Runs whether or not SingleFrequency exists, after the block above.
            string rfOnOff = Utils.ReadParameterValue(parameters, "RF");
            if (!rfOnOff.Equals("!N/A!"))
            {
                // The value is inserted verbatim, so an "OFF" value sends ":OUTP:STAT OFF;" and
                // overrides the ON written just before.
                WriteSafe(":OUTP:STAT "+rfOnOff+";");
            }
        }
    }//END OF CLASS
}//END OF NAMESPACE
