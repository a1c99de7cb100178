/*
 * Drives an impedance analyzer through SCPI-style commands as a pluggable device driver. The
 * constructor publishes an XML device description whose parameters the framework fills in.
 * PreInit1 presets the instrument and narrows its frequency range from its first option code.
 * InitDevice turns the chosen Z method, display format and frequency segments into a segmented
 * sweep, records the instrument's sweep time and switches transfers to binary floats with bus
 * triggering. StartMeasurement then triggers one sweep, reads the binary trace and pairs values
 * with frequencies; it must get the same Start, Stop and FrequencyStep lists InitDevice used,
 * because the byte count it reads is computed from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using Daltalix.Common;
using System.Globalization;

namespace Daltalix.Hardware.Drivers.Receiver.ENA_5061B_Impedance_Analyzer
{  
        /// <summary>
        /// Driver for one instrument model; the attribute marks it for the framework, and all
        /// instrument traffic goes through the base class's Write, WriteSafe, QueryCommand and
        /// Read.
        /// </summary>
        [Hardware.Common.Driver]
    public class ENA_5061B_Impedance_Analyzer : Hardware.Common.DeviceDriver
    {
        /// <summary>
        /// Timeout passed to SetSRQTimeout while a single sweep runs; it stays 60 until InitDevice
        /// replaces it with the instrument-reported sweep time plus 5.
        /// </summary>
        int sweeptimefromnwa = 60;
        #region Device Constructor
        /// <summary>
        /// Fills in identity and the device description; no instrument traffic happens here.
        /// </summary>
        public ENA_5061B_Impedance_Analyzer()
            : base()
        {
            this.version = "1.5";
            this.name = "Agilent ENA 5061B Impedance Analyzer";
            // Parameter element names here (Z-Method, Z-Parameter, PowerLevel, Rbw, SweepTime,
            // ReferenceLevel, Model) are the names InitDevice and PreInit1 look up, so renaming
            // one here means renaming it there too; each Value is the default picked from its
            // Values list.
            this.deviceDescription = @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='true'>                                            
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
                                            <Val>TCPIP0::192:168:10:55::inst0::INSTR</Val>
                                          </Values>
                                          <Value>20</Value>
                                        </IEC>
                                        <CustomCommand>
                                          <Value></Value>
                                        </CustomCommand>
                                        <FrequencyMode editable='false'>
                                          <Values>
                                            <Val>List</Val>
                                          </Values>
                                          <Value>List</Value>
                                        </FrequencyMode>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <Calibrate>
                                          <Values>
                                            <Val>Yes</Val>
                                            <Val>No</Val>
                                            <Val>Auto</Val>                                            
                                          </Values>
                                          <Value>Auto</Value>
                                        </Calibrate>                                       
                                        <Z-Method>
                                          <Values>
                                            <Val>P1Reflection</Val>
                                            <Val>P2Reflection</Val>
                                            <Val>TSERies</Val>
                                            <Val>TSHunt</Val>
                                            <Val>GSERies</Val>
                                            <Val>GSHunt</Val>
                                          </Values>
                                          <Value>P1Reflection</Value>
                                        </Z-Method>
                                        <Z-Parameter>
                                          <Values>
                                            <Val>|Z|</Val>
                                            <Val>PHIz</Val>
                                        </Values>
                                          <Value>|Z|</Value>
                                        </Z-Parameter>
                                          <PowerLevel type='System.Double' unit='dBm'>
                                          <Min>-55dBm</Min>
                                          <Max>10dBm</Max>
                                          <Values customval='true'>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                            <Val>-30dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </PowerLevel>                                        
                                       <ReferenceLevel unit='dB' type ='System.Double'>
                                          <Values>
                                            <Val>0dB</Val>
                                            <Val>-10dB</Val>
                                            <Val>-20dB</Val>
                                            <Val>-30dB</Val>
                                            <Val>-40dB</Val>
                                          </Values>
                                          <Value>0dB</Value>
                                        </ReferenceLevel>
                                        <Rbw unit='MHz' type ='System.Double'>
                                          <Min>10Hz</Min>
                                          <Max>500kHz</Max>
                                          <Values>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>50Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>100Hz</Value>
                                        </Rbw>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>2ms</Min>
                                          <Max>86400s</Max>
                                          <Values customval='true'>
                                            <Val>5s</Val>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>                                        
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Agilent Technologies</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                            <Val>E5061B</Val>
                                          </Values>
                                          <Value>E5061B</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>5Hz</Min>
                                          <Max>3GHz</Max>
                                          <Value>5Hz - 3GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>ImpedanceAnalyzer</Value>
                                        </Type>
                                        <Interface editable='true'>
                                          <Values>
                                            <Val>GPIB</Val>
                                            <Val>TCPIP</Val>                                          
                                          </Values>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                           <Value>WM130123, E5061B</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";

        }
        #endregion

        /// <summary>
        /// Runs before InitDevice; it adjusts the description to the connected unit's options and
        /// copies the reported model into the Model parameter.
        /// </summary>
        protected override void PreInit1(Measurement.Settings.DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            this.EnableSRQ();
            // Preset puts the instrument into a known state before options are queried and
            // InitDevice configures it.
            this.WriteSafe(":SYST:PRES");
            //*Check for the impedance analyzer special options*
            List<string> spec = HardwareWorker.ParseOPTString(this.QueryCommand("*OPT?"));
            //Agilent E5061B
            string Model = devIDNInfo.Model;
            if (Model == "E5061B")
            {
                // Assumes *OPT? returns at least one entry; an empty list would make spec[0]
                // throw. Only the first option code picks the range, and codes other than the
                // three cases leave the description's range unchanged.
                Model = spec[0];
                switch (Model)
                {
                    case "235":
                        Utils.SetFrequencyRange(descWrapper, "100kHz", "3GHz");
                        break;
                    case "215":
                        Utils.SetFrequencyRange(descWrapper, "100kHz", "1.5GHz");
                        break;
                    case "3L5":
                        Utils.SetFrequencyRange(descWrapper, "5Hz", "3GHz");
                        break;
                }
            }

            this.QueryCommand(":SENS1:ROSC:SOUR?");

            // Overwrites the Model parameter with the IDN model, not the option code held in the
            // local Model variable.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
           
        }

        #region Device Functions
        /// <summary>
        /// Builds the full sweep configuration from the framework parameters and leaves the
        /// instrument armed for bus triggering; StartMeasurement depends on every setting made
        /// here.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {

            ASCIIEncoding Enc = new ASCIIEncoding();

            // Clearing status first keeps stale errors or events from earlier commands out of the
            // SRQ handling used later.
            this.WriteSafe("*CLS");                  // reset all device registers
            this.WriteSafe(":DISP:SPL D1");          // display SINGLE window
            this.WriteSafe(":INIT1:CONT ON");

            string zMethod = Utils.ReadParameterValue(parameters, "Z-Method");
            string zParameter = Utils.ReadParameterValue(parameters, "Z-Parameter");


            // set impedance Method
            switch (zMethod)
            {
                case "P1Reflection":
                case "P2Reflection":
                case "TSERies":
                case "TSHunt":
                    // The first trace definition depends on the method family: the four
                    // reflection/transmission methods use S11, while the two G methods also limit
                    // the stop frequency to 30E6 and define TR; a method outside these six sends
                    // nothing here.
                    this.WriteSafe(":CALC1:PAR1:DEF S11");
                    break;
                case "GSERies":
                case "GSHunt":
                    this.WriteSafe("SENS:FREQ:STOP 30E6");
                    this.WriteSafe(":CALC1:PAR1:DEF TR");
                    break;
            }

            // The method string is sent verbatim, so the Values in the description must be valid
            // instrument tokens; the trace is then redefined as impedance regardless of the branch
            // above.
            this.WriteSafe("SENS:Z:METHod " + zMethod);
            this.WriteSafe("CALC1:PAR1:DEF Z");

            //Display Format and Reference Value/Position
            switch (zParameter)
            {
                // |Z| shows linear magnitude at 10 per division with reference position 0; PHIz
                // shows phase at 20 per division with reference position 5. Any other value leaves
                // the display format untouched.
                case "|Z|":
                    this.WriteSafe(":CALC1:FORM MLIN");
                    this.WriteSafe(":DISP:WIND1:TRAC1:Y:PDIV 10");
                    this.WriteSafe(":DISP:WIND1:TRAC1:Y:RPOS 0");
                    break;
                case "PHIz":
                    this.WriteSafe(":CALC1:FORM Phase");
                    this.WriteSafe(":DISP:WIND1:TRAC1:Y:PDIV 20");
                    this.WriteSafe(":DISP:WIND1:TRAC1:Y:RPOS 5");
                    break;
            }


            string referenceLevel = Utils.ReadParameterValue(parameters, "ReferenceLevel");

            // These three lists are indexed together by segment, so they must have the same
            // length; values are multiplied by 1,000,000 below before being sent, e.g. 1.5 becomes
            // 1.500000E+006.
            List<double> startFreqs = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> stopFreqs = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> freqStep = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;
            
            // now configure segments
            var sb = new StringBuilder();
            // Each segment is appended as ",start,stop,points,rbw,power,sweeptime", so the builder
            // must start empty for the count prefix to be followed by exactly one comma per field.
            sb.Remove(0,sb.Length);
            // Ends up as the number of segments written, and becomes the segment count in the
            // SEGM:DATA command; with no segments it stays 0.
            int i=0;
            NumberFormatInfo provider = CultureInfo.InvariantCulture.NumberFormat;
            for (int segid = 0; segid < startFreqs.Count; segid++)
            {
                //Agilent E5061B
                double startFreq = startFreqs[segid] * 1000000.0;
                double stopFreq = stopFreqs[segid] * 1000000.0;
                double stepFreq = freqStep[segid] * 1000000.0;

                // PowerLevel, Rbw and SweepTime are read per segment index; Rbw is scaled like the
                // frequencies, while power goes out as a plain number and not in exponent form.
                double power = Daltalix.Common.Utility.StringToDouble(Utils.ReadParameterValue(parameters, "PowerLevel", segid, false, 1.0));
                double rbw = Daltalix.Common.Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Rbw", segid, false, 1.0)) * 1000000.0;

                string sweepTimeStr = Utils.ReadParameterValue(parameters, "SweepTime", segid, false, 1.0);
                double sweepTime = 0;
                // A SweepTime of Auto is sent as 0 in the segment data.
                if (sweepTimeStr != "Auto")
                {
                    sweepTime = Daltalix.Common.Utility.StringToDouble(sweepTimeStr);
                }

                // Every segment after the first starts one step above its configured start, so the
                // previous segment's stop point is not measured twice; e.g. start 10, stop 20,
                // step 2 yields 12, 14, 16, 18, 20.
                if (segid > 0)
                {
                    startFreq+=stepFreq;
                }


                // Point count includes both ends; the tiny epsilon stops a quotient like 8.9999999
                // truncating to 8. E.g. start 1e6, stop 10e6, step 1e6 gives 9 + 1 = 10 points;
                // the second segment above gives (20-12)/2 + 1 = 5.
                int numberOfPoints = (int)((stopFreq - startFreq) / stepFreq + 1 + 0.0000001);
                sb.Append("," + 
                    String.Format(provider, "{0:E}", startFreq) + "," +
                    String.Format(provider, "{0:E}", stopFreq) +","+
                    numberOfPoints + ",");
                sb.Append(String.Format(provider, "{0:E}", rbw) + ",");
                sb.Append(power.ToString(provider) + ",");
                // Sweep time uses the same exponent format as the frequencies, so 0 becomes
                // 0.000000E+000.
                sb.Append(String.Format(provider, "{0:E}", sweepTime) ?? "");
                i = segid+1;
            }

            this.WriteSafe(":SENS1:SWE:TYPE SEGM");
            this.WriteSafe(":FORM:DATA ASCII");
            // Sent with Write rather than WriteSafe; the fixed leading fields precede the segment
            // count, which must equal the number of appended segment groups or the instrument will
            // misread the list.
            this.Write(":SENS1:SEGM:DATA 5,0,1,1,0,1," + i.ToString() + sb.ToString());
            // Reads back the sweep time the instrument computed for the whole segment list; e.g.
            // 2.3 becomes (int)(7.3) = 7 for the timeout used in StartMeasurement.
            double time = Daltalix.Common.Utility.StringToDouble(QueryCommand(":SENS1:SEGM:SWE:TIME?"));
            this.sweeptimefromnwa = (int)(time + 5);
            // now setup other data transfer with nwa
            this.WriteSafe(":FORM:BORD SWAP");
            this.WriteSafe(":FORM:DATA REAL32");
            // trigger on bus, since we over use the SENSE ON OFF which doesn't actually take a new measurement.
            this.WriteSafe(":TRIG:SOUR BUS");
            // Stops the continuous sweep started earlier, so the trace is only refreshed by the
            // TRIG:SING in StartMeasurement.
            this.WriteSafe(":ABORT");



        }

        /// <summary>
        /// Does nothing; a running measurement is not aborted through this method.
        /// </summary>
        public override void Interrupt()
        {

        }


        /// <summary>
        /// Triggers one sweep, reads the binary trace and reports it as data points on the same
        /// wrapper; a null wrapper returns without touching the instrument.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {

            ASCIIEncoding Enc = new ASCIIEncoding();

            if (commands == null)
            {
                return;
            }

            List<double> startFreqs = commands.GetParameter("Start").ValuesInBasicUnit;
            List<double> stopFreqs = commands.GetParameter("Stop").ValuesInBasicUnit;
            List<double> freqStep = commands.GetParameter("FrequencyStep").ValuesInBasicUnit;
            
            int allPts = 0;

            // Counts steps per segment without the +1 used in InitDevice, then adds one for the
            // very first point. With segments 1..10 step 1 and 10..20 step 2 this gives 9 + 5 + 1
            // = 15, matching InitDevice's 10 + 5.
            for (int i = 0; i < startFreqs.Count; i++)
            {
                allPts += (int)((stopFreqs[i] - startFreqs[i]) / freqStep[i] +0.0000001);
            }
            allPts++;  // the first point from previous segment must be included

            // set timeout and trigger network analyzer to take measurements.
            this.SetSRQTimeout(sweeptimefromnwa);
            this.WriteSafe(":TRIG:SING");
            this.SetSRQTimeout(10);

            this.Write(":CALC1:DATA:FDAT?");

            byte[] strhead = Read(2);  // "#A"
            // The reply header is consumed byte by byte and the payload length is taken from
            // allPts, not from these bytes, so a point count that differs from the instrument's
            // segment list makes the reads misalign.
            byte[] lenbytes = Read(6);

            // Each point is two 4-byte floats, so 15 points read 4 * 15 * 2 = 120 bytes.
            int valLen = 4 * allPts * 2;
            byte[] point = Read(valLen); // stored trace data

            float[] pts = new float[allPts * 2];
            for (int i = 0; i < allPts * 2; i++)
            {
                pts[i] = BitConverter.ToSingle(point, i * 4);
            }

            // Consumes the terminator after the block so it is not left in the input for the next
            // query.
            byte[] cr = Read(1);

            int index = 0;
            int i2 = 0;
            DeviceDescriptionWrapper commands2 = commands;
            for (int c = 0; c < startFreqs.Count; c++)
            {

                double seg_startFreq = startFreqs[c];
                double seg_stopFreq = stopFreqs[c];
                double seg_step = freqStep[c];


                // Walks frequencies in the same grid InitDevice programmed, starting one step in
                // for later segments, so each frequency lines up with the next pair in pts; only
                // the first float of each pair is stored against it.
                for (double freq = c > 0 ? seg_startFreq + seg_step : seg_startFreq;
                    freq <= seg_stopFreq;)
                {
                    double step = freq;

                    double step2 = pts[i2];
                    double y = pts[i2 + 1];

                    commands2.AddDataPoint(step, step2);

                    i2 += 2;

                    // Ends the segment when the running frequency lands on the stop within
                    // tolerance; if it never does, the loop condition ends it once the frequency
                    // passes the stop.
                    if (Math.Abs(freq - seg_stopFreq) < 0.000001)
                    {
                        break;
                    }
                    else
                    {
                        freq = freq + seg_step;
                        // Rounding with precision argument 6 after each addition keeps summed
                        // steps near the exact grid, so the stop tolerance check can still match
                        // after many steps.
                        freq = Measurement.Settings.Utility.RoundNicely(freq, 6);
                    }
                }
            }
            // Sends the wrapped XML element, now holding the added data points, through the base
            // class's asynchronous measurement event.
            MeasurementDataSendAsync(new DriverEventArgs(commands2.WrappedElement));
        }
        #endregion
    }       
}
