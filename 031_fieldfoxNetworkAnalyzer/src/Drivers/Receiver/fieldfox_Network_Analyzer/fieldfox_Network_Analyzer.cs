/*
 * Drives a FieldFox network analyzer over the instrument command channel to measure one
 * S-parameter and return it as points at the requested frequencies. PreInit1 resets the device,
 * requires the network analyzer option and narrows the frequency range by model. InitDevice then
 * puts the instrument in NA mode, stops continuous sweeping and sends the trace, level and sweep
 * settings; it also stores the overall start, stop and point count in fields. StartMeasurement
 * relies on those fields, so InitDevice must run first. It triggers one sweep, reads the trace as
 * a binary block of 32-bit floats, interpolates it onto each measurement range and sends the
 * result as an event.
 */
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using System;
using System.Collections.Generic;

namespace Daltalix.Hardware.Drivers.Receiver.FieldFox_Network_Analyzer
{
    /// <summary>
    /// Control driver for the Agilent FieldFox Network Analyzer family
    /// </summary>
    [DriverAttribute]
    public class FieldFox_Network_Analyzer : DeviceDriver
    {
        /// <summary>
        /// Set by PreInit1 when the option list reports the network analyzer option; if it stays
        /// false, initialization throws.
        /// </summary>
        private bool NAAvailable = false;
        /// <summary>
        /// startFreq and stopFreq hold the span of the whole sweep, from the first range's start to
        /// the last range's stop, as set by InitDevice.
        /// </summary>
        private double startFreq;
        private double stopFreq;
        /// <summary>
        /// Stored as a double so that (points - 1) in StartMeasurement is computed in floating
        /// point.
        /// </summary>
        private double points;

        public FieldFox_Network_Analyzer()
        {
            TerminationCharacterEnabled = false;

            version = "1.3";
            name = "Agilent FieldFox Network Analyzer";
            // The Values lists give selectable choices, and customval='true' appears on entries
            // that also take other values; Points has customval='false', so only the listed counts
            // apply. Each S-Parameter entry must be a three-character parameter, one space, then a
            // format, because InitDevice splits it by position.
            deviceDescription =   @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='true'>
                                            <Val>192.168.0.1</Val>                                            
                                          </Values>
                                          <Value>192.168.0.1</Value>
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
                                        <FrequencyMode>
                                          <Values>
                                            <Val>List</Val>
                                          </Values>
                                          <Value>List</Value>
                                        </FrequencyMode>
                                        <S-Parameter>
                                          <Values>
                                            <Val>S11 SWR</Val>
                                            <Val>S21 MLOG</Val>
                                            <Val>S22 SWR</Val>
                                            <Val>S12 MLOG</Val>
                                          </Values>
                                          <Value>S21 MLOG</Value>
                                        </S-Parameter>
                                        <PowerLevel type='System.Double' unit='dBm'>
                                          <Min>-45dBm</Min>
                                          <Max>3dBm</Max>
                                          <Values customval='true'>
                                            <Val>3dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                            <Val>-30dBm</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </PowerLevel>                                        
                                       <ReferenceLevel unit='dB' type ='System.Double'>
                                          <Values>
                                            <Val>0dB</Val>
                                            <Val>-10dB</Val>
                                            <Val>-20dB</Val>
                                            <Val>-30dB</Val>
                                            <Val>-40dB</Val>
                                          </Values>
                                          <Value>0dB</Value>
                                        </ReferenceLevel>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>10Hz</Min>
                                          <Max>5MHz</Max>
                                          <Values customval='true'>                                                                                        
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>                                            
                                          </Values>
                                          <Value>100Hz</Value>
                                        </Rbw>
                                        <SweepTime unit='s' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>1000s</Max>
                                          <Values customval='true'>                                            
                                            <Val>0.1s</Val>
                                            <Val>0.05s</Val>
                                            <Val>0.001s</Val>
                                          </Values>
                                          <Value>0.001s</Value>
                                        </SweepTime>
                                        <Points>                                        
                                          <Values customval='false'>
                                            <Val>101</Val>
                                            <Val>201</Val>
                                            <Val>401</Val>
                                            <Val>601</Val>
                                            <Val>801</Val>
                                            <Val>1001</Val>
                                            <Val>1601</Val>
                                            <Val>4001</Val>
                                            <Val>10001</Val>                                            
                                          </Values>
                                          <Value>201</Value>
                                        </Points>                                                                 
                                      </Parameters>
                                     <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Agilent Technologies</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>N9916A</Val>
                                                <Val>N9917A</Val>
                                           </Values>
                                           <Value>N9916A</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>5kHz</Min>
                                          <Max>26GHz</Max>
                                          <Value>5kHz - 26GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>NetworkAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>TCPIP</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>MK18062014 N9916A</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }

        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // EnableSRQ comes before the first command, and the reset clears any state left from
            // earlier use before the option query.
            EnableSRQ();
            
            WriteSafe("*RST");

            // Each item of the *OPT? reply is checked, and one match is enough to allow NA mode.
            foreach (string optItem in HardwareWorker.ParseOPTString(QueryCommand("*OPT?")))
            {
                if (optItem.Contains("210") || optItem.Contains("210"))
                {
                    NAAvailable = true;
                }
            }

            if (!NAAvailable)
            {
                throw new System.Exception("Network Analyzer mode not supported.");
            }

            // Models other than the two named keep the 5kHz to 26GHz range from the description.
            if (devIDNInfo.Model.Contains("N9916A"))
            {
                Utils.SetFrequencyRange(descWrapper, "30kHz", "14GHz");
            }
            else if (devIDNInfo.Model.Contains("N9917A"))
            {
                Utils.SetFrequencyRange(descWrapper, "30kHz", "18GHz");
            }
            // The connected model is written back so that the Model parameter shows the instrument
            // actually found.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {   
            WriteSafe("*CLS");

            // The mode switch is sent only when the instrument is not already in NA mode. The
            // timeout is raised to 30 while it switches and then set back to 10.
            if (QueryCommand("INST:SEL?") != "NA")
            {
                SetSRQTimeout(30);
                WriteSafe("INST:SEL \"NA\"");
                SetSRQTimeout(10);
            }

            // With continuous sweep off, the instrument sweeps only when StartMeasurement sends
            // :INIT:IMM, so the trace read afterwards belongs to that sweep.
            WriteSafe(":INIT:CONT OFF");

            string s_param = Utils.ReadParameterValue(parameters, "S-Parameter");
            // For "S21 MLOG", Substring(0, 3) gives "S21" and Substring(4, 5) gives "MLOG". A
            // value shorter than four characters makes Substring throw.
            string paramgroup = s_param.Substring(0, 3);
            string format = s_param.Substring(4, s_param.Length - 4);

            WriteSafe(":CALC:PAR:DEF " + paramgroup);
            WriteSafe(":CALC:PAR:SEL");
            WriteSafe(":CALC:FORM " + format);

            //best possible view for selected s_parameter
            switch (format)
            {
                case "MLOG":
                    WriteSafe(":DISP:WIND:TRAC1:Y:PDIV 20"); //this is for LC filter
                    WriteSafe(":DISP:WIND:TRAC1:Y:RPOS 8");  //this is for LC filter
                    break;
                case "SWR":
                    WriteSafe(":DISP:WIND:TRAC1:Y:PDIV 1");
                    WriteSafe(":DISP:WIND:TRAC1:Y:RPOS 0");
                    break;
            }

            string reflevel = Utils.ReadParameterValue(parameters, "ReferenceLevel");            
            WriteSafe(":DISP:WIND:TRAC1:Y:RLEV " + reflevel);


            // Start and Stop hold one entry per measurement range, in matching order.
            List<double> starts = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> stops = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> freqSteps = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;
            
            // StartMeasurement decodes the trace in 4-byte steps, so it depends on this 32-bit
            // binary format.
            WriteSafe(":FORM:DATA REAL,32");
            // Taking the first start and the last stop lets one sweep cover every range. This
            // assumes the ranges are in ascending order.
            startFreq = starts[0];
            stopFreq = stops[stops.Count - 1]; 

            string points = Utils.ReadParameterValue(parameters, "Points");
            // The local string points hides the field here, so this.points is needed to store the
            // count.
            this.points = Convert.ToInt32(points);

            string PowerLevel = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true, 1.0);
            // A setting is sent only when the value read is not the "!N/A!" marker.
            if ("!N/A!" != PowerLevel)
            {
                WriteSafe("SOUR:POW " + PowerLevel);
            }

            string bw = Utils.ReadParameterValue(parameters, "Rbw", 0, true, 1.0);
            if ("!N/A!" != bw)
            {
                WriteSafe("SENS:BWID " + bw);
            }

            string sweeptime = Utils.ReadParameterValue(parameters, "SweepTime", 0, true, 1.0);
            if ("!N/A!" != sweeptime) 
            { 
                // TrimUnit removes the unit text, so only the number follows the command.
                WriteSafe("SENSE:SWEEP:TIME " + Utility.TrimUnit(sweeptime)); 
            }

            // The stored values are multiplied by 1e6 for the command. For example, 1.5 becomes
            // 1500000.
            WriteSafe("SENSE:FREQUENCY:START " + Utility.DoubleToString(startFreq * 1e+6));
            WriteSafe("SENSE:FREQUENCY:STOP " + Utility.DoubleToString(stopFreq * 1e+6));
            WriteSafe("SENSE:SWEEP:POIN " + points);
        }

        /// <summary>
        /// Triggers one sweep, reads the whole trace, and resamples it onto each range's own step.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // With no command set, no sweep is made and no data event is sent.
            if (null == commands) return;

            List<double> starts = commands.GetParameter("Start").ValuesInBasicUnit;
            List<double> stops = commands.GetParameter("Stop").ValuesInBasicUnit;
            List<double> freqSteps = commands.GetParameter("FrequencyStep").ValuesInBasicUnit;

            // A longer timeout of 500 covers the sweep, which can take much longer than an
            // ordinary command; afterwards it goes back to 10.
            SetSRQTimeout(500);
            WriteSafe(":INIT:IMM");
            SetSRQTimeout(10);

            Write(":CALC:DATA:FDAT?");

            // The reply is an IEEE 488.2 definite-length block: a '#' byte, one digit giving how
            // many length digits follow, those digits, then the data. This first Read takes the
            // '#'.
            byte[] format = Read(1);

            // For 201 points of 4 bytes, the header is "#3804". The code reads 3 here, then 804,
            // then 804 data bytes.
            int lengthLength = Convert.ToInt32(bytesToString(Read(1)));
            int length = Convert.ToInt32(bytesToString(Read(lengthLength)));
            byte [] rawData = Read(length);

            Read(2); //ignoring terminator

            List<double> values_y = new List<double>();
            List<double> values_x = new List<double>();
            double freq = startFreq;
            // The x values are rebuilt from the sweep span. For a start of 1, a stop of 3 and 201
            // points, each step is 0.01.
            double freqStep = (stopFreq - startFreq) / (points-1);
            // Each 4-byte group is decoded with BitConverter.ToSingle in host byte order, giving
            // one y value per point.
            for(int i=0; i < length / 4; i++)
            {
                 values_y.Add(BitConverter.ToSingle(rawData, i*4));
                 values_x.Add(freq);
                 freq = freq + freqStep; 
             }
            // Adding the step again and again lets rounding error build up, so the last x is set
            // exactly to stopFreq so that interpolation reaches the span's end.
            values_x[values_x.Count - 1] = stopFreq;
            DataInterpolationLinear preCalcData = new DataInterpolationLinear(values_x, values_y);

            // Now creates wave in measurement frequency steps

            int preCalcIndex = 0;
            for (int measRangeIndex = 0; measRangeIndex < starts.Count; measRangeIndex++)
            {
                double start = starts[measRangeIndex];
                double stop = stops[measRangeIndex];
                double step = freqSteps[measRangeIndex];

                double currfreq = start;
                    
                // Ranges after the first begin one step past their start. When a range starts at
                // the previous stop, this keeps that frequency from being added twice.
                if (measRangeIndex > 0)
                {
                    currfreq = currfreq + step;
                }


                // Points run from the start up to the stop, inclusive, and each is interpolated
                // linearly from the sweep trace.
                while(currfreq <= stop){
                        double frequency = currfreq;
                        double result = preCalcData.GetValueForFrequency(currfreq);

                        commands.AddDataPoint(frequency, result);

                        ++preCalcIndex;

                        // Once currfreq is within 1e-6 of stop, that stop point has been added, so
                        // the loop ends instead of stepping past it.
                        if (Math.Abs(currfreq - stop) < 1e-6)
                        {
                            break;
                        }

                        currfreq = currfreq + step;
                           
                        // Rounding to 6 decimals removes drift from repeated addition. Without it,
                        // 0.1 + 0.2 would give 0.30000000000000004, and later points could miss
                        // the stop test.
                        currfreq = Utility.RoundNicely(currfreq, 6);
                    }           
                
            }

            // The filled command set is sent as the measurement result.
            MeasurementDataSendAsync(new DriverEventArgs(commands.WrappedElement));            
        }

        public override void Interrupt()
        {

        }

        /// <summary>
        /// Each byte is cast straight to a char. This is enough for the ASCII digits of the block
        /// header that StartMeasurement parses.
        /// </summary>
        private string bytesToString(byte[] bytes)
        {
            string str = "";

            foreach (byte b in bytes)
            {
                str += (char)b;
            }

            return str;
        }

    }

    //End of FieldFox_Network_Analyzer    
}
