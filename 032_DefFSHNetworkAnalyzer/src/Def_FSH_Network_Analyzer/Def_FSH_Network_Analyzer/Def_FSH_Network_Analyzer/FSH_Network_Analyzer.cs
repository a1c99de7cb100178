/*
 * Drives a network analyzer over a text command interface and turns one wide sweep into readings
 * at a list of requested frequencies. The constructor publishes an XML description of the settable
 * parameters, their allowed values and defaults. PreInit1 then checks the installed options and
 * narrows the frequency range from a model number taken from the serial number. InitDevice resets
 * the instrument and writes each setting, including single-sweep mode, which StartMeasurement
 * relies on. StartMeasurement runs one sweep across all list segments, reads the trace, maps it
 * onto evenly spaced frequencies and sends values interpolated at every requested frequency.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.FSH_Network_Analyzer
{
    [DriverAttribute]
    public class FSH_Network_Analyzer: DeviceDriver
    {
        public FSH_Network_Analyzer()
        {
            this.version = "1.2";
            this.name = "Rohde&Schwarz FSH Network Analyzer";
            // The description lists each parameter's choices, limits and default; entries marked
            // customval='true' also accept values outside the list. Model and FrequencyRange hold
            // placeholder defaults that PreInit1 overwrites once the connected instrument is
            // known.
            this.deviceDescription = @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='true'>
                                            <Val>172.16.10.10</Val>                                            
                                          </Values>
                                          <Value>172.16.10.10</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <Calibrate>
                                          <Values>
                                            <Val>Yes</Val>
                                            <Val>No</Val>
                                            <Val>Auto</Val>                                            
                                          </Values>
                                          <Value>Auto</Value>
                                        </Calibrate>                                     
                                        <TGAttenuation type='System.Double' unit='dB'>
                                          <Min>0dB</Min>
                                          <Max>40dB</Max>
                                          <Values customval='true'>
                                            <Val>0dB</Val>
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
                                            <Val>30dB</Val>                                            
                                          </Values>
                                          <Value>10dB</Value>
                                        </TGAttenuation>
                                        <FrequencyMode editable='false'>
                                          <Values>
                                            <Val>List</Val>
                                          </Values>
                                          <Value>List</Value>
                                        </FrequencyMode>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>10Hz</Min>
                                          <Max>3MHz</Max>
                                          <Values customval='true'>                                            
                                            <Val>3MHz</Val>
                                            <Val>1MHz</Val>
                                            <Val>300kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>30kHz</Val>
                                            <Val>10kHz</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>                                                                                
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>100ms</Min>
                                          <Max>1000s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>                                            
                                            <Val>Auto</Val>                                            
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
                                           </Values>
                                           <Value>FSH8</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>100kHz</Min>
                                          <Max>8GHz</Max>
                                          <Value>100kHz - 8GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>NetworkAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>TCPIP</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>MK100429 FSH8</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";          
        }

        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // The option reply from *OPT? is split into individual option strings, and the scan
            // below looks at every one of them.
            List<string> listOPT = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
            bool bNAOptFound = false;
            foreach (string opt in listOPT)
            {
                // Any option beginning with "K4" is enough; if none does, initialisation stops
                // with an error before any model-specific settings are touched.
                if (opt.StartsWith("K4"))
                {
                    bNAOptFound = true;
                }
            }
            if (!bNAOptFound)
            {
                throw new DeviceErrorException("Device doesn't contain Network Analyzer option.");
            }

            // The number after the '/' in the serial selects the range. For example, "123456/024"
            // parses to 24, giving 100kHz to 3.6GHz.
            int iSNo = GetModelNo(devIDNInfo.SerialNo);

            // Numbers not listed here, including the 0 returned for an unparsable serial, leave
            // the range from the description unchanged.
            switch (iSNo)
            {
                case 4:
                case 14:
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "3.6GHz");
                    break;
                case 8:
                case 18:
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "8GHz");
                    break;
                case 24:
                    Utils.SetFrequencyRange(descWrapper, "100kHz", "3.6GHz");
                    break;
                case 28:
                    Utils.SetFrequencyRange(descWrapper, "100kHz", "8GHz");
                    break;
            }
           
            // The model reported by the identification query replaces the default FSH8, so the
            // description matches the connected unit.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;           
        }

        /// <summary>
        /// Returns the integer after the first '/' in the serial string, parsed with invariant
        /// culture. With no '/' or a non-integer second part, it returns 0.
        /// </summary>
        private static int GetModelNo(string serialNumberString)
        {
            string[] splitted = serialNumberString.Split(new Char[] { '/' });
            if (splitted.Length > 1)
            {
                int iVal = 0;
                if (Int32.TryParse(splitted[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out iVal))
                {
                    return iVal;
                }
            }
            return 0;
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // SRQ is enabled before any command is sent, so every WriteSafe call below runs with
            // it in place.
            EnableSRQ();            

            // The standard *RST and *CLS commands reset the instrument and clear its status, so
            // every setting below starts from known defaults.
            WriteSafe("*RST;*CLS;");

            // Settings are written only when a frequency list is configured. Without it the device
            // is just reset, and StartMeasurement does nothing either.
            if (parameters.GetParameter("ListFrequency") != null)
            {
                WriteSafe("INSTRUMENT NAN");
                // Continuous sweeping is switched off, so that the INIT sent in StartMeasurement
                // triggers exactly one sweep.
                WriteSafe("INIT:CONT OFF");
                WriteSafe("DISP:TRAC:MEM OFF");


                String value = Utils.ReadParameterValue(parameters, "Detector");
                // "Auto" lets the instrument pick the detector. Any other value except the "!N/A!"
                // marker is sent as the detector name, for example "SENSE:DETECTOR RMS".
                if (value == "Auto")
                {
                    WriteSafe("SENSE:DETECTOR:AUTO ON");
                }
                else
                    if (value != "!N/A!")
                    {
                        WriteSafe("SENSE:DETECTOR " + value);
                    }
                value = Utils.ReadParameterValue(parameters, "Preamplifier");
                // The value is compared with the .NET strings "True" and "False". "Auto" or
                // anything else sends no command and leaves the reset default in place.
                if (value == Boolean.TrueString)
                {
                    WriteSafe("INP:GAIN:STAT ON");
                }
                else
                    if (value == Boolean.FalseString)
                    {
                        WriteSafe("INP:GAIN:STAT OFF");
                    }

                value = Utils.ReadParameterValue(parameters, "S-Parameter");

                // The span is set to full here; StartMeasurement later sets the real start and
                // stop.
                WriteSafe("FREQ:SPAN:FULL");
             
                value = Utils.ReadParameterValue(parameters, "InputAttenuator", 0, true, 1);
                // "Auto" hands attenuation control to the instrument; any other value is appended
                // to the command as returned.
                if (value == "Auto")
                {
                    WriteSafe("INPUT:ATTENUATION:AUTO ON");
                }
                else
                {
                    WriteSafe("INPUT:ATTENUATION " + value);
                }

                // Reference level and tracking generator attenuation have no Auto case, so their
                // values are always sent as given.
                value = Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, false, 1);
                WriteSafe("DISP:MAGN:REF " + value);

                value = Utils.ReadParameterValue(parameters, "TGAttenuation", 0, false, 1);
                WriteSafe("SOUR:TG:ATT " + value);

                value = Utils.ReadParameterValue(parameters, "Rbw", 0, true, 1);                
                WriteSafe("SENSE:BAND:RESOLUTION " + value);

                value = Utils.ReadParameterValue(parameters, "SweepTime", 0, true, 1);
                // The trailing semicolon on the Auto command is sent as written. A fixed time such
                // as "1s" is appended directly after the command.
                if (value == "Auto")
                {
                    WriteSafe("SENSE:SWEEP:TIME:AUTO ON;");
                }
                else
                {
                    WriteSafe("SENSE:SWEEP:TIME " + value);
                }

            }

        }
        

        public override void Interrupt()
        {
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // A null wrapper means there is nothing to measure into, so the method returns without
            // touching the device.
            if (parameters == null)
            {
                return;
            }

            if (parameters.GetParameter("ListFrequency") != null)
            {
                // The three lists are read per index as one segment each, so they must have equal
                // lengths. Their basic-unit values are sent with a "MHz" suffix below, which makes
                // MHz the unit here.
                List<double> startValues = parameters.GetParameter("Start").ValuesInBasicUnit;
                List<double> stopValues = parameters.GetParameter("Stop").ValuesInBasicUnit;
                List<double> stepValues = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

                // One sweep covers every segment, from the first segment's start to the last
                // segment's stop.
                double wideStart = startValues[0];
                double wideStop = stopValues[stopValues.Count-1];


                WriteSafe("SENSE:FREQUENCY:STAR " + Utility.DoubleToString(wideStart) + "MHz");
                WriteSafe("SENSE:FREQUENCY:STOP " + Utility.DoubleToString(wideStop) + "MHz");

                // The instrument reports frequencies in Hz, so dividing by 1e6 brings them back to
                // MHz. The tolerance of 0.000001 MHz allows a 1 Hz difference, for example 1000
                // MHz accepted as 1000.0000005 MHz.
                double actualStart = Utility.StringToDouble(QueryCommand("SENSE:FREQUENCY:STAR?")) / 1e6;
                double actualStop = Utility.StringToDouble(QueryCommand("SENSE:FREQUENCY:STOP?")) / 1e6;               

                // If the instrument adjusted either edge, the trace would not span the range the
                // frequency grid assumes, so the measurement is refused.
                if (Math.Abs(wideStart - actualStart) > 0.000001 || Math.Abs(wideStop - actualStop) > 0.000001)
                {
                    throw new DeviceErrorException("Current settings are not compatible with set frequency range.");
                }

                string sweepTimeStr = QueryCommand("SWE:TIME?").Trim();

                // The timeout is 10 plus the whole seconds of the reported sweep time; the cast
                // truncates, so "2.5" gives 12. It is raised only for the sweep and set back to 10
                // afterwards.
                SetSRQTimeout(10 + (int) Utility.StringToDouble(sweepTimeStr));
                
                // Clearing the status before INIT keeps earlier events out of the status that the
                // triggered single sweep produces.
                WriteSafe("*CLS");
                WriteSafe("INIT;");

                SetSRQTimeout(10);

                // Plain Write is used because the reply is read straight back by ReadString.
                Write("TRAC:DATA?");

                string str = ReadString();

                char[] trimChars = new char[1];

                trimChars[0]='"';
          
                // TrimEnd with an empty array strips trailing whitespace. The surrounding double
                // quotes are then removed and the trace is split into comma-separated values.
                string[] dataLimited = str.TrimEnd(new char[]{}).Trim(trimChars).Split(new char[]{','});

                
                // Any count other than 631 aborts here, before any point is paired with a
                // frequency.
                if (dataLimited.Length != 631)
                {
                    throw new DeviceErrorException("Device returned invalid data count: " + dataLimited.Length);
                }

                // The points are spread evenly across the sweep. For example, 1 to 8 MHz over 631
                // points gives a step of 7/630, about 0.0111 MHz.
                double stepDev = ((double)(wideStop - wideStart)) / (dataLimited.Length - 1);
                double freq = wideStart;

                List<double> listFreq = new List<double>();
                List<double> listAmp = new List<double>();

                foreach (string value in dataLimited)
                {
                    double ampVal = Utility.StringToDouble(value);

                    listFreq.Add(freq);
                    listAmp.Add(ampVal);

                    freq += stepDev;
                }

                // Repeated addition of stepDev drifts from the exact stop by rounding error.
                // Pinning the last point to wideStop keeps the interpolation table covering the
                // full range up to its end.
                listFreq[listFreq.Count - 1] = wideStop;

                DataInterpolationLinear linearInterPolation = new  DataInterpolationLinear(listFreq, listAmp);

                // The result is the same wrapper that was passed in, so data points are added to
                // the caller's parameters object.
                DeviceDescriptionWrapper result = parameters;                

                for (int i = 0; i < startValues.Count; i++)
                {
                    double dStart = startValues[i];
                    double dStop = stopValues[i];
                    double dStep = stepValues[i];

                    double freqVal = dStart;
                    // Later segments begin one step past their start, so a segment that starts
                    // where the previous one stopped does not repeat that frequency.
                    if (i > 0)
                    {
                        freqVal = freqVal + dStep;
                    }

                    while (freqVal <= dStop)
                    {
                        double freqFound = freqVal;
                        double ampDetected = Utility.RoundNicely(linearInterPolation.GetValueForFrequency(freqVal));

                        result.AddDataPoint(freqFound, ampDetected);

                        // The exact equality can match because the stepping below is done in
                        // decimal; reaching the stop ends the segment without another addition.
                        if (freqVal == dStop)
                        {
                            break;
                        }
                        // Decimal addition avoids binary rounding drift. For example, 0.1 added
                        // ten times to 1.0 lands exactly on 2.0, so the final point is still
                        // produced.
                        freqVal = (double)((decimal)freqVal + (decimal)dStep);
                    }
                }

                // The filled wrapper is sent once, after all segments are processed.
                MeasurementDataSendAsync(new DriverEventArgs(result.WrappedElement));                
            }
            
        }

       
    }
}
