/*
 * Drives a swept spectrum analyzer over a text command link and takes single-frequency level
 * readings from it. The constructor publishes an XML description of the settable parameters and
 * their defaults. PreInit1 then trims that description to the connected instrument's installed
 * options and model. InitDevice resets and configures the instrument from the chosen parameters,
 * and StartMeasurement sets up and runs one sweep per call. Each call reports the peak marker
 * level as one data point at the requested frequency.
 */
using System;
using System.Threading;

using Daltalix.Hardware.Common;

using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Communication;


namespace Daltalix.Hardware.Drivers.Receiver.FSP_Series
{
    /// <summary>
    /// Shares state between calls: the option flags found in PreInit1, the identity saved there,
    /// and the last reference level seen by StartMeasurement.
    /// </summary>
    [Driver]
    public class FSP_Series : DeviceDriver
    {
        /// <summary>
        /// Set to true in PreInit1 when the option list reports the tracking generator; while
        /// false, both tracking generator parameters are removed from the description.
        /// </summary>
        bool preserveTg = false;
        bool preserveAt = false;
        /// <summary>
        /// Gates removal of a "Preamplifier" parameter in PreInit1.
        /// </summary>
        bool preservePa = false;

        public FSP_Series()
        {
            version = "1.1";
            name = "Rohde&Schwarz FSP Series";
            // Each parameter element lists its choices as Val entries and its default as Value,
            // and some also give Min and Max bounds and a unit. The Model value here is only a
            // starting value, because PreInit1 overwrites it with the model reported by the
            // instrument.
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
                                          <Values>
                                            <Val>Single</Val>
                                          </Values>
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>10Hz</Min>
                                          <Max>20MHz</Max>
                                          <Values customval='true'>                                            
                                            <Val>10MHz</Val>
                                            <Val>1MHz</Val>
                                            <Val>200kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>50kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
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
                                          <Min>2.5ms</Min>
                                          <Max>100s</Max>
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
                                        <Detector>
                                          <Values> 
                                            <Val>Apeak</Val>
                                            <Val>Negative</Val>
                                            <Val>Positive</Val>
                                            <Val>Sample</Val>
                                            <Val>RMS</Val>
                                            <Val>Average</Val>
                                            <Val>Qpeak</Val>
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
                                          <Min>-30dBm</Min>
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
                                                <Val>FSP-3</Val>
                                                <Val>FSP-7</Val>
                                                <Val>FSP-13</Val>
                                                <Val>FSP-30</Val>
                                                <Val>FSP-31</Val>
                                                <Val>FSP-40</Val>
                                           </Values>
                                           <Value>FSP-3</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>20Hz</Min>
                                          <Max>3GHz</Max>
                                          <Value>20Hz - 3GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM080306 FSP-3</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Runs before InitDevice and stores the identity that InitDevice later reads. Until this
        /// runs, devIDNInfo is null and the model check in InitDevice would throw.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            this.devIDNInfo = devIDNInfo;

            // Asks the instrument for its installed options with the standard *OPT? query and
            // splits the reply into one string per option.
            var options = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));


            foreach (String opt in options)
            {
                // Matches by substring, so any option string that contains "B9" turns the flag on.
                // The flag is never turned off, so repeated matches have no further effect.
                if (opt.Contains("B9"))
                {
                    System.Console.Out.WriteLine("Tracking generator built in.");
                    preserveTg = true;
                }
            }


            // Removes the tracking generator entries before the user can pick them when the option
            // is absent, so InitDevice does not find them later.
            if (!preserveTg)
            {
                descWrapper.RemoveParameter("TrackingGeneratorLevel");
                descWrapper.RemoveParameter("TrackingGenerator");
            }
            if (!preservePa)
            {
                descWrapper.RemoveParameter("Preamplifier");
            }

            // Sets the frequency limits for each known model with the same 9 kHz lower bound. A
            // model not listed here falls through and keeps the 20 Hz to 3 GHz range from the XML.
            switch (devIDNInfo.Model)
            {
                case "FSP-3":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "3GHz");
                    break;
                case "FSP-7":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "7GHz");
                    break;
                case "FSP-13":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "13.6GHz");
                    break;
                case "FSP-30":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "30GHz");
                    break;
                case "FSP-31":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "31GHz");
                    break;
                case "FSP-40":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "40GHz");
                    break;
            }
            // Copies the reported model into the description even when the switch did not
            // recognise it.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;


        }

        /// <summary>
        /// Order matters here: service requests are enabled before the reset, and *RST followed by
        /// *CLS puts every later setting on top of the instrument defaults with an empty status and
        /// error queue.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();
            WriteSafe("*RST;*CLS;");
            // The power-unit command is skipped for one model, which is compared by its exact
            // model string.
            if (devIDNInfo.Model != "FSP-30")
            {
                WriteSafe(":UNIT:POW DBM");
            }
            // Selects binary real format for trace data transfers.
            WriteSafe(":FORM:DATA REAL");

            // All of the remaining configuration runs only when the parameter set contains
            // "SingleFrequency", which is the same test StartMeasurement uses.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                WriteSafe("INSTRUMENT SANALYZER");

                String refosc = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false);
                // The code treats "!N/A!" as the marker for a parameter with no value and then
                // sends no reference oscillator command.
                if (!refosc.Equals("!N/A!"))
                {
                    if (refosc.Equals("Internal"))
                    {
                        WriteSafe("ROSC:SOUR INT;");
                    }
                    else
                    {
                        // Switches to internal first and then to external, waiting one second
                        // after each switch so the frequency status reflects the new source before
                        // it is queried.
                        WriteSafe("ROSC:SOUR INT;");
                        Thread.Sleep(1000);
                        WriteSafe("ROSC:SOUR EXT;");
                        Thread.Sleep(1000);
                        // Byte.Parse throws on a reply that is not an integer from 0 to 255. For
                        // example, a reply of "2" gives 2 & 0x02 = 2, which counts as unlocked.
                        Byte ques = Byte.Parse((QueryCommand("STAT:QUES:FREQ?").Trim()));
                        if ((ques & (0x02)) > 0) // bit 0x02 indicates FI reference unlocked
                        {
                            // Falls back to the internal reference before throwing, so a failed
                            // lock does not leave the instrument on the external source.
                            WriteSafe("ROSC:SOUR INT;");
                            throw new DeviceErrorException("LO UNLOCKED");
                        }
                    }
                }

                // Turns off continuous sweeping so that the INIT in StartMeasurement triggers
                // exactly one sweep.
                WriteSafe(":INIT:CONT OFF");

                // Sends the chosen detector name as written, so the Val entries in the description
                // must be names the instrument accepts.
                String det = Utils.ReadParameterValue(parameters, "Detector");
                if (det == "Auto")
                {
                    WriteSafe("SENSE:DETECTOR:AUTO ON");
                }
                else if (det != "!N/A!")
                {
                    WriteSafe("SENSE:DETECTOR " + det);
                }

                
                // Reuses det to hold the tracking generator flag, which is compared with
                // bool.TrueString, that is "True". The level is only written after the output has
                // been switched on.
                det = Utils.ReadParameterValue(parameters, "TrackingGenerator");
                if (det == bool.TrueString)
                {
                    det = Utils.ReadParameterValue(parameters, "TrackingGeneratorLevel");

                    WriteSafe("OUTP ON");
                    WriteSafe("SOUR:POW " + det);
                }
            }
        }

        public override void Interrupt()
        {           
        }
        private DeviceInfo devIDNInfo;
        /// <summary>
        /// Keeps the last available reference level across calls. A later call whose ReferenceLevel
        /// is "!N/A!" checks the range against this older value instead.
        /// </summary>
        string revlevel_actual;

        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // A null parameter set returns without touching the instrument, and a set without
            // "SingleFrequency" also does nothing.
            if (parameters == null) { return; }

            if (parameters.GetParameter("SingleFrequency") != null)
            {
                String freq = Utils.ReadParameterValue(parameters, "Start");
                // The Start parameter becomes the center frequency, so the span is centred on it
                // and the data point is reported at the same frequency.
                WriteSafe("SENSE:FREQUENCY:CENTER " + freq);                


                String text = Utils.ReadParameterValue(parameters, "InputAttenuator");
                if (text == "Auto")
                {
                    WriteSafe("INPUT:ATTENUATION:AUTO ON");
                }
                else
                {
                    WriteSafe("INPUT:ATTENUATION " + text);
                }

                /* set true reference level */
                String ref_level_unmodified = Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, false);
                if (ref_level_unmodified != "!N/A!")
                {
                    revlevel_actual = ref_level_unmodified;
                }
                // Queries the instrument for its allowed reference level limits, which depend on
                // the attenuation just set. That is why the attenuator has to be written before
                // this check.
                string maxrlevel = base.QueryCommand(":CALC:STAT:SCAL:X:RLEV? MAX").Trim();
                string minrlevel = base.QueryCommand(":CALC:STAT:SCAL:X:RLEV? MIN").Trim();

                // Casting to int truncates toward zero on both the limits and the requested value.
                // For example, -10.7 and -10.2 both become -10 before the comparison.
                var max_reflevel = (int)Utility.StringToDouble(maxrlevel);
                var min_reflevel = (int)Utility.StringToDouble(minrlevel);

                var showed_reflevel = (int)Utility.StringToDouble(revlevel_actual);

                // Rejects an out-of-range level before anything is written. For example, with
                // limits -130 and 30, a request of 40 throws and the instrument keeps its previous
                // reference level.
                if (showed_reflevel < min_reflevel || showed_reflevel > max_reflevel)
                {
                    throw new DeviceErrorException("Can not set REV LEVEL " + revlevel_actual + "dBm, check attenuator");
                }
                // Reads ReferenceLevel again with the default arguments, and it is this value that
                // is sent rather than the one checked above.
                text = Utils.ReadParameterValue(parameters, "ReferenceLevel");
                WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + text);                


                text = Utils.ReadParameterValue(parameters, "Span");
                WriteSafe("SENSE:FREQUENCY:SPAN " + text);                


                text = Utils.ReadParameterValue(parameters, "Rbw");
                WriteSafe("SENSE:BAND:RESOLUTION " + text);                


                text = Utils.ReadParameterValue(parameters, "Vbw");
                WriteSafe("SENSE:BAND:VIDEO " + text);                


                text = Utils.ReadParameterValue(parameters, "SweepTime");
                if (text == "Auto")
                {
                    WriteSafe("SENSE:SWEEP:TIME:AUTO ON;");
                    
                } else
                {
                    WriteSafe("SENSE:SWEEP:TIME " + text);
                    
                }
                // Bit 0x100 of the questionable condition register is tested after all sweep
                // settings have been written. For example, a reply of "256" gives 256 & 0x100 =
                // 256, so the instrument reports an uncalibrated setup and the method throws
                // before any sweep is started.
                if ( (Convert.ToUInt16(QueryCommand("STAT:QUES:COND?").Trim()) & 0x100 ) > 0 )
                {
                    throw new DeviceErrorException("UNCAL: e.g. sweeptime too low");
                }

                String swt = QueryCommand("SWE:TIME?").Trim();
                // Widens the service request timeout by the reported sweep time, truncated. For
                // example, a reply of 2.5 gives 10 + 2 = 12, and a reply of 0.05 leaves it at 10.
                SetSRQTimeout(10 + (int) Utility.StringToDouble(swt));

                
                // Clears the status registers so that a stale event cannot satisfy the wait for
                // this sweep.
                WriteSafe("*CLS");
                WriteSafe("INIT;");

                // Restores the base timeout of 10 once the sweep has been started, so the marker
                // queries that follow do not inherit the longer value.
                SetSRQTimeout(10);
                // Places the marker on the highest point of the finished trace. Its level is then
                // read as text through a plain Write and ReadString pair.
                WriteSafe("CALC:MARK:MAX;");                

                Write("CALC:MARK:Y?;");
                
                text = ReadString();                

                // The reply is parsed as a number and then rounded by RoundNicely before it is
                // stored.
                double dB = Utility.StringToDouble(text);
                dB = Utility.RoundNicely(dB);

                // d_temp refers to the same wrapper as parameters, so the data point is added to
                // the caller's parameter set.
                DeviceDescriptionWrapper d_temp = parameters;
                // Uses the Start value read with the same arguments as the reference oscillator
                // lookup as the x coordinate, which pairs the peak level with the tuned center
                // frequency.
                double freq_t = Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false));
                d_temp.AddDataPoint(freq_t, dB);
                // Publishes the wrapper's element, with the new point included, through the
                // asynchronous measurement data event.
                MeasurementDataSendAsync(new DriverEventArgs(d_temp.WrappedElement));
            }
        }
    }
}
