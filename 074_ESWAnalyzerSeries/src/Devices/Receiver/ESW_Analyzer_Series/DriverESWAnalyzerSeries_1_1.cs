/*
 * Runs a GPIB spectrum analyzer as a single-frequency measurement device. The constructor fills
 * the inherited name, version and an XML device description that lists each setting's choices and
 * its default. PreInit1 then adjusts the frequency range and model from the instrument's
 * identification. InitDevice resets the instrument and applies session-wide settings, and
 * StartMeasurement tunes it, runs one sweep and reads the peak marker level. Settings are read
 * from the DeviceDescriptionWrapper by name through Utils.ReadParameterValue and sent as SCPI
 * text, so the wrapper's parameter names must match the strings used here.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.ESW_Analyzer_Series
{
    /// <summary>
    /// All instrument I/O used below (WriteSafe, Write, ReadString, QueryCommand, EnableSRQ,
    /// SetSRQTimeout) and the fields set in the constructor come from the DeviceDriver base.
    /// </summary>
    [DriverAttribute()]
    public class ESW_Analyzer_Series : DeviceDriver
    {
        #region Constructor

        /// <summary>
        /// Only fills inherited fields and does no instrument I/O, so it can run before any
        /// connection exists.
        /// </summary>
        public ESW_Analyzer_Series()
        {
            version = "1.1";
            name = "Rohde&Schwarz ESW Analyzer Series";

            // Each parameter element gives its allowed choices under Values and its starting
            // choice under Value, for example Rbw starts at 10kHz and Detector at Auto. The Auto
            // entries match the string comparisons in InitDevice and StartMeasurement. The
            // DeviceInfo defaults (first model, 8 GHz upper limit) are overwritten in PreInit1
            // once the connected model is known.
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
                                            <Val>Single</Val>
                                          </Values>
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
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
                                        <Vbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>10MHz</Max>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>1kHz</Value>
                                        </Vbw>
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
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>50ms</Value>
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
                                        <Input>
                                          <Min>1</Min>
                                          <Max>2</Max>
                                          <Values customval ='false'>
                                            <Val>1</Val>
                                            <Val>2</Val>                                            
                                          </Values>
                                          <Value>1</Value>
                                        </Input>
                                        <Detector>
                                          <Values>
                                            <Val>Auto</Val>
                                            <Val>AVER</Val>
                                            <Val>CAV</Val>
                                            <Val>CRMS</Val>
                                            <Val>NEG</Val>
                                            <Val>POS</Val>
                                            <Val>QPE</Val>
                                            <Val>RMS</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </Detector>
                                        <ReferenceOscilator>
                                          <Values>
                                            <Val>Internal</Val>
                                            <Val>External</Val>
                                            <Val>E10</Val>
                                            <Val>E100</Val>
                                            <Val>EAUTo</Val>
                                            <Val>SYNC</Val>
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
                                                <Val>ESW-8</Val>
                                                <Val>ESW-26</Val>
                                                <Val>ESW-44</Val>
                                           </Values>
                                           <Value>ESW-8</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>2Hz</Min>
                                          <Max>8GHz</Max>
                                          <Value>20Hz - 8GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>TQ20160831 ESW8</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }
        #endregion



        /// <summary>
        /// Runs with the instrument's identification already parsed into devIDNInfo. It queries
        /// *OPT? and parses the option list, then sets the frequency range from the model string
        /// and stores that string as the Model parameter.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // get options

            foreach (string option in HardwareWorker.ParseOPTString(QueryCommand("*OPT?")))
            {
  
            }

            // get frequency range

            if (devIDNInfo.Model.StartsWith("ESW"))
            {
                // The checks run in order and the first match wins. A model string containing the
                // digit 8 anywhere gets 8 GHz. "ESW-26" has no 8 and no "26.5", so it reaches the
                // third branch and gets 26.5 GHz. "ESW-44" falls through to the last branch. A
                // model starting with "ESW" that matches none of the branches leaves the range
                // unchanged.
                if (devIDNInfo.Model.Contains("8"))
                {
                    Utils.SetFrequencyRange(descWrapper, "2Hz", "8GHz");
                }
                else if (devIDNInfo.Model.Contains("26.5"))
                {
                    Utils.SetFrequencyRange(descWrapper, "2Hz", "26.5GHz");
                }
                else if (devIDNInfo.Model.Contains("ESW-26"))
                {
                    Utils.SetFrequencyRange(descWrapper, "2Hz", "26.5GHz");
                }
                else if (devIDNInfo.Model.Contains("44"))
                {
                    Utils.SetFrequencyRange(descWrapper, "2Hz", "44GHz");                 
                }
            }
            // Runs for every model, including ones not starting with "ESW", so Model can end up
            // holding a string that is not in the description's Model list.
            SettingsParameterWrapper p = descWrapper.GetParameter("Model");

            p.Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Prepares the instrument once before measurements. Reset, status clear and display update
        /// always happen. The analyzer mode, units, reference, input, preamplifier and detector are
        /// only set when a SingleFrequency parameter exists, and StartMeasurement relies on that
        /// same check.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Service requests are enabled before the reset so that later SRQ-based waits (see
            // SetSRQTimeout in StartMeasurement) have a request source to wait on.
            EnableSRQ();
            // *RST returns the instrument to its default state and *CLS clears the status
            // registers, so every setting below starts from a known baseline.
            WriteSafe("*RST;*CLS;");
            WriteSafe("SYST:DISP:UPDATE ON");

            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // Selects the spectrum analyzer application and sets power results to dBm, so the
                // marker value read in StartMeasurement is in dBm.
                WriteSafe("INST:SEL SAN");
                WriteSafe(":UNIT:POW DBM");
                WriteSafe(":FORM:DATA REAL");
                // Turns continuous sweeping off, so each INIT in StartMeasurement triggers exactly
                // one sweep.
                WriteSafe(":INIT:CONT OFF");

                string value = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1d);

                // When ReadParameterValue yields "!N/A!", no reference-source command is sent and
                // the instrument keeps its reset default.
                if (!value.Equals("!N/A!"))
                {
                    if (value.Equals("Internal"))
                    {
                        WriteSafe("ROSC:SOUR INT");
                    }

                    else if (value.Equals("External"))
                    {
                        WriteSafe("ROSC:SOUR EXT");
                    }

                    else
                    {
                        // Other choices are sent verbatim, for example "E10" becomes "ROSC:SOUR
                        // E10", so the list values must be valid source keywords.
                        WriteSafe("ROSC:SOUR " + value);
                    }
                }

                value = Utils.ReadParameterValue(parameters, "Input", 0, true, 1d);

                // The value is appended directly, for example "2" gives ":INP:TYPE INPUT2".
                WriteSafe(":INP:TYPE INPUT" + value);

                value = Utils.ReadParameterValue(parameters, "Preamplifier");

                // bool.TrueString and bool.FalseString are "True" and "False". The comparison is
                // exact and case-sensitive, so any other spelling, or a missing value, sends no
                // preamplifier command.
                if (value == bool.TrueString)
                {
                    WriteSafe("INP:GAIN:STAT ON");
                }

                else if (value == bool.FalseString)
                {
                    WriteSafe("INP:GAIN:STAT OFF");
                }

                else if (value == "Auto")
                {
                    WriteSafe("INP:GAIN:AUTO ON");

                }

                // Detector

                value = Utils.ReadParameterValue(parameters, "Detector");

                // A null, empty or "!N/A!" value sends nothing. Any other value except Auto is
                // passed through as the detector name, for example "QPE" gives "SENSE:DETECTOR
                // QPE".
                if (!string.IsNullOrEmpty(value) && value != "Auto" && value != "!N/A!")
                {
       
                    WriteSafe("SENSE:DETECTOR " + value);
                }

                else if (value == "Auto")
                {
                    WriteSafe("SENSE:DETECTOR:AUTO ON");
                }
            }
        }

        /// <summary>
        /// The body is empty, so this sends nothing to the instrument.
        /// </summary>
        public override void Interrupt()
        {
        }



        /// <summary>
        /// Takes one reading per call. It tunes to the Start frequency, applies the sweep settings,
        /// runs one sweep, reads the highest marker level and reports it as a data point at Start.
        /// It relies on InitDevice having turned continuous sweep off and set dBm units.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // A null wrapper returns without any I/O and without sending measurement data.
            if (parameters == null)
            {
                return;
            }

            // Without a SingleFrequency parameter nothing is configured or reported.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // The Start frequency becomes the center frequency, so the span set below is
                // placed symmetrically around it.
                string value = Utils.ReadParameterValue(parameters, "Start", 0, true, 1d);
                
                WriteSafe("SENSE:FREQUENCY:CENTER " + value);

                value = Utils.ReadParameterValue(parameters, "InputAttenuator", 0, true, 1d);
                
                // "Auto" switches on automatic attenuation; any other value is sent as a fixed
                // attenuation.
                if (value == "Auto")
                {
                    WriteSafe("INPUT:ATTENUATION:AUTO ON");
                }

                else
                {
                    WriteSafe("INPUT:ATTENUATION " + value);
                }

                value = Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, true, 1d);

                // The reference level is appended as read, with no check against the description's
                // -130 to 10 dBm limits in this code.
                WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + value);

                // Span, RBW and VBW are each written in the same read-then-append pattern, with no
                // cross-check between them here.
                value = Utils.ReadParameterValue(parameters, "Span", 0, true, 1d);
                WriteSafe("SENSE:FREQUENCY:SPAN " + value);

                value = Utils.ReadParameterValue(parameters, "Rbw", 0, true, 1d);

                WriteSafe("SENSE:BAND:RESOLUTION " + value);

                value = Utils.ReadParameterValue(parameters, "Vbw", 0, true, 1d);

                WriteSafe("SENSE:BAND:VIDEO " + value);

                value = Utils.ReadParameterValue(parameters, "SweepTime", 0, true, 1d);
                
                // "Auto" lets the instrument choose the sweep time; any other value sets it
                // explicitly. The query below reads back the time actually in effect either way.
                if (value == "Auto")
                {
                    WriteSafe("SENSE:SWEEP:TIME:AUTO ON");
                }
                else
                {
                    WriteSafe("SENSE:SWEEP:TIME " + value);
                }

                // read approx measurement time

                string answer = QueryCommand("SWE:TIME?").Trim();
                
                // The (int) cast truncates the parsed sweep time before adding 10. For example, an
                // answer of 0.05 gives 10 + 0 = 10, and 1.5 gives 10 + 1 = 11.
                int timeout = (int)10 + (int)Utility.StringToDouble(answer); 

                // The longer timeout covers the status clear and the triggered sweep. It is
                // restored to 10 right after INIT, before the marker commands.
                SetSRQTimeout(timeout); // in seconds
                WriteSafe("*CLS");
                WriteSafe("INIT");
                SetSRQTimeout(10); // default value  

                // Moves the marker to the highest point of the finished trace, so the result is
                // the peak level within the span.
                WriteSafe("CALC:MARK:MAX");

                // The query is sent with Write and answered by a separate ReadString, unlike the
                // single QueryCommand call used for the sweep time.
                Write("CALC:MARK:Y?");
                string resultS = ReadString();

                double result = Utility.StringToDouble(resultS);
                // The parsed level is rounded by Utility.RoundNicely before it is stored.
                result = Utility.RoundNicely(result);

                // add data point

                DeviceDescriptionWrapper data = parameters;
                // Start is read again, this time with false as the fourth argument, and parsed to
                // a double. This value is the X coordinate of the data point, and the marker level
                // is its Y value.
                double freqPoint = Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false, 1d));

                data.AddDataPoint(freqPoint, result);


                // Sends the wrapped element with its new data point to listeners through the base
                // class's asynchronous event method.
                MeasurementDataSendAsync(new DriverEventArgs(data.WrappedElement));
            }
        }
    }
}
