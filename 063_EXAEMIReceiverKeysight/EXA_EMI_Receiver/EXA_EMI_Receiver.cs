// Keysight (formerly Agilent) X-series EMI receiver (N9010A/N9020A/N9038A with the EMI option): a list-frequency
// scan in EMI mode, one scan range per frequency range, read back as one binary trace. The base of 063
// EXA_EMI_Receiver_Keysight, which keeps this behaviour and gives its own name and description; written after the
// sibling drivers 069 EXA_Spectrum_Analyzer (same instruments, single frequency) and 072 ESCI (scan).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.EXA_EMI_Receiver
{
    [Driver]
    public class EXA_EMI_Receiver : DeviceDriver
    {
        private const int SCAN_RANGES = 10;
        private bool preamp;
        private double totalsweeptime;

        public EXA_EMI_Receiver()
            : base()
        {
            TerminationCharacterEnabled = false;
            version = "1.0";
            name = "Agilent N9010A EMI Receiver";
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
                                          </Values>
                                          <Value>7</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <FrequencyMode>
                                          <Values>
                                            <Val>List</Val>
                                          </Values>
                                          <Value>List</Value>
                                        </FrequencyMode>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>8MHz</Max>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>120kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>9kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>
                                        <DwellTime unit='s' type='System.Double'>
                                          <Min>0.001s</Min>
                                          <Max>60s</Max>
                                          <Values customval='true'>
                                            <Val>0.1s</Val>
                                            <Val>0.05s</Val>
                                            <Val>0.01s</Val>
                                            <Val>0.005s</Val>
                                            <Val>0.001s</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </DwellTime>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-250dBm</Min>
                                          <Max>250dBm</Max>
                                          <Values customval='true'>
                                            <Val>20dBm</Val>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </ReferenceLevel>
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>0dB</Min>
                                          <Max>60dB</Max>
                                          <Values customval='true'>
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
                                            <Val>30dB</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10dB</Value>
                                        </InputAttenuator>
                                        <Preamplifier>
                                          <Values>
                                            <Val>No</Val>
                                            <Val>Low</Val>
                                            <Val>Full</Val>
                                          </Values>
                                          <Value>No</Value>
                                        </Preamplifier>
                                        <Coupling>
                                          <Values>
                                            <Val>AC</Val>
                                            <Val>DC</Val>
                                          </Values>
                                          <Value>DC</Value>
                                        </Coupling>
                                        <Detector>
                                          <Values>
                                            <Val>Normal</Val>
                                            <Val>Average</Val>
                                            <Val>Positive</Val>
                                            <Val>Sample</Val>
                                            <Val>Negative</Val>
                                            <Val>Qpeak</Val>
                                            <Val>Eaverage</Val>
                                            <Val>Raverage</Val>
                                          </Values>
                                          <Value>Average</Value>
                                        </Detector>
                                      </Parameters>
                                     <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Agilent Technologies</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>N9010A</Val>
                                                <Val>N9020A</Val>
                                                <Val>N9038A</Val>
                                           </Values>
                                           <Value>N9010A</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>10Hz</Min>
                                          <Max>26.5GHz</Max>
                                          <Value>10Hz - 26.5GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>Receiver</Value>
                                        </Type>
                                        <Interface editable='true'>
                                          <Values customval='false'>
                                            <Val>GPIB</Val>
                                            <Val>TCPIP</Val>
                                          </Values>
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>
                                          <Value>MK12012015 N9010A</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }

        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            List<string> options = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));

            preamp = false;
            foreach (string item in options)
            {
                if (item == "503") { Utils.SetFrequencyRange(descWrapper, "10Hz", "3.6GHz"); }
                else if (item == "507") { Utils.SetFrequencyRange(descWrapper, "10Hz", "7GHz"); }
                else if (item == "508") { Utils.SetFrequencyRange(descWrapper, "10Hz", "8.4GHz"); }
                else if (item == "513") { Utils.SetFrequencyRange(descWrapper, "10Hz", "13.6GHz"); }
                else if (item == "526") { Utils.SetFrequencyRange(descWrapper, "10Hz", "26.5GHz"); }
                else if (item == "544") { Utils.SetFrequencyRange(descWrapper, "10Hz", "44GHz"); }

                // preamplifier option
                if (item == "P03" || item == "P07" || item == "P13" || item == "P26" || item == "P44") { preamp = true; }
            }
            if (!preamp) { descWrapper.RemoveParameter("Preamplifier"); }
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();
            WriteSafe("*RST;*CLS");

            // EMI receiver mode, frequency scan measurement, single scans, binary float32 little-endian traces
            SetSRQTimeout(15);
            WriteSafe("INST:SEL EMI");
            SetSRQTimeout(10);
            WriteSafe(":CONF:FSC");
            WriteSafe(":INIT:CONT OFF");
            WriteSafe(":FORM:DATA REAL,32");
            WriteSafe(":FORM:BORD SWAP");

            string value;
            if (preamp)
            {
                value = Utils.ReadParameterValue(parameters, "Preamplifier");
                if (value == "No") { WriteSafe("POW:GAIN OFF"); }
                else if (value != Utils.PARAM_NA)
                {
                    WriteSafe("POW:GAIN ON");
                    WriteSafe("POW:GAIN:BAND " + value.ToUpper());
                }
            }

            value = Utils.ReadParameterValue(parameters, "Detector");
            if (value != Utils.PARAM_NA) WriteSafe("SENSE:DETECTOR:TRACE1 " + value);

            value = Utils.ReadParameterValue(parameters, "Coupling");
            if (value != Utils.PARAM_NA) WriteSafe("INPut:COUPling " + value);

            value = Utils.ReadParameterValue(parameters, "ReferenceLevel");
            if (value != Utils.PARAM_NA) WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + Utility.TrimUnit(value));

            value = Utils.ReadParameterValue(parameters, "InputAttenuator", 0);
            if (value == "Auto") { WriteSafe("POW:ATT:AUTO ON"); }
            else if (value != Utils.PARAM_NA) { WriteSafe("POW:ATT " + value); }

            if (parameters.GetParameter("ListFrequency") == null) return;

            List<double> start = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> stop = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> step = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;
            if (start.Count > SCAN_RANGES) throw new Exception("At most " + SCAN_RANGES + " frequency ranges can be scanned at once.");

            WriteSafe("FREQ:START " + Utility.DoubleToString(start[0]) + "MHZ");
            WriteSafe("FREQ:STOP " + Utility.DoubleToString(stop[stop.Count - 1]) + "MHZ");

            totalsweeptime = 0;
            for (int i = 0; i < SCAN_RANGES; i++)
            {
                string scan = "SENSE:FSC:SCAN" + (i + 1);
                if (i >= start.Count)
                {
                    WriteSafe(scan + ":STAT OFF");
                    continue;
                }
                WriteSafe(scan + ":STAT ON");
                WriteSafe(scan + ":START " + Utility.DoubleToString(start[i]) + "MHZ");
                WriteSafe(scan + ":STOP " + Utility.DoubleToString(stop[i]) + "MHZ");
                WriteSafe(scan + ":STEP " + Utility.DoubleToString(step[i]) + "MHZ");

                value = Utils.ReadParameterValue(parameters, "Rbw", i, true);
                if (value == "Auto") WriteSafe(scan + ":BAND:AUTO ON");
                else if (value != Utils.PARAM_NA) WriteSafe(scan + ":BAND " + value);

                value = Utils.ReadParameterValue(parameters, "DwellTime", i, true);
                if (value == "Auto") WriteSafe(scan + ":DWEL:AUTO ON");
                else if (value != Utils.PARAM_NA)
                {
                    WriteSafe(scan + ":DWEL " + value);
                    totalsweeptime += Points(start[i], stop[i], step[i])
                        * Utility.StringToDouble(Utils.ReadParameterValue(parameters, "DwellTime", i, false));
                }
            }
        }

        public override void Interrupt()
        {
            Write(":ABORT");
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters == null || parameters.GetParameter("ListFrequency") == null) return;

            List<double> start = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> stop = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> step = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

            SetSRQTimeout(120 + (int)totalsweeptime);
            WriteSafe("*CLS");
            WriteSafe("INIT:FSC");
            SetSRQTimeout(10);
            Write("TRAC? TRACE1");

            // IEEE 488.2 definite-length block: #<n><length><float32 ...> and the line end
            ASCIIEncoding ascii = new ASCIIEncoding();
            Read(1);
            int n = int.Parse(ascii.GetString(Read(1)), CultureInfo.InvariantCulture);
            int count = int.Parse(ascii.GetString(Read(n)), CultureInfo.InvariantCulture) / 4;
            byte[] data = Read(count * 4 + 1);

            // the ranges follow each other: a range after the first starts one step above its start
            int dataCnt = 0;
            for (int j = 0; j < start.Count; j++)
            {
                int points = Points(start[j], stop[j], step[j]);
                for (int k = j > 0 ? 1 : 0; k < points && dataCnt < count; k++, dataCnt++)
                {
                    double level = Utility.RoundNicely(BitConverter.ToSingle(data, dataCnt * 4));
                    parameters.AddDataPoint(start[j] + k * step[j], level);
                }
            }
            MeasurementDataSendAsync(new DriverEventArgs(parameters.WrappedElement));
        }

        private static int Points(double start, double stop, double step)
        {
            return (int)Math.Round((stop - start) / step) + 1;
        }
    }
}
