/*
 * Drives a Hewlett Packard 856x series spectrum analyzer over GPIB to take one amplitude reading
 * per measurement. The constructor publishes an XML device description of the settable parameters
 * and their defaults. QueryIDN turns the ID? reply into a DeviceInfo. PreInit1 narrows the
 * description's ranges to the reported model and installed options, and InitDevice sets reference
 * and detector. StartMeasurement sends each setting, triggers a sweep, reads the amplitude and
 * publishes it as a single data point. Almost every setting goes through WriteSafe, which polls
 * the status byte after each command and turns error bits or a 20 second silence into
 * DeviceErrorException.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.HP8560_E_Series
{
    /// <summary>
    /// The Driver attribute and the DeviceDriver base class make the overrides below the hooks for
    /// identification, model setup, initialisation and measurement.
    /// </summary>
    [Daltalix.Hardware.Common.Driver]
    public class HP8560_E_Series : DeviceDriver
    {

        /// <summary>
        /// Only sets identity fields and the parameter description; no command is sent to the
        /// instrument here.
        /// </summary>
        public HP8560_E_Series()
            : base()
        {
            version = "1.3";
            name = "HewlettPackard 856x E Series";
            // Each parameter lists its offered values, an optional Min/Max range and a default in
            // Value, for example IEC address 18, Rbw 10kHz, Span 100kHz and Detector Normal. The
            // FrequencyRange of 9kHz - 2.6GHz is only a starting point that PreInit1 replaces for
            // every model its switch recognises.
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
                                          <Min>-110dBm</Min>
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
                                        <Resolution unit='dB' type='System.Double'>
                                          <Min>1dB</Min>
                                          <Max>10dB</Max>
                                          <Values customval='false'>
                                            <Val>10dB</Val> 
                                            <Val>5dB</Val>
                                            <Val>2dB</Val>
                                            <Val>1dB</Val>
                                          </Values>
                                          <Value>10dB</Value>
                                        </Resolution>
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
                                          <Min>1Hz</Min>
                                          <Max>2MHz</Max>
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
                                          <Max>3MHz</Max>
                                          <Values customval='true'>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>5kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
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
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>100kHz</Value>
                                        </Span>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>2s</Max>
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
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Hewlett Packard</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                            <Values>
                                                <Val>HP8560E</Val>
                                                <Val>HP8561E</Val>
                                                <Val>HP8562A</Val>
                                                <Val>HP8563E</Val>
                                                <Val>HP8564E</Val>
                                                <Val>HP8565E</Val>
                                            </Values>
                                            <Value>HP8560E</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>2.6GHz</Max>
                                          <Value>9kHz - 2.6GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM070801, HP8563E</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        #region ---------------------------------- DeviceDriver implementation ----------------------------------------

        /// <summary>
        /// Builds the DeviceInfo from the reply to ID? rather than *IDN?, per the inline note
        /// below.
        /// </summary>
        protected override DeviceInfo QueryIDN(ICommunication card)
        {
            // The error and status replies are read and thrown away, so that only the following
            // ID? answer is parsed as identity.
            QueryCommand("ERR?"); QueryCommand("STB?");

            string IDN = QueryCommand("ID?"); // It seems that HP8560E doesn't respond on *IDN?
            // A reply such as "HP8563E" yields one field, and that field becomes the model after
            // trimming; Split always returns at least one element, so Model is always set.
            string[] IDNTemp = IDN.Split(new char[] { ',' });

            DeviceInfo ret = new DeviceInfo();
            ret.IDNResponse = IDN;
            ret.Manufacturer = "Hewlett Packard";
            if (IDNTemp.Length > 0) ret.Model = IDNTemp[0].ToString().Trim();
            // Serial number and version are not taken from the reply; they are set to empty only
            // when a second or third comma field exists, and otherwise keep whatever DeviceInfo
            // starts with.
            if (IDNTemp.Length > 1) ret.SerialNo = string.Empty;
            if (IDNTemp.Length > 2) ret.Version = string.Empty;

            return ret;
        }

        /// <summary>
        /// Rewrites the description's frequency, Rbw, Span and attenuator ranges to fit the model
        /// found by QueryIDN, then records that model in the Model parameter.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // ID? is queried again here, and its reply is split into option strings by
            // HardwareWorker.ParseOPTString.
            List<string> installed_options = HardwareWorker.ParseOPTString(QueryCommand("ID?"));
            string Freq_Min = "9kHz";

            foreach (string option in installed_options)
            {
                // Any option string containing "006" lowers the minimum frequency to 30Hz; a
                // repeated match changes nothing further.
                if (option.Contains("006"))
                {
                    Console.Out.WriteLine("Frequency coverage down to 30 Hz built in.");
                    Freq_Min = "30Hz";
                }
            }

            // Freq_Min only affects the HP8562A, HP8563E, HP8564E and HP8565E cases; HP8560E and
            // HP8561E always get 30Hz. A model not listed falls through with no range change and
            // keeps the constructor's defaults.
            switch (devIDNInfo.Model)
            {
                case "HP8560E": // 9KHz - 2.9 GHz (RBW 100Hz) and 30 Hz (RBW 4Hz)
                    Utils.SetFrequencyRange(descWrapper, "30Hz", "2.9GHz");
                    break;
                case "HP8561E": // 9KHz - 6.5 GHz (RBW 100Hz) and 30 Hz (RBW 4Hz)
                    Utils.SetFrequencyRange(descWrapper, "30Hz", "6.5GHz");
                    break;
                case "HP8562A": // 100 Hz to 22 GHz (RBW 1kHz) and 10 Hz to 22 GHz (RBW 1Hz)
                    Utils.SetFrequencyRange(descWrapper, Freq_Min, "22GHz");
                    // For this model Rbw is raised to a 100Hz minimum and Span gets a 10Hz minimum
                    // instead of the default 0Hz.
                    Utils.SetParameterRange(descWrapper, "100Hz", "2MHz", "Rbw");
                    Utils.SetParameterRange(descWrapper, "10Hz", "2GHz", "Span");
                    break;
                case "HP8563E": // 9KHz - 26.5 GHz (RBW 100Hz) and 30 Hz (RBW 4Hz)
                    Utils.SetFrequencyRange(descWrapper, Freq_Min, "26.5GHz");
                    break;
                case "HP8564E": // 9KHz - 40GHz (RBW 100Hz) and 30 Hz (RBW 4Hz)
                    Utils.SetFrequencyRange(descWrapper, Freq_Min, "40GHz");
                    // The attenuator maximum drops from the default 70dB to 60dB for this model
                    // and for HP8565E.
                    Utils.SetParameterRange(descWrapper, "0dB", "60dB", "InputAttenuator");
                    break;
                case "HP8565E": // 9KHz - 50GHz (RBW 100Hz) and 30 Hz (RBW 4Hz)
                    Utils.SetFrequencyRange(descWrapper, Freq_Min, "50GHz");
                    Utils.SetParameterRange(descWrapper, "0dB", "60dB", "InputAttenuator");
                    break;
            }

            // The model string is written as reported by the instrument, even when it is not one
            // of the description's listed Model values.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Resets the instrument and applies the settings that stay fixed across measurements:
        /// reference source, sweep command and detector.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            QueryCommand("ERR?"); QueryCommand("STB?");
            // Pending error and status replies are drained before and after IP. The 3 second sleep
            // holds off those status queries until the instrument has had time to act on IP.
            Write("IP"); Thread.Sleep(3 * 1000);
            QueryCommand("ERR?"); QueryCommand("STB?");

            // Sent with plain Write, so no status check follows it; StartMeasurement sends the
            // same command again before its settings.
            Write("RQS 54");

            // The "!N/A!" marker means no usable ReferenceOscilator value; the FREF command is
            // then skipped entirely. Any value other than Internal selects the external reference.
            string ResultValue = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1);
            if (ResultValue.Equals("!N/A!") == false)
                if (ResultValue.Equals("Internal"))
                    WriteSafe("FREF INT;");
                else
                    WriteSafe("FREF EXT;");

            // SNGLS is sent on every initialisation; StartMeasurement later starts each sweep with
            // TS.
            WriteSafe("SNGLS;");

            // A detector value that matches none of the four names sends nothing, so the
            // instrument keeps its current detector.
            switch (Utils.ReadParameterValue(parameters, "Detector"))
            {
                case "Normal":
                    WriteSafe("DET NRM;");
                    break;
                case "Negative":
                    WriteSafe("DET NEG;");
                    break;
                case "Positive":
                    WriteSafe("DET POS;");
                    break;
                case "Sample":
                    WriteSafe("DET SMP;");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The body is empty, so calling Interrupt does not stop a running sweep or a WriteSafe
        /// poll.
        /// </summary>
        public override void Interrupt()
        {

        }

        /// <summary>
        /// Sends the per-measurement settings in a fixed order, runs one sweep and publishes one
        /// data point. With null parameters it returns before talking to the instrument and raises
        /// no data event.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters == null) return;

            // Clears pending error and status replies and resends RQS 54 before the first
            // WriteSafe, whose polling depends on the status byte.
            QueryCommand("ERR?"); QueryCommand("STB?");
            Write("RQS 54");

            // Start Frequency
            string COMMAND = Utils.ReadParameterValue(parameters, "Start", 0, true, 1);
            // The Start value is sent with the CF command. If a parameter is unavailable, its
            // string carries "!N/A!" and WriteSafe drops the whole command, so that setting is
            // left as it was.
            WriteSafe("CF" + COMMAND);

            // Attenuation
            COMMAND = Utils.ReadParameterValue(parameters, "InputAttenuator", 0, true, 1);
            // Only the exact string "Auto" selects automatic attenuation; any other text is sent
            // after "AT " unchanged.
            if (COMMAND == "Auto")
                WriteSafe("AT AUTO;");
            else
                WriteSafe("AT " + COMMAND);

            // Reference Level
            COMMAND = Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, true, 1);
            // The parameter strings are sent exactly as ReadParameterValue returns them, so
            // formatting and units come from that helper.
            WriteSafe("RL " + COMMAND);

            // Scale/Resolution setting
            COMMAND = Utils.ReadParameterValue(parameters, "Resolution", 0, true, 1);
            WriteSafe("LG " + COMMAND);

            // Bandwidth setting
            COMMAND = Utils.ReadParameterValue(parameters, "Span", 0, true, 1);
            WriteSafe("SP " + COMMAND);

            COMMAND = Utils.ReadParameterValue(parameters, "Rbw", 0, true, 1);
            WriteSafe("RB " + COMMAND);

            COMMAND = Utils.ReadParameterValue(parameters, "Vbw", 0, true, 1);
            WriteSafe("VB " + COMMAND);

            COMMAND = Utils.ReadParameterValue(parameters, "SweepTime", 0, true, 1);
            // As with attenuation, only the exact string "Auto" selects automatic sweep time.
            if (COMMAND == "Auto")
                WriteSafe("ST AUTO");
            else
                WriteSafe("ST " + COMMAND);

            // Carry out Measurement
            WriteSafe("TS;");

            // Get data
            string amp_str = QueryCommand("E1;MA?");
            // The reply is parsed and passed through RoundNicely, so the published amplitude is
            // the rounded value, not the raw reading.
            double amp = Utility.StringToDouble(amp_str);
            amp = Utility.RoundNicely(amp);

            // Return data to TestRunController
            DeviceDescriptionWrapper devicedescription = parameters;
            // Start is read again with the fourth argument false, and unlike the commands above it
            // is parsed as a number. This gives the x value of the point.
            double freq_start = Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false, 1));
            // Each call adds exactly one point, with start frequency as x and rounded amplitude as
            // y, before the data event is raised.
            devicedescription.AddDataPoint(freq_start, amp);
            // The event carries the wrapped element of the same parameters object passed in, now
            // including the new data point.
            MeasurementDataSendAsync(new DriverEventArgs(devicedescription.WrappedElement));
        }

        /// <summary>
        /// Writes one command, then polls the status byte until it is positive and checks two of
        /// its bits. Null commands and commands containing "!N/A!" return without writing anything.
        /// </summary>
        protected override void WriteSafe(string command)
        {
            if ((command == null) || (command.Contains("!N/A!") == true)) return;

            Write(command);

            // Each STB? write is paired with a ReadInt, so every status reply is consumed before
            // the next command.
            Write("STB?");
            int ret = ReadInt();

            // The deadline is set once, so the 20 seconds cover the whole polling loop, not each
            // single read.
            DateTime timeout_dt = DateTime.Now.AddSeconds(20);
            // A status of zero or less means not ready, and the query is repeated about every
            // millisecond. The deadline is checked only after a read and sleep, so a last reply
            // arriving just past it still leads to the exception.
            while (ret <= 0)
            {
                Write("STB?");
                ret = ReadInt();

                Thread.Sleep(1);
                if (timeout_dt.CompareTo(DateTime.Now) < 0)
                    throw new DeviceErrorException("Device response timeout");
            }

            // A status with the value 2 bit set raises an exception pointing to the instrument
            // display. This is checked first, so a status of 34 (32 + 2) throws here without
            // querying ERR?.
            if ((ret & 2) > 0)
                throw new DeviceErrorException("... see message in instrument display");

            // With the value 32 bit set, such as a status of 32 or 48, ERR? is sent and its reply
            // becomes the exception message. A status like 16 sets neither bit and returns
            // normally.
            if ((ret & 32) > 0)
            {
                Write("ERR?");
                throw new DeviceErrorException(ReadString());
            }
        }

        #endregion
    }
}
