/*
 * Drives a network analyzer over text commands to measure one chosen S-parameter across a list of
 * frequency segments. The constructor publishes an XML description of the settable parameters and
 * fixed device facts. PreInit1 resets the instrument and narrows the frequency range by model.
 * InitDevice programs one sweep segment per entry of the Start, Stop and FrequencyStep lists.
 * StartMeasurement triggers the sweep, reads back a binary trace and turns each complex point into
 * a value stored against its frequency, by rebuilding the same frequency grid from those lists, so
 * both methods must see identical lists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Daltalix.Hardware.Drivers.Receiver.ZVR_Series
{
    /// <summary>
    /// Derives from the common device driver; the overrides below supply the device-specific steps
    /// for pre-initialisation, setup and measurement.
    /// </summary>
    [Daltalix.Hardware.Common.Driver]
    public class ZVR_Series : Common.DeviceDriver
    {

        /// <summary>
        ///  this DeviceDriver
        /// </summary>
        public ZVR_Series()
            : base()
        {
            version = "1.2";
            // The display name carries the manufacturer, while the XML below escapes the ampersand
            // as &amp; because a bare one is not valid inside XML text.
            name = "Rohde&Schwarz ZVR Series";

            // Under Parameters, each element lists its allowed choices as Val entries and its
            // default as Value, sometimes with Min and Max bounds. Under DeviceInfo, entries are
            // marked editable='false'. PreInit1 overwrites the Model value and the frequency range
            // here with what the connected instrument reports. Start, Stop and FrequencyStep,
            // which InitDevice and StartMeasurement read, are not declared in this description.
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
                                        <S-Parameter>
                                          <Values>
                                            <Val>S11</Val>
                                            <Val>S21</Val>
                                            <Val>S12</Val>
                                            <Val>S22</Val>
                                          </Values>
                                          <Value>S21</Value>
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
                                            <Val>1Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>100Hz</Value>
                                        </Rbw>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>2ms</Min>
                                          <Max>1000s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>Auto</Val>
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
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                            <Val>ZVM</Val>
                                            <Val>ZVK</Val>
                                            <Val>ZVR</Val>
                                          </Values>
                                          <Value>ZVM</Value>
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
                                           <Value>not tested yet</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Receives the description wrapper and the parsed identity reply, and adjusts the wrapper
        /// to the model actually connected.
        /// </summary>
        protected override void PreInit1(Daltalix.Measurement.Settings.DeviceDescriptionWrapper descWrapper,
            Hardware.Communication.DeviceInfo devIDNInfo)
        {
            // Turns on service-request handling; StartMeasurement later changes the SRQ timeout
            // around the INIT that starts a sweep.
            EnableSRQ();

            // Resetting first puts the instrument in its default state, so the settings written by
            // InitDevice are not mixed with earlier ones.
            WriteSafe("*RST");


            // Queries the installed options with *OPT? and parses the reply into a collection.
            var optQuery = QueryCommand("*OPT?");
            var options = Hardware.Communication.HardwareWorker.ParseOPTString(optQuery);


            // Keeps only the text before a hyphen, which is searched for among the first eight
            // characters, so a model string such as "XYZ-24" matches the case "XYZ" below.
            string modelName = devIDNInfo.Model;
            if (devIDNInfo.Model.Contains("-"))
            {
                modelName = devIDNInfo.Model.Substring(0, devIDNInfo.Model.IndexOf("-", 0, Math.Min(8, devIDNInfo.Model.Length)));
            }

            // A model matching none of the three cases keeps the frequency range already in the
            // description.
            switch (modelName)
            {
                case "ZVM":
                    Common.Utils.SetFrequencyRange(descWrapper, "10MHz", "20GHz");
                    break;
                case "ZVK":
                    Common.Utils.SetFrequencyRange(descWrapper, "10MHz", "40GHz");
                    break;
                case "ZVR":
                    Common.Utils.SetFrequencyRange(descWrapper, "9kHz", "4GHz");					
                    break;
            }

            // The full identity model string is stored, hyphen suffix included, not the trimmed
            // name used for the switch.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Sends the setup commands in sequence: measured parameter, display scaling, single-sweep
        /// trigger mode, reference oscillator, one segment per list entry, segmented frequency
        /// mode, then the data format.
        /// </summary>
        public override void InitDevice(Measurement.Settings.DeviceDescriptionWrapper parameters)
        {
            //select output parameter
            string outputPara = Common.Utils.ReadParameterValue(parameters, "S-Parameter");
            // With the default S21 this sends SENS1:FUNC:ON "XFR:POW:S21", with the parameter name
            // inside escaped quotes.
            WriteSafe("SENS1:FUNC:ON \"XFR:POW:" + outputPara + "\"");

            /* Select the lin scale Y-Axis */
            WriteSafe("CALC:FORM MAGN");

            /* Set the reference level */
            string refDB = Common.Utils.ReadParameterValue(parameters, "ReferenceLevel");
            // The text DB is appended to whatever value the reference level read returns.
            WriteSafe("DISP:TRAC:Y:RLEV " + refDB + "DB");
            /* Set the resolution of the y-axis */
            WriteSafe("DISP:TRAC:Y:PDIV 10DB");

            /* Set the SWEEPMODE to HOLD and let it wait for a trigger */
            WriteSafe(":INITIATE:CONT OFF");

            // Removes any existing segments so that the numbering of SEGM:INS starting at 1 below
            // defines the complete segment list.
            WriteSafe("SENSE:SEGMENT:CLEAR");            

            // The text "!N/A!" is returned when no usable value exists; then no ROSC command is
            // sent and the source stays as the reset left it. Any value other than Internal
            // selects the external source.
            string refOsci = Common.Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1);
            if (!refOsci.Equals("!N/A!"))
            {
                if (refOsci.Equals("Internal"))
                {
                    WriteSafe("ROSC:SOUR INT;");
                }
                else
                {
                    WriteSafe("ROSC:SOUR EXT;");
                }
            }

            // The three lists are indexed in parallel by segment, so Stop and FrequencyStep need
            // at least as many entries as Start. The values are written with an MHZ suffix below.
            List<double> startList = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> stopList = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> stepList = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

            StringBuilder segInsCommand = new StringBuilder();
            // Invariant formatting keeps a dot as the decimal separator in the commands, whatever
            // the culture of the host.
            System.Globalization.NumberFormatInfo formatInfo = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;

            for (int i = 0; i < startList.Count; i++)
            {
                double start = startList[i];
                double stop = stopList[i];
                double step = stepList[i];
                // Every segment after the first begins one step above its listed start, so a
                // frequency shared with the end of the previous segment is measured once. For
                // example, with segments 100 to 200 and 200 to 300, both with step 10, the second
                // segment starts at 210. StartMeasurement applies the same shift.
                if (i > 0)
                    start += step;

                //select the power level
                string powerLevel = Common.Utils.ReadParameterValue(parameters, "PowerLevel", i, true, 1);

                //select the resolution bandwidth
                string rbw = Common.Utils.ReadParameterValue(parameters, "Rbw", i, true, 1);

                //select the sweep time
                string sweepTime = Common.Utils.ReadParameterValue(parameters, "SweepTime", i, true, 1);

                // Counts both end points: 100 to 200 with step 10 gives 11 points, and 210 to 300
                // gives 10. Rounding absorbs quotients such as 9.9999999 from floating-point
                // division.
                int numFreqs = (int)(Math.Round((stop - start) / step) + 1);

                // The builder is reused for every segment, so it is emptied before each command.
                segInsCommand.Remove(0, segInsCommand.Length);
                // Segment numbers are 1-based, so the first segment is inserted with
                // SENSE:SEGM:INS1.
                segInsCommand.Append("SENSE:SEGM:INS" + (i + 1) + " ");
                // For the first example segment the finished command reads SENSE:SEGM:INS1 100MHZ,
                // 200MHZ, 11, followed by power level, sweep time, a fixed 0 and the resolution
                // bandwidth.
                segInsCommand.Append(
                    string.Format(formatInfo, "{0}MHZ, {1}MHZ, {2}, ", start, stop, numFreqs));
                segInsCommand.Append(powerLevel + ", " );
                segInsCommand.Append(sweepTime + ", 0, ");
                segInsCommand.Append(rbw + "");

                WriteSafe(segInsCommand.ToString());	
            }

            // Segmented frequency mode is switched on only after all segments exist.
            WriteSafe("SENS:FREQ:MODE SEGM");

            // select data format complex data pairs of 32floats
            WriteSafe("FORM REAL");
        }

        /// <summary>
        /// Empty, so an interrupt request sends nothing to the instrument.
        /// </summary>
        public override void Interrupt()
        {            
        }

        /// <summary>
        /// Runs one sweep, decodes the trace and adds one data point per frequency to the passed
        /// wrapper, then raises the data event.
        /// </summary>
        protected override void StartMeasurement(Measurement.Settings.DeviceDescriptionWrapper parameters)
        {
            // A null wrapper returns at once, with no sweep and no data event.
            if (parameters == null)
                return;

            Encoding ascii = new ASCIIEncoding();

            string outputPara = Common.Utils.ReadParameterValue(parameters, "S-Parameter");

            List<double> startList = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> stopList = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> stepList = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

            // Raises the SRQ timeout to 100 while INIT starts the single sweep, which the earlier
            // INITIATE:CONT OFF left waiting, and then lowers it to 10 for the reads that follow.
            SetSRQTimeout(100);
            WriteSafe("INIT");
            SetSRQTimeout(10);

            // The reply is an IEEE 488.2 definite-length block: a '#', one digit n, n digits
            // giving the byte count, then the data bytes.
            Write("TRAC? ch1data");
            // The first read consumes the '#'; the second read, which replaces it, is the digit
            // count.
            byte[] byteHeader = Read(1);
            byteHeader = Read(1);

            // For a header of #3800 the digit is 3, the next three bytes read "800", and 800 bytes
            // make 200 floats.
            int i_HeaderAnz = int.Parse(ascii.GetString(byteHeader));
            byteHeader = Read(i_HeaderAnz);
            // This count is in floats, not frequencies: each frequency uses two of them, real and
            // imaginary.
            int pointCount = (int.Parse(ascii.GetString(byteHeader), CultureInfo.InvariantCulture))/4;
            // Reads the payload plus one more byte, the terminator after the block; the variable
            // now holds data rather than header.
            byteHeader = Read(pointCount*4 + 1);

            float[] dataPoints = new float[pointCount];

            for (int i = 0; i < pointCount; i++)
            {
                // Each 4-byte group is decoded as a single-precision float in the host's byte
                // order.
                dataPoints[i] = BitConverter.ToSingle(byteHeader, i*4);
            }

            int dataIndex = 0;
            // The result is the same object as the input wrapper, so data points are added to the
            // caller's wrapper.
            Daltalix.Measurement.Settings.DeviceDescriptionWrapper result = parameters;

            // Rebuilds the frequency grid exactly as InitDevice did, while dataIndex runs on
            // across segments, two floats per frequency.
            for (int i = 0; i < startList.Count; i++)
            {
                double start = startList[i];
                double stop = stopList[i];
                double step = stepList[i];
                double freq = start;

                if (i > 0)
                    freq += step;

                // The stop frequency is included, matching the point count sent for each segment.
                while (freq <= stop)
                {
                    double measuredValue;
                    double receicedRe = dataPoints[dataIndex];
                    double receicedIm = dataPoints[dataIndex+1];

                    /* calculate absolute of the complex number */
                    double absOfMeasPoint = Math.Sqrt((receicedRe * receicedRe) + (receicedIm * receicedIm));

                    // Reflection parameters are turned into a standing-wave ratio (1 + |r|)/(1 -
                    // |r|), so a magnitude of 0.5 gives 3. Transmission parameters become 20·log10
                    // of the magnitude, so 0.1 gives -20 dB.
                    if (outputPara == "S11" || outputPara == "S22")
                    {
                        measuredValue = (1 + absOfMeasPoint)/(1 - absOfMeasPoint);
                    }
                    else
                    {
                        measuredValue = 20d*Math.Log10(absOfMeasPoint);
                    }

                    // Each value is passed through RoundNicely before it is stored against its
                    // frequency.
                    result.AddDataPoint(freq, Daltalix.Measurement.Settings.Utility.RoundNicely(measuredValue));
                    dataIndex += 2;

                    // Ends the segment once the stop frequency itself is recorded; otherwise the
                    // while condition ends it when freq passes stop.
                    if (freq == stop)
                        break;

                    // Adding in decimal avoids accumulated binary error: three doubles of 0.1 sum
                    // to 0.30000000000000004, but the decimal sum is exactly 0.3, so a grid can
                    // land on its stop value.
                    freq = (double)((decimal)freq + (decimal)step);
                }
            }

            // Sends the wrapped element of the filled wrapper through the asynchronous data event.
            MeasurementDataSendAsync(new Daltalix.Hardware.Common.DriverEventArgs(result.WrappedElement));
        }
    }
}
