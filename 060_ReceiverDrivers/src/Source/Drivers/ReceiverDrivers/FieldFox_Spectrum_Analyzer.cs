/*
 * Drives a network-connected spectrum analyzer to take one peak reading per single-frequency
 * measurement. The constructor builds a default XML device description that lists each setting's
 * choices and default. PreInit1 then asks the instrument for its installed options, rejects it
 * unless the required option is present, removes the preamplifier setting when it is unsupported,
 * and narrows the frequency range by model. InitDevice resets the instrument and, for
 * single-frequency setups, selects analyzer mode and applies the preamp and detector choices.
 * StartMeasurement sends the per-measurement settings, triggers one sweep, reads the marker peak
 * and sends it onward asynchronously as an x/y data point.
 */
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.FieldFox_Spectrum_Analyzer
{
    //---------------------------------------------------------------------------------------------------------------------------------
    //                  TYPE: Spectrum Analyzer
    //---------------------------------------------------------------------------------------------------------------------------------
    [Driver()]public class FieldFox_Spectrum_Analyzer : DeviceDriver
    {
        /// <summary>
        /// Becomes true in PreInit1 when any option entry contains "235". While it is false, the
        /// Preamplifier parameter is removed from the description. Nothing shown sets it back to
        /// false, so once true it stays true for the life of this driver object.
        /// </summary>
        bool preservePreamp;

        /// <summary>
        /// Sets identity fields and the default description that PreInit1 later adjusts from what
        /// the connected instrument reports.
        /// </summary>
        public FieldFox_Spectrum_Analyzer()
            : base()   //TCP IP
        {
            TerminationCharacterEnabled = false;
            version = "1.1";
            name = "Agilent FieldFox Spectrum Analyzer";

            // Each parameter lists its selectable values under Values and its default under Value,
            // with optional Min and Max limits. PreInit1 overwrites Model and may overwrite
            // FrequencyRange from the identity reply. It also removes Preamplifier when the option
            // check fails.
            deviceDescription = @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='true'>
                                            <Val>192.168.0.1</Val>                                            
                                          </Values>
                                          <Value>192.168.0.1</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <FrequencyMode>
                                          <Values>
                                            <Val>Single</Val>
                                          </Values>
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>10Hz</Min>
                                          <Max>5MHz</Max>
                                          <Values customval='true'>                                                                                        
                                            <Val>1MHz</Val>
                                            <Val>120kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>9kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>
                                        <Vbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>5MHz</Max>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>1kHz</Value>
                                        </Vbw>
                                        <Span unit='MHz' type='System.Double'>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>200kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>50kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>0Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>50kHz</Value>
                                        </Span>
                                        <SweepTime unit='s' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>1000s</Max>
                                          <Values customval='true'>
                                            <Val>0.1s</Val>
                                            <Val>0.05s</Val>
                                            <Val>0.001s</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-50dBm</Min>
                                          <Max>20dBm</Max>
                                          <Values customval='true'>
                                            <Val>20dBm</Val> 
                                            <Val>10dBm</Val> 
                                            <Val>0dBm</Val> 
                                            <Val>-10dBm</Val> 
                                            <Val>-20dBm</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </ReferenceLevel>
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>10dB</Min>
                                          <Max>30dB</Max>
                                          <Values customval='true'>
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
                                            <Val>30dB</Val>                                           
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10dB</Value>
                                        </InputAttenuator>                                        
                                        <Preamplifier type='System.Boolean'>
                                          <Values>
                                            <Val>True</Val>
                                            <Val>False</Val>                                       
                                          </Values>
                                          <Value>False</Value>
                                        </Preamplifier>
                                        <Detector>
                                          <Values>
                                            <Val>Average</Val>
                                            <Val>Positive</Val>
                                            <Val>Negative</Val>
                                            <Val>Sample</Val>
                                            <Val>Normal</Val>
                                            <Val>Auto</Val>
                                          </Values>
                                          <Value>Average</Value>
                                        </Detector>                                                                                 
                                      </Parameters>
                                     <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Agilent Technologies</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>N9916A</Val>   
                                                <Val>N9917A</Val>
                                           </Values>
                                           <Value>N9916A</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>5kHz</Min>
                                          <Max>26GHz</Max>
                                          <Value>5kHz - 26GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>TCPIP</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>XX11062014 N9916A</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";  //this string will be replaced by information from the real device
        }

        /// <summary>
        /// Runs before InitDevice and changes the description to match the real instrument. It
        /// throws if the instrument lacks the required option, so a mismatched device never gets as
        /// far as initialization.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // *OPT? is the standard IEEE 488.2 option query. HardwareWorker.ParseOPTString splits
            // its reply into separate option strings.
            List<string> optList = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));

            // The option list is printed to the console only as a heading here; the individual
            // options are not printed.
            System.Console.WriteLine("FieldFox options:");
            bool haveSpectrumAnalyzer = false;
            // For example, a list of ["233", "235"] sets both flags. A list of ["235"] alone sets
            // only preservePreamp and then leads to the exception below.
            foreach(string i in optList)
            {                
                // This is a substring match, so any entry containing "235" counts. The "233" check
                // below needs an exact match, and it is skipped for any entry that already matched
                // "235".
                if (i.Contains("235"))
                {
                    preservePreamp = true;
                }
                else if (i == "233")
                {
                    haveSpectrumAnalyzer = true;
                }
            }
            // The throw happens before any description edits, so a rejected instrument leaves the
            // description unchanged.
            if (!haveSpectrumAnalyzer)
            {
                throw new System.Exception("Spectrum Analyzer mode not supported.");    
            }
            if (!preservePreamp)
            {
                // Without this parameter, the preamp branch in InitDevice only sends a command if
                // ReadParameterValue still returns the True or False string.
                descWrapper.RemoveParameter("Preamplifier");
            }
            // The model string from the identity reply picks the range: "30kHz" to "14GHz" or
            // "30kHz" to "18GHz". Any other model keeps the 5kHz to 26GHz limits from the default
            // description.
            if (devIDNInfo.Model.Contains("N9916A"))
            {
                Utils.SetFrequencyRange(descWrapper, "30kHz", "14GHz");
            }
            else if (devIDNInfo.Model.Contains("N9917A"))
            {
                Utils.SetFrequencyRange(descWrapper, "30kHz", "18GHz");
            }
            // Replaces the default model choice with the model the instrument reports.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }
        #region Device Driver Members
        /// <summary>
        /// Every call resets the instrument. Analyzer setup follows only when the description
        /// carries a SingleFrequency parameter, so other setups end with just the reset.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Service requests are enabled before the first command, so the reset and later writes
            // can be tracked through SRQ.
            EnableSRQ();
            // *RST returns the instrument to its default state and *CLS clears its status
            // registers (IEEE 488.2). Everything configured below builds on that known state.
            WriteSafe("*RST;*CLS;");

            if (parameters.GetParameter("SingleFrequency") != null)
            {
                string mode = QueryCommand("INST:SEL?");
                System.Console.WriteLine("MODE: " + mode);
                // The mode is switched only when the query does not already report "SA". The
                // timeout is raised to 15 around the switch and then set to 10, the value
                // StartMeasurement also uses.
                if (mode != "SA")          //if not SA then command works
                {
                    SetSRQTimeout(15);
                    WriteSafe("INST:SEL \"SA\"");
                    SetSRQTimeout(10);
                }
                // Turning continuous sweep off means each INIT in StartMeasurement starts exactly
                // one sweep. Without it, the marker could be read from an ongoing sweep.
                WriteSafe(":INIT:CONT OFF");

                string t = Utils.ReadParameterValue(parameters, "Preamplifier");
                // The value is compared with the exact "True" and "False" strings. Any other text,
                // such as a removed or unset parameter, sends no gain command and leaves the reset
                // default.
                if (t == bool.TrueString)
                {
                    WriteSafe("POW:GAIN ON");
                }
                else if (t == bool.FalseString)
                {
                    WriteSafe("POW:GAIN OFF");
                }                

                t = Utils.ReadParameterValue(parameters, "Detector");
                // The detector name is sent verbatim. For example, "Average" gives
                // "SENSE:DETECTOR:FUNC Average".
                WriteSafe("SENSE:DETECTOR:FUNC " + t );
            }
        }
        /// <summary>
        /// Has an empty body, so an interrupt request sends nothing to the instrument.
        /// </summary>
        public override void Interrupt()
        {
        }
        /// <summary>
        /// Applies every measurement setting before triggering, because a sweep started earlier
        /// would use stale values. A null description returns at once with no commands and no data
        /// sent.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters == null)
            {
                return;
            }      

            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // The Start value is sent as the center frequency with its unit text. The same
                // value becomes the x coordinate of the reported point.
                string t = Utils.ReadParameterValue(parameters, "Start");
                WriteSafe("SENSE:FREQUENCY:CENTER " + t);

                t = Utils.ReadParameterValue(parameters, "InputAttenuator");
                // "Auto" turns on automatic attenuation. The "!N/A!" marker skips the setting and
                // leaves the instrument's current value. Any other value, such as "20dB", is sent
                // as given.
                if (t == "Auto")
                {
                    WriteSafe("POW:ATT:AUTO ON");
                }
                else if("!N/A!" != t)
                {
                   WriteSafe("POW:ATT " + t);
                }

                t = Utils.ReadParameterValue(parameters, "ReferenceLevel");
                if ("!N/A!" != t)
                {
                    // The reference level goes through Utility.TrimUnit. Span and the bandwidths
                    // below are sent with their unit text, for example "SENSE:FREQUENCY:SPAN
                    // 50kHz".
                    WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + Utility.TrimUnit(t));
                }

                t = Utils.ReadParameterValue(parameters, "Span");
                if ("!N/A!" != t)
                {
                    WriteSafe("SENSE:FREQUENCY:SPAN " + t);
                }

                t = Utils.ReadParameterValue(parameters, "Rbw");
                if ("!N/A!" != t)
                {
                    WriteSafe("SENSE:BAND:RESOLUTION " + t);
                }
                
                t = Utils.ReadParameterValue(parameters, "Vbw");
                if ("!N/A!" != t)
                {
                    WriteSafe("SENSE:BAND:VIDEO " + t);
                }

                t = Utils.ReadParameterValue(parameters, "SweepTime");
                // Auto mode sends one command. A fixed time first switches auto off, so the later
                // sweep-time value is not overridden, and then sends the time through
                // Utility.TrimUnit, for example "0.05s".
                if (t == "Auto")
                {
                    WriteSafe("SWE:ACQ:AUTO ON;");
                }
                else if("!N/A!" != t)
                {
                    WriteSafe("SWE:ACQ:AUTO OFF;");
                    WriteSafe("SENSE:SWEEP:TIME " + Utility.TrimUnit(t));
                }                               
                                
                SetSRQTimeout(10);
                // Status is cleared before INIT so that a leftover event from earlier commands
                // cannot be mistaken for this sweep's completion.
                WriteSafe("*CLS");
                WriteSafe("INIT;");
                SetSRQTimeout(10);
                // Moves marker 1 to the highest point of the finished sweep. The query then
                // returns that peak's amplitude.
                WriteSafe("CALC:MARK1:FUNC:MAX");
                // The query uses plain Write rather than WriteSafe, and the answer is fetched
                // right after by ReadString.
                Write("CALC:MARK1:Y?");

                string result = ReadString();
                // The reply text is parsed to a double and then passed through Utility.RoundNicely
                // before it is reported.
                double y = Utility.StringToDouble(result);
                y = Utility.RoundNicely(y);

                DeviceDescriptionWrapper singleFrequency = parameters; 
                // The x value is the Start parameter read again with the extra arguments 0 and
                // false, then parsed to a double. Paired with y, it forms the single data point of
                // this measurement.
                double x = Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false));
                singleFrequency.AddDataPoint(x, y);
                // The event wraps the description's element after the data point has been added,
                // so receivers get the settings and the result together.
                DriverEventArgs measurement = new DriverEventArgs(singleFrequency.WrappedElement);
                // The send is asynchronous, so this method can return before receivers have
                // handled the measurement.
                MeasurementDataSendAsync(measurement);              
            }
        }
        #endregion 
    }
}
