/*
 * Drives a swept spectrum analyzer that reads single-frequency peak levels over GPIB. The
 * constructor publishes an XML description of every settable parameter, and PreInit1 trims that
 * description to the connected unit using its option list and identified model. InitDevice resets
 * the instrument and applies the session-wide settings. StartMeasurement applies the per-point
 * settings, runs one sweep, reads the marker peak and reports it as a data point at the Start
 * frequency. The sweep-and-read sequence expects continuous sweep to be off, and InitDevice is the
 * only code shown that turns it off.
 */
using System;
using System.Linq;
using System.Text;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Communication;

namespace Daltalix.Hardware.Drivers.FSE_Series
{
    /// <summary>
    /// Marks the class for the framework's driver discovery; the class itself only overrides base
    /// hooks and fills inherited fields.
    /// </summary>
    [DriverAttribute()]
    public class FSE_Series : DeviceDriver
    {
        /// <summary>
        /// Set to true by PreInit1 when the option list reports a tracking generator. Nothing shown
        /// resets it to false, so once set on an instance it stays set.
        /// </summary>
        bool preserveTg;

        /// <summary>
        /// Fills the inherited identification fields and the XML description that PreInit1 later
        /// edits per instrument.
        /// </summary>
        public FSE_Series()
        {
            version = "1.0";
            name = "Rohde&Schwarz FSE Series";
            // Each parameter element gives the choices offered (Values), the default (Value) and,
            // for numeric ones, Min/Max limits with units. Entries marked customval='true' accept
            // values outside the list. DeviceInfo entries are editable='false'. The
            // FrequencyRange, Rbw limits and Model default here are placeholders that PreInit1
            // overwrites for the known models. The ampersand in Manufacturer is escaped as &amp;
            // so the string stays well-formed XML.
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
                                          <Value>18</Value>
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
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-130dBm</Min>
                                          <Max>30dBm</Max>
                                          <Values customval='true'>
                                            <Val>20dBm</Val> 
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                            <Val>-30dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </ReferenceLevel>
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>0dB</Min>
                                          <Max>70dB</Max>
                                          <Values customval='true'>
                                            <Val>Auto</Val>                                            
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </InputAttenuator>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>10Hz</Min>
                                          <Max>10MHz</Max>
                                          <Values customval='true'>                                            
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>5kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>
                                        <Vbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>10MHz</Max>
                                          <Values customval='true'>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>5kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>1kHz</Value>
                                        </Vbw>
                                        <Span unit='MHz' type='System.Double'>
                                          <Min>0Hz</Min>
                                          <Max>2GHz</Max>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>50kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>50Hz</Val>
                                            <Val>0Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>100kHz</Value>
                                        </Span>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>200s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>50ms</Val>
                                            <Val>10ms</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>
                                        <Detector>
                                            <Values>
                                              <Val>Normal</Val>
                                              <Val>Negative</Val>
                                              <Val>Positive</Val>
                                              <Val>Sample</Val>
                                              <Val>RMS</Val>
                                           </Values>
                                            <Value>Normal</Value>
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
                                                <Val>FSEA 20</Val>
                                                <Val>FSEA 30</Val>
                                                <Val>FSEB 20</Val>
                                                <Val>FSEB 30</Val>
                                                <Val>FSEM 20</Val>
                                                <Val>FSEM 30</Val>
                                                <Val>FSEK 20</Val>
                                                <Val>FSEK 30</Val>
                                            </Values>
                                            <Value>FSEA 30</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>20Hz</Min>
                                          <Max>3.5GHz</Max>
                                          <Value>20Hz - 3.5GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM070912, FSEB</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Runs with the identification already read into devIDNInfo. It first queries the
        /// installed options to decide whether the tracking-generator parameters survive. It then
        /// narrows frequency and Rbw limits by model and finally records the model. For a model
        /// string not matched by the switch, the XML defaults stay in place, but Model is still
        /// overwritten with whatever the instrument reported.
        /// </summary>
        protected override void PreInit1(Measurement.Settings.DeviceDescriptionWrapper descWrapper, Communication.DeviceInfo devIDNInfo)
        {
            // The *OPT? reply is split into individual option strings. The checks below are
            // substring matches, so an entry only has to contain one of the identifiers.
            string[] opts = HardwareWorker.ParseOPTString(this.QueryCommand("*OPT?")).ToArray();
            foreach (var opt in opts)
            {
                // Either of the two option-identifier pairs below sets the same flag. The console
                // messages only distinguish the frequency reach and change nothing else.
                if (opt.Contains("FSE-B8") || opt.Contains("FSE-B9"))
                {
                    Console.Out.WriteLine("Tracking generator 3.5 GHz built in.");
                    this.preserveTg = true;
                }
                if (opt.Contains("FSE-B10") || opt.Contains("FSE-B11"))
                {
                    Console.Out.WriteLine("Tracking generator 7 GHz built in.");
                    this.preserveTg = true;
                }
            }

            // Without a generator option, both generator parameters are removed from the
            // description. Later reads of "TrackingGenerator" in InitDevice then cannot return the
            // string "True", so generator setup is skipped.
            if (!preserveTg)
            {
                descWrapper.RemoveParameter("TrackingGeneratorLevel");
                descWrapper.RemoveParameter("TrackingGenerator");
            }

            // Models ending in 20 get a 9kHz lower frequency limit and a 10Hz minimum Rbw. Those
            // ending in 30 get 20Hz and 1Hz. The upper limit comes from the model letter: 3.5GHz,
            // 7GHz, 26.5GHz or 40GHz. Rbw's 10MHz maximum is the same for all.
            switch(devIDNInfo.Model)
            {
                case "FSEA 20":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "3.5GHz");
                    Utils.SetParameterRange(descWrapper, "10Hz", "10MHz", "Rbw");
                    break;
                case "FSEA 30":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "3.5GHz");
                    Utils.SetParameterRange(descWrapper, "1Hz", "10MHz", "Rbw");
                    break;
                case "FSEB 20":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "7GHz");
                    Utils.SetParameterRange(descWrapper, "10Hz", "10MHz", "Rbw");
                    break;
                case "FSEB 30":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "7GHz");
                    Utils.SetParameterRange(descWrapper, "1Hz", "10MHz", "Rbw");
                    break;
                case "FSEM 20":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "26.5GHz");
                    Utils.SetParameterRange(descWrapper, "10Hz", "10MHz", "Rbw");
                    break;
                case "FSEM 30":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "26.5GHz");
                    Utils.SetParameterRange(descWrapper, "1Hz", "10MHz", "Rbw");
                    break;
                case "FSEK 20":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "40GHz");
                    Utils.SetParameterRange(descWrapper, "10Hz", "10MHz", "Rbw");
                    break;
                case "FSEK 30":
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "40GHz");
                    Utils.SetParameterRange(descWrapper, "1Hz", "10MHz", "Rbw");
                    break;
            }

            // Assumes the description still contains a Model parameter; GetParameter's result is
            // used without a null check.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Order matters here. The instrument is reset first, so every later command starts from
        /// factory state. The status is then cleared, so nothing left from before the reset remains
        /// pending. The power unit is set before any level is sent. The analyzer-specific block
        /// runs only when the wrapper exposes a "SingleFrequency" parameter; otherwise only the
        /// reset and unit commands are sent.
        /// </summary>
        public override void InitDevice(Measurement.Settings.DeviceDescriptionWrapper parameters)
        {
            this.EnableSRQ();
            this.WriteSafe("*RST");            
            this.WriteSafe("*CLS");
            this.WriteSafe(":UNIT:POW DBM");

            if (parameters.GetParameter("SingleFrequency") != null)
            {
                this.WriteSafe("INSTRUMENT SANALYZER");
                // Turns off continuous sweep so that the bare INIT in StartMeasurement triggers
                // one sweep at a time.
                this.WriteSafe(":INIT:CONT OFF");

                // The "!N/A!" result is treated as "do not touch the oscillator source". Any other
                // value that is not exactly "Internal" selects the external reference.
                string val = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false);
                if (!val.Equals("!N/A!"))
                {
                    if (val.Equals("Internal"))
                    {
                        this.WriteSafe("ROSC:SOUR INT;");
                    }
                    else
                    {
                        this.WriteSafe("ROSC:SOUR EXT;");
                    }
                }

                // Any value other than "Auto" or "!N/A!" is appended verbatim. For example, "RMS"
                // becomes "SENSE:DETECTOR RMS", so the string must already be a detector name the
                // instrument accepts. "Auto" switches to automatic detector selection, and "!N/A!"
                // sends nothing.
                val = Utils.ReadParameterValue(parameters, "Detector");
                if (val != "Auto" && val != "!N/A!")
                {
                    this.WriteSafe("SENSE:DETECTOR " + val);
                }
                else if (val == "Auto")
                {
                    this.WriteSafe("SENSE:DETECTOR:AUTO ON");
                }

                val = Utils.ReadParameterValue(parameters, "TrackingGenerator");
                // Only an exact match with bool.TrueString ("True") enables the generator. The
                // level string is sent as returned by ReadParameterValue, so "-10dBm" becomes
                // "SOUR:POW -10dBm".
                if (val == bool.TrueString)
                {
                    val = Utils.ReadParameterValue(parameters, "TrackingGeneratorLevel");
                    this.WriteSafe("OUTP ON");
                    this.WriteSafe("SOUR:POW " + val);
                }
            }
        }

        public override void Interrupt()
        {

        }

        /// <summary>
        /// A null wrapper returns without sending anything or reporting data. Otherwise every call
        /// pushes the full set of per-point settings before the sweep, so a changed value takes
        /// effect on the next call without re-running InitDevice.
        /// </summary>
        protected override void StartMeasurement(Measurement.Settings.DeviceDescriptionWrapper parameters)
        {
            if (parameters == null)
            {
                return;
            }
            string answ = "";
            var enc = new ASCIIEncoding();

            // Like InitDevice, this does nothing unless a "SingleFrequency" parameter exists, and
            // then no data point is reported.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                answ = Utils.ReadParameterValue(parameters, "Start", 0, true);
                // The measurement point is the center of the display. Span, set below, decides how
                // much spectrum around it the sweep covers and so what the peak marker can find.
                this.WriteSafe("SENSE:FREQUENCY:CENTER " + answ);

                // "Auto" hands attenuation to the instrument. Any other string, such as "10dB", is
                // sent as an explicit attenuation value.
                answ = Utils.ReadParameterValue(parameters, "InputAttenuator", 0, true);
                if (answ == "Auto")
                {
                    this.WriteSafe("INPUT:ATTENUATION:AUTO ON");
                }
                else
                {
                    this.WriteSafe("INPUT:ATTENUATION " + answ);
                }

                answ = Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, true);
                this.WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + answ);

                answ = Utils.ReadParameterValue(parameters, "Span", 0, true);
                this.WriteSafe("SENSE:FREQUENCY:SPAN " + answ);

                answ = Utils.ReadParameterValue(parameters, "Rbw", 0, true);
                this.WriteSafe("SENSE:BAND:RESOLUTION " + answ);

                answ = Utils.ReadParameterValue(parameters, "Vbw", 0, true);
                this.WriteSafe("SENSE:BAND:VIDEO " + answ);

                // As with the attenuator, "Auto" lets the instrument couple sweep time to span and
                // bandwidths. Otherwise the given time is forced.
                answ = Utils.ReadParameterValue(parameters, "SweepTime", 0, true);
                if (answ == "Auto")
                {
                    this.WriteSafe("SENSE:SWEEP:TIME:AUTO ON;");
                }
                else
                {
                    this.WriteSafe("SWEEP:TIME " + answ);
                }
            
                // Queried only after span, bandwidths and sweep time are all sent, so the reply
                // reflects the time actually in effect, including auto-coupled values. The timeout
                // is 10 plus the whole-number part of that time, truncated by the int cast. A
                // reply of 2.7 gives 12, and 0.05 gives 10.
                string time = this.QueryCommand("SWE:TIME?").Trim();
                this.SetSRQTimeout(10 + (int)Utility.StringToDouble(time));
            
                // Clears status before triggering, so the status handling around INIT starts from
                // an empty state rather than from an earlier event.
                this.WriteSafe("*CLS");
                answ = "";
                // With continuous sweep off, this starts exactly one sweep, under the longer
                // timeout just set.
                this.WriteSafe("INIT;");
            
                // Restores the base timeout of 10 once the sweep command has been issued, so the
                // marker commands and later calls do not inherit the sweep-length timeout.
                this.SetSRQTimeout(10);
            
                // Moves the marker to the highest point of the finished trace, then reads its
                // level. The query is sent with Write and answered with a separate ReadString
                // call.
                this.WriteSafe("CALC:MARK:MAX;");
                this.Write("CALC:MARK:Y?;");
                answ = this.ReadString();
                // The reply is parsed to a double and passed through RoundNicely. The rounded
                // level is the Y value stored below.
                double temp = Utility.StringToDouble(answ);
                temp = Utility.RoundNicely(temp);

                DeviceDescriptionWrapper ret = parameters;
                // The X value is the Start parameter re-read and parsed as a number, so each call
                // adds one point pairing that frequency with the peak level. It is read here with
                // the last argument false, unlike the true used when it was sent as the center
                // frequency.
                ret.AddDataPoint(Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start",0,false)), temp);
                // Reports the wrapper's underlying element, now holding the new data point,
                // through the base class's asynchronous measurement-data event.
                this.MeasurementDataSendAsync(new DriverEventArgs(ret.WrappedElement));
            }
        }
    }
}
