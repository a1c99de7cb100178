/*
 * Runs a spectrum analyzer through SCPI text commands as a DeviceDriver that takes
 * single-frequency level readings. The constructor supplies an XML device description of
 * selectable settings and defaults. PreInit1 trims and re-ranges that description from the
 * instrument's option list and model. InitDevice resets the instrument, applies once-per-setup
 * settings and stores the averaging count in avg. StartMeasurement then tunes, checks the
 * reference level and calibration status, takes avg marker-peak readings, averages them and sends
 * one data point back asynchronously. fcor and revlevel_actual persist between measurements and
 * are reused when their parameters are unavailable.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;


namespace Daltalix.Hardware.Drivers.Receiver.FSU_Series
{
   

    [Driver()]
    public class FSU_Series : DeviceDriver
    {
        /// <summary>
        /// Set in PreInit1 when the option list reports the tracking-generator code; if it stays
        /// false the tracking-generator parameters are removed from the description.
        /// </summary>
        bool preserveTg = false;
        bool preserveAt = false;
        /// <summary>
        /// Same role as preserveTg, for the preamplifier parameter.
        /// </summary>
        bool preservePa = false;
        /// <summary>
        /// Last reference level read as plain text; it is kept when a later read returns "!N/A!",
        /// so the range check reuses the previous request.
        /// </summary>
        string revlevel_actual;
        /// <summary>
        /// Number of sweeps averaged per measurement; set in InitDevice and used as both the loop
        /// count and the divisor in StartMeasurement.
        /// </summary>
        int avg = 1;
        /// <summary>
        /// Frequency correction factor handed to the Start read; it keeps its last value when
        /// FreqencyErrorCor reads "!N/A!".
        /// </summary>
        double fcor;

        public FSU_Series()
        {
            version = "1.3";
            name = "Rohde&Schwarz FSU Series";
            // Parameter names in this XML must match the strings used by the methods below,
            // including the spellings "FreqencyErrorCor" and "ReferenceOscilator". PreInit1 edits
            // this tree by removing nodes and overwriting Min/Max ranges, and the FrequencyRange
            // default of 20Hz to 3GHz stays in place only for models its switch does not list.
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
                                          <Value>20</Value>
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
                                          <Min>-50dBm</Min>
                                          <Max>20dBm</Max>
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
                                          <Max>75dB</Max>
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
                                            <Val>Auto</Val>                                            
                                          </Values>
                                          <Value>False</Value>
                                        </Preamplifier>
                                        <Detector>
                                          <Values> 
                                            <Val>Apeak</Val>
                                            <Val>Negative</Val>
                                            <Val>Positive</Val>
                                            <Val>Sample</Val>
                                            <Val>RMS</Val>
                                            <Val>Average</Val>
                                            <Val>Qpeak</Val>
                                            <Val>CAverage</Val>
                                            <Val>CRMS</Val>
                                            <Val>Auto</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </Detector>
                                        <Averaging type='System.Double'>
                                          <Min>1</Min>
                                          <Max>100</Max>
                                          <Values customval='true'>
                                            <Val>1</Val>
                                            <Val>3</Val>
                                            <Val>10</Val>
                                          </Values>
                                          <Value>1</Value>
                                        </Averaging>
                                       <FreqencyErrorCor type='System.Double'>
                                           <Values customval='true'>
                                            <Val>1.0</Val>
                                            <Val>0.99998721</Val>
                                           </Values>
                                          <Value>1.0</Value>
                                        </FreqencyErrorCor>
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
                                          <Max>5dBm</Max>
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
                                                <Val>FSU-3</Val>
                                                <Val>FSU-8</Val>
                                                <Val>FSU-26</Val>
                                                <Val>FSU-31</Val>
                                                <Val>FSU-32</Val>
                                                <Val>FSU-43</Val>
                                                <Val>FSU-46</Val>
                                                <Val>FSU-50</Val>
                                                <Val>FSU-67</Val>
                                           </Values>
                                           <Value>FSU-3</Value>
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
                                          <Value>XY090130 FSU43</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }

        #region Overrides of DeviceDriver



        /// <summary>
        /// Adapts the description to the connected unit: its installed options decide which
        /// parameters remain, and its reported model decides the frequency range and, for one
        /// model, the Rbw range.
        /// </summary>
        protected override void PreInit1(Measurement.Settings.DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Each option code is tested with Contains, so a code matches if the searched text
            // appears anywhere in it.
            foreach (var val in HardwareWorker.ParseOPTString(QueryCommand("*OPT?")))
            {
                if (val.Contains("B9")) { Console.Out.WriteLine("Tracking generator built in."); preserveTg = true; }
                // Lowers the TrackingGeneratorLevel minimum from -30dBm to -100dBm and keeps the
                // 5dBm maximum. This runs before the removal step below, so without the
                // tracking-generator option the widened node is still removed.
                if (val.Contains("B12")) { Console.Out.WriteLine("Attenuator for tracking generator built in."); Utils.SetParameterRange(descWrapper, "-100dBm", "5dBm", "TrackingGeneratorLevel"); }
                if (val.Contains("B23")) { Console.Out.WriteLine("Preamplifier built in."); preservePa = true; }
            }

            // Drops both tracking-generator nodes together, so a level setting cannot remain
            // without the on/off switch.
            if (preserveTg == false) { descWrapper.RemoveParameter("TrackingGeneratorLevel"); descWrapper.RemoveParameter("TrackingGenerator"); }
            if (preservePa == false) { descWrapper.RemoveParameter("Preamplifier"); }

            // The model string comes from the identification reply and must match a case exactly.
            // An unmatched model keeps the description's default frequency range.
            switch (devIDNInfo.Model)
            {
                case "FSU-3":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "3.6GHz");
                    break;
                case "FSU-8":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "8GHz");
                    break;
                case "FSU-26":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "26.6GHz");
                    break;
                case "FSU-31":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "31GHz");
                    break;
                case "FSU-32":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "32GHz");
                    break;
                case "FSU-43":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "43GHz");
                    // Besides its frequency range, this model has its Rbw maximum lowered from the
                    // description's 20MHz to 10MHz.
                    Utils.SetParameterRange(descWrapper, "10Hz", "10MHz", "Rbw");
                    break;
                case "FSU-46":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "40GHz");
                    break;
                case "FSU-50":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "50GHz");
                    break;
                case "FSU-67":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "67GHz");
                    break;
            }

            // Records the reported model even when no case above matched.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }



        /// <summary>
        /// Fixed order: reset and clear, global units and format, then mode-specific settings only
        /// when the description contains SingleFrequency.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {

            
            // Enables the service requests whose timeout StartMeasurement adjusts around each
            // sweep.
            EnableSRQ();
            // Must come before every other setting, because a reset after them would return them
            // all to instrument defaults.
            WriteSafe("*RST;*CLS;");
            // Makes marker readings come back in dBm, the unit that the reference-level check and
            // the averaged data point assume.
            WriteSafe(":UNIT:POW DBM");
            WriteSafe(":FORM:DATA REAL");

            // Without a SingleFrequency parameter only the reset, unit and format commands above
            // are sent, and avg keeps its previous value.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                WriteSafe("INSTRUMENT SANALYZER");

                // The value "!N/A!" leaves the oscillator source as the reset left it; any value
                // other than "Internal" is treated as External.
                var refosc = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1.0);
                
                    if (refosc.Equals("!N/A!"))
                    {
                        //no instruction, so do nothing
                    }
                    else
                    {
                        if (refosc.Equals("Internal"))
                        {
                            //set internal reference
                            WriteSafe("ROSC:SOUR INT;");
                        }
                        else //1==External
                        {

                            // Selecting internal first, then external, with one-second pauses
                            // gives the reference time to settle before its lock bit is read.
                            WriteSafe("ROSC:SOUR INT;");
                            System.Threading.Thread.Sleep(1000);
                            WriteSafe("ROSC:SOUR EXT;");
                            System.Threading.Thread.Sleep(1000);


                            // The questionable-frequency register comes back as decimal text, and
                            // the bit with value 2 is tested. For example, "2" gives 2 & 2 = 2, so
                            // the driver reverts to internal and throws; "0" passes. Byte.Parse
                            // throws on non-numeric text or values above 255.
                            if (((Byte.Parse(QueryCommand("STAT:QUES:FREQ?").Trim()) & 2) > 0) != false)
                            {
                                WriteSafe("ROSC:SOUR INT;");
                                throw new DeviceErrorException("LO UNLOCKED");
                            }


                        }
                    }
                

                // Single-sweep mode, so each INIT sent in StartMeasurement runs exactly one sweep.
                WriteSafe(":INIT:CONT OFF");//disable continuous reloading of the trace

                // Only the exact strings "True", "False" and "Auto" send a command; anything else,
                // such as a removed parameter, leaves the reset state.
                var preampl = Utils.ReadParameterValue(parameters, "Preamplifier");
                if (preampl == "True")
                    WriteSafe("INP:GAIN:STAT ON");
                else if (preampl == "False")
                    WriteSafe("INP:GAIN:STAT OFF");
                else if (preampl == "Auto")
                    WriteSafe("INP:GAIN:AUTO ON");

                var detector = Utils.ReadParameterValue(parameters, "Detector");
                // Any other non-empty detector name is sent verbatim, for example "RMS" becomes
                // "SENSE:DETECTOR RMS".
                if (!string.IsNullOrEmpty(detector) && detector != "Auto" && detector != "!N/A!")
                    WriteSafe("SENSE:DETECTOR " + detector);
                else if (detector == "Auto")
                    WriteSafe("SENSE:DETECTOR:AUTO ON");

                var tg = Utils.ReadParameterValue(parameters, "TrackingGenerator");
                // The output is only switched on here, never off; an off state relies on the
                // earlier reset.
                if (tg == "True")
                {
                    var tg_level = Utils.ReadParameterValue(parameters, "TrackingGeneratorLevel");
                    WriteSafe("OUTP ON");
                    // The level text is appended exactly as ReadParameterValue returns it.
                    WriteSafe("SOUR:POW " + tg_level);
                }

                var avg_ = Utils.ReadParameterValue(parameters, "Averaging");
                // Casting truncates, so "3" gives 3 and "2.7" gives 2; the result sets how many
                // sweeps StartMeasurement averages.
                avg = (int)Daltalix.Common.Utility.StringToDouble(avg_);


            }

        }

        public override void Interrupt()
        {
            // Stops a sweep in progress.
            WriteSafe(@":ABORT");
        }

               
        /// <summary>
        /// Applies the per-measurement settings, validates them, takes avg peak readings and sends
        /// their mean as one point. It relies on InitDevice having put the instrument into
        /// single-sweep mode and set avg.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // A null description returns without sending anything or producing data.
            if (parameters == null)
                return;

            if (parameters.GetParameter("SingleFrequency") != null)
            {
                #region 1. Setting the parameters

                // Before the first available correction value is read, fcor holds its default of
                // 0.0.
                var fcora = Utils.ReadParameterValue(parameters, "FreqencyErrorCor", 0, false, 1.0);
                if (fcora != "!N/A!")
                    fcor = Daltalix.Common.Utility.StringToDouble(fcora);

                // Only this read receives fcor; every other read here passes 1.0. The data point
                // below reads Start again with 1, so its x value is not read through fcor.
                var v = Utils.ReadParameterValue(parameters, "Start", 0, true, fcor);
                WriteSafe(@"SENSE:FREQUENCY:CENTER " + v);

                var i_a = Utils.ReadParameterValue(parameters, "InputAttenuator", 0, true, 1.0);
                // "Auto" switches on automatic attenuation, and any other value is sent as given.
                // The attenuation is written before the reference-level limits are queried below.
                if (i_a == "Auto")
                    WriteSafe("INPUT:ATTENUATION:AUTO ON");
                else
                    WriteSafe("INPUT:ATTENUATION " + i_a);
               
                
                // Read with false for the numeric range check; the same parameter is read again
                // with true before it is sent.
                var re = Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, false, 1.0);
                if (re != "!N/A!")
                    revlevel_actual = re;

                // The instrument reports its current allowed reference-level range, queried after
                // the attenuation above is set, as the error text's hint to the attenuator
                // reflects.
                var max = QueryCommand(":CALC:STAT:SCAL:X:RLEV? MAX").Trim();
                var min = QueryCommand(":CALC:STAT:SCAL:X:RLEV? MIN").Trim();


                var max_val = (int)Daltalix.Measurement.Settings.Utility.StringToDouble(max);
                var min_val = (int)Daltalix.Measurement.Settings.Utility.StringToDouble(min);
                // All three values are truncated to integers before comparing, for example "-20.5"
                // becomes -20.
                var revlevel_actual_val = (int)Daltalix.Measurement.Settings.Utility.StringToDouble(revlevel_actual);

                // Example: limits -50..20 with a request of "25" gives 25 > 20, so the measurement
                // throws before any sweep is started.
                if ((revlevel_actual_val < min_val) || (revlevel_actual_val > max_val))
                {
                    throw new DeviceErrorException("Can not set REV LEVEL " + revlevel_actual + "dBm, check attenuator");
                }
                v = Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, true, 1.0);
                WriteSafe(@":DISP:WIND:TRAC:Y:RLEV " + v);

                v = Utils.ReadParameterValue(parameters, "Span", 0, true, 1.0);
                WriteSafe(@"SENSE:FREQUENCY:SPAN " + v);
                v = Utils.ReadParameterValue(parameters, "Rbw", 0, true, 1.0);
                WriteSafe(@"SENSE:BAND:RESOLUTION " + v);
                v = Utils.ReadParameterValue(parameters, "Vbw", 0, true, 1.0);
                WriteSafe(@"SENSE:BAND:VIDEO " + v);
                v = Utils.ReadParameterValue(parameters, "SweepTime", 0, true, 1.0);
                // "Auto" enables automatic sweep time, and any other value is sent as a fixed
                // time.
                if (v == "Auto")
                {
                    WriteSafe(@"SENSE:SWEEP:TIME:AUTO ON;");
                }
                else
                {
                    WriteSafe(@"SENSE:SWEEP:TIME " + v);
                }

                #endregion


                // Check if sweeptime gets uncorrect (too low followed by command *CLS
                if ((Convert.ToUInt16(QueryCommand("STAT:QUES:COND?").Trim()) & 256) > 0)
                {
                    // The questionable-condition register is read as decimal text and the bit with
                    // value 256 marks an uncalibrated state; for example, "256" throws and "0"
                    // continues. Convert.ToUInt16 throws on non-numeric text or values above
                    // 65535.
                    throw new Daltalix.Hardware.Communication.DeviceErrorException("UNCAL: e.g. sweeptime too low");
                }


                #region 2. Getting the points

                // Sums the marker readings in dBm, so the result is the arithmetic mean of the dB
                // values: -40.2, -40.4 and -40.0 with avg = 3 sum to -120.6 and give -40.2.
                double avgpeak = 0.0;
                for (var j = 0; j < avg; j++)
                {
                    // The actual sweep time is queried on each pass, and the timeout becomes 10
                    // plus its whole seconds; for example, "2.5" gives 12.
                    var s_sweep_time = QueryCommand("SWE:TIME?").Trim();
                    //then set a TMOUT in seconds ... with very small sweeptime
                    SetSRQTimeout(10 + (int)Daltalix.Measurement.Settings.Utility.StringToDouble(s_sweep_time));

                    //generate a measurement mit INIT; after sending *CLS for reseting the SRQ Status
                    WriteSafe("*CLS");
                    // *CLS is sent first so that status left from the previous sweep is cleared
                    // before this sweep's INIT.
                    WriteSafe("INIT;");

                    //then reset tha SRQ to short Timeouts
                    SetSRQTimeout(10);

                    //then generate measured peak marker and fetch this value
                    WriteSafe(@"CALC:MARK:MAX;");
                    // Uses Write rather than WriteSafe because the query's reply must be collected
                    // by the ReadString that follows; the two calls have to stay paired.
                    Write(@"CALC:MARK:Y?;");

                    var rstr = ReadString();

                    // The reply text is parsed as a number, so the marker level must come back as
                    // plain numeric text.
                    avgpeak = avgpeak + Daltalix.Measurement.Settings.Utility.StringToDouble(rstr);
                }
                #endregion


                // Divides by the same avg that bounded the loop.
                var ypoint = Daltalix.Measurement.Settings.Utility.RoundNicely(avgpeak/avg);
                // data is the same wrapper as parameters, so the point is added to the caller's
                // description. Its x value is the Start value read with false and 1, and its y
                // value is the rounded mean peak.
                var data = parameters; data.AddDataPoint(Daltalix.Measurement.Settings.Utility.StringToDouble(Daltalix.Hardware.Common.Utils.ReadParameterValue(parameters, "Start", 0, false, 1)), ypoint);

                //send back this value to Control.. 
                MeasurementDataSendAsync(new DriverEventArgs(data.WrappedElement));


            }

        }



        #endregion
    }
}
