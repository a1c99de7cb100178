/*
 * Drives a Rohde&Schwarz ESI-family test receiver over a command channel in single-frequency mode
 * and reports one peak amplitude for each measurement. The constructor fills in the driver's name,
 * version and an XML device description of allowed parameter values and defaults. PreInit1 then
 * trims that description to the connected unit, using its *OPT? option list and its reported
 * model. InitDevice resets the instrument and applies the settings that stay fixed for a session.
 * StartMeasurement sets frequency, level, bandwidths and sweep time, runs one sweep, reads the
 * marker peak and sends it on as a data point.
 */
using System;

using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;

using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using System.Collections.Generic;



namespace Daltalix.Hardware.Drivers.Receiver.ESI_Analyzer_Series
{
    /// <summary>
    ///  Implements control of the R&S ESI 7, 26, 40 test receiver. 
    /// </summary>
    [Driver()]
    public class ESI_Analyzer_Series : DeviceDriver
    {
        /// <summary>
        /// Set to true in PreInit1 when any option reported by *OPT? contains "B10". While it is
        /// false, PreInit1 removes both tracking generator parameters from the description.
        /// </summary>
        private bool preserveTg;

        /// <summary>
        /// Only sets identity fields and the description text; no instrument communication happens
        /// here.
        /// </summary>
        public ESI_Analyzer_Series()
            : base()
        {
            version = "1.3";
            name = "Rohde&Schwarz ESI Analyzer Series";

            // Each parameter element lists its selectable values, its default in Value, and for
            // numeric ones a unit and Min/Max bounds. The DeviceInfo defaults for Model and
            // FrequencyRange are overwritten in PreInit1 once the real instrument has been
            // queried.
            deviceDescription = @"<Devicedescription>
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
                                        <FrequencyMode>
                                          <Values>
                                            <Val>Single</Val>
                                          </Values>
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>10MHz</Max>
                                          <Values customval='true'>                                            
                                            <Val>10MHz</Val>
                                            <Val>2MHz</Val>
                                            <Val>1MHz</Val>
                                            <Val>200kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>
                                        <Vbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>10MHz</Max>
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
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>0.001ms</Min>
                                          <Max>1000s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>
                                            <Val>50ms</Val>
                                            <Val>10ms</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-130dBm</Min>
                                          <Max>30dBm</Max>
                                          <Values customval='true'>
                                            <Val>20dBm</Val> 
                                            <Val>10dBm</Val> 
                                            <Val>0dBm</Val> 
                                            <Val>-10dBm</Val> 
                                            <Val>-20dBm</Val>
                                            <Val>ParameterFile</Val>                                        
                                          </Values>
                                          <Value>0dBm</Value>
                                        </ReferenceLevel>
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>0dB</Min>
                                          <Max>70dB</Max>
                                          <Values customval='true'>
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
                                            <Val>30dB</Val>
                                            <Val>Auto</Val>                                            
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10dB</Value>
                                        </InputAttenuator>
                                        <Input>
                                          <Min>1</Min>
                                          <Max>2</Max>
                                          <Values customval ='false'>
                                            <Val>1</Val>
                                            <Val>2</Val>                                            
                                          </Values>
                                          <Value>1</Value>
                                        </Input>
                                        <Preamplifier type='System.Boolean'>
                                          <Values>
                                            <Val>True</Val>
                                            <Val>False</Val>
                                            <Val>Auto</Val>                                            
                                          </Values>
                                          <Value>False</Value>
                                        </Preamplifier>
                                        <Detector>
                                          <Values>
                                            <Val>Average</Val>
                                            <Val>Positive</Val>
                                            <Val>Negative</Val>
                                            <Val>Sample</Val>
                                            <Val>RMS</Val>
                                            <Val>Auto</Val>
                                          </Values>
                                          <Value>Auto</Value>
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
                                        <TrackingGeneratorLevel unit='dBm' type='System.Double'>
                                          <Min>-90dBm</Min>
                                          <Max>0dBm</Max>
                                          <Values customval='true'>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </TrackingGeneratorLevel>
                                      </Parameters>
                                     <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>ESI 7</Val>
                                                <Val>ESIB 7</Val>
                                                <Val>ESI 26</Val>
                                                <Val>ESIB 26</Val>
                                                <Val>ESI 40</Val>
                                                <Val>ESIB 40</Val>
                                           </Values>
                                           <Value>ESI 26</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>1kHz</Min>
                                          <Max>26.5GHz</Max>
                                          <Value>1kHz - 7GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>QT070913 ESI7</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Runs before InitDevice with the parsed description and the instrument's identity. It
        /// adapts the offered parameters and frequency limits to the actual hardware.
        /// </summary>
        protected override void PreInit1(Daltalix.Measurement.Settings.DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // The option string is split by HardwareWorker.ParseOPTString, and each entry is
            // scanned on its own. For example, a list containing an entry with "B10" marks the
            // tracking generator as present.
            List<string> opts = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
            foreach (string s in opts)
            {
                if (s.Contains("B10"))
                {
                    Console.Out.WriteLine("Tracking generator built in.");
                    preserveTg = true;
                }
            }

            // Removing these parameters hides tracking generator settings for units without the
            // option. InitDevice then reads "TrackingGenerator" from a description that no longer
            // contains it.
            if (!preserveTg)
            {
                descWrapper.RemoveParameter("TrackingGeneratorLevel");
                descWrapper.RemoveParameter("TrackingGenerator");
            }

            // "ESIB" models also start with "ESI", so they take this path too. The checks run in
            // the order 7, 26, 40, and the first match wins. For example, "ESIB 26" has no "7",
            // matches "26", and gets 20Hz to 26.5GHz. A model that matches none of the three keeps
            // the range from the description text.
            if (devIDNInfo.Model.StartsWith("ESI"))
            {
                if (devIDNInfo.Model.Contains("7"))
                {
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "7GHz");
                }
                else if (devIDNInfo.Model.Contains("26"))
                {
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "26.5GHz");
                }
                else if (devIDNInfo.Model.Contains("40"))
                {
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "40GHz");
                } 
            }

            // Stores the model string as reported by the instrument, even if it is not one of the
            // listed Model values.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        public override void InitDevice(Daltalix.Measurement.Settings.DeviceDescriptionWrapper parameters)
        {        
            // Service requests are enabled and the status byte filter is set before the reset.
            // Later WriteSafe calls in this method then run with that configuration in place.
            EnableSRQ();            
            SetSTBFilter(172);

            // *RST puts the instrument in a known state before any settings are applied. *CLS
            // clears status left from earlier activity.
            WriteSafe("*RST;*CLS;");
            Write(":UNIT:PROB OFF;*CLS");
            WriteSafe(":UNIT:POW DBM");

            WriteSafe(":FORM:DATA REAL");

            // All remaining setup happens only when the description carries a "SingleFrequency"
            // parameter. Otherwise the instrument is left after the reset and unit and format
            // commands.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                WriteSafe("INSTRUMENT SANALYZER"); // We cant receive peak values in RECEVIER INSTRUMENT
                WriteSafe(":INIT:CONT OFF");

                // External refference clk
                string Rosc = Daltalix.Hardware.Common.Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1);
                // A value of "!N/A!" sends no reference oscillator command. Any value other than
                // "Internal" selects the external source.
                if (!Rosc.Equals("!N/A!"))
                {
                    if (Rosc.Equals("Internal"))
                    {
                        WriteSafe("ROSC:SOUR INT;");
                    }
                    else
                    {
                        WriteSafe("ROSC:SOUR EXT;");
                    }
                }

                string input = Utils.ReadParameterValue(parameters, "Input", 0, true, 1);
                // The Input value is appended directly to the command. For example, 2 gives
                // ":INP:TYPE INPUT2".
                WriteSafe(":INP:TYPE INPUT" + input);
                // Setup Preamplifier
               
                string Preampil = Utils.ReadParameterValue(parameters, "Preamplifier");
                // The value is compared with bool.TrueString and bool.FalseString, that is "True"
                // and "False", or with "Auto". Any other text sends no preamplifier command.
                if (Preampil == bool.TrueString)
                {
                    WriteSafe("INP:GAIN:STAT ON");
                }
                else if (Preampil == bool.FalseString)
                {
                    WriteSafe("INP:GAIN:STAT OFF");
                }
                else if (Preampil == "Auto")
                {
                    WriteSafe("INP:GAIN:AUTO ON");
                }

                // Detector

                string DET = Utils.ReadParameterValue(parameters, "Detector");
                // Any detector name other than "Auto" is passed through verbatim. For example,
                // "RMS" gives "SENSE:DETECTOR RMS".
                if (DET == "Auto")
                {
                    WriteSafe("SENSE:DETECTOR:AUTO ON");
                }
                else
                {
                    WriteSafe("SENSE:DETECTOR " + DET);
                }

                // Tracking generator level

                string tlev = Utils.ReadParameterValue(parameters, "TrackingGenerator");
                // Only the exact string "True" turns the output on and sets its power from
                // TrackingGeneratorLevel. For any other value, no OUTP or SOUR:POW command is
                // written here.
                if (tlev == bool.TrueString)
                {
                    tlev = Utils.ReadParameterValue(parameters, "TrackingGeneratorLevel");
                    WriteSafe("OUTP ON");
                    WriteSafe("SOUR:POW " + tlev);
                }
            }
        }

        /// <summary>
        /// Has an empty body, so calling it sends nothing to the instrument.
        /// </summary>
        public override void Interrupt()
        {
            //not really used for this driver
        }

        /// <summary>
        /// Does nothing for a null description or for one without "SingleFrequency". In that mode
        /// it performs the full set-sweep-read cycle once per call.
        /// </summary>
        protected override void StartMeasurement(Daltalix.Measurement.Settings.DeviceDescriptionWrapper parameters)
        {
            if (parameters == null) return;

            if (parameters.GetParameter("SingleFrequency") != null) // Reciever single frequency mode
            {
                // Status is cleared again at the start of each measurement, so leftovers from the
                // previous cycle do not affect this one.
                WriteSafe(":UNIT:PROB OFF;*CLS");

                // Center frequency
                string freq = Utils.ReadParameterValue(parameters, "Start", 0, true, 1);
                // The "Start" parameter is used as the center frequency. The span that follows
                // then sets the width around it.
                WriteSafe("SENSE:FREQUENCY:CENTER " + freq);

                // Input attenuator
                string att = Utils.ReadParameterValue(parameters, "InputAttenuator", 0, true, 1);
                // "Auto" switches on automatic attenuation. Any other value is sent as the
                // attenuation setting itself.
                if (att == "Auto")
                {
                    WriteSafe("INPUT:ATTENUATION:AUTO ON");
                }
                else
                {
                    WriteSafe("INPUT:ATTENUATION " + att);
                }

                // Reference level
                
                string refL = Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, true, 1);
                // The reference level goes through the display trace command. Like the other
                // values read here, it is appended to the command as returned.
                WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + refL);

                // Span
                string Spn = Utils.ReadParameterValue(parameters, "Span", 0, true, 1);
                WriteSafe("SENSE:FREQUENCY:SPAN " + Spn);

                // Rbw setup
                string rbwStr = Utils.ReadParameterValue(parameters, "Rbw", 0, true, 1);
                WriteSafe("SENSE:BAND:RESOLUTION " + rbwStr);

                // Vbw setup
                string vbwStr = Utils.ReadParameterValue(parameters, "Vbw", 0, true, 1);
                WriteSafe("SENSE:BAND:VIDEO " + vbwStr);

                // Sweep time
                string ST = Utils.ReadParameterValue(parameters, "SweepTime", 0, true, 1);
                // "Auto" lets the instrument choose the sweep time. Otherwise the chosen value is
                // written, and it is read back from the instrument just below.
                if (ST == "Auto")
                {
                    WriteSafe("SENSE:SWEEP:TIME:AUTO ON;");
                }
                else
                {
                    WriteSafe("SENSE:SWEEP:TIME " + ST);
                }

                // The sweep time is read back from the instrument rather than taken from the
                // parameter. This way an "Auto" setting also yields a concrete number.
                string sweepTime = QueryCommand("SWE:TIME?").Trim();
                //longer timeout since sweep can take a while
                SetSRQTimeout(10 + (int)Utility.StringToDouble(sweepTime));
                
                // *CLS is sent just before INIT, so the status seen for the sweep comes from this
                // sweep alone.
                WriteSafe("*CLS");
                
                WriteSafe("INIT;");
                
                //short timeout again
                SetSRQTimeout(10);

                // Maximum level
                WriteSafe("CALC:MARK:MAX;");
                
                // The query goes out with Write, and the reply is collected by the separate
                // ReadString call below instead of through QueryCommand.
                Write("CALC:MARK:Y?;");
                
                string amplStr = ReadString();
                // The reply text is converted to a number and passed through Utility.RoundNicely
                // before it is stored.
                double ampl = Utility.StringToDouble(amplStr);
                ampl = Utility.RoundNicely(ampl);

                // Result
                Daltalix.Measurement.Settings.DeviceDescriptionWrapper ddw =
                    (Daltalix.Measurement.Settings.DeviceDescriptionWrapper)parameters;
                // The x value of the data point is the "Start" frequency, read again with the
                // fourth argument set to false instead of true.
                double freqStr = Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false, 1));
                ddw.AddDataPoint(freqStr, ampl);
                // The wrapped element, which now holds the new data point, is sent on through the
                // asynchronous measurement data event.
                MeasurementDataSendAsync(new DriverEventArgs(ddw.WrappedElement));
            }
        }
    }
}
