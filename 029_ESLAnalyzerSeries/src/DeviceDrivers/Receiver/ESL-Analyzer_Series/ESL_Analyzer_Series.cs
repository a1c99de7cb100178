/*
 * Drives a spectrum analyzer for single-frequency peak measurements. The constructor publishes an
 * XML description of the settable parameters and device facts. PreInit1 then asks the instrument
 * for its installed options and model, and uses the answers to prune that description and set its
 * frequency range. InitDevice resets the instrument and applies the one-time settings.
 * StartMeasurement programs and triggers one sweep, reads the peak marker and sends one data
 * point. The preamp and trackingen flags are set in PreInit1 and read in InitDevice, so PreInit1
 * has to run first for them to match the hardware.
 */
using System;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using System.Collections.Generic;

namespace ESL_Analyzer_Series
{
    /// <summary>
    /// Carries the option flags found by PreInit1, which decide which optional parameters
    /// InitDevice reads and which commands it sends.
    /// </summary>
    [Driver]
    public class ESL_Analyzer_Series: DeviceDriver
    {
        /// <summary>
        /// Only fills base-class fields and does no instrument I/O, so it can run before any
        /// connection exists.
        /// </summary>
        public ESL_Analyzer_Series()
        {
            base.version = "1.1";
            base.name = "Rohde&Schwarz ESL Analyzer Series";
            // The element names in this description are the keys that PreInit1, InitDevice and
            // StartMeasurement pass to RemoveParameter, GetParameter and ReadParameterValue,
            // spelling included (for example "ReferenceOscilator"), so renaming one here breaks
            // its lookup. StartMeasurement treats only "Auto" in InputAttenuator and SweepTime
            // specially and appends other chosen values to commands as text. Preamplifier is typed
            // Boolean but also offers "Auto", which InitDevice handles in its own branch. The
            // Model list and FrequencyRange are overwritten by PreInit1 from the instrument's
            // reply.
            base.deviceDescription =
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
                                          <Min>0MHz</Min>
                                          <Max>6GHz</Max>                                          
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
                                          <Max>16000s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>
                                            <Val>10ms</Val>
                                            <Val>1ms</Val>
                                            <Val>0.1ms</Val>
                                            <Val>Auto</Val>
                                          </Values>
                                          <Value>3ms</Value>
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
                                            <Val>Auto</Val>                                    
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
                                          <Min>-200dB</Min>
                                          <Max>200dB</Max>
                                          <Values customval='true'>
                                            <Val>0dB</Val>
                                            <Val>-10dB</Val>
                                            <Val>-20dB</Val>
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
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>MK120202 ESL-6</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Set to true in PreInit1 when any option string contains "B9". When true, InitDevice
        /// reads the tracking-generator parameters; when false, PreInit1 removes them from the
        /// description.
        /// </summary>
        private bool trackingen = false;
        /// <summary>
        /// Cleared and then recomputed on each PreInit1 call, so it reflects the latest "*OPT?"
        /// reply. It gates every read of the Preamplifier parameter.
        /// </summary>
        private bool preamp = false;
        private double totalsweeptime;

        /// <summary>
        /// Matches options by substring, so an option such as "B220" would also set preamp. A reply
        /// that parses to an empty list leaves preamp false and trackingen unchanged, and then the
        /// optional parameters are removed.
        /// </summary>
        override protected void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // "*OPT?" is the IEEE 488.2 option-identification query; HardwareWorker.ParseOPTString
            // splits its reply into one string per option.
            List<string> optList = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));

            preamp = false;
            foreach (string option in optList)
            {
                if (option.Contains("B22"))
                    preamp = true;
                if (option.Contains("B9"))
                    trackingen = true;
            }
            // Removing these entries keeps unusable settings out of the description. InitDevice
            // checks the same flags before reading them, so it never looks up a removed parameter.
            if (!trackingen)
            {
                descWrapper.RemoveParameter("TrackingGeneratorLevel");
                descWrapper.RemoveParameter("TrackingGenerator");
            }
            if (!preamp)
            {
                descWrapper.RemoveParameter("Preamplifier");
            }

            // "3" is tested before "6", so a model string containing both digits gets the 3 GHz
            // range. For example, a model ending in "-3" gives 9kHz to 3GHz and one ending in "-6"
            // gives 9kHz to 6GHz. A model without the prefix, or with neither digit, keeps the
            // range from the constructor's description.
            if (devIDNInfo.Model.StartsWith("ESL"))
            {
                if (devIDNInfo.Model.Contains("3"))
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "3GHz");
                else if (devIDNInfo.Model.Contains("6"))
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "6GHz");
            }
            // Stores the reported model as given, even when it is not one of the Values listed in
            // the description.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// "*RST" comes after the SRQ setup and before every setting, so anything not sent below
        /// stays at the instrument's reset default. Without the "SingleFrequency" parameter, only
        /// this common setup is done.
        /// </summary>
        override public void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();
            SetSTBFilter(172);
            WriteSafe("*RST;*CLS;");
            Write(":UNIT:PROB OFF;*CLS"); // no storage error due to invalid device is desired
            // Fixes the power unit to dBm, which is the unit of the marker level that
            // StartMeasurement reads and stores.
            WriteSafe(":UNIT:POW DBM");
            WriteSafe(":FORM:DATA REAL");

            // Everything below is applied only for single-frequency measurements, the only kind
            // StartMeasurement handles.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                WriteSafe("INSTRUMENT SANALYZER");
                // Turns off continuous sweeping, so a sweep runs only when StartMeasurement sends
                // "INIT".
                WriteSafe(":INIT:CONT OFF");

                // "!N/A!" is treated as having no value, and then no oscillator command is sent.
                // Any value other than "Internal" selects the external source.
                string refoscilator = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false);
                if (!refoscilator.Equals("!N/A!"))
                {
                    if (refoscilator.Equals("Internal"))
                        WriteSafe("ROSC:SOUR INT;");
                    else
                        WriteSafe("ROSC:SOUR EXT;");
                }

                string param = null;
                // Reads Preamplifier only when the option was found, because PreInit1 removed the
                // parameter otherwise. "True" and "False" match bool.TrueString and
                // bool.FalseString, and "Auto" turns on automatic gain. Any other string sends
                // nothing, which leaves the reset default.
                if (preamp)
                {
                    param = Utils.ReadParameterValue(parameters, "Preamplifier");
                    if (param == bool.TrueString)
                        WriteSafe("INP:GAIN:STAT ON");
                    else if (param == bool.FalseString)
                        WriteSafe("INP:GAIN:STAT OFF");
                    else if (param == "Auto")
                        WriteSafe("INP:GAIN:AUTO ON");
                }
                // A concrete detector name is appended as given, e.g. "QPE" gives "SENSE:DETECTOR
                // QPE". Null, empty or "!N/A!" sends nothing.
                param = Utils.ReadParameterValue(parameters, "Detector");
                if (!string.IsNullOrEmpty(param) && param != "Auto" && param != "!N/A!")
                    WriteSafe("SENSE:DETECTOR " + param);
                else if (param == "Auto")
                    WriteSafe("SENSE:DETECTOR:AUTO ON");
                // The level is read and sent only when the generator is enabled. It is appended as
                // given, e.g. "-10dB" gives "SOUR:POW -10dB". Any value other than "True" switches
                // the output off.
                if (trackingen)
                {
                    param = Utils.ReadParameterValue(parameters, "TrackingGenerator");
                    if (param == bool.TrueString)
                    {
                        param = Utils.ReadParameterValue(parameters, "TrackingGeneratorLevel");
                        WriteSafe("OUTP ON");
                        WriteSafe("SOUR:POW " + param);
                    }
                    else
                        WriteSafe("OUTP OFF");
                }
            }
        }

        /// <summary>
        /// Sends nothing to the instrument and changes no driver state.
        /// </summary>
        override public void Interrupt() { }

        /// <summary>
        /// With null parameters it returns without any I/O or data point. Settings are sent on
        /// every call, not just in InitDevice, so each measurement takes its current values from
        /// the parameters.
        /// </summary>
        override protected void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters == null)
                return;

            if (parameters.GetParameter("SingleFrequency") != null)			// Einzelfrequenzmessung
            {
                // Probe Power ausschalten
                WriteSafe(":UNIT:PROB OFF;*CLS"); // no storage error due to invalid device is desired

                // Center Frequenz Werte: 0Hz .. 3GHz(6Ghz bei opt B6) 1 - Frequenzeinheit (Hz,kHz,MHz,GHz,Auto)
                string param = Utils.ReadParameterValue(parameters, "Start", 0, true);
                // "Start" is read twice: here with a final argument of true for the command text,
                // and at the end with false for the numeric x value of the data point.
                WriteSafe("SENSE:FREQUENCY:CENTER " + param);

                // Eingangsdämpfung 0dB - 50 dB Schrittweite 10 dB ; Bei OPT B22 Auto-Modus verfügbar. - Herkunft: Supplement 1
                param = Utils.ReadParameterValue(parameters, "InputAttenuator");
                // Any value other than "Auto" is appended as returned, e.g. "10dB" gives
                // "INPUT:ATTENUATION 10dB".
                if (param == "Auto")
                    WriteSafe("INPUT:ATTENUATION:AUTO ON");
                else
                    WriteSafe("INPUT:ATTENUATION " + param);

                // RefLevel -80 ... +33 dBm Schritte 10dB.
                param = Utils.ReadParameterValue(parameters, "ReferenceLevel");
                // Sent as given, e.g. "-10dBm" gives ":DISP:WIND:TRAC:Y:RLEV -10dBm".
                WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + param);

                // Span Werte 0Hz ... 3GHz(6Ghz bei opt B6)
                param = Utils.ReadParameterValue(parameters, "Span", 0, true);
                // Span, RBW and VBW follow the same pattern: the returned text is appended to the
                // command with no range check here, so any range checking depends on the
                // description's Min/Max and on the instrument.
                WriteSafe("SENSE:FREQUENCY:SPAN " + param);
                // RBW(sBW) Werte 10Hz - 10MHz , Auflösebandbreiteneinheit-(Hz,kHz,MHz,GHz,Auto)
                param = Utils.ReadParameterValue(parameters, "Rbw", 0, true);
                WriteSafe("SENSE:BAND:RESOLUTION " + param);

                // VBW Werte 1Hz - 10MHz , Auflösebandbreiteneinheit-(Hz,kHz,MHz,GHz,Auto)
  				param = Utils.ReadParameterValue(parameters, "Vbw", 0, true);
  				WriteSafe("SENSE:BAND:VIDEO " + param);

                // Sweep time Werte 0s .. 16000s , Zeiteinheit-(s,ms,us) in vorwärts Richtung.(Von unten nach oben)
                param = Utils.ReadParameterValue(parameters, "SweepTime");
                // "Auto" hands the sweep time to the instrument, so the actual time is known only
                // from the query that follows.
                if (param == "Auto")
                    WriteSafe("SENSE:SWEEP:TIME:AUTO ON;");
                else
                    WriteSafe("SENSE:SWEEP:TIME " + param);

                // Messablauf
                string strSweepTime = QueryCommand("SWE:TIME?").Trim();
                // Reads back the sweep time actually in use, which also covers "Auto". The timeout
                // is 10 plus the whole part of that value, e.g. a reply parsed as 2.5 gives
                // (int)2.5 = 2 and a timeout of 12, in the same units as the fixed 10 restored
                // below.
                SetSRQTimeout(10 + (int)Daltalix.Measurement.Settings.Utility.StringToDouble(strSweepTime));
                // "*CLS" clears the status registers before the sweep is triggered.
                WriteSafe("*CLS");
                // Starts one sweep; because continuous mode is off, one INIT gives exactly one
                // trace.
                WriteSafe("INIT;");
                // The longer timeout covers only the sweep start above; later commands go back to
                // the fixed 10.
                SetSRQTimeout(10);

                // Peak aus dem Messergebnis holen
                WriteSafe("CALC:MARK:MAX;");
                Write("CALC:MARK:Y?;");
                string str = ReadString();
                double result = Daltalix.Measurement.Settings.Utility.StringToDouble(str); // Investigation on R&S SA 2GHz shows max displayed resolution is 5 decimals
				// The parsed level goes through RoundNicely before it is stored.
				result = Daltalix.Measurement.Settings.Utility.RoundNicely(result);
                // parameter1 refers to the same wrapper object, so the data point is added to the
                // caller's parameters.
                DeviceDescriptionWrapper parameter1 = parameters;
                double start = Daltalix.Measurement.Settings.Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false));
                // One point is stored per call: x is the configured Start frequency, not the
                // frequency at the marker, and y is the peak level in dBm.
                parameter1.AddDataPoint(start, result);
					
                // Sends the wrapped element, now holding the new data point, asynchronously after
                // the point is added.
                MeasurementDataSendAsync(new DriverEventArgs(parameter1.WrappedElement));
            }
        }
    }
}
