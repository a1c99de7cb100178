/*
 * Drives a list-scan EMI receiver: the constructor publishes an XML description of the settable
 * parameters, their allowed values and their defaults. PreInit1 trims that description to the
 * options and model the instrument reports. InitDevice resets the instrument and programs one scan
 * range per entry of the parallel Start/Stop/FrequencyStep lists, while summing an expected sweep
 * time into a field. StartMeasurement uses that sum to size the SRQ timeout and triggers a single
 * scan. It then decodes the returned binary block of 4-byte floats, pairs each value with a
 * rebuilt frequency and sends the points out asynchronously. InitDevice has to run before
 * StartMeasurement, because the timeout and the range layout both come from the same parameter
 * set.
 */
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Daltalix.Hardware.Drivers.Receiver.ESCI_EMI_Receiver_Series
{
    /// <summary>
    /// Two private fields carry state between calls: PreInit1 writes preserveTg, and InitDevice
    /// writes the sweep-time total that StartMeasurement reads.
    /// </summary>
    [Driver()]
    public class ESCI_EMI_Receiver_Series: DeviceDriver
    {
        /// <summary>
        /// Set to true in PreInit1 when a tracking-generator option is found; no code here sets it
        /// back to false, so it stays true for the life of the instance.
        /// </summary>
        private bool preserveTg;
        /// <summary>
        /// Expected scan duration, rebuilt from zero on every InitDevice by summing points times
        /// per-point sweep time over all ranges; for example, 30 to 40 step 0.5 gives 21 points,
        /// and with a sweep value of 2 this adds 42.
        /// </summary>
        private double totalsweeptime;

        public ESCI_EMI_Receiver_Series()
        {

            version = "1.2";
            name = "Rohde&Schwarz ESCI EMI Receiver Series";
            // Each parameter lists its choices and its default, and some also have Min/Max bounds;
            // PreInit1 later removes the tracking-generator entries and rewrites FrequencyRange
            // and Model, and InitDevice reads PreamplifierRange to decide where gain commands are
            // sent.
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
                                          <Value>1</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <FrequencyMode editable='false'>
                                          <Values>
                                            <Val>List</Val>
                                          </Values>
                                          <Value>List</Value>
                                        </FrequencyMode>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>10Hz</Min>
                                          <Max>10MHz</Max>
                                          <Values customval='true'>                                            
                                            <Val>10MHz</Val>
                                            <Val>2MHz</Val>
                                            <Val>1MHz</Val>
                                            <Val>120kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>9kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>
                                       <SweepTime unit='ms' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>2s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>
                                            <Val>10ms</Val>
                                            <Val>1ms</Val>
                                            <Val>0.1ms</Val>
                                          </Values>
                                          <Value>0.1ms</Value>
                                        </SweepTime>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-130dBm</Min>
                                          <Max>10dBm</Max>
                                          <Values customval='true'>
                                            <Val>10dBm</Val> 
                                            <Val>0dBm</Val> 
                                            <Val>-10dBm</Val> 
                                            <Val>-20dBm</Val>
                                            <Val>-30dBm</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </ReferenceLevel>
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>10dB</Min>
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
                                            <Val>Auto</Val>
                                            <Val>AVER</Val>
                                            <Val>POS</Val>
                                            <Val>NEG</Val>
                                            <Val>APE</Val>
                                            <Val>RMS</Val>
                                            <Val>QPE</Val>
                                            <Val>SAMP</Val>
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
                                                <Val>ESCI-3</Val>
                                                <Val>ESCI-7</Val>
                                           </Values>
                                           <Value>ESCI-3</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>3GHz</Max>
                                          <Value>9kHz - 3GHz</Value>
                                        </FrequencyRange>
                                        <PreamplifierRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>3GHz</Max>
                                          <Value>9kHz - 3GHz</Value>
                                        </PreamplifierRange>
                                        <Type editable='false'>
                                          <Value>Receiver</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM090204 ESCI-3</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Runs before initialisation and edits the description in place from what the instrument
        /// reports, so the parameters offered match the hardware.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper,
            DeviceInfo devIDNInfo)
        {
            List<String> options;
            // *OPT? is the IEEE 488.2 options query; the reply is split into one string per
            // installed option.
            options = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));

            foreach (String option in options)
            {
                // Matches by substring, and each option is checked independently; when both
                // tracking-generator options appear, whichever comes later in the reply sets the
                // final level range.
                if (option.Contains("B9"))
                {
                    Console.Out.WriteLine("Tracking generator built in.");
                    Utils.SetParameterRange(descWrapper, "-30dBm", "5dBm",
                        "TrackingGeneratorLevel");
                    preserveTg = true;
                }
                if (option.Contains("B12"))
                {
                    Console.Out.WriteLine("Tracking generator with extended power range built in.");
                    Utils.SetParameterRange(descWrapper, "-100dBm", "5dBm",
                        "TrackingGeneratorLevel");
                    preserveTg = true;    
                }
            }

            // Without either option, both tracking-generator parameters are removed, so they are
            // no longer offered as settings.
            if (!preserveTg)
            {
                descWrapper.RemoveParameter("TrackingGeneratorLevel");
                descWrapper.RemoveParameter("TrackingGenerator");
            }

            if (devIDNInfo.Model.StartsWith("ESCI"))
            {
                // The "3" test comes first, so a model string containing both digits gets the 3
                // GHz range; models that match neither digit keep the description's default range.
                if (devIDNInfo.Model.Contains("3"))
                {
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "3GHz");
                }
                else if (devIDNInfo.Model.Contains("7"))
                {
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "7GHz");
                }
            }

            // The reported model string is stored as it is, even if it is not one of the listed
            // Model values.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Sets up common instrument state, then programs every scan range when list-frequency
        /// parameters are present; without them only the common setup is sent.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // SRQ is enabled before the reset; StartMeasurement later changes the SRQ timeout
            // around its trigger.
            EnableSRQ();
            // IEEE 488.2 reset and clear-status, so that every setting below starts from the
            // instrument's default state.
            WriteSafe("*RST;*CLS;");

            WriteSafe("SYST:DISP:UPDATE ON");
            WriteSafe("INST:SEL REC");
            WriteSafe("FREQ:MODE SCAN");

            WriteSafe(":UNIT:POW DBM");
            // Binary REAL trace format, which StartMeasurement decodes as 4-byte floats.
            WriteSafe(":FORM:DATA REAL");


            if (parameters.GetParameter("ListFrequency") != null)
            {
                if (parameters == null) return;

                // The three lists are indexed together by range; an empty Start list makes
                // start[0] below throw before any range is written.
                List<Double> start = parameters.GetParameter("Start").ValuesInBasicUnit;
                List<Double> stop = parameters.GetParameter("Stop").ValuesInBasicUnit; 
                List<Double> frequencyStep = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit; 

                String val = String.Empty;

                // Continuous scanning is turned off so that the single immediate trigger in
                // StartMeasurement runs one scan.
                WriteSafe(":INIT2:CONT OFF");

                //reference level
                WriteSafe(":DISP:TRACE1:Y:TOP 0");
                WriteSafe(":DISP:TRACE1:Y:BOTT -120");
                WriteSafe(":DISP:TRACE1:MODE WRITE");
                WriteSafe(":DISP:TRACE2 OFF");

                // May be null; the per-range check below then skips all preamplifier commands.
                ValuesPair preampRange = Utils.GetParameterRange(parameters, "PreamplifierRange");

                //tracking generator
                val = Utils.ReadParameterValue(parameters, "TrackingGenerator");
                // Compared as a string, so only a value that reads exactly "True" turns the
                // generator output on.
                if (val == Boolean.TrueString)
                {
                    val = Utils.ReadParameterValue(parameters, "TrackingGeneratorLevel");
                    WriteSafe("OUTP ON");
                    WriteSafe("SOUR:POW " + val);
                }

                // The overall span runs from the first range's start to the last range's stop,
                // with the number of ranges equal to the Start count.
                WriteSafe("SENSE:SCAN:RANGES " + start.Count);
                WriteSafe("FREQ:START " + Utility.DoubleToString(start[0]) + "MHZ");
                WriteSafe("FREQ:STOP " + Utility.DoubleToString(stop[stop.Count-1]) + "MHZ");
                WriteSafe("SWE:SPAC LIN");

                // Reset here so that a repeated InitDevice does not add to a previous total.
                totalsweeptime = 0;

                for (int i = 0; i < start.Count; i++)
                {
                    double freqStart = start[i];
                    double freqStop = stop[i];
                    double freqStep = frequencyStep[i];
                    // The cast truncates, so a span that is not a whole number of steps rounds
                    // down; for example, 30 to 40.3 step 1 gives 11.
                    int datapoints = (int)((freqStop - freqStart) / freqStep + 1);
                    // Instrument scan ranges are numbered from 1, while the lists are indexed from
                    // 0.
                    int idx = i + 1;
                    WriteSafe("SENSE:SCAN" + idx + ":START "
                        + Utility.DoubleToString(freqStart) + "MHZ;");
                    WriteSafe("SENSE:SCAN" + idx + ":STOP "
                        + Utility.DoubleToString(freqStop) + "MHZ;");
                    WriteSafe("SENSE:SCAN" + idx + ":STEP "
                        + Utility.DoubleToString(freqStep) + "MHZ;");

                    // The last argument true returns a value suited for the command string; the
                    // same call with false, at the sweep-time step, returns a plain number for
                    // arithmetic.
                    val = Utils.ReadParameterValue(parameters, "Rbw", i, true);
                    WriteSafe("SENSE:SCAN" + idx + ":BAND:RES " + val + ";");

                    val = Utils.ReadParameterValue(parameters, "SweepTime", i, true);
                    // An "Auto" sweep time throws a keyed exception before this range's time is
                    // written; the ranges already sent stay programmed.
                    if (val == "Auto")
                    {
                        throw new Exception("errSweepTimeAutoNotSupported");
                    }

                    WriteSafe("SENSE:SCAN" + idx + ":TIME " + val + ";");
                    val = Utils.ReadParameterValue(parameters, "SweepTime", i, false);
                    // Accumulates the points times the per-point time for this range into the
                    // total that StartMeasurement adds to its timeout.
                    totalsweeptime += datapoints * Utility.StringToDouble(val);

                    val = Utils.ReadParameterValue(parameters, "InputAttenuator", i, true);
                    // "Auto" switches on automatic attenuation for this range only; any other
                    // value is sent as given.
                    if (val == "Auto")
                    {
                        WriteSafe("SENSE:SCAN" + idx + ":INPUT:ATTENUATION:AUTO ON;");
                    }
                    else
                    {
                        WriteSafe("SENSE:SCAN" + idx + ":INPUT:ATTENUATION " + val + ";");
                    }

                    // Gain is set only when the whole range lies inside the preamplifier range; a
                    // range that runs partly outside it keeps the gain state left by the reset.
                    if (preampRange != null && preampRange.A <= freqStart && freqStop <= preampRange.B)
                    {
                        val = Utils.ReadParameterValue(parameters, "Preamplifier");
                        // The three string cases are exclusive; any other value sends no gain
                        // command.
                        if (val == Boolean.TrueString) WriteSafe(":SCAN" + idx + ":INP:GAIN:STAT ON;");
                        else if(val == Boolean.FalseString) WriteSafe(":SCAN" + idx + ":INP:GAIN:STAT OFF;");
                        else if(val == "Auto") WriteSafe(":SCAN" + idx + ":INP:GAIN:AUTO ON;");
                    }
                }
            }
        }

        /// <summary>
        /// No command is sent to the instrument when a measurement is interrupted.
        /// </summary>
        public override void Interrupt()
        {
        }

        /// <summary>
        /// Triggers one scan of the ranges set up by InitDevice, reads the trace and turns it into
        /// frequency/value pairs in the parameter wrapper.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if(parameters == null) return;

            ASCIIEncoding a = new ASCIIEncoding();

            if (parameters.GetParameter("ListFrequency") != null)
            {
                if (parameters == null)
                    return;

                List<Double> start = parameters.GetParameter("Start").ValuesInBasicUnit;
                List<Double> stop = parameters.GetParameter("Stop").ValuesInBasicUnit; 
                List<Double> frequencyStep = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit; 

                // The timeout is raised to 120 plus the truncated sweep total while the scan is
                // triggered, then dropped back to 10 for the readout.
                SetSRQTimeout(120 + (int)totalsweeptime);
                WriteSafe("*CLS");
                WriteSafe("INIT2:IMM");
                SetSRQTimeout(10);
                // Sent with plain Write so that the raw Read calls below consume the reply byte by
                // byte.
                Write("TRAC? TRACE1");

                // IEEE 488.2 definite-length block: '#', one digit n, n digits of byte count, then
                // the data; for "#42004", n is 4, the count is 2004, giving 501 floats.
                Read(1); // skip #
                Byte[] data;
                data = Read(1);
                int n = int.Parse(a.GetString(data));
                data = Read(n); //read the number of bytes
                // Integer division by 4 drops any remainder of the byte count.
                int bytestoread = int.Parse(a.GetString(data), CultureInfo.InvariantCulture) / 4;
                // Reads one byte past the float data, which takes the trailing terminator off the
                // bus along with the block.
                data = Read(bytestoread * 4 + 1);

                float[] dataPoints = new float[bytestoread];
                for (int i = 0; i < bytestoread; i++)
                {
                    // BitConverter reads each 4-byte group in the host's byte order.
                    dataPoints[i] = BitConverter.ToSingle(data, (i * 4));
                }

                int freqCnt = 0;
                int dataCnt = 0;
                DeviceDescriptionWrapper descWrapper = parameters;

                // The frequencies are rebuilt from the same lists used to program the scan, and
                // dataCnt runs on across ranges, so value k belongs to the k-th frequency produced
                // here.
                for (int j = 0; j < start.Count; j++)
                {
                    // Decimal avoids binary drift when adding steps, so freq can equal freqStop
                    // exactly; in double, ten additions of 0.1 do not give exactly 1.0.
                    decimal freqStart = (decimal)start[j];
                    decimal freqStop = (decimal)stop[j];
                    decimal freqStep = (decimal)frequencyStep[j];

                    decimal freq = freqStart;

                    // Every range after the first starts one step past its start; with 30 to 40
                    // step 1 followed by 40 to 50 step 1, this gives 11 points and then 10,
                    // starting at 41.
                    if (j > 0) freq += freqStep;

                    while (freq <= freqStop)
                    {
                        Double freqVal = (double)freq;
                        // When the rebuilt frequencies outnumber the decoded floats, this index
                        // runs past the array and throws.
                        Double pointVal = Utility.RoundNicely(dataPoints[dataCnt]);

                        descWrapper.AddDataPoint(freqVal, pointVal);

                        dataCnt++;
                        // Ends the range as soon as the stop frequency itself has been added.
                        if (freq == freqStop) break;
                        freq += freqStep;
                    }
                }           
                // Sends one event for all ranges together, after every point has been added to the
                // wrapper.
                MeasurementDataSendAsync(new DriverEventArgs(descWrapper.WrappedElement));
            }
        }
    }
}
