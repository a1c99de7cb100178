/*
 * Drives a spectrum analyzer over a remote command interface as a plug-in driver, measuring one
 * signal level at one tuned frequency. The constructor only fills base-class fields: version, name
 * and an XML device description of the user parameters and device info. PreInit1 checks the
 * instrument's installed options and narrows the description's frequency range to the connected
 * model. InitDevice resets the instrument and applies mode, preamplifier and detector once.
 * StartMeasurement then applies the tuning settings, runs one sweep, reads the peak marker level
 * and sends it as a data point. Both of these last two act only when the parameter set contains
 * SingleFrequency.
 */
using System;
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.FSH_Analyzer_Series
{
    [Driver]
    public class FSH_Analyzer_Series : DeviceDriver
    {
        /// <summary>
        /// Only assigns base-class fields and sends nothing to the instrument, so it is safe to
        /// construct before any connection exists.
        /// </summary>
        public FSH_Analyzer_Series()
        {
            version = "1.3";
            name = "Rohde&Schwarz FSH Series";
            // The description is parsed as XML, so the ampersand in the manufacturer value must
            // stay escaped as &amp;. In each parameter, Value is the default, Values lists the
            // offered choices and Min/Max give bounds. "Auto" for InputAttenuator and SweepTime is
            // matched as literal text in StartMeasurement, so renaming it here breaks that check.
            // The FrequencyRange is the widest model's range, and PreInit1 narrows it after
            // connecting.
            deviceDescription = @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='true'>
                                            <Val>192.168.10.55</Val>                                            
                                          </Values>
                                          <Value>192.168.10.55</Value>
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
                                          <Min>100Hz</Min>
                                          <Max>3MHz</Max>
                                          <Values customval='true'>                                            
                                            <Val>1MHz</Val>
                                            <Val>300kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>30kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>300Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>100Hz</Value>
                                        </Rbw>
                                        <Vbw unit='MHz' type='System.Double'>
                                          <Min>10Hz</Min>
                                          <Max>3MHz</Max>
                                          <Values customval='true'>
                                            <Val>3MHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>300Hz</Value>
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
                                          <Value>1kHz</Value>
                                        </Span>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>0.2ms</Min>
                                          <Max>1000s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>
                                            <Val>50ms</Val>
                                            <Val>10ms</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-80dBm</Min>
                                          <Max>30dBm</Max>
                                          <Values customval='true'>
                                            <Val>20dBm</Val> 
                                            <Val>10dBm</Val> 
                                            <Val>0dBm</Val> 
                                            <Val>-10dBm</Val> 
                                            <Val>-20dBm</Val>
                                            <Val>-30dBm</Val>
                                            <Val>-40dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </ReferenceLevel>
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>0dB</Min>
                                          <Max>40dB</Max>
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
                                            <Val>Apeak</Val>
                                            <Val>Negative</Val>
                                            <Val>Positive</Val>
                                            <Val>Sample</Val>
                                            <Val>RMS</Val>
                                            <Val>Auto</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </Detector>
                                      </Parameters>
                                     <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>FSH4</Val>
                                                <Val>FSH8</Val>                                                
                                                <Val>FSH13</Val>                                                
                                                <Val>FSH20</Val>                                                
                                           </Values>
                                           <Value>FSH20</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>20GHz</Max>
                                          <Value>9kHz - 20GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>TCPIP</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>-</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }


        /// <summary>
        /// Runs before InitDevice, against the identity already read from the instrument. Fails the
        /// connection if the remote-control option is missing, then adjusts the description to the
        /// actual model.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Sends the standard *OPT? query and splits the reply into one string per installed
            // option.
            List<string> options = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
            bool rcPresent = false;
            foreach (string str in options)
            {
                // A substring match, so any option entry that contains K40 counts, even one with a
                // prefix or suffix.
                if (str.Contains("K40"))
                {
                    rcPresent = true;
                }
                // Every option is echoed to the console, including the ones after the match,
                // because the loop does not break.
                Console.Out.WriteLine("options: " + str);
            }
            if (!rcPresent)
            {
                    // Throwing here stops initialization before the frequency range or model is
                    // written into the description.
                    throw new DeviceErrorException("Remote Control Option K40 not Installed!");
            }
            
            // A model not listed in the switch leaves the description's range and default
            // unchanged, but the Model value is still overwritten below.
            switch (devIDNInfo.Model)
            {
                case "FSH4":
                // Lower bound is the same for every case; only the upper frequency limit differs
                // per model.
                Utils.SetFrequencyRange(descWrapper, "9kHz", "3.6GHz");
                break;
            case  "FSH8":
                Utils.SetFrequencyRange(descWrapper, "9kHz", "8GHz");
                break;
            case  "FSH13":
                Utils.SetFrequencyRange(descWrapper, "9kHz", "13.6GHz");
                break;
            case  "FSH20":
                Utils.SetFrequencyRange(descWrapper, "9kHz", "20GHz");
                break;
            }
            // Replaces the description's default Model with the one reported by the instrument, so
            // the stored description reflects the connected device.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Gets the model number from the serial number
        /// </summary>
        /// <param name="serialNumberString">The serial number string
        /// </param>
        /// <returns>
        /// The model number
        /// </returns>
        private static int GetModelNo(string serialNumberString)
        {

            // Splits on '/' and parses the second part; for example "123456/004" gives "004",
            // which parses to 4.
            string[] serialNumberArray = serialNumberString.Split('/');
            // With no '/' there is no second part, so 0 is returned rather than indexing past the
            // array.
            if (serialNumberArray.Length < 2)
            {
                return 0;
            }
            int modelNumber = 0;
            // Invariant-culture integer parsing; text such as "04a" fails and the method falls
            // through to return 0.
            if (int.TryParse(serialNumberArray[1], System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out modelNumber))
            {
                return modelNumber;
            }
            return 0;
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            //====================================================
            //turn on Service Request
            //====================================================

            EnableSRQ(); //causes devices to set SRQ signal when sweep not busy
            // Standard common commands: *RST puts the instrument in its default state and *CLS
            // clears the status registers and error queue. The settings written afterwards are
            // therefore applied on top of defaults.
            WriteSafe("*RST;*CLS;");
            // Power readings, including the marker level read in StartMeasurement, come back in
            // dBm, matching the ReferenceLevel unit in the description.
            WriteSafe("UNIT:POW DBM"); //dBm
            
            // Without a SingleFrequency parameter, only the reset and unit commands above are
            // sent.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                WriteSafe("INSTRUMENT SANALYZER");   //spectrum analyzer mode
                // Single-sweep mode means each INIT in StartMeasurement performs one sweep and
                // stops, so the marker reads a finished trace.
                WriteSafe("INIT:CONT OFF");          //single sweep mode
                string value = Utils.ReadParameterValue(parameters, "Preamplifier");
                // "!N/A!" is the text this code treats as an absent parameter, and in that case no
                // preamplifier command is sent.
                if (value != "!N/A!")
                {
                    //Pre-Amplifier
                    if (value == true.ToString())
                    {
                        value = "On";
                    }
                    else
                    {
                        value = "Off";
                    }
                    WriteSafe("INP:GAIN:STAT " + value);
                }
            
                value = Utils.ReadParameterValue(parameters, "Detector");
                // "Auto" selects automatic detector choice; any other name from the description is
                // sent unchanged, so the listed names must be ones the instrument accepts.
                if (value == "Auto")
                {
                    WriteSafe("SENSE:DETECTOR:AUTO ON");
                }
                else if (value != "!N/A!")
                {

                    WriteSafe("SENSE:DETECTOR " + value);
                }
            }
        }

        /// <summary>
        /// Has an empty body, so an interrupt request sends nothing to the instrument and any sweep
        /// in progress runs to completion.
        /// </summary>
        public override void Interrupt()
        {
        }

        /// <summary>
        /// Performs one complete measurement per call: configure, check calibration state, sweep,
        /// read the peak, then publish one data point.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // A null parameter set returns without touching the instrument or sending any data.
            if (parameters == null)
            {
                return;
            }

            if (parameters.GetParameter("SingleFrequency") != null)
            {
                string value;

                //start sweep at fixed frequency

                // Center Frequency
                value = Utils.ReadParameterValue(parameters, "Start", 0, true, 1d);
                // The value read from "Start" is used as the center frequency and is written
                // straight into the command string.
                WriteSafe("SENSE:FREQUENCY:CENTER " + value);

                //----------------------------------------
                //Input Attenuator
                //----------------------------------------
                value = Utils.ReadParameterValue(parameters, "InputAttenuator", 0, true, 1d);
                // Only the literal "Auto" switches to automatic attenuation; any other text,
                // including a ParameterFile result, is sent as a fixed attenuation.
                if (value == "Auto")
                {
                    WriteSafe("INPUT:ATTENUATION:AUTO ON");
                }
                else
                {
                    WriteSafe("INPUT:ATTENUATION " + value);
                }
                        
                //-----------------------------------------
                //ReferenceLevel
                //-----------------------------------------
                value = Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, true, 1d);
                // Sets the reference level of the displayed trace's Y axis, which fixes the top of
                // the measurement range.
                WriteSafe(@":DISP:WIND:TRAC:Y:RLEV " + value);

                //-----------------------------------------
                //span
                //-----------------------------------------
                value = Utils.ReadParameterValue(parameters, "Span", 0, true, 1d);
                WriteSafe("SENSE:FREQUENCY:SPAN " + value);

                //-----------------------------------------
                //Rbw
                //-----------------------------------------
                value = Utils.ReadParameterValue(parameters, "Rbw", 0, true, 1d);
                WriteSafe("SENSE:BAND:RESOLUTION " + value);


                //-----------------------------------------
                //Vbw
                //-----------------------------------------
                value = Utils.ReadParameterValue(parameters, "Vbw", 0, true, 1d);
                WriteSafe("SENSE:BAND:VIDEO " + value);

                //-----------------------------------------
                //Sweep Time
                //-----------------------------------------
                value = Utils.ReadParameterValue(parameters, "SweepTime", 0, true, 1d);
                // As with the attenuator, only the literal "Auto" enables automatic sweep time,
                // and everything else is passed as a time value.
                if (value == "Auto")
                {
                    WriteSafe("SENSE:SWEEP:TIME:AUTO ON;");
                }
                else
                {
                    WriteSafe("SENSE:SWEEP:TIME " + value);
                }

                //---------------
                // Uncalibrated
                //---------------
                int status_ques_cond = Convert.ToUInt16(QueryCommand("STAT:QUES:COND?").Trim());
                // Per the existing note, bit 8 of the questionable-condition register marks an
                // uncalibrated setup, for example a sweep time too short for the chosen
                // bandwidths. The check throws before any sweep is started.
                if ((status_ques_cond & 0x100) > 0) //bit 8 
                {
                    throw new DeviceErrorException("UNCAL: e.g. sweeptime too low");
                }
                
                //-----------------------------------------

                string sweeptimestr = QueryCommand("SWE:TIME?").Trim();
                // The sweep time reported by the instrument is parsed and truncated, then 10 is
                // added. For example, a reply of 2.5 becomes 2, giving a timeout of 12, so a long
                // sweep has time to raise its service request.
                SetSRQTimeout(10 + (int)Utility.StringToDouble(sweeptimestr));
                // Clears the status just before triggering, so the service request that follows
                // belongs to this sweep.
                WriteSafe("*CLS");
                WriteSafe("INIT"); //will sweep once
                // The longer timeout covers only the INIT write; it is set back to 10 for the
                // short commands that follow.
                SetSRQTimeout(10);
                
                // Moves the marker to the highest point of the finished trace, so the reported
                // level is the peak within the span.
                WriteSafe("CALC:MARK:MAX");
                // Uses the plain Write followed by ReadString, so the raw reply text is parsed
                // here rather than inside a query helper.
                Write(@"CALC:MARK:Y?");

                value = (ReadString());
                double val = Utility.StringToDouble(value);
                // The parsed level is rounded with the shared helper before storing.
                val = Utility.RoundNicely(val);
                DeviceDescriptionWrapper newWrapper = (DeviceDescriptionWrapper)parameters;
                // The x value is "Start" read again, this time with the fourth argument false
                // rather than true. The point is therefore keyed by that frequency, paired with
                // the peak level.
                double parm1 = Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false, 1d));
                newWrapper.AddDataPoint(parm1, val);
                // Publishes the updated wrapped element, which now carries the new data point,
                // through the driver's asynchronous send.
                MeasurementDataSendAsync(new DriverEventArgs(newWrapper.WrappedElement));
            } //SingleFrequency
        } //StartMeasurement
    } //class
} //Namespace
