/*
 * Drives a family of network analyzers over SCPI as a DeviceDriver. The constructor declares the
 * selectable parameters as an XML description. PreInit1 presets the instrument and narrows the
 * frequency range from the reported model and first installed option. InitDevice programs one
 * trace and a segmented sweep from the Start, Stop and FrequencyStep lists, then switches the
 * instrument to binary data and bus triggering. StartMeasurement triggers one sweep, reads the
 * trace as 32-bit floats and raises a data event with (frequency, value) points. InitDevice must
 * run first: it sets the data format StartMeasurement parses and the sweep timeout it uses, and
 * both must see the same frequency lists so their point counts agree.
 */
namespace Daltalix.Hardware.Drivers.Receiver.ENA_Series
{
    using Daltalix.Hardware.Common;
    using Daltalix.Hardware.Communication;
    using Daltalix.Measurement.Settings;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Text;

    /// <summary>
    /// The only per-instance state is the sweep-derived timeout; all other settings live on the
    /// instrument or in the description wrapper passed to each call.
    /// </summary>
    [Driver]
    public class ENA_Series : DeviceDriver
    {
        /// <summary>
        /// Timeout handed to SetSRQTimeout around the single sweep; InitDevice replaces this
        /// default of 60 with a value derived from the instrument's reported sweep time.
        /// </summary>
        private int sweeptimefromnwa = 60;

        public ENA_Series()
        {
	    // Termination characters stay off, so StartMeasurement reads exact byte counts and
	    // consumes the trailing byte of the binary reply itself.
	    base.TerminationCharacterEnabled = false;
            this.version = "2.3";
            this.name = "Agilent ENA Series";
            // XML description of the parameters the framework offers: each element lists allowed
            // values, whether custom values are accepted, an optional Min/Max range and a default
            // Value. PreInit1 later rewrites the frequency range, Rbw and PowerLevel ranges and
            // the Model value in this description.
            this.deviceDescription = "<Devicedescription>\r\n                                      <Parameters>\r\n                                        <IEC>\r\n                                          <Values customval='true'>                                            \r\n                                            <Val>1</Val>\r\n                                            <Val>2</Val>\r\n                                            <Val>3</Val>\r\n                                            <Val>4</Val>\r\n                                            <Val>5</Val>\r\n                                            <Val>6</Val>\r\n                                            <Val>7</Val>\r\n                                            <Val>8</Val>\r\n                                            <Val>9</Val>\r\n                                            <Val>10</Val>\r\n                                            <Val>11</Val>\r\n                                            <Val>12</Val>\r\n                                            <Val>13</Val>\r\n                                            <Val>14</Val>\r\n                                            <Val>15</Val>\r\n                                            <Val>16</Val>\r\n                                            <Val>17</Val>\r\n                                            <Val>18</Val>\r\n                                            <Val>19</Val>\r\n                                            <Val>20</Val>\r\n                                            <Val>21</Val>\r\n                                            <Val>22</Val>\r\n                                            <Val>23</Val>\r\n                                            <Val>24</Val>\r\n                                            <Val>25</Val>\r\n                                            <Val>26</Val>\r\n                                            <Val>27</Val>\r\n                                            <Val>28</Val>\r\n                                            <Val>29</Val>\r\n                                            <Val>30</Val>\r\n                                            <Val>TCPIP0::192:168:10:55::inst0::INSTR</Val>\r\n                                          </Values>\r\n                                          <Value>20</Value>\r\n                                        </IEC>\r\n                                        <CustomCommand>\r\n                                          <Value></Value>\r\n                                        </CustomCommand>\r\n                                        <FrequencyMode editable='false'>\r\n                                          <Values>\r\n                                            <Val>List</Val>\r\n                                          </Values>\r\n                                          <Value>List</Value>\r\n                                        </FrequencyMode>\r\n                                        <ForceInit type='System.Boolean'>\r\n                                          <Value>False</Value>\r\n                                        </ForceInit>\r\n                                        <Calibrate>\r\n                                          <Values>\r\n                                            <Val>Yes</Val>\r\n                                            <Val>No</Val>\r\n                                            <Val>Auto</Val>                                            \r\n                                          </Values>\r\n                                          <Value>Auto</Value>\r\n                                        </Calibrate>\r\n                                        <S-Parameter>\r\n                                          <Values>\r\n                                            <Val>S11 SWR</Val>\r\n                                            <Val>S21 MLOG</Val>\r\n                                            <Val>S21 PHAS</Val>\r\n                                            <Val>S22 SWR</Val>\r\n                                            <Val>S12 MLOG</Val>\r\n                                            <Val>S12 PHAS</Val>\r\n                                          </Values>\r\n                                          <Value>S21 MLOG</Value>\r\n                                        </S-Parameter>\r\n                                        <PowerLevel type='System.Double' unit='dBm'>\r\n                                          <Min>-55dBm</Min>\r\n                                          <Max>10dBm</Max>\r\n                                          <Values customval='true'>\r\n                                            <Val>10dBm</Val>\r\n                                            <Val>0dBm</Val>\r\n                                            <Val>-10dBm</Val>\r\n                                            <Val>-20dBm</Val>\r\n                                            <Val>-30dBm</Val>\r\n                                            <Val>ParameterFile</Val>\r\n                                          </Values>\r\n                                          <Value>0dBm</Value>\r\n                                        </PowerLevel>                                        \r\n                                       <ReferenceLevel unit='dB' type ='System.Double'>\r\n                                          <Values customval='true'>\r\n                                            <Val>0dB</Val>\r\n                                            <Val>-10dB</Val>\r\n                                            <Val>-20dB</Val>\r\n                                            <Val>-30dB</Val>\r\n                                            <Val>-40dB</Val>\r\n                                          </Values>\r\n                                          <Value>0dB</Value>\r\n                                        </ReferenceLevel>\r\n                                        <Rbw unit='MHz' type ='System.Double'>\r\n                                          <Min>10Hz</Min>\r\n                                          <Max>500kHz</Max>\r\n                                          <Values customval='true'>\r\n                                            <Val>10kHz</Val>\r\n                                            <Val>1kHz</Val>\r\n                                            <Val>500Hz</Val>\r\n                                            <Val>100Hz</Val>\r\n                                            <Val>50Hz</Val>\r\n                                            <Val>10Hz</Val>\r\n                                            <Val>ParameterFile</Val>\r\n                                          </Values>\r\n                                          <Value>100Hz</Value>\r\n                                        </Rbw>\r\n                                        <SweepTime unit='ms' type='System.Double'>\r\n                                          <Min>2ms</Min>\r\n                                          <Max>86400s</Max>\r\n                                          <Values customval='true'>\r\n                                            <Val>5s</Val>\r\n                                            <Val>1s</Val>\r\n                                            <Val>100ms</Val>\r\n                                            <Val>Auto</Val>\r\n                                            <Val>ParameterFile</Val>\r\n                                          </Values>\r\n                                          <Value>Auto</Value>\r\n                                        </SweepTime>                                        \r\n                                      </Parameters>\r\n                                      <DeviceInfo>\r\n                                        <Manufacturer editable='false'>\r\n                                          <Value>Agilent Technologies</Value>\r\n                                        </Manufacturer>\r\n                                        <Model editable='false'>\r\n                                          <Values>\r\n                                            <Val>E5071C</Val>\r\n                                            <Val>E5071B</Val>\r\n                                            <Val>E5070B</Val>\r\n                                            <Val>E5061B</Val>\r\n                                            <Val>E5063A</Val>\r\n                                          </Values>\r\n                                          <Value>E5061B</Value>\r\n                                        </Model>\r\n                                        <FrequencyRange editable='false'>\r\n                                          <Min>10kHz</Min>\r\n                                          <Max>3GHz</Max>\r\n                                          <Value>10kHz - 3GHz</Value>\r\n                                        </FrequencyRange>\r\n                                        <Type editable='false'>\r\n                                          <Value>NetworkAnalyzer</Value>\r\n                                        </Type>\r\n                                        <Interface editable='true'>\r\n                                          <Values>\r\n                                            <Val>GPIB</Val>\r\n                                            <Val>TCPIP</Val>                                          \r\n                                          </Values>  \r\n                                          <Value>GPIB</Value>\r\n                                        </Interface>\r\n                                        <DriverChecked editable='false'>  \r\n                                           <Value>WM130123, E5061B</Value>\r\n                                        </DriverChecked>\r\n                                      </DeviceInfo>\r\n                                    </Devicedescription>";
        }
        /// <summary>
        /// Runs before InitDevice to fit the description to the connected instrument, using the
        /// model from the identification reply and the option list from *OPT?.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            this.EnableSRQ();
            // Presets the instrument so later steps start from known settings rather than whatever
            // was last configured.
            this.WriteSafe(":SYST:PRES");
            // The option reply is split into codes; only the first code is used below, to pick the
            // frequency range for models sold with several range options.
            List<string> list = HardwareWorker.ParseOPTString(base.QueryCommand("*OPT?"));
            string model = devIDNInfo.Model;
            // Models without a matching case leave the description's default frequency range
            // unchanged.
            switch (model)
            {
                case "E5071C":
                    // The first option code selects start and stop frequency; an option code not
                    // listed here leaves the range as it was.
                    switch (list[0])
                    {
                        case "230":
                            Utils.SetFrequencyRange(descWrapper, "9kHz", "3GHz");
                            break;
                        case "240":
                            Utils.SetFrequencyRange(descWrapper, "9kHz", "4.5GHz");
                            break;
                        case "280":
                            Utils.SetFrequencyRange(descWrapper, "9kHz", "8.5GHz");
                            break;
                        case "235":
                            Utils.SetFrequencyRange(descWrapper, "100kHz", "3GHz");
                            break;
                        case "245":
                            Utils.SetFrequencyRange(descWrapper, "100kHz", "4.5GHz");
                            break;
                        case "285":
                            Utils.SetFrequencyRange(descWrapper, "100kHz", "8.5GHz");
                            break;
                        case "430":
                            Utils.SetFrequencyRange(descWrapper, "9kHz", "3GHz");
                            break;
                        case "440":
                            Utils.SetFrequencyRange(descWrapper, "9kHz", "4.5GHz");
                            break;
                        case "480":
                            Utils.SetFrequencyRange(descWrapper, "9kHz", "8.5GHz");
                            break;
                        case "435":
                            Utils.SetFrequencyRange(descWrapper, "100kHz", "3GHz");
                            break;
                        case "445":
                            Utils.SetFrequencyRange(descWrapper, "100kHz", "4.5GHz");
                            break;
                        case "485":
                            Utils.SetFrequencyRange(descWrapper, "100kHz", "8.5GHz");
                            break;
                        case "2K5":
                            Utils.SetFrequencyRange(descWrapper, "300kHz", "20GHz");
                            break;
                        case "4K5":
                            Utils.SetFrequencyRange(descWrapper, "300kHz", "20GHz");
                            break;
                    }
                    break;

                case "E5071B":
                    Utils.SetFrequencyRange(descWrapper, "300kHz", "8.5GHz");
                    break;

                case "E5070B":
                    Utils.SetFrequencyRange(descWrapper, "300kHz", "3GHz");
                    break;

                case "E5061B":
                    // As above, the first option code decides the range; some codes extend the
                    // lower limit down to 5 Hz.
                    switch (list[0])
                    {
                        case "235":
                            Utils.SetFrequencyRange(descWrapper, "100kHz", "3GHz");
                            break;
                        case "215":
                            Utils.SetFrequencyRange(descWrapper, "100kHz", "1.5GHz");
                            break;
                        case "3L3":
                            Utils.SetFrequencyRange(descWrapper, "5Hz", "500MHz");
                            break;
                        case "3L4":
                            Utils.SetFrequencyRange(descWrapper, "5Hz", "1.5GHz");
                            break;
                        case "3L5":
                            Utils.SetFrequencyRange(descWrapper, "5Hz", "3GHz");
                            break;
                    }
                    break;

                case "E5063A":
                    Utils.SetFrequencyRange(descWrapper, "100kHz", "18GHz");
                    // This model also gets a narrower Rbw range and a PowerLevel range of -20 to 0
                    // dBm, which limits the values the user may choose.
                    Utils.SetParameterRange(descWrapper, "10Hz", "300kHz", "Rbw");
                    Utils.SetParameterRange(descWrapper, "-20dBm", "0dBm", "PowerLevel");
                    break;
            }
            base.QueryCommand(":SENS1:ROSC:SOUR?");
            // Writes the identified model into the description so the displayed Model matches the
            // connected instrument rather than the default.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Configures one channel with one trace and builds the segmented frequency sweep from the
        /// parameter lists, one segment per list entry. It ends by querying the sweep time into
        /// sweeptimefromnwa and switching to swapped-order REAL32 data and bus triggering, which
        /// StartMeasurement depends on.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            new ASCIIEncoding();
            this.EnableSRQ();
            // Clears status registers so stale events do not satisfy the SRQ wait of the next
            // command.
            this.WriteSafe("*CLS");
            this.WriteSafe(":DISP:SPL D1");
            this.WriteSafe(":INIT1:CONT ON");
            // The S-Parameter value is a three-character parameter name, a space and a format,
            // e.g. "S21 MLOG" gives "S21" from Substring(0, 3) and "MLOG" from Substring(4, 4).
            string str = Utils.ReadParameterValue(parameters, "S-Parameter");
            string str2 = str.Substring(0, 3);
            string str3 = str.Substring(4, str.Length - 4);
            this.WriteSafe(":CALC1:PAR1:DEF " + str2);
            this.WriteSafe(":CALC1:PAR1:SEL");
            this.WriteSafe(":CALC1:FORM " + str3);
            // Sets per-division scale and reference position to suit the chosen format; any other
            // format keeps the instrument's current scale.
            switch (str3)
            {
                case "MLOG":
                    this.WriteSafe(":DISP:WIND1:TRAC1:Y:PDIV 20");
                    this.WriteSafe(":DISP:WIND1:TRAC1:Y:RPOS 8");
                    break;
                case "SWR":
                    this.WriteSafe(":DISP:WIND1:TRAC1:Y:PDIV 1");
                    this.WriteSafe(":DISP:WIND1:TRAC1:Y:RPOS 0");
                    break;
                case "PHAS":
                    this.WriteSafe(":DISP:WIND1:TRAC1:Y:PDIV 50");
                    this.WriteSafe(":DISP:WIND1:TRAC1:Y:RPOS 5");
                    break;
            }
            string str4 = Utils.ReadParameterValue(parameters, "ReferenceLevel");
            this.WriteSafe(":DISP:WIND1:TRAC1:Y:RLEV " + str4);
            // These three lists are indexed together, so Stop and FrequencyStep need at least as
            // many entries as Start.
            List<double> valuesInBasicUnit = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> list2 = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> list3 = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;
            StringBuilder builder = new StringBuilder();
            builder.Remove(0, builder.Length);
            int num = 0;
            NumberFormatInfo numberFormat = CultureInfo.InvariantCulture.NumberFormat;
            // Each pass appends one segment: start, stop, point count, Rbw, power and sweep time,
            // each preceded by a comma.
            for (int i = 0; i < valuesInBasicUnit.Count; i++)
            {
                int num5;
                // Frequencies and Rbw are multiplied by 1,000,000 before being sent, while
                // PowerLevel and SweepTime are passed unscaled.
                double num2 = valuesInBasicUnit[i] * 1000000.0;
                double num3 = list2[i] * 1000000.0;
                double num4 = list3[i] * 1000000.0;
                // The index i reads the per-segment value of each parameter, so power, Rbw and
                // sweep time can differ between segments.
                double powerLevel = Daltalix.Common.Utility.StringToDouble(Utils.ReadParameterValue(parameters, "PowerLevel", i, false, 1.0));
                double rbw = Daltalix.Common.Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Rbw", i, false, 1.0)) * 1000000.0;
                string str6 = Utils.ReadParameterValue(parameters, "SweepTime", i, false, 1.0);
                double num7 = 0.0;
                // "Auto" is sent as a sweep time of 0; any other text is parsed as a number.
                if (str6 != "Auto")
                {
                    num7 = Daltalix.Common.Utility.StringToDouble(str6);
                }
                // Every segment after the first starts one step past its given start, so a shared
                // boundary frequency is not measured twice.
                if (i > 0)
                {
                    num2 += num4;
                }
                // Adding 1 counts both endpoints and the extra 0.5 rounds rather than truncates.
                // Example: start 100e6, stop 200e6, step 1e6 gives (100 + 1.5) = 101 points; a
                // second segment 200e6 to 300e6 starts at 201e6 and gives (99 + 1.5) = 100 points.
                num5 = (int) ((((num3 - num2) / num4) + 1.5));
                // Invariant culture keeps '.' as the decimal separator whatever the machine locale
                // is; {0:E} turns 1e8 into "1.000000E+008".
                builder.Append("," + string.Format(numberFormat, "{0:E}", new object[] { num2 }) + ",");
                builder.Append(string.Format(numberFormat, "{0:E}", new object[] { num3 }) + ",");
                builder.Append(num5 + ",");
                builder.Append(string.Format(numberFormat, "{0:E}", new object[] { rbw }) + ",");
                builder.Append(powerLevel.ToString(numberFormat) + ",");
                builder.Append(string.Format(numberFormat, "{0:E}", new object[] { num7 }) ?? "");
                // After the loop this holds the number of segments, which goes into the command
                // header.
                num = i + 1;
            }
            // The segment table is sent in ASCII; the switch to binary data comes only after the
            // table and the sweep time query.
            this.WriteSafe(":SENS1:SWE:TYPE SEGM");
            this.WriteSafe(":FORM:DATA ASCII");
            // Fixed header fields come first, then the segment count, then the segment values
            // built above.
            base.Write(":SENS1:SEGM:DATA 5,0,1,1,0,1," + num + builder.ToString());
            // Reads back the total sweep time the instrument computed for the whole segment table.
            double num9 = Daltalix.Common.Utility.StringToDouble(base.QueryCommand(":SENS1:SEGM:SWE:TIME?"));
            // The timeout is twice the sweep time plus 5, truncated to an int: a reported 3.2
            // gives 11.4, stored as 11.
            this.sweeptimefromnwa = (int) ((num9 * 2.0) + 5.0);
            // Swapped byte order together with REAL32 lets StartMeasurement decode each 4-byte
            // value with BitConverter.ToSingle.
            this.WriteSafe(":FORM:BORD SWAP");
            this.WriteSafe(":FORM:DATA REAL32");
            // With bus triggering, a sweep only runs when StartMeasurement sends :TRIG:SING.
            this.WriteSafe(":TRIG:SOUR BUS");
            this.WriteSafe(":ABORT");
        }

        public override void Interrupt()
        {
        }
        
        /// <summary>
        /// Triggers one sweep, reads the formatted trace as a binary block and turns it into data
        /// points whose x values are rebuilt from the same Start, Stop and FrequencyStep lists that
        /// InitDevice used. A null wrapper returns at once, with no trigger and no data event.
        /// </summary>
        protected override void StartMeasurement(
            DeviceDescriptionWrapper commands)
        {
            new ASCIIEncoding();
            if(commands == null)
            {
                return;
            }

            List<double> valuesInBasicUnit = commands.GetParameter("Start").ValuesInBasicUnit;
            List<double> list1 = commands.GetParameter("Stop").ValuesInBasicUnit;
            List<double> list2 = commands.GetParameter("FrequencyStep").ValuesInBasicUnit;
            int num11 = 0;
            // Point count is the sum of (stop - start) / step per segment plus one overall; the
            // 1E-07 keeps a ratio such as 99.9999999 from truncating to 99. For two segments 100
            // to 200 and 200 to 300 with step 1 this gives 100 + 100 + 1 = 201, matching the 101 +
            // 100 points InitDevice programmed.
            for (int j = 0; j < valuesInBasicUnit.Count; j++)
            {
                num11 += ((int) (((list1[j] - valuesInBasicUnit[j]) / list2[j]) + 1E-07));
            }
            num11++;
            // The sweep-based timeout covers the single sweep started next; it is set back to 10
            // for the data query.
            base.SetSRQTimeout(this.sweeptimefromnwa);
            this.WriteSafe(":TRIG:SING");
            base.SetSRQTimeout(10);
            // The reply is a binary block: a header, then two floats per point, then one trailing
            // byte.
            base.Write(":CALC1:DATA:FDAT?");
            // The 2-byte and 6-byte reads consume the block header and are discarded; the data
            // read below relies on that header having exactly this length.
            byte[] buffer = base.Read(2);
            buffer = base.Read(6);
            // Two 4-byte floats per point, so 201 points need 402 floats and 1608 bytes.
            int num12 = (num11 * 2) * 4;
            buffer = base.Read(num12);
            float[] single = new float[num11 * 2];
            for (int k = 0; k < (num11 * 2); k++)
            {
                single[k] = BitConverter.ToSingle(buffer, k * 4);
            }
            // Consumes the byte after the data so it is not left over for the next read.
            buffer = base.Read(1);
            int num14 = 0;
            DeviceDescriptionWrapper wrapper = commands;
            // The frequencies are rebuilt with the same rule as InitDevice, where later segments
            // start one step past their start; the values stay in basic units, not multiplied by
            // 1,000,000.
            for (int i = 0; i < valuesInBasicUnit.Count; i++)
            {
                double num2 = valuesInBasicUnit[i];
                double num3 = list1[i];
                double num4 = list2[i];
                double num5 = num2;
                if (i > 0)
                {
                    num5 += num4;
                }
                while (num5 <= num3)
                {
                    double xval = num5;
                    // Each point has two floats; only the first becomes the y value, and num14
                    // still moves by 2 to stay in step with the buffer.
                    double num7 = single[num14];
                    double num8 = single[num14 + 1];
                    double yval = num7;
                    wrapper.AddDataPoint(xval, yval);
                    num14 += 2;
                    // Ends the segment once x equals stop within 1E-06, so rounding cannot add an
                    // extra point past stop.
                    if (Math.Abs((double) (num5 - num3)) < 1E-06)
                    {
                        break;
                    }
                    num5 += num4;
                    // Rounding to 6 places after each step stops repeated addition from drifting,
                    // so the stop test above still matches the last point.
                    num5 = Daltalix.Measurement.Settings.Utility.RoundNicely(num5, 6);
                }
            }
            // Sends the wrapped element, now holding all the data points added above, to listeners
            // as one data event.
            base.MeasurementDataSendAsync(new DriverEventArgs(wrapper.WrappedElement));
        }

    }
}
