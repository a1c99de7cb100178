/*
 * A measurement driver for a GPIB scanning receiver, built on the DeviceDriver base class.
 * PreInit1 reads the installed options and model from the device and trims the XML description to
 * match. InitDevice resets the device and programs one scan range for each
 * Start/Stop/FrequencyStep entry. StartMeasurement triggers a single scan, reads the binary trace
 * and maps each float back to its frequency. Two fields carry state between these calls: preamp,
 * set in PreInit1, and totalsweeptime, summed in InitDevice and used to size the scan timeout.
 */
using System.Collections.Generic;
using System;
using System.Text;
using System.Globalization;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace ESL_Receiver_Series
{
    [Driver]
    public class ESL_Receiver_Series: DeviceDriver
    {

        /// <summary>
        /// Sets the version, display name and XML device description that the base class works
        /// from; the description's default Value entries are the settings used when the user
        /// changes nothing.
        /// </summary>
        public ESL_Receiver_Series()
        {
            version = "1.1";
            name = "Rohde&Schwarz ESL Receiver Series";

            // Each parameter lists its allowed Val choices and a default Value; customval='true'
            // allows entries outside the list, and Min/Max bound them. The "Auto" entries are
            // handled explicitly in InitDevice, where an Auto SweepTime throws and an Auto
            // attenuator or preamplifier enables the device's automatic mode.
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
                                          <Max>16000s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>
                                            <Val>10ms</Val>
                                            <Val>1ms</Val>
                                            <Val>0.1ms</Val>
                                            <Val>Auto</Val>
                                          </Values>
                                          <Value>0.1ms</Value>
                                        </SweepTime>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-80dBm</Min>
                                          <Max>20dBm</Max>
                                          <Values customval='true'>
                                            <Val>10dBm</Val> 
                                            <Val>0dBm</Val> 
                                            <Val>-10dBm</Val> 
                                            <Val>-25dBm</Val>
                                            <Val>-30dBm</Val>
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
                                            <Val>Auto</Val>                                            
                                          </Values>
                                          <Value>False</Value>
                                        </Preamplifier>
                                        <Detector>
                                          <Values>                                            
                                            <Val>APE</Val>
                                            <Val>NEG</Val>
                                            <Val>POS</Val>
                                            <Val>SAMP</Val>
                                            <Val>RMS</Val>
                                            <Val>AVER</Val>
                                            <Val>QPE</Val>
                                            <Val>CRMS</Val>
                                            <Val>CAV</Val>
                                          </Values>
                                          <Value>AVER</Value>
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
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>ESL-3</Val>
                                                <Val>ESL-6</Val>
                                           </Values>
                                           <Value>ESL-6</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>6GHz</Max>
                                          <Value>9kHz - 6GHz</Value>
                                        </FrequencyRange>
                                        <PreamplifierRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>6GHz</Max>
                                          <Value>9kHz - 6GHz</Value>
                                        </PreamplifierRange>
                                        <Type editable='false'>
                                          <Value>Receiver</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>MK120130 ESL-6</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Runs before InitDevice and adapts the description to the connected unit, using the *OPT?
        /// option list and the model from the identification reply.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            //Get Options installed
            List<string> options = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
            
            // Reset first, so a later PreInit1 on a unit without the option clears a value left by
            // an earlier one.
            preamp = false;
            foreach (string i in options) 
            {
                // Any option string containing "B22" counts as the preamplifier being installed.
                if (i.Contains("B22")) 
                {                    
                    preamp = true;
                    
                }
            }

            // Without the option, the Preamplifier parameter is removed so it is not offered.
            // Because preamp stays false, InitDevice also sends no gain commands.
            if (!preamp) 
            {
                descWrapper.RemoveParameter("Preamplifier");
            }

            //define frequency range
            if (devIDNInfo.Model.StartsWith("ESL")) 
            {
                // "3" is tested before "6", so a model name containing both digits gets the 3GHz
                // upper limit. A name starting with "ESL" that contains neither digit keeps the
                // range from the XML, which is 9kHz to 6GHz.
                if (devIDNInfo.Model.Contains("3")) 
                {
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "3GHz");
                }
                else if (devIDNInfo.Model.Contains("6")) 
                {
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "6GHz");
                }
            }

            //Update model name in driver descriptor file
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;

            
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // SRQ is enabled before the reset and setup commands, so the later WriteSafe calls and
            // the scan trigger can use the service-request mechanism.
            EnableSRQ();

            // *RST puts the device in a known state and *CLS clears its status queues. Every
            // setting below assumes this starting point, so it must stay first.
            WriteSafe("*RST;*CLS;");
            WriteSafe("SYST:DISP:UPDATE ON");

            WriteSafe("INST:SEL REC");
            WriteSafe("FREQ:MODE SCAN");
            WriteSafe( ":UNIT:POW DBM");

            // Trace data is returned as 4-byte binary floats. StartMeasurement divides the block
            // length by 4 and decodes it with BitConverter.ToSingle, so changing this format
            // breaks that parsing.
            WriteSafe(":FORM:DATA REAL"); // float 4

            // Scan ranges are only programmed when a ListFrequency parameter exists; otherwise the
            // device is left with just the reset and basic setup above.
            if (parameters.GetParameter("ListFrequency")!=null) 
            {
                if (parameters == null) return;

                // These three lists are indexed together as one range per index, so they must have
                // equal lengths. The values are sent with an "MHZ" suffix, so the basic unit is
                // treated as MHz.
                List<double> startsInBasicUnits = parameters.GetParameter("Start").ValuesInBasicUnit;
                List<double> stopsInBasicUnits = parameters.GetParameter("Stop").ValuesInBasicUnit;
                List<double> stepsInBasicUnits = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;
                string str = string.Empty;

                // Continuous scanning is switched off so that the INIT2:IMM in StartMeasurement
                // runs exactly one scan.
                WriteSafe( ":INIT2:CONT OFF");

                WriteSafe( ":DISP:TRACE1:Y:TOP 0");
                WriteSafe( ":DISP:TRACE1:Y:BOTT -120");
                WriteSafe(":DISP:TRACE1:MODE WRITE");
                WriteSafe( ":DISP:TRACE2 OFF");

                str = Utils.ReadParameterValue(parameters, "ReferenceLevel");
                WriteSafe(":DISP:TRAC:Y:RLEV " + str);

                str = Utils.ReadParameterValue(parameters, "Detector");
                // "Auto" is not among the Detector values in the description, but a custom or
                // external value of "Auto" is still mapped to automatic detector selection.
                if (str.Equals("Auto")) 
                {
                    WriteSafe("DET:AUTO ON");
                }
                else 
                {
                    WriteSafe("DET " + str);
                }

                //Get reference osc
                str = Utils.ReadParameterValue(parameters, "ReferenceOscilator");
                WriteSafe("ROSC:SOUR " + str);

                ValuesPair preamprange = null;

                // The preamplifier range is only looked up when PreInit1 found the option; a null
                // range later skips every gain command.
                if (preamp) 
                {
                    preamprange = Utils.GetParameterRange(parameters, "PreamplifierRange");
                }

                
                // The device is told how many scan ranges follow before the per-range SCANn
                // commands configure ranges 1 to n.
                WriteSafe("SENSE:SCAN:RANGES " + startsInBasicUnits.Count);

                // The overall start comes from the first range and the overall stop from the last
                // range, so the ranges are expected in ascending order.
                WriteSafe("FREQ:START " + Utility.DoubleToString(startsInBasicUnits[0]) + "MHZ");
                WriteSafe("FREQ:STOP " + Utility.DoubleToString(stopsInBasicUnits[stopsInBasicUnits.Count - 1]) + "MHZ");

                WriteSafe("SWE:SPAC LIN");

                // Reset before summing so that repeated InitDevice calls do not accumulate time
                // from earlier setups.
                totalsweeptime = 0;

                for (int i = 0; i < startsInBasicUnits.Count; i++) 
                {
                    double startfreq = startsInBasicUnits[i];
                    double stopfreq = stopsInBasicUnits[i];
                    double stepfreq = stepsInBasicUnits[i];

                    // Number of points in this range, counting both ends; for example 30 to 31 MHz
                    // with a 0.5 MHz step gives (1/0.5)+1 = 3 points.
                    int pts = (int)(((stopfreq - startfreq) / stepfreq) + 1);

                    // Device scan ranges are numbered from 1, while the lists are indexed from 0.
                    int n = i + 1;

                    WriteSafe("SENSE:SCAN" + n + ":START " + Utility.DoubleToString(startfreq) + "MHZ;");
                    WriteSafe("SENSE:SCAN" + n + ":STOP " + Utility.DoubleToString(stopfreq) + "MHZ;");
                    WriteSafe("SENSE:SCAN" + n + ":STEP " + Utility.DoubleToString(stepfreq) + "MHZ;");
                                        
                    // Reads the per-range value for index i, so each range can have its own
                    // resolution bandwidth.
                    str = Utils.ReadParameterValue(parameters, "Rbw", i, true, 1) ;                    
                    WriteSafe("SENSE:SCAN" + n + ":BAND:RES " + str + ";");

                    str = Utils.ReadParameterValue(parameters, "SweepTime", i, true, 1);
                    // An Auto sweep time is rejected because no numeric time would be available to
                    // send to the device or to add to totalsweeptime.
                    if (str == "Auto") 
                    {                        
                        throw new Exception("errSweepTimeAutoNotSupported");
                    }
                    
                    WriteSafe("SENSE:SCAN" + n + ":TIME " + str + ";");

                    // The same SweepTime entry is read again with the flag false and turned into a
                    // number. Multiplying it by the point count gives this range's share of the
                    // scan time; for example 3 points at 0.1 gives 0.3.
                    str = Utils.ReadParameterValue(parameters, "SweepTime", i, false, 1);
                    totalsweeptime += pts * Utility.StringToDouble(str);

                    str = Utils.ReadParameterValue(parameters, "InputAttenuator", i, true, 1);
                    if (str == "Auto") 
                    {
                        WriteSafe("SENSE:SCAN" + n + ":INPUT:ATTENUATION:AUTO ON;");
                    }
                    else 
                    {
                        WriteSafe("SENSE:SCAN" + n + ":INPUT:ATTENUATION " + str + ";");
                    }

                    // Gain is only configured when the whole range lies inside PreamplifierRange.
                    // A range that crosses either limit gets no gain command and keeps the
                    // device's state after the reset.
                    if (preamprange != null && preamprange.A <= startfreq && stopfreq <= preamprange.B) 
                    {                        
                        str = Utils.ReadParameterValue(parameters, "Preamplifier");
                        // Compared with bool.ToString(), which yields "True" and "False", matching
                        // the Val entries in the description.
                        if (str == true.ToString()) 
                        {
                            WriteSafe(":SCAN" + n + ":INP:GAIN ON;");
                        }
                        else if (str == false.ToString()) 
                        {
                            WriteSafe(":SCAN" + n + ":INP:GAIN OFF;");
                        }
                        else if (str == "Auto")
                        {
                            WriteSafe(":SCAN" + n + ":INP:GAIN:AUTO ON;");
                        }
                    }                    
                }

            }
        }

        /// <summary>
        /// Stops a running scan by sending an abort to the device.
        /// </summary>
        public override void Interrupt()
        {
            WriteSafe(":ABORT");
        }

        /// <summary>
        /// Sum, over all ranges, of points times sweep time, filled in by InitDevice and used by
        /// StartMeasurement to size the SRQ timeout. It is 0 if InitDevice has not configured any
        /// ranges.
        /// </summary>
        private double totalsweeptime;
        /// <summary>
        /// True only when PreInit1 found the preamplifier option; it gates gain configuration in
        /// InitDevice.
        /// </summary>
        private bool preamp;

        /// <summary>
        /// Triggers one scan with the ranges set up by InitDevice, reads the whole trace as a
        /// single binary block and appends one data point per frequency to the parameters wrapper
        /// before sending it.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {            
            if (parameters == null) return;

            ASCIIEncoding encoding = new ASCIIEncoding();

            if (parameters.GetParameter("ListFrequency") != null) 
            {
                if (parameters == null) return;

                // These lists must match the ones used in InitDevice, because the trace is split
                // into ranges using the same start, stop and step values.
                List<double> startsInBasicUnits = parameters.GetParameter("Start").ValuesInBasicUnit;
                List<double> stopsInBasicUnits = parameters.GetParameter("Stop").ValuesInBasicUnit;
                List<double> stepsInBasicUnits = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

                // The timeout grows with the expected scan duration; for example a totalsweeptime
                // of 2.5 truncates to 2, giving 122.
                SetSRQTimeout(120 + (int)totalsweeptime);

                // Status is cleared before the trigger so an earlier event cannot complete the
                // wait for this scan.
                WriteSafe("*CLS");
                WriteSafe("INIT2:IMM");

                // Lowered again after the scan, for the short trace readout.
                SetSRQTimeout(10);
                // The raw base Write and Read calls are used here because the reply is a binary
                // block that is parsed byte by byte below.
                base.Write("TRAC? TRACE1");

                // skip block header byte
                base.Read(1);
                // read number of length digits
                byte[] len = base.Read(1);
                // The block starts with a marker byte, then one ASCII digit giving how many length
                // digits follow; for example "#42004" gives nl = 4.
                int nl = int.Parse(encoding.GetString(len));
                // read length
                len = base.Read(nl);
                // The length digits give the byte count of the data, and each float takes 4 bytes;
                // for example 2004 bytes gives pp = 501 values.
                int pp = int.Parse(encoding.GetString(len), CultureInfo.InvariantCulture) / 4;
                // read data
                len = base.Read(pp * 4 + 1);
                // One extra byte after the float data is read along with it, so only the first
                // pp*4 bytes are decoded.
                float[] f = new float[pp];
                for (int i = 0; i < pp; i++) 
                {
                    // Each value is decoded from 4 consecutive bytes in the host's byte order.
                    f[i] = BitConverter.ToSingle(len, i * 4);
                }

                // h walks through the decoded floats across all ranges and advances once per
                // emitted point.
                int h = 0;
                DeviceDescriptionWrapper measurements = parameters;

                // Rebuilds each range's frequencies so that every trace value is paired with its
                // frequency.
                for (int i = 0; i < startsInBasicUnits.Count; i++) 
                {
                    Double fstart = startsInBasicUnits[i];
                    Double fstop = stopsInBasicUnits[i];
                    Double step = stepsInBasicUnits[i];

                    double fr = fstart;

                    if (i > 0) 
                    {
                        fr += step;
                    }

                    // The small epsilon keeps a quotient computed just below a whole number from
                    // losing a point; for example 30 to 32 step 1 gives 2 + 1 = 3 points.
                    int pts = (int)((fstop - fstart) / step + 0.0000001) + 1;

                    // After the first range, k starts at 1, so each later range's start frequency
                    // is not emitted again. For example, ranges 30–32 and 32–34 with step 1 give
                    // 30, 31, 32, 33, 34, using f[0] to f[4].
                    for (int k = (i > 0) ? 1 : 0; k < pts; k++) 
                    {
                        fr = fstart + k * step;
                        double f_curr = fr;
                        // f[h] must exist for every emitted point, so the trace length has to
                        // match the point count computed here.
                        double y_curr = Utility.RoundNicely(f[h]);

                        measurements.AddDataPoint(f_curr, y_curr);                        

                        h += 1;
                    }
                }
                // All points are sent at once, after every range has been added to the wrapper.
                MeasurementDataSendAsync(new DriverEventArgs(measurements.WrappedElement));
            }
        }

    }
}
