/*
 * Drives a network analyzer with SCPI commands so that the measurement framework can read one
 * S-parameter over a list of frequency segments. PreInit1 resets the instrument and narrows the
 * frequency range to the identified model. InitDevice programs one sweep segment per
 * Start/Stop/FrequencyStep entry. StartMeasurement triggers the sweep, reads the trace back as one
 * binary block and turns each complex sample into a data point. Samples are consumed strictly in
 * order, so the frequency walk in StartMeasurement must reproduce the segment boundaries and point
 * counts that InitDevice programmed.
 */
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Daltalix.Hardware.Drivers.Receiver.ZVL_Series
{
    /// <summary>
    /// Receiver driver whose constructor only fills in its description; all instrument traffic
    /// happens in the overrides that follow.
    /// </summary>
    [Driver()]
    public class ZVL_Series : ReceiverDriver
    {
        /// <summary>
        /// Set afresh on every StartMeasurement call from the Smoothing parameter; when true, each
        /// segment's new points are passed to smoothData together with smoothingFactor.
        /// </summary>
        protected bool smoothing = false;
        protected double smoothingFactor = 0.0;

        private double totalsweeptime = 60; // in s
        /// <summary>
        /// Reset only at the end of a StartMeasurement call that finishes its whole pass, so it
        /// counts zero-triggered restarts across the nested recursive calls; once it exceeds 3, a
        /// zero sample is kept and converted.
        /// </summary>
        private int zeroSampleRetries; // re-measurements in a row after an exact zero sample

        public ZVL_Series()
        {
            // Turned off here; the binary trace in StartMeasurement is fetched by explicit byte
            // counts rather than up to a terminator.
            TerminationCharacterEnabled = false;
            version = "1.1";
            name = "Rohde&Schwarz ZVL_Series";
            // Defaults chosen here are S21, 0dBm, 100Hz RBW, Auto sweep time and no smoothing.
            // PowerLevel and Rbw also offer ParameterFile, and InitDevice reads both per segment
            // index. PreInit1 later overwrites the Model value and may narrow FrequencyRange.
            deviceDescription = @"<Devicedescription>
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
                                            <Val>TCPIP0::169.254.237.236::inst0::INSTR</Val>
                                            <Val>ZVA8-100130</Val>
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
                                          <Min>-40dBm</Min>
                                          <Max>10dBm</Max>
                                          <Values customval='true'>                                            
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
                                            <Val>0s</Val>
                                            <Val>1s</Val>
                                            <Val>Auto</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>
                                        <Smoothing unit='%' type='System.Integer'>
                                            <Min>1%</Min>
                                            <Max>100%</Max>
                                            <Values customval='true'>
                                            <Val>4%</Val>
                                            <Val>8%</Val>
                                            <Val>12%</Val>
                                            <Val>None</Val>
                                            </Values>
                                            <Value>None</Value>
                                        </Smoothing>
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
                                            <Val>ZVL-3</Val>
                                            <Val>ZVL-6</Val>
                                            <Val>ZVL-13</Val>                                            
                                          </Values>
                                          <Value>ZVL_Series</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>13.6GHz</Max>
                                          <Value>9kHz - 13.6GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>NetworkAnalyzer</Value>
                                        </Type>
                                        <Interface editable='true'>
                                          <Values>
                                            <Val>GPIB</Val>
                                            <Val>TCPIP</Val>                                          
                                          </Values>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                           <Value>XX20150526, ZVL-6</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }


        /// <summary>
        /// Executed by the HardwareManager after setting Interface, IECAddress, IPAddress or Port.
        /// Use this to initialise the instrument to execute PreInit commands like RST.
        /// </summary>
        /// <param name="descWrapper"></param>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // The reset puts the instrument in its default state before the options are queried;
            // the *OPT? reply is handed to HardwareWorker for parsing.
            EnableSRQ();
            WriteSafe("*RST");
            HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
            // A model not listed here leaves the 9kHz to 13.6GHz range from the description
            // untouched.
            switch (devIDNInfo.Model)
            {
                case "ZVL-3": Utils.SetFrequencyRange(descWrapper, "9kHz", "3GHz"); break;
                case "ZVL-6": Utils.SetFrequencyRange(descWrapper, "9kHz", "6GHz"); break;
                case "ZVL-13": Utils.SetFrequencyRange(descWrapper, "9kHz", "13.6GHz"); break;
            }
            // Recorded for any identified model, including ones the switch does not match.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // The value is inserted directly into the function string, so S21 gives SENS1:FUNC:ON
            // "XFR:POW:S21".
            string spar = Utils.ReadParameterValue(parameters, "S-Parameter");

            WriteSafe("CALC:FORM MLOG");
            WriteSafe("SENS1:FUNC:ON \"XFR:POW:" + spar + "\"");

            // The reference level parameter gets DBM appended, and the scale is fixed at 20 dB per
            // division.
            string lvl = Utils.ReadParameterValue(parameters, "ReferenceLevel");
            WriteSafe("DISP:WIND:TRAC:Y:RLEV " + lvl + "DBM");
            WriteSafe("DISP:WIND:TRAC:Y:PDIV 20DB");// 20dB/div

            // Continuous sweeping is switched off so that a sweep runs only when StartMeasurement
            // sends INIT.
            WriteSafe(":INITIATE:CONT OFF");

            // Old segments are deleted so that the segments inserted below, numbered from 1, make
            // up the whole sweep.
            WriteSafe("SENSE:SEGMENT:DELETE:ALL");

            // When the read yields "!N/A!", no oscillator command is sent; any value other than
            // Internal selects the external source.
            string osc = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false);
            if (!osc.Equals("!N/A!"))
            {
                if (osc.Equals("Internal"))
                    WriteSafe("ROSC:SOUR INT;");
                else
                    WriteSafe("ROSC:SOUR EXT;");
            }

            //values from Tool;;
            ASCIIEncoding enc = new ASCIIEncoding();

            // The three lists are indexed in parallel by segment, so the stop and step lists must
            // be at least as long as the start list.
            List<double> startValues = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> stopValues = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> stepValues = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

            totalsweeptime = 0;
            StringBuilder buf = new StringBuilder();
            for (int i = 0; i < startValues.Count; i++)
            {
                double start = startValues[i];
                double stop = stopValues[i];
                double step = stepValues[i];
                // Each later segment begins one step past its given start, so a boundary it shares
                // with the previous stop is not measured twice; StartMeasurement applies the same
                // shift.
                if (i > 0)
                    start += step;

                string lvl2 = Utils.ReadParameterValue(parameters, "PowerLevel", i);

                string rbw = Utils.ReadParameterValue(parameters, "Rbw", i, true);

                string sweeptiTime = Utils.ReadParameterValue(parameters, "SweepTime", i);

                // Rounds the number of steps to the nearest integer and adds one point so both
                // ends are included. For example, start 100, stop 200 and step 10 give 10 + 1.5 =
                // 11.5, which truncates to 11. The extra 0.5 absorbs float error such as 9.9999.
                int points = (int)((stop - start) / step + 1.5);
                // The builder is reused, so it is cleared for each segment.
                buf.Remove(0, buf.Length);
                // Fields follow in a fixed order: start and stop with an MHZ suffix, point count,
                // power level, sweep time, a fixed 0, then RBW.
                buf.Append("SENSE:SEGM" + (i + 1) + ":INS ");
                buf.Append(Utility.DoubleToString(start) + "MHZ, " + Utility.DoubleToString(stop) + "MHZ, " + points + ", ");
                buf.Append(lvl2 + ", ");
                // Auto is sent as "0s" in the segment's sweep-time field.
                sweeptiTime = (sweeptiTime.Equals("Auto")) ? "0s" : sweeptiTime;
                buf.Append(sweeptiTime + ", 0, ");
                buf.Append(rbw);
                WriteSafe(buf.ToString());
            }

            // The segmented sweep type is selected only after all segments exist. FORM REAL makes
            // the trace come back as binary floats, which StartMeasurement decodes.
            WriteSafe("SENS:SWE:TYPE SEGMENT");
            WriteSafe("FORM REAL");
        }

        public override void Interrupt()
        {

        }

        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // With null parameters, nothing is measured and no data event is sent.
            if (parameters == null)
                return;

            // Get the parameter set from the wrapper
            SettingsParameterWrapper spw = null;
            ASCIIEncoding enc = new ASCIIEncoding();
            string s_par = Utils.ReadParameterValue(parameters, "S-Parameter");
            spw = parameters.GetParameter("Start");
            List<double> startValues = spw.ValuesInBasicUnit;
            spw = parameters.GetParameter("Stop");
            List<double> stopValues = spw.ValuesInBasicUnit;
            spw = parameters.GetParameter("FrequencyStep");
            List<double> stepValues = spw.ValuesInBasicUnit;
            spw = parameters.GetParameter("Smoothing");
            smoothing = false;
            // A missing Smoothing parameter, or the value "None", leaves smoothing off; otherwise
            // the converted value is cast to double.
            if (spw != null && !"None".Equals(spw.Value))
            {
                smoothing = true;
                smoothingFactor = (double)spw.ConvertedValue;
            }

            // The timeout is raised before INIT so that a long sweep can complete, then lowered to
            // 10 for the data transfer.
            SetSRQTimeout(60);
            WriteSafe("INIT"); // wartet auf Sweep end, standart querryTimeout ist nicht ausreichend

            SetSRQTimeout(10);
            Write("CALC:DATA? MDAT");

            // Parses an IEEE 488.2 definite-length block. The first byte ('#') is discarded, the
            // next digit tells how many length digits follow, and those digits give the byte
            // count. For example, "#3800" means 3 digits, 800 bytes and 200 floats.
            byte[] buffer = Read(1);
            buffer = Read(1);
            int count = int.Parse(enc.GetString(buffer));
            buffer = Read(count);
            int points = int.Parse(enc.GetString(buffer), CultureInfo.InvariantCulture) / 4;

            // Reads the data bytes plus one trailing byte, which is ignored.
            buffer = Read(points * 4 + 1);

            // Here points counts floats, not frequencies: each frequency takes a real/imaginary
            // pair, so 200 floats yield 100 data points.
            float[] rawValues = new float[points];

            for (int i = 0; i < points; i++)
            {
                // BitConverter reads each 4-byte value in the machine's byte order.
                rawValues[i] = BitConverter.ToSingle(buffer, i * 4);
            }

            int iterator = 0;
            int z = 0;
            DeviceDescriptionWrapper tempWrapper = parameters;
            // The count before this call adds anything; a zero-sample retry rolls the list back to
            // it.
            int initialDataPointCount = tempWrapper.DataPoints.Count;

            foreach (var start in startValues)
            {
                double stop = stopValues[iterator];
                double step = stepValues[iterator];
                double currentStart = start;
                if (iterator > 0)
                    currentStart += step;

                // Remembered per segment so that smoothing covers only the points added for this
                // segment.
                int tempDataPointCount = tempWrapper.DataPoints.Count;

                // Each step is rounded to 6 decimals so float error does not accumulate and stop
                // is reached exactly. Because z advances by 2 per frequency, this walk must yield
                // the same count as InitDevice's point formula.
                for (double i = currentStart; i <= stop; i = Utility.RoundNicely(i + step, 6))
                {
                    double freq = i;

                    // Erstes Wertepaar in der List entspricht dem ersten Werl in den gesweepten Daten
                    // Zweites Wertepaar in der List entspricht dem zweiten Werl in den gesweepten Daten
                    // drittes Wertepaar in der List entspricht dem dritten Werl in den gesweepten Daten
                    // usw.
                    double realPt = rawValues[z];
                    double imagPt = rawValues[z + 1];
                    double absolutePt = Math.Sqrt(realPt * realPt + imagPt * imagPt);

                    // With short-circuit &&, the counter increments only on an exact zero
                    // magnitude. The first three zeros in a row roll back and restart; a fourth
                    // reaches the conversion below with zero magnitude.
                    if (absolutePt == 0 && ++zeroSampleRetries <= 3)
                    {
                        // Each point added during this call is removed from its parent element and
                        // from the list, so the restart does not duplicate points.
                        while (tempWrapper.DataPoints.Count > initialDataPointCount)
                        {
                            tempWrapper.DataPoints[tempWrapper.DataPoints.Count - 1].RemoveFromParent();
                            tempWrapper.DataPoints.RemoveAt(tempWrapper.DataPoints.Count - 1);
                        }
                        // The restart re-triggers the sweep and rereads the whole trace. Returning
                        // right after it means this call adds nothing once the nested call has
                        // sent its data.
                        StartMeasurement(parameters);
                        return;
                    }

                    double value = 0.0;
                    // Reflection parameters become VSWR, (1+|Γ|)/(1−|Γ|), so magnitude 0.2 gives
                    // 1.5. Transmission parameters become dB, 20·log10, so 0.1 gives −20.
                    if (s_par == "S11" || s_par == "S22")
                        value = Utility.RoundNicely((1 + absolutePt) / (1 - absolutePt));
                    else // S21 S12
                        value = Utility.RoundNicely(20 * Math.Log10(absolutePt));

                    tempWrapper.AddDataPoint(freq, value);
                    z += 2; // increase value index

                    // Ends the segment once the point at stop has been taken, compared within
                    // 1e-6.
                    if (Math.Abs(i - stop) < 0.000001)
                        break;
                }

                // Passes the segment's given start rather than the shifted currentStart, along
                // with the index range of the points added for this segment.
                if (smoothing)
                    smoothData(tempWrapper.DataPoints, tempDataPointCount, tempWrapper.DataPoints.Count, start, stop, step, smoothingFactor);

                iterator++;
            }

            // Reached only after a complete pass, so the next measurement starts with a fresh set
            // of retries.
            zeroSampleRetries = 0;
            // The whole wrapped element is sent once, after every segment has been converted.
            MeasurementDataSendAsync(new DriverEventArgs(tempWrapper.WrappedElement));
        }
    }
}
