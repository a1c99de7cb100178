/*
 * Drives an HP 87xx network analyzer by writing command strings and reading replies and status
 * bytes through the DeviceDriver base class. PreInit1 presets the instrument, records the model
 * and applies per-model frequency limits; InitDevice then sets the measured S-parameter, levels,
 * IF bandwidth and sweep time, and loads the requested start/stop/step segments into a frequency
 * list table. StartMeasurement triggers one sweep, reads the trace as binary floats and turns it
 * into frequency/value points that it sends asynchronously. Most commands pass through WriteSafe,
 * which can wait for operation complete using IEEE 488.2 status registers and turns status-byte
 * bits into log lines or exceptions. The sweep time read back at the end of InitDevice sets how
 * long those waits may last.
 */
using System;
using System.Collections.Generic;
using Daltalix.Hardware.Communication;
using System.Threading;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.HP8722_Series
{
    /// <summary>
    /// Driver class for the HP 87xx family; its state is the detected model, the per-model list
    /// limits and the last sweep time reported by the instrument.
    /// </summary>
    [DriverAttribute]
    public class HP8722_Series : DeviceDriver
    {
        #region variables

        /// <summary>
        /// Model string from the identification info, set in PreInit1 and used by InitDevice to
        /// choose the command for an automatic sweep time.
        /// </summary>
        string _model;
        /// <summary>
        /// Sweep time read back with SWET? at the end of InitDevice; WriteSafe uses it plus 60 as
        /// the completion timeout in seconds, so before the first read-back the timeout is 70 s.
        /// </summary>
        float sweeptimefromnwa = 10;
        /// <summary>
        /// Upper limit on the total number of list points, checked in InitDevice; models other than
        /// the 8722 variants keep this default.
        /// </summary>
        int maxnumberofpoints = 1601;
        /// <summary>
        /// Upper limit on the number of list segments, checked before any segment is added.
        /// </summary>
        int maxnumberofsegments = 10;
        #endregion


        /// <summary>
        /// Sets the driver name, version and the XML description that defines the user-selectable
        /// parameters, their allowed values and defaults, and the fixed device info.
        /// </summary>
        public HP8722_Series()
        {
            version = "1.5";

            name = "Hewlett Packard HP87xx Series";
            // Values marked customval='true' accept entries outside the list within Min/Max;
            // PreInit1 later passes the detected model's limits to Utils.SetFrequencyRange and
            // writes the detected value into Model.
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
                                          <Value>21</Value>
                                        </IEC>
                                        <CustomCommand>
                                          <Value></Value>
                                        </CustomCommand>
                                        <FrequencyMode>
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
                                        <S-Parameter>
                                          <Values>
                                            <Val>S11 SWR</Val>
                                            <Val>S21 LOGM</Val>
                                            <Val>S21 PHAS</Val>
                                            <Val>S22 SWR</Val>
                                            <Val>S12 LOGM</Val>
                                            <Val>S12 PHAS</Val>
                                          </Values>
                                          <Value>S21 LOGM</Value>
                                        </S-Parameter>
                                          <PowerLevel type='System.Double' unit='dBm'>
                                          <Min>-25dBm</Min>
                                          <Max>13dBm</Max>
                                          <Values customval='true'>
                                            <Val>13dBm</Val>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-5dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-15dBm</Val>
                                            <Val>-20dBm</Val>
                                            <Val>-25dBm</Val>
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
                                          <Values>
                                            <Val>5kHz</Val>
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
                                            <Val>1s</Val>
                                            <Val>50ms</Val>
                                            <Val>10ms</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>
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
                                          <Value>Hewlett Packard</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                            <Val>8720A</Val>
                                            <Val>8720C</Val>
                                            <Val>8722C</Val>
                                            <Val>8722ES</Val>
                                            <Val>8722ET</Val>
                                            <Val>8753B</Val>
                                            <Val>8753C</Val>
                                            <Val>8753D</Val>
                                            <Val>8753E</Val>
                                            <Val>8753ES</Val>
                                            <Val>8753ET</Val>
                                          </Values>
                                          <Value>8722C</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>10MHz</Min>
                                          <Max>20GHz</Max>
                                          <Value>10MHz - 20GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>NetworkAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                           <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                           <Value>AB070824, 8722C</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
            
            
        }

        #region DriverInterface        

        /// <summary>
        /// Runs before InitDevice and adapts the description to the connected instrument; a model
        /// not matched by any case leaves the frequency range and list limits as they were.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Sent as a query so the call waits for the instrument's reply before any
            // model-specific setup follows.
            QueryCommand("OPC?;PRES;");

            // Several models share the same limits but keep separate cases; only the three 8722
            // cases also set the point and segment limits, with the same values as the field
            // defaults.
            switch (devIDNInfo.Model)
            {
                case "8720C":
                    Utils.SetFrequencyRange(descWrapper, "50MHz", "20GHz");
                    break;

                case "8753B":
                    Utils.SetFrequencyRange(descWrapper, "300kHz", "3GHz");
                    break;

                case "8753C":
                    Utils.SetFrequencyRange(descWrapper, "1MHz", "2GHz");
                    break;

                case "8753D":
                    Utils.SetFrequencyRange(descWrapper, "10kHz", "3GHz");
                    break;

                case "8753E":
                    Utils.SetFrequencyRange(descWrapper, "30kHz", "6GHz");
                    break;

                case "8753ES":
                    Utils.SetFrequencyRange(descWrapper, "30kHz", "6GHz");
                    break;

                case "8753ET":
                    Utils.SetFrequencyRange(descWrapper, "30kHz", "6GHz");
                    break;

                case "8720A":
                    Utils.SetFrequencyRange(descWrapper, "130MHz", "20GHz");
                    break;

                case "8722C":
                    Utils.SetFrequencyRange(descWrapper, "50MHz", "40GHz");
                    maxnumberofpoints = 1601;
                    maxnumberofsegments = 10;
                    break;

                case "8722ES":
                    Utils.SetFrequencyRange(descWrapper, "50MHz", "40GHz");
                    maxnumberofpoints = 1601;
                    maxnumberofsegments = 10;
                    break;

                case "8722ET":
                    Utils.SetFrequencyRange(descWrapper, "50MHz", "40GHz");
                    maxnumberofpoints = 1601;
                    maxnumberofsegments = 10;
                    break;
            }
            // The detected model replaces the description's default, so the stored model and the
            // displayed one agree.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
            _model = devIDNInfo.Model;
        }
        /// <summary>
        /// Applies the chosen parameters and builds the list frequency table; it must run before
        /// StartMeasurement, which reads the same Start/Stop/FrequencyStep lists and expects the
        /// instrument to sweep exactly those points.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            String command;
            String value;

            // Reading the error output and writing CLES empties old errors and status before the
            // enable masks are set; ESE 53 is the mask WriteSafe falls back to and later restores.
            QueryCommand("OUTPERRO;");
            Write("CLES;");
            Write("SRE 56;");
            Write("ESE 53;");

            // The value is split at fixed positions, for example "S21 LOGM" gives "S21" and
            // "LOGM"; a value shorter than four characters makes Substring throw.
            value = Utils.ReadParameterValue(parameters, "S-Parameter");

            String sparameter;
            String unit;

            sparameter = value.Substring(0, 3);
            unit = value.Substring(4, value.Length - 4);

            // A prefix matching no case sends nothing, leaving the instrument's parameter and
            // scaling as they were after preset.
            switch (sparameter)
            {
                case "S11":
                    WriteSafe(sparameter + "; " + unit, false);
                    WriteSafe("SCAL1;", false);
                    WriteSafe("REFP0;", false);
                    break;

                case "S21":
                    WriteSafe(sparameter + "; " + unit, false);
                    WriteSafe("SCAL20;", false);
                    // For the transmission parameters the reference position depends on the
                    // format: LOGM gets 8, any other format such as PHAS gets 5.
                    if (unit.Contains("LOGM"))
                        WriteSafe("REFP8;", false);
                    else
                        WriteSafe("REFP5;", false);

                    break;

                case "S22":
                    WriteSafe(sparameter + "; " + unit, false);
                    WriteSafe("SCAL1;", false);
                    WriteSafe("REFP0;", false);
                    break;

                case "S12":
                    WriteSafe(sparameter + "; " + unit, false);
                    WriteSafe("SCAL20;", false);
                    if (unit.Contains("LOGM"))
                        WriteSafe("REFP8;", false);
                    else
                        WriteSafe("REFP5;", false);
                    break;
            }

            // The parameter text is placed between a fixed prefix and unit suffix, so it must
            // already be a bare number.
            value = Utils.ReadParameterValue(parameters, "ReferenceLevel");
            command = "REFV" + value + "DB;";
            WriteSafe(command, false);

            value = Utils.ReadParameterValue(parameters, "PowerLevel");

            // Power goes through Write instead of WriteSafe, so no status check follows; the error
            // query after it reads out any error the setting raised.
            Write("POWE" + value + "DB;");
            QueryCommand("OUTPERRO;");

            value = Utils.ReadParameterValue(parameters, "Rbw");
            command = "IFBW" + value + "MHZ;";
            WriteSafe(command, false);

            // "Auto" is sent as SWEA on the 8720A and the 8722 variants and as a zero sweep time
            // on all other models.
            value = Utils.ReadParameterValue(parameters, "SweepTime", 0, true, 1d);
            if ((value == "Auto"))
            {
                if (_model == "8720A" || _model == "8722C" || _model == "8722ES" || _model == "8722ET")
                    WriteSafe("SWEA;", false);
                else
                    WriteSafe("SWET 0;", false);
            }
            else
                WriteSafe("SWET" + value + ";", false);

            // The three lists are read in parallel by index; Stop and FrequencyStep must have at
            // least as many entries as Start.
            List<double> startVals = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> stopVals = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> stepVals = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

            // The table is cleared before segments are added, so earlier segments never remain;
            // the segment limit is checked only after this clear.
            WriteSafe("EDITLIST;", false);
            WriteSafe("CLEL;", false);
            int totnumpoints = 0;
            // With the default limit of 10, an eleventh start value aborts initialisation before
            // any segment is sent.
            if (startVals.Count > maxnumberofsegments)
                throw new Exception("Too many segments.");
            for (int i = 0; i < startVals.Count; i++)
            {
                double startVal = startVals[i];
                double stopVal = stopVals[i];
                double stepVal = stepVals[i];

                // Each later segment starts one step past its own start, so a shared boundary
                // frequency is not measured twice.
                if (i > 0)
                    startVal += stepVal;


                // Example: segments 100–200 and 200–300 with step 10 give (200−100)/10+1 = 11
                // points and (300−210)/10+1 = 10 points, 21 in total.
                int numpoints = (int)((stopVal - startVal) / stepVal + 1);
                totnumpoints += numpoints;
                WriteSafe("SADD;",false);
                WriteSafe("SEDI;", false);
                WriteSafe("STAR" + Utility.DoubleToString(startVal) + "MHZ;", false);
                WriteSafe("STOP" + Utility.DoubleToString(stopVal) + "MHZ;", false);
                WriteSafe("STPSIZE" + Utility.DoubleToString(stepVal) + "MHZ;", false);
                WriteSafe("SDON;", false);
            }
            // Closing the table waits for operation complete, so the list is accepted before the
            // point count is checked.
            WriteSafe("EDITDONE;", true);
            // The point limit is checked after the table has been sent, so an oversized table
            // stays loaded on the instrument when this throws.
            if (totnumpoints > maxnumberofpoints)
                throw new Exception("Too many points.");
            // Switches the sweep to the list just built, with all segments, and sets the marker
            // mode.
            WriteSafe("LISFREQ;", false);
            WriteSafe("ASEG;", false);
            WriteSafe("MARKDISC;", false);

            string read;
            // The instrument's own sweep time, including an automatic one, becomes the base for
            // WriteSafe timeouts during measurement.
            read = QueryCommand("SWET?;");
            sweeptimefromnwa = (float)Utility.StringToDouble(read);
        }

        public override void Interrupt()
        {
        }

        /// <summary>
        /// Takes one sweep and adds its points to the given wrapper; a null wrapper returns at once
        /// without contacting the instrument.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            if (commands == null) return;

            // The same error, status clear and enable-mask sequence as in InitDevice, so stale
            // status bits do not end the completion wait early.
            QueryCommand("OUTPERRO;");

            Write("CLES;");

            Write("SRE 56;");
            Write("ESE 53;");

            // The status byte is read once here and its value is dropped.
            ReadSTB();

            List<double> startVals = commands.GetParameter("Start").ValuesInBasicUnit;
            List<double> stopVals = commands.GetParameter("Stop").ValuesInBasicUnit;
            List<double> stepVals = commands.GetParameter("FrequencyStep").ValuesInBasicUnit;

            int totnumpoints = 0;
            for (int i = 0; i < startVals.Count; i++)
            {
                // The small epsilon keeps a quotient such as 9.9999999 from truncating to 9; each
                // segment adds its interval count, and the single 1 added after the loop gives the
                // count InitDevice loaded, for example 10 + 10 + 1 = 21.
                totnumpoints += (int)((stopVals[i] - startVals[i]) / stepVals[i] + 0.0000001);
            }
            totnumpoints += 1;

            // Waits for operation complete, so the sweep has finished before the trace is
            // requested.
            WriteSafe("SING;",true);

            // The trace is requested in binary form: a 4-byte header followed by two 4-byte floats
            // per point.
            Write("FORM5;OUTPFORM;");
            byte[] bData;

            int intheaderlength;
            intheaderlength = 4;


            // The header is read only to consume it; the next Read replaces the array.
            bData = Read(intheaderlength);
            int numbytes;
            // Example: 21 points need 21 × 2 × 4 = 168 bytes.
            numbytes = totnumpoints * 2 * 4;

            bData = Read(numbytes);


            var floatArray = new float[totnumpoints * 2];
            for (int j = 0; j < totnumpoints * 2; j++)
            {
                // Each float is decoded with BitConverter.ToSingle at offset j*4, so the byte
                // order follows the machine running the driver.
                floatArray[j] = BitConverter.ToSingle(bData, j * 4);
            }
            int totnumpointscount = 0;

            // The alias refers to the same wrapper, so the points are added to the object passed
            // in.
            DeviceDescriptionWrapper commands2 = commands;

            for (int i = 0; i < startVals.Count; i++)
            {
                double startVal = startVals[i];
                double stopVal = stopVals[i];
                double stepVal = stepVals[i];

                double iterVal = startVal;

                if (i > 0)
                    iterVal += stepVal;

                // The first segment counts both ends; later segments start one step in and count
                // only their intervals, giving 11 and 10 points in the example above, which
                // matches totnumpoints.
                int numpoints = (int)((stopVal - startVal) / stepVal + 0.0000001) + (i > 0 ? 0 : 1);
                for (int p = 0; p < numpoints; p++)
                {
                   
                    double x = iterVal + p * stepVal;
                    // The value pairs sit back to back; only the first value of each pair is added
                    // as the point's value, and the index moves by two per point.
                    float y = floatArray[totnumpointscount];
                    float y2 = floatArray[totnumpointscount+1];
                    commands2.AddDataPoint(x, y);

                    totnumpointscount += 2;
                }
            }
            // The wrapped element, now holding all points, is delivered asynchronously.
            MeasurementDataSendAsync(new DriverEventArgs(commands2.WrappedElement));
        }

        
        #endregion

        /// <summary>
        /// The single-argument override always waits for operation complete.
        /// </summary>
        protected override void WriteSafe(String command)
        {
            WriteSafe(command, true);
        }

        /// <summary>
        /// Writes one command and checks the status byte afterwards; with opc set it first waits
        /// until the instrument reports the command complete.
        /// </summary>
        protected void WriteSafe(String command, bool opc)
        {
            // Null commands and commands containing the "!N/A!" marker are skipped entirely, with
            // no write and no status read.
            if (command != null)
            {
                if (!command.Contains("!N/A!"))
                {
                    // The fallback mask matches InitDevice and StartMeasurement; it is replaced by
                    // the instrument's current mask only on the opc path.
                    string esevalue = "53";

                    if (opc == true)
                    {
                        esevalue = QueryCommand("ESE?;");
                        // Parsing and reformatting turns the reply into a bare number such as "53"
                        // so it can be written back with ESE.
                        esevalue = double.Parse(esevalue).ToString();
                        Write("ESE 1;");
                        // With ESE 1 only the operation-complete event can set the summary bit 32
                        // in the status byte, so that bit signals that this command has finished.
                        Write("OPC;" + command + "");
                    }
                    else
                        Write(command);
                    int value = ReadSTB();

                    if (opc)
                    {
                        // The deadline is the last read-back sweep time plus 60 seconds; polling
                        // sleeps 1 ms per round and throws DeviceErrorException after the
                        // deadline.
                        DateTime dt = System.DateTime.Now.AddSeconds(sweeptimefromnwa + 60);
                        while ((value & 32) <= 0)
                        {
                            value = ReadSTB();
                            Thread.Sleep(1);
                            if (dt.CompareTo(System.DateTime.Now) < 0)
                                throw new DeviceErrorException("Device response timeout");
                        }
                        // The saved mask is restored only after a successful wait; on timeout the
                        // ESE 1 mask stays set.
                        Write("ESE " + esevalue + ";");
                    }

                    // Bits 1 and 2 throw, bit 4 only logs, bit 8 reads and logs the error queue;
                    // these checks run on the last status byte read, after the wait when opc is
                    // set.
                    if ((value & 1) > 0) 
                    {
                        Console.WriteLine("HP NWA Error Queue: Waiting for reverse GET");
                        throw new DeviceErrorException("Waiting for reverse GET");
                    }
                    if ((value & 2) > 0)
                    {
                        Console.WriteLine("HP NWA Error Queue: Waiting for forward GET");
                        throw new DeviceErrorException("Waiting for forward GET");
                    }
                    if ((value & 4) > 0)
                        Console.WriteLine("HP NWA Error Queue: Check ESE-B");
                    if ((value & 8) > 0) 
                    {
                        Write("OUTPERRO");
                        string result="";
                        result = ReadString();
                        Console.WriteLine("HP8722C Error Queue: " + result);
                    }
                    // On the opc path bit 32 is always set at this point, so the event register is
                    // always read there; under IEEE 488.2 reading ESR? also clears it.
                    if ((value & 32) > 0) 
                    {
                        Write("ESR?;");

                        int resultint = 0;
                        resultint = ReadInt();
                        // A cleared operation-complete bit means some other event set the summary
                        // bit, so the register value is logged.
                        if ((resultint & 1) <= 0)
                            Console.WriteLine("HP NWA ESE: " + resultint);
                    }
                }
            }
        }
    }
}
