/*
 * Driver for an N90xx-series spectrum analyzer that measures the peak power around one frequency
 * per measurement. The constructor builds the XML device description, which lists each parameter's
 * choices, limits and defaults. PreInit1 reads the installed options to narrow the frequency range
 * and to decide whether the preamplifier is available, and keeps that result in the preamp field.
 * InitDevice resets the instrument, selects spectrum analyzer mode and applies the preamplifier,
 * detector and coupling settings, but it only sends preamplifier commands if PreInit1 has already
 * set preamp. StartMeasurement applies the per-measurement settings, runs one sweep, reads the
 * peak marker and sends a single data point back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.EXA_Spectrum_Analyzer
{
    [Driver]
    public class EXA_Spectrum_Analyzer : DeviceDriver
    {
        /// <summary>
        /// Starts false and is set true by PreInit1 when a preamplifier option code is reported.
        /// Nothing sets it back to false, so once true it stays true for the life of the instance.
        /// InitDevice reads it to decide whether to send any POW:GAIN commands.
        /// </summary>
        bool preamp;
        public EXA_Spectrum_Analyzer()
            : base()
        {
            TerminationCharacterEnabled = false;
            version = "1.3";
            name = "Agilent N90xx Spectrum Analyzer";
            // In each parameter, Value is the default and Min/Max give the limits. The Auto
            // entries match the Auto branches in StartMeasurement. PreInit1 may later narrow the
            // FrequencyRange default, remove the Preamplifier entry and overwrite Model.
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
                                            <Val>TCPIP0::169.254.237.236::inst0::INSTR</Val>
                                          </Values>
                                          <Value>7</Value>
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
                                        <Vbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>50MHz</Max>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>Auto</Val>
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
                                        <SweepTime unit='s' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>6000s</Max>
                                          <Values customval='true'>
                                            <Val>0.1s</Val>
                                            <Val>0.05s</Val>
                                            <Val>0.001s</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>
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
                                                <Val>N9040A</Val>
                                           </Values>
                                           <Value>N9010A</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>10Hz</Min>
                                          <Max>26.5GHz</Max>
                                          <Value>10Hz - 26.5GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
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

        /// <summary>
        /// Runs before InitDevice and adjusts the description to fit the connected instrument. Each
        /// option string from *OPT? is checked against the frequency-range codes and the
        /// preamplifier codes. For example, a reply that parses to 526 and P26 sets the range to
        /// 10Hz–26.5GHz and sets preamp to true.
        /// </summary>
        protected override void PreInit1(Daltalix.Measurement.Settings.DeviceDescriptionWrapper descWrapper, Daltalix.Hardware.Communication.DeviceInfo devIDNInfo)
        {
                     List<string> options = HardwareWorker.ParseOPTString(this.QueryCommand("*OPT?"));

                     // Logs each option to the console as the loop checks it.
                     Console.WriteLine("Options:");
                     foreach (string item in options)
                     {
                         
                         // Only the upper limit depends on the option, and the lower limit stays
                         // 10Hz. If several range codes appear, the last one in the list wins. If
                         // none appears, the description keeps its 10Hz–26.5GHz default.
                         if (item == "503") { Utils.SetFrequencyRange(descWrapper, "10Hz", "3.6GHz"); }
                         else if (item == "507") { Utils.SetFrequencyRange(descWrapper, "10Hz", "7GHz"); }
                         else if (item == "508") { Utils.SetFrequencyRange(descWrapper, "10Hz", "8.4GHz"); }
                         else if (item == "513") { Utils.SetFrequencyRange(descWrapper, "10Hz", "13.6GHz"); }
                         else if (item == "526") { Utils.SetFrequencyRange(descWrapper, "10Hz", "26.5GHz"); }
                         else if (item == "532") { Utils.SetFrequencyRange(descWrapper, "10Hz", "32GHz"); }
                         else if (item == "544") { Utils.SetFrequencyRange(descWrapper, "10Hz", "44GHz"); }
                         else if (item == "550") { Utils.SetFrequencyRange(descWrapper, "10Hz", "50GHz"); }


                         //preamplifier option
                         if ((item == "P03") || (item == "P07") || (item == "P13") || (item == "P26") || (item == "P32") || (item == "P44")) { preamp = true; }

                         Console.WriteLine(item);
                     }
                     // Removing the parameter is safe because InitDevice only reads Preamplifier
                     // when preamp is true.
                     if (preamp == false) { descWrapper.RemoveParameter("Preamplifier"); }
                     // The model from the identification reply replaces the default, even if it is
                     // not one of the listed models.
                     descWrapper.GetParameter("Model").Value = devIDNInfo.Model;

        }
        
        /// <summary>
        /// The order matters here. The reset clears earlier settings before anything is applied,
        /// and continuous sweep is turned off so that a sweep runs only when StartMeasurement
        /// triggers it.
        /// </summary>
        public override void InitDevice(Daltalix.Measurement.Settings.DeviceDescriptionWrapper parameters)
        {
            this.EnableSRQ();

            // Returns the instrument to its default state and clears its status, so every later
            // setting starts from a known baseline.
            this.WriteSafe("*RST;*CLS");

            // This check runs after the reset, so a failed check still leaves the instrument
            // reset. StartMeasurement repeats the same check.
            if (parameters.GetParameter("SingleFrequency") == null) { throw new Exception("ONLY SINGLE FREQUENCY MEASUREMENTS ARE SUPPORTED BY THIS DRIVER"); }

            // The mode is switched only when the reply differs from SA, which avoids an extra mode
            // change. The SRQ timeout is raised to 15 while the switch runs and set back to 10
            // afterwards.
            String mode = this.QueryCommand("INST:SEL?");
            Console.WriteLine("MODE: " + mode);
            if (mode != "SA")
            {
                this.SetSRQTimeout(15);
                this.WriteSafe("INST:SEL \"SA\"");
                this.SetSRQTimeout(10);
            }

            // With continuous sweep off, the INIT sent in StartMeasurement starts exactly one
            // sweep.
            this.WriteSafe(":INIT:CONT OFF");

            string value;

            // The Preamplifier parameter only exists when preamp is true, so it is read only then.
            // A value of Low or Full is upper-cased into the band command, for example
            // "POW:GAIN:BAND FULL".
            if (preamp == true)
            {
                value = Utils.ReadParameterValue(parameters, "Preamplifier");
                if (value == "No") { this.WriteSafe("POW:GAIN OFF"); }
                else
                {
                    this.WriteSafe("POW:GAIN ON");
                    this.WriteSafe("POW:GAIN:BAND " + value.ToUpper());
                }
            }

            // The detector name is sent exactly as stored, for example "SENSE:DETECTOR:FUNC
            // Average".
            value = Utils.ReadParameterValue(parameters, "Detector");
            this.WriteSafe("SENSE:DETECTOR:FUNC " + value);

            // The coupling value is sent as stored, for example "INPut:COUPling DC".
            value = Utils.ReadParameterValue(parameters, "Coupling");
            this.WriteSafe("INPut:COUPling " + value);

        }

        /// <summary>
        /// The body is empty, so an interrupt request sends nothing to the instrument.
        /// </summary>
        public override void Interrupt()
        {
        }

        /// <summary>
        /// If parameters is null, the method returns without measuring and without sending an
        /// event. Each setting is read at index 0. A value of "!N/A!" skips that setting, so the
        /// instrument keeps its reset or previous value.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters == null) return;
            if (parameters.GetParameter("SingleFrequency") == null) { throw new Exception("ONLY SINGLE FREQUENCY MEASUREMENTS ARE SUPPORTED BY THIS DRIVER"); }  
            // The Start value is used as the center frequency, and the span below is set around
            // it.
            string start = Utils.ReadParameterValue(parameters, "Start", 0);
            this.WriteSafe("SENSE:FREQUENCY:CENTER " + start);

            // Auto turns on automatic attenuation. Any other value except "!N/A!" is sent as a
            // fixed attenuation.
            string value = Utils.ReadParameterValue(parameters, "InputAttenuator",0);
            if (value == "Auto")
            {
                this.WriteSafe("POW:ATT:AUTO ON");
            }
            else if ("!N/A!" != value)
            {
                this.WriteSafe("POW:ATT " + value);
            }



            value = Utils.ReadParameterValue(parameters, "ReferenceLevel",0);
            if ("!N/A!" != value)
            {            
                // Only the reference level goes through TrimUnit before it is sent. All other
                // values are sent as their text was read.
                this.WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + Measurement.Settings.Utility.TrimUnit(value));
            }

            value = Utils.ReadParameterValue(parameters, "Span", 0);
            if ("!N/A!" != value)
            {
                this.WriteSafe("SENSE:FREQUENCY:SPAN " + value);
            }


            // Auto turns automatic resolution bandwidth on. A fixed value first turns auto off and
            // then sends the bandwidth, and these two steps stay in that order.
            value = Utils.ReadParameterValue(parameters, "Rbw", 0);
            if (value == "Auto")
            {
                this.WriteSafe("SENSE:BAND:RESOLUTION:AUTO ON");
            }
            else if ("!N/A!" != value)
            {
                this.WriteSafe("SENSE:BAND:RESOLUTION:AUTO OFF");
                this.WriteSafe("SENSE:BAND:RESOLUTION " + value);
            }

            // The video bandwidth follows the same rules as the resolution bandwidth.
            value = Utils.ReadParameterValue(parameters, "Vbw",0);
            if (value == "Auto")
            {
                this.WriteSafe("SENSE:BAND:VIDEO:AUTO ON");
            }
            else if ("!N/A!" != value)
            {
                this.WriteSafe("SENSE:BAND:VIDEO:AUTO OFF");
                this.WriteSafe("SENSE:BAND:VIDEO " + value);
            }

            // The sweep time is only sent when the sweep type reply contains SWE. For any other
            // sweep type, the SweepTime parameter is ignored.
            value = this.QueryCommand(":SWEep:TYPE?");
            if (value.Contains("SWE"))
            {
                value = Utils.ReadParameterValue(parameters, "SweepTime", 0);
                if (value == "Auto")
                {
                    this.WriteSafe("SENSE:SWEEP:TIME:AUTO ON;");
                }
                else if ("!N/A!" != value)
                {
                    this.WriteSafe("SENSE:SWEEP:TIME " + value);
                }
            }
            this.SetSRQTimeout(10);

            // Status is cleared before INIT. Because continuous sweep is off, INIT runs a single
            // sweep, and the marker commands that follow act on its trace.
            this.WriteSafe("*CLS");
            this.WriteSafe("INIT;");
            this.SetSRQTimeout(10);
            // The peak search moves marker 1 to the highest point of the trace. The Y? query then
            // returns that point's amplitude, which is read with a separate write and read.
            WriteSafe("CALC:MARK1:MAX");
            Write("CALC:MARK1:Y?");
            string result = ReadString();

            // The marker reply is converted to a number and then rounded by RoundNicely. This
            // value becomes the power of the data point.
            double min = Utility.StringToDouble(result);
            min = Daltalix.Measurement.Settings.Utility.RoundNicely(min);

            // wrapper refers to the same object as parameters, so the data point is added to the
            // caller's own description.
            DeviceDescriptionWrapper wrapper = parameters;
            // The frequency of the data point is the configured Start value, not the frequency of
            // the marker. It is read at index 0 with the extra false argument and converted to a
            // double.
            double _frequency = Utility.StringToDouble(Daltalix.Hardware.Common.Utils.ReadParameterValue(parameters, "Start", 0, false));

                double _power = min;
                // Exactly one point, made of the start frequency and the peak power, is added per
                // call.
                wrapper.AddDataPoint(_frequency, _power);

            // The wrapped element, which now holds the new point, is passed to the asynchronous
            // data-sending call.
            this.MeasurementDataSendAsync(new DriverEventArgs(wrapper.WrappedElement));
        }
    }
}
