/*
 * Drives a family of GPIB EMI receivers through a scan of up to five frequency ranges and reports
 * the measured points. PreInit1 reads the installed options and the reported model, trims the
 * tracking-generator parameters and sets the model's frequency range. InitDevice resets the
 * instrument and loads one scan definition per range. StartMeasurement runs the stored scan, polls
 * the status byte until the instrument signals, and pulls result blocks as the instrument flags
 * them. It then hands the filled parameter wrapper on as measurement data. InitDevice has to run
 * before StartMeasurement, since the run only uses the ranges InitDevice saved.
 */
namespace Daltalix.Hardware.Drivers.Receiver.ESI_EMI_Receiver_Series
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using Daltalix.Common;
    using Daltalix.Hardware.Common;	
    using Daltalix.Hardware.Communication;
    using Daltalix.Measurement.Settings;

    [DriverAttribute()]
    public class ESCS_EMI_Receiver_Series : DeviceDriver
    {

        /// <summary>
        /// Set to true by PreInit1 when the option list reports a tracking generator. Nothing shown
        /// resets it, so it stays true for the life of the driver instance.
        /// </summary>
        private bool preserveTg = false;

        #region Constructors
        /// <summary>
        /// Only fills in version, name and the XML device description. No instrument I/O happens
        /// here; the hardware is first touched in PreInit1.
        /// </summary>
        public ESCS_EMI_Receiver_Series()
            : base()
        {
            version = "1.1";
            name = "Rohde&Schwarz ESCS EMI Receiver Series";
            // Lists each editable parameter with its offered values and default, and the fixed
            // device info. PreInit1 later edits this description to match the connected unit.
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
                                        <FrequencyMode>
                                          <Values>
                                            <Val>List</Val>
                                          </Values>
                                          <Value>List</Value>
                                        </FrequencyMode>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>200Hz</Min>
                                          <Max>1MHz</Max>
                                          <Values>                                            
                                            <Val>1MHz</Val>
                                            <Val>120kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>200Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>120kHz</Value>
                                        </Rbw>
                                        <Span unit='MHz' type='System.Double'>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>200kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>50kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>0Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>50kHz</Value>
                                        </Span>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>2s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>
                                            <Val>50ms</Val>
                                            <Val>10ms</Val>
                                          </Values>
                                          <Value>50ms</Value>
                                        </SweepTime>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-50dBm</Min>
                                          <Max>20dBm</Max>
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
                                          <Max>50dB</Max>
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
                                          </Values>
                                          <Value>False</Value>
                                        </Preamplifier>
                                         <Detector>
                                          <Values>
                                            <Val>AVERAGE</Val>
                                            <Val>PEAK</Val>
                                            <Val>QUASIPEAK</Val>
                                          </Values>
                                          <Value>AVERAGE</Value>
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
                                     </Parameters>
                                     <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>ESCS</Val>
                                                <Val>ESPC</Val>
                                                <Val>ESS</Val>
                                                <Val>ESVS30</Val>
                                                <Val>ESVS10</Val>
                                                <Val>EHS10</Val>
                                           </Values>
                                           <Value>ESS</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>10kHz</Min>
                                          <Max>1GHz</Max>
                                          <Value>10kHz - 1GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>Receiver</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM080421 ESCS</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }
        #endregion
        #region Methods

        /// <summary>
        /// Runs after the identity query and adapts the description to the actual instrument. It
        /// works from the *OPT? option list and the model name in devIDNInfo.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Each option string is checked separately. A match anywhere in the string counts, so
            // any option whose text contains "B9" is taken as the tracking generator.
            string[] opts = HardwareWorker.ParseOPTString(QueryCommand("*OPT?")).ToArray();

            foreach (string s in opts)
                if (s.Contains("B9"))
                {
                    Console.Out.WriteLine("Tracking generator built in.");
                    preserveTg = true;
                }
            // With no tracking generator, both generator parameters are dropped so they cannot be
            // chosen. InitDevice only reads "TrackingGenerator" through Utils.ReadParameterValue,
            // so it must cope with the parameter being absent.
            if (!preserveTg)
            {
                descWrapper.RemoveParameter("TrackingGeneratorLevel");
                descWrapper.RemoveParameter("TrackingGenerator");
            }
            // Overrides the default 10kHz to 1GHz range with the limits of the reported model. A
            // model not listed here keeps whatever range the description already held.
            switch (devIDNInfo.Model)
            {
                case "ESHS10": Utils.SetFrequencyRange(descWrapper, "9kHz", "30MHz"); break;
                case "ESVS10": Utils.SetFrequencyRange(descWrapper, "20MHz", "1GHz"); break;
                case "ESVS30": Utils.SetFrequencyRange(descWrapper, "20MHz", "1GHz"); break;
                case "ESS": Utils.SetFrequencyRange(descWrapper, "10kHz", "1GHz"); break;
                case "ESPC": Utils.SetFrequencyRange(descWrapper, "10Hz", "2.5GHz"); break;
                case "ESCS": Utils.SetFrequencyRange(descWrapper, "9kHz", "2.75GHz"); break;
                default: break;
            }
            // Stores the reported model in the description. InitDevice compares this value with
            // "ESCS" to decide whether to send the ESCS-only scan settings.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }
        /// <summary>
        /// Resets the receiver to a known state and, when list-frequency parameters exist, programs
        /// and saves one scan range per Start entry. The Stop and FrequencyStep lists are read by
        /// the same index, so they need at least as many entries as Start.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Both *CLS and *RST are followed by *WAI, so each finishes before the next setup
            // command is handled.
            Write("*CLS;*WAI");
            Write("*RST;*WAI");
            Write("*PSC 1");				// set status registers to defaults
            Write("MODE RF");
            Write("SPECIALFUNC 20,ON");		// Received signal strength indicator in dBm
            Write("H OF");					// Automatic head detection OFF
            Write("SCAN:RESULTS:CLEAR");    // clear all scan results

            // Without a ListFrequency parameter only the reset and base setup are sent, and no
            // scan ranges are stored.
            if (parameters.GetParameter("ListFrequency") != null)
            {
                if (parameters == null) return;
                // The values are sent below with an "MHz" suffix, so each entry is used as a
                // number of MHz. For example, 30 becomes "SCAN:F:STA 30MHz".
                List<double> startFrequencies = parameters.GetParameter("Start").ValuesInBasicUnit;
                List<double> endFrequencies = parameters.GetParameter("Stop").ValuesInBasicUnit;
                List<double> stepSizes = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

                string sLevel = String.Empty;

                // The generator is switched once for the whole scan, not per range. WriteSafe is
                // used here while the rest of the method uses Write.
                sLevel = Utils.ReadParameterValue(parameters, "TrackingGenerator");
                if (sLevel == Boolean.TrueString)
                    WriteSafe("GENERATOR ON");
                else
                    WriteSafe("GENERATOR OFF");

                // These step-mode, scan-option and grid commands are sent only when PreInit1
                // stored the model "ESCS".
                if (parameters.GetParameter("Model").Value.ToString().Equals("ESCS"))
                {
                    Write("SCAN:F:STEPM LI"); //sets the step mode for ESCS EMI receiver
                    Write("SCAN:O:FASTSCAN OFF");
                    Write("SCAN:O:SPECIALSCAN OFF");
                    Write("GRID:MI -130DB;GRID:MA 10DB");
                }

                // The check allows up to five ranges. A list of six throws before SCAN:Ranges is
                // sent, but the reset, the generator command and the ESCS settings have already
                // been written by then.
                if (startFrequencies.Count > 5)
                {
                    throw new Exception("errTooManyRanges");
                }
                // Declares how many ranges follow. Each range is then selected by its 1-based
                // number before its settings are written.
                Write("SCAN:Ranges " + startFrequencies.Count);

                // Each pass configures range i+1 from entry i of every per-range list. Two Start
                // values give ranges 1 and 2, built from indexes 0 and 1.
                for (int i = 0; i < startFrequencies.Count; i++)
                {
                    double startFrequency = startFrequencies[i];
                    double stopFrequency = endFrequencies[i];
                    double stepSize = stepSizes[i];

                    int index = i + 1;
                    // This selects the range that the following SCAN:F and SCAN:REC commands apply
                    // to. It has to come before them.
                    Write("SCAN " + index);
                    // Utility.DoubleToString turns the number into the text placed in front of the
                    // unit suffix.
                    Write("SCAN:F:STA " + Daltalix.Measurement.Settings.Utility.DoubleToString(startFrequency) + "MHz");        // start frequency
                    Write("SCAN:F:STO " + Daltalix.Measurement.Settings.Utility.DoubleToString(stopFrequency) + "MHz");         // stop frequency  
                    Write("SCAN:F:STEPS " + Daltalix.Measurement.Settings.Utility.DoubleToString(stepSize) + "MHz");     // step size
                    // Bandwidth, attenuator and sweep time are read per range through the index i.
                    // Preamplifier and detector are read without an index, so every range gets the
                    // same setting for those two.
                    sLevel = Utils.ReadParameterValue(parameters, "Rbw", i, true, 1);
                    Write("SCAN:REC:B:I " + sLevel); // resolution bandwidth
                    sLevel = Utils.ReadParameterValue(parameters, "Preamplifier");
                    if (sLevel == Boolean.TrueString)
                        Write("SCAN:REC:P ON");                      // Preamplifier switched on
                    else
                        Write("SCAN:REC:P OFF");         // Preamplifier switched off
                    // The value "Auto" switches automatic attenuation on instead of sending a
                    // fixed value. Any other text, such as "10dB", is passed straight into the
                    // command.
                    sLevel = Utils.ReadParameterValue(parameters, "InputAttenuator", i, true, 1);
                    if (sLevel == "Auto")
                        Write("SCAN:REC:A:A ON");
                    else
                        Write("SCAN:REC:A " + sLevel);                   // Input Attenuator
                    Write("SCAN:REC:A:M LOWNOISE");              // attenuation mode low noise

                    // The sweep-time text read for this range is used directly as the measuring
                    // time.
                    sLevel = Utils.ReadParameterValue(parameters, "SweepTime", i, true, 1);
                    Write("SCAN:REC:M:T " + sLevel);       // measuring time for auto sweeptime
                    sLevel = Utils.ReadParameterValue(parameters, "Detector");
                    Write("SCAN:REC:DET " + sLevel);                // detector

                    // These block settings are sent for each range. StartMeasurement writes its
                    // own SCAN:BLOCK format, element and count before running the scan.
                    Write("SCAN:B:C 5;SCAN:B:F A");


                }
                // Stores the configured ranges in the receiver. The *WAI makes the save finish
                // before any later command.
                Write("SCAN:SAVE;*WAI");

            }

        }

        /// <summary>
        /// Empty, so a scan that is already running is not stopped by this driver.
        /// </summary>
        public override void Interrupt()
        { }

        /// <summary>
        /// Starts the stored scan and collects results in ASCII blocks until the receiver's ERD
        /// status shows bit 2. It then clears the results and sends the data on. The frequency
        /// lists read here are not used in the rest of the method.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters == null) return;

            if (parameters.GetParameter("ListFrequency") != null)
            {
                if (parameters == null) return;

                List<double> dStartFreq = parameters.GetParameter("Start").ValuesInBasicUnit;
                List<double> dEndFreq = parameters.GetParameter("Stop").ValuesInBasicUnit;
                List<double> dStepFreq = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

                // The parser below depends on ASCII output. It splits the reply on commas, so any
                // other format would break it.
                Write("SCAN:BLOCK:FORMAT ASCII");
                Write("SCAN:BLOCK:ELEMENT COMBINED");
                Write("SCAN:BLOCK:COUNT 4");
                // *ESE 1 passes only the operation-complete event to the event summary bit. *SRE
                // 33 (32 + 1) lets that bit and bit 0 of the status byte raise a service request.
                Write("*CLS;*ESE 1;*SRE 33");
                // 65535 sets all 16 bits. That covers the memory, transducer, block and bit 2
                // flags tested in the loop below.
                Write("ERDE 65535");
                Write("SCAN:RESULTS:CLEAR");
                // The *OPC here sets the operation-complete event once the scan ends. That event
                // is what bit 32 of the status byte reports.
                Write("SCAN:RUN;*OPC");

                // This is the same object as parameters, not a copy. Data points added in the loop
                // end up in the caller's wrapper, which is then sent with
                // MeasurementDataSendAsync.
                DeviceDescriptionWrapper resultParameters = parameters;
                // The loop stops once a pass leaves statusinfo with bit 2 set (value 4). 255 has
                // that bit set, so a pass in which status byte bit 64 is clear keeps 255 and ends
                // the loop.
                int statusinfo = 255;
                do
                {
                    int stb = ReadSTB();
                    // The 300-second limit restarts on every outer pass. The status byte is polled
                    // every 10 ms until bit 32 is set or the limit passes.
                    DateTime timeout = DateTime.Now.AddSeconds(300.0);
                    while ((stb & 32) <= 0) //operating complete
                    {
                        stb = ReadSTB();
                        Thread.Sleep(10);
                        if (timeout.CompareTo(DateTime.Now) < 0)
                        {
                            throw new DeviceErrorException("Device response timeout");
                        }
                    }

                    if ((stb & 64) > 0) //Error query bit.
                    {
                        Write("ERD?");
                        // The ERD? reply is read as an integer. Its bits are then tested one by
                        // one: 15, 0 and 7 inside the user-error branch, and 2 in the loop
                        // condition.
                        statusinfo = this.ReadInt();
                        if ((stb & 1) > 0) //User error
                        {
                            if ((statusinfo & (1 << 15)) > 0) // memory bit, only for ESCS not ESS
                            {
                                Console.WriteLine("Insufficient RAM");
                                throw new DeviceErrorException("Insufficient RAM");
                            }
                            if ((statusinfo & (1 << 0)) > 0) // transducer in use , error
                            {
                                Console.WriteLine("Transducer");
                                throw new DeviceErrorException("Transducer");
                            }
                            // A set block bit means a result block is ready. It is fetched, and
                            // the 100 ms sleep gives the instrument time before the reply is read.
                            if ((statusinfo & (1 << 7)) > 0) // block
                            {
                                Write("SCAN:BLOCK?");
                                Thread.Sleep(100);
                                // The first field is the number of points, followed by three
                                // fields per point. For "2,a,f1,v1,b,f2,v2", point 1 uses fields 2
                                // and 3 and point 2 uses fields 5 and 6. The first field of each
                                // triple is skipped.
                                String[] triplets = ReadString().Split(',');
                                // Int32.Parse throws if the first field is not an integer. A count
                                // larger than the fields actually sent makes the array index throw
                                // inside the loop.
                                int length = Int32.Parse(triplets[0]);
                                for (int j = 1; j <= length; j++)
                                {
                                    // The frequency is divided by 1,000,000, so a reading of
                                    // 30000000 is stored as 30. This matches the MHz values used
                                    // when the ranges were configured.
                                    double dFrequency = Daltalix.Common.Utility.StringToDouble(triplets[3 * j - 1]) / (1000.0 * 1000.0);
                                    // The level is rounded with RoundNicely before it is stored.
                                    // No unit conversion is applied to it.
                                    double dAmplitude = Daltalix.Measurement.Settings.Utility.RoundNicely(Daltalix.Common.Utility.StringToDouble(triplets[3 * j]));

                                    resultParameters.AddDataPoint(dFrequency, dAmplitude);
                                    Console.WriteLine("Frequency: " + dFrequency + " | Value: " + dAmplitude);
                                }
                            }

                        }
                    }
                } while ((statusinfo & (1 << 2)) < 4);

                // Disables the event-status enable set up before the run and clears the scan
                // results on the instrument. The collected points are already held in
                // resultParameters.
                Write("*ESE 0;SCAN:RESULTS:CLEAR");
                // Sends the wrapped element of the parameter object, which now includes every data
                // point added during the scan.
                this.MeasurementDataSendAsync(new DriverEventArgs(resultParameters.WrappedElement));
            }
        }
        #endregion
    }
}
