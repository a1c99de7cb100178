/*
 * Driver for a signal generator used as a transmitter, built on DeviceDriver. The constructor sets
 * the driver's name, version and an XML device description that lists parameters with their
 * allowed values, ranges and defaults. PreInit1 reads the instrument's installed options and model
 * and narrows the frequency and power ranges in that description. InitDevice resets the
 * instrument, switches RF output off and selects the reference oscillator. StartMeasurement sends
 * the CW frequency and power when a SingleFrequency parameter exists, and then sets the RF output
 * state.
 */
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Transmitter.Agilent_N5173B_Series
{
    [Driver]
    public class Agilent_N5173B_Series : DeviceDriver
    {
        public Agilent_N5173B_Series()
        {
            version = "1.2";
            name = "Agilent N5173B Series";
            // The FrequencyRange and PowerLevel limits here are starting values that PreInit1
            // overwrites for the connected instrument. The two entries under Model match the two
            // cases that PreInit1 handles.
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
                                            <Val>192.168.10.10</Val>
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
                                          <Min>-20dBm</Min>
                                          <Max>19dBm</Max>
                                          <Values customval='true'>
                                            <Val>7dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>-10dBm</Value>
                                        </PowerLevel>
                                        <Delay unit='s' type ='System.Double'>
                                          <Min>0</Min>
                                          <Max>100</Max>
                                          <Values customval ='true'>
                                            <Val>0</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>ParameterFile</Value>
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
                                          <Value>Agilent Technologies</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>             
                                                <Val>N5171B</Val>                                   
                                                <Val>N5173B</Val>
                                            </Values>
                                            <Value>N5173B</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>13GHz</Max>
                                          <Value>9kHz - 13GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='false'>  
                                          <Values customval='false'>
                                            <Val>GPIB</Val>     
                                            <Val>TCPIP</Val>     
                                          </Values> 
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value></Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Starts from N5173B limits, replaces them by model, then lets option codes override them.
        /// It also writes the detected model into the description. The result is stored in
        /// descWrapper, so later steps that read these ranges see the instrument's real limits.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Each option string returned here is tested by substring in the loop below.
            var opts = HardwareWorker.ParseOPTString(QueryCommand(":DIAG:INFO:OPT?"));

            // These defaults equal the N5173B case, so a model that matches neither case keeps
            // N5173B limits.
            var maxFreq = "13GHz";
            var minPwr = "-20dBm";
            var maxPwr = "19dBm";

            string model = devIDNInfo.Model;

            // An N5171B gets a 6GHz top frequency and a -144dBm to 26dBm power span unless its
            // options change these values.
            switch (model)
            {
                case "N5173B":
                    maxFreq = "13GHz";
                    minPwr = "-20dBm";
                    maxPwr = "19dBm";
                    break;

                case "N5171B":
                    maxFreq = "6GHz";
                    minPwr = "-144dBm";
                    maxPwr = "26dBm";
                    break;
            }

            // Checks run in a fixed order for each string, and later strings overwrite earlier
            // results, so the last matching code wins for each limit. For example, an N5171B with
            // options "520" and "1E1" ends with maxFreq 20GHz, minPwr -130dBm and maxPwr 26dBm. A
            // string that contains both "540" and "513" ends at 13GHz, because the 513 check runs
            // after the 540 check.
            foreach (string s in opts)
            {
                // Contains matches anywhere in the string, so any option text that holds these
                // digits counts as a match.
                if (s.Contains("540"))
                {
                    maxFreq = "40GHz";
                }
                if (s.Contains("532"))
                {
                    maxFreq = "31.8GHz";
                }
                if (s.Contains("520"))
                {
                    maxFreq = "20GHz";
                }
                if (s.Contains("513"))
                {
                    maxFreq = "13GHz";                    
                }
                if (s.Contains("1E1"))
                {
                    minPwr = "-130dBm";
                }
                if(s.Contains("1EA"))
                {
                    maxPwr = "30dBm";
                }
            }
            // The lower frequency bound is fixed at 9kHz for every model and option set.
            Utils.SetFrequencyRange(descWrapper, "9kHz", maxFreq);
            Utils.SetParameterRange(descWrapper, minPwr, maxPwr, "PowerLevel");
            // This replaces the default model in the description with the model the instrument
            // reported.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }
            
        /// <summary>
        /// Enables service requests, then resets the instrument and clears its status. RF output is
        /// switched off before the reference source is set, so the instrument starts from a known
        /// state with no signal present.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();
            WriteSafe("*RST");
            WriteSafe("*CLS");
            // This is sent after *RST and does not rely on the reset leaving RF output off.
            WriteSafe(":POW:STAT OFF;");
            // The value is compared against the "!N/A!" marker, and no reference command is sent
            // when that marker comes back. Any other value except "Internal" selects the external
            // source.
            string reff  = Utils.ReadParameterValue(parameters,"ReferenceOscilator", 0, false);
            if(!reff.Equals("!N/A!"))
            {
                if (reff.Equals("Internal"))
                {
                    WriteSafe("ROSC:SOUR INT;");
                }
                else
                {
                    WriteSafe("ROSC:SOUR EXT;");
                }
            }            
        }

        public override void Interrupt()
        {
        }

        /// <summary>
        /// Only the presence of the SingleFrequency parameter is checked, not its value. The
        /// frequency itself is read from the "Start" parameter.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {                         
            if (parameters.GetParameter("SingleFrequency") != null)
            {                   
                // Values are joined into the command text as they are read, so they must already
                // be in a form the instrument accepts, including any unit suffix.
                string Frequency = Utils.ReadParameterValue(parameters, "Start", 0, true);
                WriteSafe("FREQ:CW " + Frequency + ";");
                string PowerLevel = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true);
                // Frequency and power are sent before the output state, so when RF is switched on
                // the new settings are already in place.
                WriteSafe("POWER " + PowerLevel + ";");
            }
            // The RF value is passed straight into the output state command. It is skipped when
            // the "!N/A!" marker comes back, and in that case the output keeps its current state.
            string RF = Utils.ReadParameterValue(parameters, "RF");
            if (!RF.Equals("!N/A!"))
            {
                WriteSafe(":POW:STAT " + RF + ";");
            }  

        }
    }
}
