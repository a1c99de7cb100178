/*
 * Drives a network analyzer over SCPI as a receiver. PreInit1 presets the instrument and writes
 * its real frequency range and model into the device description. InitDevice builds a segmented
 * sweep from the Start, Stop and FrequencyStep lists. StartMeasurement triggers one sweep, reads
 * the trace as a binary block and turns it into data points. PreInit1 has to run before
 * InitDevice, which reads the version from the stored identification info, and InitDevice before
 * StartMeasurement, which turns its sweep-time estimate into the SRQ timeout. Both the segment
 * layout and the rebuilt frequency axis include the first range's start point and start every
 * later range one step higher, so the two agree on the point count.
 */
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using System;
using System.Collections.Generic;
using System.Text;


namespace Daltalix.Hardware.Drivers.Receiver.PNA_Series
{
    [Driver]
    public class PNA_Series : ReceiverDriver
    {
        int sweeptimefromnwa = 10;
        /// <summary>
        /// Sweep time estimate summed in InitDevice over all segments; StartMeasurement scales it
        /// into the SRQ timeout, so it stays 0, giving the base timeout, until InitDevice has run.
        /// </summary>
        double estimsweeptime = 0;
        /// <summary>
        /// Set again on each StartMeasurement from the Smoothing parameter; smoothingFactor only
        /// matters while smoothing is true and otherwise keeps its last value.
        /// </summary>
        protected bool smoothing = false;
        protected double smoothingFactor = 0;
        /// <summary>
        /// Identification info stored by PreInit1; InitDevice dereferences its Version, so PreInit1
        /// has to run first.
        /// </summary>
        protected DeviceInfo devIDNInfo;

        /// <summary>
        /// The binary block read in StartMeasurement is done by byte count, so the termination
        /// character is switched off here. The description string declares each user parameter with
        /// its choices, limits and default, plus device info; the frequency range listed there is
        /// replaced in PreInit1 by what the instrument reports.
        /// </summary>
        public PNA_Series()
        {
            TerminationCharacterEnabled = false;
            version = "2.7";
            name = "Agilent PNA Series";
            // DwellTime defaults to 0ms, which makes InitDevice choose analog sweeping, and
            // Smoothing defaults to None, which StartMeasurement treats as smoothing off; the
            // S-Parameter default decides the display format chosen in InitDevice.
            deviceDescription =

            "<Devicedescription>\r\n" +
      "                                      <Parameters>\r\n" +
      "                                        <IEC>\r\n" +
      "                                          <Values customval='true'>\r\n" +
      "                                            <Val>1</Val>\r\n" +
      "                                            <Val>2</Val>\r\n" +
      "                                            <Val>3</Val>\r\n" +
      "                                            <Val>4</Val>\r\n" +
      "                                            <Val>5</Val>\r\n" +
      "                                            <Val>6</Val>\r\n" +
      "                                            <Val>7</Val>\r\n" +
      "                                            <Val>8</Val>\r\n" +
      "                                            <Val>9</Val>\r\n" +
      "                                            <Val>10</Val>\r\n" +
      "                                            <Val>11</Val>\r\n" +
      "                                            <Val>12</Val>\r\n" +
      "                                            <Val>13</Val>\r\n" +
      "                                            <Val>14</Val>\r\n" +
      "                                            <Val>15</Val>\r\n" +
      "                                            <Val>16</Val>\r\n" +
      "                                            <Val>17</Val>\r\n" +
      "                                            <Val>18</Val>\r\n" +
      "                                            <Val>19</Val>\r\n" +
      "                                            <Val>20</Val>\r\n" +
      "                                            <Val>21</Val>\r\n" +
      "                                            <Val>22</Val>\r\n" +
      "                                            <Val>23</Val>\r\n" +
      "                                            <Val>24</Val>\r\n" +
      "                                            <Val>25</Val>\r\n" +
      "                                            <Val>26</Val>\r\n" +
      "                                            <Val>27</Val>\r\n" +
      "                                            <Val>28</Val>\r\n" +
      "                                            <Val>29</Val>\r\n" +
      "                                            <Val>30</Val>\r\n" +
      "                                            <Val>pna-analyzer.example</Val>\r\n" +
      "                                          </Values>\r\n" +
      "                                          <Value>20</Value>\r\n" +
      "                                        </IEC>\r\n" +
      "                                        <CustomCommand>\r\n" +
      "                                          <Value></Value>\r\n" +
      "                                        </CustomCommand>\r\n" +
      "                                        <FrequencyMode editable='false'>\r\n" +
      "                                          <Values>\r\n" +
      "                                            <Val>List</Val>\r\n" +
      "                                          </Values>\r\n" +
      "                                          <Value>List</Value>\r\n" +
      "                                        </FrequencyMode>\r\n" +
      "                                        <ForceInit type='System.Boolean'>\r\n" +
      "                                          <Value>False</Value>\r\n" +
      "                                        </ForceInit>\r\n" +
      "                                        <Calibrate>\r\n" +
      "                                          <Values>\r\n" +
      "                                            <Val>Yes</Val>\r\n" +
      "                                            <Val>No</Val>\r\n" +
      "                                            <Val>Auto</Val>                                            \r\n" +
      "                                          </Values>\r\n" +
      "                                          <Value>Auto</Value>\r\n" +
      "                                        </Calibrate>\r\n" +
      "                                        <S-Parameter>\r\n" +
      "                                          <Values>\r\n" +
      "                                            <Val>S11</Val>\r\n" +
      "                                            <Val>S21</Val>\r\n" +
      "                                            <Val>S12</Val>\r\n" +
      "                                            <Val>S22</Val>\r\n" +
      "                                          </Values>\r\n" +
      "                                          <Value>S21</Value>\r\n" +
      "                                        </S-Parameter>\r\n" +
      "                                          <PowerLevel type='System.Double' unit='dBm'>\r\n" +
      "                                          <Min>-90dBm</Min>\r\n" +
      "                                          <Max>30dBm</Max>\r\n" +
      "                                          <Values customval='true'>\r\n" +
      "                                            <Val>10dBm</Val>\r\n" +
      "                                            <Val>0dBm</Val>\r\n" +
      "                                            <Val>-10dBm</Val>\r\n" +
      "                                            <Val>-20dBm</Val>\r\n" +
      "                                            <Val>-30dBm</Val>\r\n" +
      "                                            <Val>ParameterFile</Val>\r\n" +
      "                                          </Values>\r\n" +
      "                                          <Value>0dBm</Value>\r\n" +
      "                                        </PowerLevel>                                        \r\n" +
      "                                       <ReferenceLevel unit='dB' type ='System.Double'>\r\n" +
      "                                          <Min>-500dB</Min>\r\n" +
      "                                          <Max>500dB</Max>\r\n" +
      "                                          <Values>\r\n" +
      "                                            <Val>10dB</Val>\r\n" +
      "                                            <Val>0dB</Val>\r\n" +
      "                                            <Val>-10dB</Val>\r\n" +
      "                                            <Val>-20dB</Val>\r\n" +
      "                                            <Val>-30dB</Val>\r\n" +
      "                                            <Val>-40dB</Val>\r\n" +
      "                                          </Values>\r\n" +
      "                                          <Value>0dB</Value>\r\n" +
      "                                        </ReferenceLevel>\r\n" +
      "                                        <Rbw unit='MHz' type ='System.Double'>\r\n" +
      "                                          <Min>1Hz</Min>\r\n" +
      "                                          <Max>40kHz</Max>\r\n" +
      "                                          <Values>\r\n" +
      "                                            <Val>10kHz</Val>\r\n" +
      "                                            <Val>1kHz</Val>\r\n" +
      "                                            <Val>100Hz</Val>\r\n" +
      "                                            <Val>50Hz</Val>\r\n" +
      "                                            <Val>10Hz</Val>\r\n" +
      "                                            <Val>1Hz</Val>\r\n" +
      "                                            <Val>ParameterFile</Val>\r\n" +
      "                                          </Values>\r\n" +
      "                                          <Value>100Hz</Value>\r\n" +
      "                                        </Rbw>\r\n" +
      "                                        <DwellTime unit='ms' type='System.Double'>\r\n" +
      "                                          <Min>0ms</Min>\r\n" +
      "                                          <Max>100s</Max>\r\n" +
      "                                          <Values customval='true'>\r\n" +
      "                                            <Val>100ms</Val>\r\n" +
      "                                            <Val>10ms</Val>\r\n" +
      "                                            <Val>1ms</Val>\r\n" +
      "                                            <Val>0ms</Val>\r\n" +
      "                                            <Val>ParameterFile</Val>\r\n" +
      "                                          </Values>\r\n" +
      "                                          <Value>0ms</Value>\r\n" +
      "                                        </DwellTime>\r\n" +
      "                                        <Smoothing unit='%' type='System.Integer'>\r\n" +
      "                                            <Min>1%</Min>\r\n" +
      "                                            <Max>100%</Max>\r\n" +
      "                                            <Values customval='true'>\r\n" +
      "                                            <Val>4%</Val>\r\n" +
      "                                            <Val>8%</Val>\r\n" +
      "                                            <Val>12%</Val>\r\n" +
      "                                            <Val>None</Val>\r\n" +
      "                                            </Values>\r\n" +
      "                                            <Value>None</Value>\r\n" +
      "                                        </Smoothing>\r\n" +
      "                                        <ReferenceOscilator editable='false'>\r\n" +
      "                                          <Values>\r\n" +
      "                                            <Val>Internal</Val>\r\n" +
      "                                            <Val>External</Val>                                            \r\n" +
      "                                          </Values>\r\n" +
      "                                          <Value>Internal</Value>\r\n" +
      "                                        </ReferenceOscilator>\r\n" +
      "                                      </Parameters>\r\n" +
      "                                      <DeviceInfo>\r\n" +
      "                                        <Manufacturer editable='false'>\r\n" +
      "                                          <Value>Agilent Technologies</Value>\r\n" +
      "                                        </Manufacturer>\r\n" +
      "                                        <Model editable='false'>\r\n" +
      "                                          <Values>\r\n" +
      "                                            <Val>E8362C</Val>\r\n" +
      "                                            <Val>E8362B</Val>\r\n" +
      "                                            <Val>E8363B</Val>\r\n" +
      "                                            <Val>E8363C</Val>\r\n" +
      "                                            <Val>E8364B</Val>\r\n" +
      "                                            <Val>E8364C</Val>\r\n" +
      "                                            <Val>N5224A</Val> \r\n" +
      "                                            <Val>N5225A</Val>\r\n" +
      "                                            <Val>N5225B</Val>\r\n" +
      "                                            <Val>N5230A</Val>\r\n" +
      "                                            <Val>N5230C</Val>\r\n" +
      "                                            <Val>N5234A</Val>                                            \r\n" +
      "                                            <Val>N5235A</Val>\r\n" +
      "                                            <Val>N5244A</Val>\r\n" +
      "                                           </Values>\r\n" +
      "                                          <Value>PNA_Series</Value>\r\n" +
      "                                        </Model>\r\n" +
      "                                        <FrequencyRange editable='false'>\r\n" +
      "                                          <Min>10MHz</Min>\r\n" +
      "                                          <Max>50GHz</Max>\r\n" +
      "                                          <Value>10MHz - 50GHz</Value>\r\n" +
      "                                        </FrequencyRange>\r\n" +
      "                                        <Type editable='false'>\r\n" +
      "                                          <Value>NetworkAnalyzer</Value>\r\n" +
      "                                        </Type>\r\n" +
      "                                        <Interface editable='false'> \r\n" +
      "                                          <Values customval='false'>\r\n" +
      "                                            <Val>GPIB</Val>     \r\n" +
      "                                            <Val>TCPIP</Val>     \r\n" +
      "                                          </Values> \r\n" +
      "                                          <Value>GPIB</Value>\r\n" +
      "                                        </Interface>\r\n" +
      "                                        <DriverChecked editable='false'>  \r\n" +
      "                                           <Value>WM110202, N5244A</Value>\r\n" +
      "                                        </DriverChecked>\r\n" +
      "                                      </DeviceInfo>\r\n" +
      "                                    </Devicedescription>";
        }

        /// <summary>
        /// Presets the instrument before asking for its limits, so the minimum start and maximum
        /// stop replies describe the hardware rather than a leftover setup; the queried range,
        /// possibly replaced per model, and the identified model are then written into the
        /// description.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Kept for InitDevice, which checks the version field of this info.
            this.devIDNInfo = devIDNInfo;

            EnableSRQ();

            // ingnore device descriptions, read real values from the device
            WriteSafe("SYSTEM:PRESET");   // need to for querying real range

            // query available options
            List<string> options = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));

            // Replies are trimmed of trailing whitespace and divided by 1e6, so a reply of 1.0E7
            // is written as 10.
            double minFreq = Utility.StringToDouble(QueryCommand("SENS:FREQ:START? MIN").Trim());
            minFreq /= 1e6;
            double maxFreq = Utility.StringToDouble(QueryCommand("SENS:FREQ:STOP? MAX").Trim());
            maxFreq /= 1e6;
            // This queried range stays in place unless the model switch below overwrites it.
            Utils.SetFrequencyRange(descWrapper, Utility.DoubleToString(minFreq), Utility.DoubleToString(maxFreq));

            // for new PNA-System
            // – for the new PNA-System should be same max frequency as in ID-String
            string modelString = devIDNInfo.Model;

            // For model strings with their own range case, fixed limits replace the queried ones;
            // the case with only a break, and any model not listed, keeps the queried values.
            switch (modelString)
            {
                case "E8362C":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "20GHz");
                    break;
                case "N5224A":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "43.5GHz");
                    break;
                case "N5225B":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "50GHz");
                    break;
                case "N5234A":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "43.5GHz");
                    break;
                case "N5235A":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "50GHz");
                    break;
                case "N5244A":
                    break;
            }

            foreach (string s in options)
            {
                if (s.Contains("014"))
                {
                }
                if (s.Contains("UNL"))
                {
                }
            }

            // Replaces the Model default from the description with the identified model string.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }


        /// <summary>
        /// Configures channel 1 from the job parameters: one measurement named my for the chosen
        /// S-parameter, its display format and reference level, then one sweep segment per
        /// frequency range with its own power and bandwidth, and finally segment sweep mode. It
        /// also recomputes estimsweeptime for StartMeasurement.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();

            // reset
            WriteSafe("*CLS");  // Resets ESE, SRE, and PCT if bit 5 is set.

            // SET S-PARAMETERS
            string paramStr = Utils.ReadParameterValue(parameters, "S-Parameter");
            // Deleting every measurement on channel 1 before defining my leaves a single one under
            // that name, so the later SELECT, FEED and FDATA read in StartMeasurement all refer to
            // this trace.
            WriteSafe("CALCULATE1:PARAMETER:DEL:ALL");
            WriteSafe("CALCULATE1:PARAMETER:DEFINE my, " + paramStr);

            // toggle display state to get rid of 'hold'
            WriteSafe("DISPLAY:WINDOW1:STATE OFF");
            WriteSafe("DISPLAY:WINDOW1:STATE ON");
            // Feeds my to trace 1 of window 1, the trace that StartMeasurement autoscales before
            // reading.
            WriteSafe("DISPLAY:WINDOW1:TRACE1:FEED my");


            //SET LINEAR/LOG MODE

            WriteSafe("INITIATE:CONTINUOUS OFF");

            // With continuous sweeping off, the instrument only sweeps when StartMeasurement sends
            // INIT. Transmission parameters are shown as log magnitude and reflection parameters
            // as SWR; any other string leaves the format unchanged.
            switch (paramStr)
            {
                case "S12":
                    WriteSafe("CALC1:FORM MLOG");
                    break;
                case "S21":
                    WriteSafe("CALC1:FORM MLOG");
                    break;
                case "S11":
                    WriteSafe("CALC1:FORM SWR");
                    break;
                case "S22":
                    WriteSafe("CALC1:FORM SWR");
                    break;
            }

            //SET REF LEVEL
            //DISPlay:WINDow[1]:TRACe:Y:RLEVel
            string refLevelStr = Utils.ReadParameterValue(parameters, "ReferenceLevel");
            // The parameter text is appended to the command as read, without conversion.
            WriteSafe("DISP:WIND1:TRAC1:Y:RLEV " + refLevelStr);
            WriteSafe("DISP:WIND:TRAC:Y:RPOS MAX");


            // Frequency Range
            List<double> startFreq = parameters.GetParameter("Start").ValuesInBasicUnit;
            // The three lists are indexed together below, one entry per range, so they need the
            // same length as startFreq.
            List<double> stopFreq = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> step = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

            /* The command CALC:CORR:LING/STIM trigger a sweep, so correction
             * must be switched off here. At the end of the job correction is 
             * switched on again if "smoothing filter" was switched on at the
             * beginning of the job.*/
            string lingStimStr = "";
            // Decides from the version whether correction is toggled around the segment setup. The
            // string is split on dots: with a first field of A, a second field below 9 disables
            // it, and a second field of 9 disables it when a third field is below 22. So A.09.20
            // disables it, while A.09.30, A.10.00, any version not starting with A, or one with no
            // dot keeps it. The numeric fields go through int.Parse, so a non-numeric field there
            // throws.
            bool EnableCorrection = true;
            string[] instrversionStr = devIDNInfo.Version.Split('.');
            if (instrversionStr.Length > 1)
            {
                if (instrversionStr[0] == "A")
                {
                    if (int.Parse(instrversionStr[1]) < 9)
                        EnableCorrection = false; // command not working -> set to false  
                    else if (int.Parse(instrversionStr[1]) == 9)
                    {
                        if (instrversionStr.Length > 2 && int.Parse(instrversionStr[2]) < 22)
                            EnableCorrection = false; //command not working -> set to false	
                    }
                }
            }
            if (EnableCorrection == true)
            {
                // The correction reply is stored before correction is switched off; it is switched
                // back on at the end of this method only when that reply was not NONE.
                lingStimStr = QueryCommand("CALC:CORR:IND?").Trim();
                WriteSafe("CALC:CORR OFF");
            }

            WriteSafe("SENSE:SEGMENT:DELETE:ALL"); // delete all segments		
            WriteSafe("SENS:SEGM:BWID:CONT ON");
            WriteSafe("SENS:SEGM:POW:CONT ON");		// all segments have same SourcePower

            // Reset so the estimate covers only the segments defined by this call.
            estimsweeptime = 0;
            for (int i = 0; i < startFreq.Count; i++)
            {
                double ifStart = startFreq[i];
                double ifStop = stopFreq[i];
                double ifStepf = step[i];

                // Power, bandwidth and dwell time are read per range index i, so each segment can
                // get its own values.
                double power = Utility.StringToDouble(Utils.ReadParameterValue(parameters, "PowerLevel", i));
                string rbwval = Utils.ReadParameterValue(parameters, "Rbw", i);
                double rbw = Utility.StringToDouble(rbwval);
                double dwelltime = Daltalix.Common.Utility.StringToDouble(Utils.ReadParameterValue(parameters, "DwellTime", i));
                // These two commands carry no segment number, so each pass rewrites them and the
                // last range's value is what remains: a positive dwell selects stepped sweeping
                // with that dwell sent with an s suffix, zero selects analog sweeping.
                if (dwelltime > 0)
                {
                    WriteSafe("SENS:SWE:GEN STEP");
                    WriteSafe("SENS:SWE:DWEL " + Utility.DoubleToString(dwelltime) + "s");
                }
                else
                    WriteSafe("SENS:SWE:GEN ANALOG");

                // Every range after the first starts one step above its stated start, as
                // StartMeasurement does too, so a stop frequency shared with the previous range is
                // not measured twice.
                if (i > 0)
                    ifStart += ifStepf; //avoid overlapt


                // Rounds span over step to the nearest integer and adds the end point: start 100,
                // stop 200, step 10 gives 10 + 1.5 = 11.5, so 11 points; a following range 200 to
                // 300 starts at 210 and gets 9 + 1.5 = 10.5, so 10 points.
                int points = (int)(((ifStop - ifStart) / ifStepf) + 1.5);
                // Segments are numbered from 1 on the instrument, so range i becomes segment i +
                // 1.
                int j = i + 1;

                WriteSafe("SENSE:SEGMENT" + j + ":ADD");
                WriteSafe("SENSE:SEGMENT" + j + ":FREQUENCY:START " + Utility.DoubleToString(ifStart) + "MHz");
                WriteSafe("SENSE:SEGMENT" + j + ":FREQUENCY:STOP " + Utility.DoubleToString(ifStop) + "MHz");
                WriteSafe("SENSE:SEGMENT" + j + ":SWEEP:POINTS " + points);
                // Bandwidth is sent as the raw parameter text with an MHz suffix, while the
                // frequencies are formatted from the numeric lists.
                WriteSafe("SENSE:SEGMENT" + j + ":BWID " + rbwval + "MHz");
                WriteSafe("SENSE:SEGMENT" + j + ":POW " + Utility.DoubleToString(power) + "DBM");
                WriteSafe("SENSE:SEGMENT" + j + ":STATE ON");

                // Adds points divided by the bandwidth value and by 1e6, plus points times dwell:
                // 11 points, a bandwidth value of 0.001 and a dwell of 0.01 add 0.011 + 0.11 =
                // 0.121.
                estimsweeptime += points / rbw / 1e6;
                estimsweeptime += points * dwelltime;
            }
            // Switches the channel to segment sweep only after all segments exist.
            WriteSafe(":SENSE:SWE:TYPE SEGM");

            // Restores correction unless the version check skipped it or the stored reply was
            // NONE.
            if (EnableCorrection == true && !lingStimStr.Equals("NONE"))
                WriteSafe("CALC:CORR ON");
        }

        public override void Interrupt()
        {
        }


        /// <summary>
        /// Triggers one sweep, reads the formatted data of my as a definite-length binary block of
        /// 32-bit floats, and rebuilds the frequency axis range by range to pair each frequency
        /// with one value, optionally smoothing each range, before the whole set is sent on.
        /// Returns at once when commands is null.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            SettingsParameterWrapper para = null;
            ASCIIEncoding ae = new ASCIIEncoding();

            if (commands == null)
                return;

            para = commands.GetParameter("Start");
            List<double> startFreq = para.ValuesInBasicUnit;
            para = commands.GetParameter("Stop");
            List<double> stopFreq = para.ValuesInBasicUnit;
            para = commands.GetParameter("FrequencyStep");
            List<double> step = para.ValuesInBasicUnit;

            para = commands.GetParameter("Smoothing");
            // Cleared on every call, so smoothing applies only when this job's Smoothing parameter
            // exists and is not None.
            smoothing = false;
            if (para != null && !"None".Equals(para.Value))
            {
                smoothing = true;
                smoothingFactor = (double)para.ConvertedValue;
            }

            // get number of sweep points
            int numPoints = 0;
            // Counts the rounded span over step for each range plus one for the first range's
            // start point: ranges 100 to 200 and 200 to 300 with step 10 give 10 + 10 + 1 = 21,
            // matching the 11 + 10 points of the two segments InitDevice defined.
            for (int i = 0; i < startFreq.Count; i++)
            {
                numPoints += (int)(((stopFreq[i] - startFreq[i]) / step[i]) + 0.5);
            }
            numPoints++;

            // Timeout is 30 plus four times the estimate, truncated: an estimate of 0.121 gives 30
            // and one of 5 gives 50. The longer value is in place only around the INIT write and
            // is set back to 10 right after.
            SetSRQTimeout(30 + (int)(estimsweeptime * 4));



            // start NWA
            WriteSafe("INIT");
            // reset timeout
            SetSRQTimeout(10);


            /////////Read Data/////////////7	
            WriteSafe("DISP:WINDOW1:TRACE1:Y:SCALE:AUTO");  // Adjusts the scale factor of the measurement trace
            // Selecting my makes it the measurement CALC:DATA reads; swapped byte order with
            // 32-bit real format yields little-endian floats, which BitConverter.ToSingle decodes
            // in the machine's byte order.
            WriteSafe("CALCULATE1:PARAMETER:SELECT my");
            WriteSafe("FORMAT:BORD SWAP");
            WriteSafe("FORMAT REAL,32");

            // first read response length
            Write("CALCulate:DATA? FDATA");
            // Parses the block header: the first byte is the leading marker and is discarded, the
            // second is one digit telling how many length digits follow, and those digits give the
            // data byte count. For a header #3804, bytesInLength is 3 and byteNumToTransfer is
            // 804.
            byte[] response = Read(1);
            response = Read(1);
            int bytesInLength = Int32.Parse(ae.GetString(response));
            response = Read(bytesInLength);
            int byteNumToTransfer = Int32.Parse(ae.GetString(response));

            // read values
            int iCHAN;
            // Values per point from the byte count: 804 bytes for 201 points gives 804 / 4 / 201 =
            // 1; with two floats per point it is 2, and only the first value of each point is used
            // below.
            int blockSize = byteNumToTransfer / 4 / numPoints;	//vector length in response * 32 bit for numPoints 			
            response = Read(byteNumToTransfer);
            float[] response_floats = new float[numPoints * blockSize];
            // Each 4-byte group is decoded in order from the start of the block.
            for (int i = 0; i < numPoints * blockSize; i++)
            {
                response_floats[i] = BitConverter.ToSingle(response, i * 4);
            }
            // Consumes the one byte that follows the data block so it is not left for the next
            // read.
            response = Read(1);

            //-------frequency ranges

            const int NOM = 6;

            // iCHAN walks the float array in steps of blockSize, one step per data point,
            // continuing across all ranges.
            iCHAN = 0;
            int valcnt = 0;
            DeviceDescriptionWrapper wrp = commands;
            for (int i = 0; i < startFreq.Count; i++)
            {
                //--------segment wise looping
                double ifMin = startFreq[i];
                double ifMax = stopFreq[i];
                double ifStep = step[i];

                double svalDest = ifMin;
                // Same offset as in InitDevice, so each range yields as many points here as its
                // segment holds.
                if (i > 0)
                    svalDest += ifStep; //to avoid overlap

                // Marks where this range's points begin so smoothing covers only them.
                int startpoint = wrp.DataPoints.Count;

                // The step is added inside the body, and the update expression passes the sum
                // through Utility.RoundNicely with NOM before the bound check.
                for (double ifAxis = svalDest; ifAxis <= ifMax;
                                               ifAxis = Utility.RoundNicely(ifAxis, NOM))
                {
                    double freq = ifAxis;
                    double amp = response_floats[iCHAN];
                    wrp.AddDataPoint(freq, amp);
                    iCHAN += blockSize;

                    // Ends the range once the point at its stop frequency has been added, using a
                    // 1e-6 tolerance instead of exact equality on the stepped double.
                    if (Math.Abs(ifAxis - ifMax) < 0.000001)
                        break;

                    ifAxis += ifStep;
                }

                // Passes the points from startpoint to the current count, with this range's
                // limits, step and the factor from the Smoothing parameter.
                if (smoothing)
                    base.smoothData(wrp.DataPoints, startpoint, wrp.DataPoints.Count, ifMin, ifMax, ifStep, smoothingFactor);
            }

            // Hands the wrapped element, now holding the points of every range, to
            // MeasurementDataSendAsync as the result of this measurement.
            MeasurementDataSendAsync(new DriverEventArgs(wrp.WrappedElement));

        }
    }
}
