/*
 * A driver for a family of spectrum analyzers that takes one peak-amplitude reading per
 * measurement. A built-in XML description gives the editable parameters and device info, and the
 * constructor installs it. PreInit1 reads the instrument's option list and sets the frequency
 * range and Model to match the model it reports. InitDevice resets the instrument, then sets the
 * reference oscillator and detector. StartMeasurement configures the instrument, runs one sweep,
 * reads the marker peak and sends it on as a data point. Both InitDevice and StartMeasurement do
 * their setup only when the parameter set contains "SingleFrequency".
 */
using System;
using System.Text;

using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;

namespace Daltalix.Hardware.Drivers.PSA_Series
{
    [Driver]
    public class PSA_Series : DeviceDriver
    {
        /// <summary>
        /// Each parameter lists its choices under Values and its default under Value, and gives
        /// numeric limits as Min and Max strings with units attached. IEC offers 1 to 30 and
        /// defaults to 18. The FrequencyRange limits shown match the ones PreInit1 uses for the
        /// default Model entry. The key "SingleFrequency", which InitDevice and StartMeasurement
        /// check for, is not declared here.
        /// </summary>
        private const String _defaultDeviceDescription = @"<Devicedescription>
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
                                        <FrequencyMode editable='false'>
                                          <Values>
                                            <Val>Single</Val>                                            
                                          </Values>
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-170dBm</Min>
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
                                          <Max>8MHz</Max>
                                          <Values customval='true'>                                            
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>5kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>                                            
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>
                                        <Vbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>50MHz</Max>
                                          <Values customval='true'>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>5kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>                                            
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
                                            <Val>0Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>100kHz</Value>
                                        </Span>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>200s</Max>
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
                                              <Val>Average</Val>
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
                                          <Value>Agilent Technologies</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                            <Values>
                                                <Val>E4443A</Val>
                                                <Val>E4445A</Val>
                                                <Val>E4440A</Val>
                                                <Val>E4447A</Val>
                                                <Val>E4446A</Val>
                                                <Val>E4448A</Val>
                                            </Values>
                                            <Value>E4443A</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>3Hz</Min>
                                          <Max>6.7GHz</Max>
                                          <Value>3Hz - 6.7GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM080117, E4446A</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
                        
        /// <summary>
        /// Sets the inherited version, name and deviceDescription fields, so a new driver starts
        /// from the default XML description above rather than an empty one.
        /// </summary>
        public PSA_Series()
        {
            version = "1.0";
            name = "Agilent PSA Series";
            deviceDescription = _defaultDeviceDescription;
        }

        /// <summary>
        /// Before the switch, sends the SCPI option query and passes the raw reply to
        /// HardwareWorker.ParseOPTString. The switch matches the model string exactly and is
        /// case-sensitive. A matched model gets its own upper frequency limit, while the lower
        /// limit is always 3Hz. For example, the case ending in 40A sets 3Hz to 26.5GHz. With no
        /// default branch, an unknown model leaves the range as it was.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, Daltalix.Hardware.Communication.DeviceInfo devIDNInfo)
        {
            HardwareWorker.ParseOPTString(QueryCommand(":SYST:OPT?"));
            switch (devIDNInfo.Model)
            {
                case "E4440A":
                    Utils.SetFrequencyRange(descWrapper, "3Hz", "26.5GHz");
                    break;
                case "E4443A":
                    Utils.SetFrequencyRange(descWrapper, "3Hz", "6.7GHz");
                    break;
                case "E4445A":
                    Utils.SetFrequencyRange(descWrapper, "3Hz", "13.2GHz");
                    break;
                case "E4446A":
                    Utils.SetFrequencyRange(descWrapper, "3Hz", "44.5GHz");
                    break;
                case "E4447A":
                    Utils.SetFrequencyRange(descWrapper, "3Hz", "42.98GHz");
                    break;
                case "E4448A":
                    Utils.SetFrequencyRange(descWrapper, "3Hz", "51GHz");
                    break;
            }
            // Runs for every model, matched or not, so Model takes the identification string even
            // if it is not one of the listed Values.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Enables service requests and then sends the IEEE 488.2 reset and clear-status commands,
        /// so the instrument starts from its reset state. This happens whether or not
        /// "SingleFrequency" is present. Without that key, nothing else is configured.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();

            WriteSafe("*RST;*CLS;");
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // Turns continuous sweeping off, so the single INIT in StartMeasurement starts one
                // sweep rather than the instrument sweeping on its own.
                WriteSafe(":INIT:CONT OFF");

                // The value "!N/A!" is treated as no setting, and then no oscillator command is
                // sent. Apart from "Internal", any other string selects the external source.
                String ReferenceOscilator = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false);
                if (!ReferenceOscilator.Equals("!N/A!"))
                {
                    if (ReferenceOscilator.Equals("Internal"))
                    {
                        WriteSafe("ROSC:SOUR INT;");
                    }
                    else
                    {
                        WriteSafe("ROSC:SOUR EXT;");
                    }
                }

                // Only the five listed detector names send a command. Any other value sends
                // nothing and leaves the detector as the reset set it.
                String Detector = Utils.ReadParameterValue(parameters, "Detector");
                switch (Detector)
                {
                    case "Normal":
                        WriteSafe("DET NORM");
                        break;
                    case "Negative":
                        WriteSafe("DET NEG");
                        break;
                    case "Positive":
                        WriteSafe("DET POS");
                        break;
                    case "Average":
                        WriteSafe("DET AVER");
                        break;
                    case "Sample":
                        WriteSafe("DET SAMP");
                        break;
                }
            }
        }

        /// <summary>
        /// Sends nothing to the instrument, so a sweep already started is not stopped by this
        /// driver.
        /// </summary>
        public override void Interrupt()
        {
        }

        /// <summary>
        /// Returns at once on a null parameter set, and without "SingleFrequency" it sends no
        /// commands and reports no data. The settings are sent in order: centre frequency,
        /// attenuation, reference level, span, resolution and video bandwidth, then sweep time.
        /// After that the sweep runs and the peak is read. Each value read with the last argument
        /// true is put after a space at the end of its SCPI command as the string it comes back as.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters == null) return;
            ASCIIEncoding Enc = new ASCIIEncoding();

            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // Single Frequency
                string Fl = Utils.ReadParameterValue(parameters, "Start", 0, true);
                
                // The "Start" parameter becomes the analyzer's centre frequency. It is read again
                // at the end to give the data point's x value.
                WriteSafe( "SENSE:FREQUENCY:CENTER " + Fl);
                
                string InputAttenuator = Utils.ReadParameterValue(parameters, "InputAttenuator", 0, true);
                // Only the exact string "Auto" turns automatic attenuation on. Any other value is
                // sent as an explicit attenuation setting.
                if (InputAttenuator == "Auto")
                {
                    WriteSafe(@"SENSE:POW:ATT:AUTO ON");
                }
                else
                {
                    WriteSafe(@"SENSE:POW:ATT " + InputAttenuator);
                }
                
                string ReferenceLevel = Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, true);
                // Sets the display's top reference level from the ReferenceLevel parameter.
                WriteSafe(@":DISP:WIND:TRAC:Y:RLEV " + ReferenceLevel );

                string Span = Utils.ReadParameterValue(parameters, "Span", 0, true);
                WriteSafe("SENSE:FREQUENCY:SPAN " + Span);

                string Rbw = Utils.ReadParameterValue(parameters, "Rbw", 0, true);
                WriteSafe("SENSE:BAND:RESOLUTION " + Rbw);

                string Vbw = Utils.ReadParameterValue(parameters, "Vbw", 0, true);
                WriteSafe("SENSE:BAND:VIDEO " + Vbw);
                
                string SweepTime = Utils.ReadParameterValue(parameters, "SweepTime", 0, true);
                // As with attenuation, only the exact string "Auto" turns on automatic sweep time.
                // Anything else is sent as a fixed time.
                if (SweepTime == "Auto")
                {
                    WriteSafe("SENSE:SWEEP:TIME:AUTO ON;");
                }
                else { 
                    WriteSafe("SENSE:SWEEP:TIME " + SweepTime);
                }

                // Asks for the sweep time after all settings are applied, so an automatic value
                // computed by the instrument is included. The reply is trimmed before it is
                // converted.
                String sval = this.QueryCommand("SWE:TIME?").Trim();
                // The SRQ timeout is raised by the sweep time with its fraction cut off by the int
                // cast. For example, a reply of 2.5 gives StringToDouble 2.5, cast to 2, for a
                // timeout of 12. The raised timeout covers only the writes before it is set back
                // to 10.
                this.SetSRQTimeout(10 + (int)Utility.StringToDouble(sval));
                // Clears the status registers before triggering, so status left over from earlier
                // commands is cleared before the sweep starts.
                WriteSafe("*CLS");
                // With continuous mode off since InitDevice, this starts one sweep.
                WriteSafe("INIT;");
                // Sets the SRQ timeout back to 10 once the sweep command has been written.
                this.SetSRQTimeout(10);

                // Find the peak value over the whole frequency range
                WriteSafe("CALC:MARK:MAX;");

                // Get the peak value
                Write("CALC:MARK:Y?;");

                String response = ReadString();
                // The reply text becomes a number and is passed through Utility.RoundNicely before
                // it is stored as the data point's y value.
                double peakAmplitudeValue =Daltalix.Measurement.Settings.Utility.StringToDouble(response);
                peakAmplitudeValue = Utility.RoundNicely(peakAmplitudeValue);
                var dataElementsArray = parameters;
                // Reads "Start" again, with the last argument false, and converts it to a number
                // for the x value. The pair is added to the wrapper that was passed in.
                dataElementsArray.AddDataPoint(Daltalix.Measurement.Settings.Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false)), peakAmplitudeValue);
                // Sends the wrapper's element holding the new data point out through
                // MeasurementDataSendAsync.
                MeasurementDataSendAsync(new DriverEventArgs(dataElementsArray.WrappedElement));
            }
        }

    }
}
