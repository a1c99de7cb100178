/*
 * Drives a family of GPIB spectrum receivers through a fixed XML device description. The
 * constructor fills in the driver's version, name and description. PreInit1 then trims and adjusts
 * that description using the installed options and the model reported by the instrument, and
 * records whether the tracking generator may be kept. InitDevice resets the instrument and applies
 * the setup parameters. StartMeasurement tunes to one frequency, reads a single level and sends it
 * back as one data point. Only the single-frequency mode is handled: unless a SingleFrequency
 * parameter is present, InitDevice stops after the reset and attenuator commands, and
 * StartMeasurement does nothing.
 */
namespace Daltalix.Hardware.Drivers.Receiver.ESCS_Analyzer_Series
{
    using System;
    using Daltalix.Hardware.Common;
    using Daltalix.Hardware.Communication;
    using Daltalix.Measurement.Settings;
    [DriverAttribute]
    public class ESCS_Analyzer_Series : DeviceDriver
    {
        /// <summary>
        /// Starts as false and is set to true only in PreInit1, when an option token contains "B5".
        /// Nothing in this class sets it back to false, so once set it stays true for the life of
        /// the instance. While it is false, PreInit1 removes the tracking-generator parameters from
        /// the description.
        /// </summary>
        private bool preserveTg;

        /// <summary>
        /// Fills the version, name and description fields inherited from DeviceDriver after the
        /// base constructor has run.
        /// </summary>
        public ESCS_Analyzer_Series()
            : base()
        {
            version = "1.0";
            name = "Rohde&Schwarz ESCS Analyzer Series";
            // Each parameter lists its choices in Values and its default in Value, with Min and
            // Max carrying unit suffixes. For example, IEC offers 1 to 30 with a default of 1, and
            // Rbw defaults to 120kHz. The FrequencyRange of 10kHz to 1GHz and the Model of ESS are
            // only starting values, which PreInit1 overwrites from the connected instrument.
            // Inside this XML the ampersand in the manufacturer value must be written as &amp; so
            // the string parses, while the plain name field above keeps a bare ampersand.
            deviceDescription =
                                    @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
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
                                          <Value>1</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <FrequencyMode editable='false'>
                                          <Values >
                                            <Val>Single</Val>
                                          </Values>
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>200Hz</Min>
                                          <Max>1MHz</Max>
                                          <Values>                                            
                                            <Val>1MHz</Val>
                                            <Val>120kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>200Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>120kHz</Value>
                                        </Rbw>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>2s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>
                                            <Val>50ms</Val>
                                            <Val>10ms</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>20ms</Value>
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
                                          <Min>0dB</Min>
                                          <Max>50dB</Max>
                                          <Values customval='true'>
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
                                            <Val>30dB</Val>
                                            <Val>Auto</Val>                                            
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
                                            <Val>AVERAGE</Val>
                                            <Val>PEAK</Val>
                                            <Val>QUASIPEAK</Val>
                                          </Values>
                                          <Value>AVERAGE</Value>
                                        </Detector>
                                        <ReferenceOscilator>
                                          <Values>
                                            <Val>Internal</Val>
                                            <Val>External</Val>                                            
                                          </Values>
                                          <Value>Internal</Value>
                                        </ReferenceOscilator>
                                        <TrackingGenerator type='System.Boolean'>
                                          <Value>False</Value>
                                        </TrackingGenerator>
                                      </Parameters>
                                     <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>ESCS</Val>
                                                <Val>ESPC</Val>
                                                <Val>ESS</Val>
                                                <Val>ESVS30</Val>
                                                <Val>ESVS10</Val>
                                                <Val>EHS10</Val>
                                           </Values>
                                           <Value>ESS</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>10kHz</Min>
                                          <Max>1GHz</Max>
                                          <Value>10kHz - 1GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM080418 ESCS30</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";

        }

        /// <summary>
        /// Adapts the description to the connected instrument before it is returned. It uses the
        /// *OPT? reply for the tracking-generator decision and devIDNInfo.Model for the frequency
        /// range and the Model parameter.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
           
            // ParseOPTString splits the *OPT? reply into tokens, and Contains matches a substring.
            // So a reply whose tokens are "B5" and "B7" sets preserveTg, and so would any longer
            // token that contains "B5". The console line is printed once for each matching token.
            foreach (string token in HardwareWorker.ParseOPTString(QueryCommand("*OPT?")))
            {
                if (token.Contains("B5"))
                {
                    Console.Out.WriteLine("Tracking generator built in.");
                    preserveTg = true;
                }
            }

            // Both the on/off parameter and its level parameter are removed together, so the
            // application is not offered tracking-generator settings that the instrument cannot
            // apply.
            if (!preserveTg)
            {
                descWrapper.RemoveParameter("TrackingGeneratorLevel");
                descWrapper.RemoveParameter("TrackingGenerator");
            }

            // The match is exact and case-sensitive. ESVS10 and ESVS30 both get 20MHz to 1GHz. Any
            // model not listed here keeps the 10kHz to 1GHz range set in the constructor's
            // description.
            switch (devIDNInfo.Model)
            {
                case "ESHS10":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "30MHz");
                    break;
                case "ESVS10":
                    Utils.SetFrequencyRange(descWrapper, "20MHz", "1GHz");
                    break;
                case "ESVS30":
                    Utils.SetFrequencyRange(descWrapper, "20MHz", "1GHz");
                    break;
                case "ESS":
                    Utils.SetFrequencyRange(descWrapper, "10kHz", "1GHz");
                    break;
                case "ESPC":
                    Utils.SetFrequencyRange(descWrapper, "10Hz", "2.5GHz");
                    break;
                case "ESCS":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "2.75GHz");
                    break;
                default:
                    break;
            }

            // The reported model is written even when it has no case above or is not in the
            // description's Values list.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model; // set the Model in the description that is returned to application
           
        }

        /// <summary>
        /// The commands are ordered on purpose. Status is cleared and the instrument reset before
        /// any setting is sent, because *RST would undo settings written earlier. Everything after
        /// the attenuator command runs only when the parameters contain SingleFrequency.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();
            WriteSafe("*CLS"); //Clears Status Registers
            WriteSafe("*RST"); //Resets the receiver to factory defaults
            WriteSafe("*PSC 1"); // enables the instrument to clear the service request enable register

            
            // Sent unconditionally after the reset, so it takes effect whatever mode follows.
            WriteSafe("SPECIALFUNC 20,ON");

            WriteSafe("H OF"); //RF attenuator is switched to fixed mode
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                WriteSafe("MODE IF");

                // When the result equals the marker "!N/A!", no reference command is sent and the
                // instrument keeps its post-reset state. "Internal" sends FR:E OFF, and any other
                // value, such as "External", sends FR:E ON.
                string p = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1d);

                if (!p.Equals("!N/A!"))
                {
                    if (p.Equals("Internal"))
                    {
                        WriteSafe("FR:E OFF");
                    }
                    else
                    {
                        WriteSafe("FR:E ON");
                    }

                }

                // The comparison is exact against Boolean.TrueString ("True"). Only that string
                // switches the preamplifier on; any other string, including "true" in lower case,
                // sends PREA OFF.
                p = Utils.ReadParameterValue(parameters, "Preamplifier");

                if (p == System.Boolean.TrueString)
                {
                    WriteSafe("PREA ON");
                }
                else
                {
                    WriteSafe("PREA OFF");
                }

                p = Utils.ReadParameterValue(parameters, "Detector");

                // The detector value is appended verbatim, so the description's PEAK becomes "DET
                // PEAK". The description's Values list is therefore also the instrument's
                // vocabulary.
                WriteSafe("DET " + p);

                WriteSafe("A:M LOWNOISE");


                // This uses the same exact "True" test as the preamplifier. Only that string sends
                // G ON, and anything else sends G OFF.
                p = Utils.ReadParameterValue(parameters, "TrackingGenerator");

                if (p == System.Boolean.TrueString)
                {
                    WriteSafe("G ON");
                }
                else
                {
                    WriteSafe("G OFF");
                }

            }

        }

        public override void Interrupt()
        {
        }

        /// <summary>
        /// Method to do the actual measuring
        /// </summary>
        /// <param name="parameters">XML containing the measurement parameters</param>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // A null description ends the call with no instrument traffic and no data event.
            if (parameters == null)
            {
                return;
            }

            // Without a SingleFrequency parameter, nothing is written or read and no event is
            // raised.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // The Start value is sent as text after "FR". The frequency stored with the data
                // point is read again from Start further down, not queried back from the
                // instrument.
                string freqString = Utils.ReadParameterValue(parameters, "Start", 0, true, 1d);

                WriteSafe("FR " + freqString);

                String paramVal = Utils.ReadParameterValue(parameters, "InputAttenuator", 0, true, 1d);
                // Only the exact string "Auto" enables automatic attenuation. Any other value is
                // appended after "A " as a fixed setting. InitDevice has already sent H OF before
                // this runs.
                if (paramVal == "Auto")
                {
                    WriteSafe("A:A ON");
                }
                else
                {
                    WriteSafe("A " + paramVal);
                }

                // The bandwidth and measurement-time strings are appended to their commands
                // without checking them against the Min and Max in the description.
                paramVal = Utils.ReadParameterValue(parameters, "Rbw", 0, true, 1d);
               
                WriteSafe("BANDWIDTH:IF " + paramVal);
               
                paramVal = Utils.ReadParameterValue(parameters, "SweepTime", 0, true, 1d);

                WriteSafe("ME:T " + paramVal);

                // The level is read straight after the query is written. The reply text is
                // converted to a double and then passed through RoundNicely before it is stored.
                Write("LE?");

                string levelString = ReadString();
                double level = Utility.StringToDouble(levelString);
                level = Utility.RoundNicely(level);

                // result refers to the same wrapper object as parameters, so AddDataPoint adds the
                // point to the description passed in by the caller.
                DeviceDescriptionWrapper result = parameters;
                // This reads Start through the shorter overload and converts it to a double to use
                // as the point's x value, paired with the rounded level as y.
                double freq = Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start"));
                result.AddDataPoint(freq, level);

                // Each call that reaches this point raises exactly one data event, and that event
                // carries a single frequency/level pair.
                this.MeasurementDataSendAsync(new DriverEventArgs(result.WrappedElement));
            }
        }
    }
}
