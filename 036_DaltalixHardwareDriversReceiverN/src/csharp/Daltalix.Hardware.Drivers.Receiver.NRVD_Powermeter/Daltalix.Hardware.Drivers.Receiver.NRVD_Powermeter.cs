/*
 * Drives a power meter over GPIB as a receiver and hands back one level reading per measurement.
 * The constructor builds an XML device description with the allowed and default parameter values.
 * PreInit1 asks the instrument which sensor is attached and overwrites the sensor-dependent facts
 * in that description. InitDevice resets the instrument and applies the display digits and input
 * channel. StartMeasurement takes a single reading in dBm, adds it as a data point to the
 * description wrapper and sends the wrapped element on in an event, so the wrapper is the state
 * that every stage reads from or writes to.
 */
using System;
using System.Text;
using System.Threading;
using Daltalix.Hardware.Communication;
using System.Text.RegularExpressions;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Common;
using Settings = Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.NRVD_Powermeter
{
    /// <summary>
    /// Parameters are looked up by the element names declared in the constructor's description
    /// (Digits, Channel, Sensor, PowerRange, Model), so renaming one there breaks the matching
    /// lookup below.
    /// </summary>
    [Driver] 
    public class NRVD_Powermeter : DeviceDriver
    {
        /// <summary>
        /// Time in milliseconds the power meter needs, when it gets measurement triggered by NWA.
        /// This depends on the chosen range and NWA bandwidth.
        /// For IEC values up to 30dB, 10ms seems to be enough.
        /// </summary>
        private int sweeptimefromnwa = 10;

      /// <summary>
        /// Initializes a new instance of the <see cref="NRVD_Powermeter"/> class.
        /// </summary>
        public NRVD_Powermeter()
        {
            version = "1.0";
            name = "R&S NRVD Powermeter";
            // Each parameter lists its choices as Val entries and its default in Value. The
            // Sensor, PowerRange, Model and FrequencyRange defaults are replaced in PreInit1 once
            // the attached sensor is known. The Sensor list contains unknown, so the fallback name
            // written for an unrecognised sensor is still one of its listed values.
            deviceDescription =
                @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Min>1</Min>
                                          <Max>30</Max>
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
                                          <Value>20</Value>
                                        </IEC>
                                        <CustomCommand>
                                          <Value></Value>
                                        </CustomCommand>
                                        <FrequencyMode editable='false'>
                                          <Values>
                                            <Val>Single</Val>
                                          </Values>
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <Digits>
                                          <Values>
                                            <Val>3</Val>
                                            <Val>4</Val>
                                            <Val>5</Val>
                                          </Values>
                                          <Value>4</Value>
                                        </Digits>
                                        <Channel>
                                          <Values>
                                            <Val>A</Val>
                                            <Val>B</Val>
                                          </Values>
                                          <Value>A</Value>
                                        </Channel>

                                    </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                            <Val>NRVD</Val>
                                          </Values>
                                          <Value>NRVD</Value>
                                        </Model>
                                        <Sensor editable='false'>
                                          <Values>
                                            <Val>NRV-Z51</Val>
                                            <Val>NRV-Z1</Val>
                                            <Val>NRV-Z2</Val>
                                            <Val>URV5-Z4</Val>
                                            <Val>URV5-Z7</Val>
                                            <Val>unknown</Val>
                                          </Values>
                                          <Value>NRV-Z2</Value>
                                        </Sensor>
                                        <FrequencyRange editable='false'>
                                          <Min>10MHz</Min>
                                          <Max>18GHz</Max>
                                          <Value>10MHz - 50GHz</Value>
                                        </FrequencyRange>
                                        <PowerRange editable='false'>
                                          <Min>-67dBm</Min>
                                          <Max>13dBm</Max>
                                          <Value>-67dBm - 13dBm</Value>
                                        </PowerRange>
                                        <Type editable='false'>
                                          <Value>Receiver</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                           <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                           <Value>WM090408, NRVD</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";

        }

        /// <summary>
        /// Fills in sensor-dependent facts before initialisation. It reads the sensor identifier,
        /// looks up its frequency and power range in the switch, and writes the sensor, the power
        /// range and the model reported in the identification info into the description.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            string sensor = QueryCommand("INP:SENS:INFO?").Trim();
            // A reply shaped like the sample matches up to the slash. For 0,"1:ABC 01 / F" the
            // match is 0,"1:ABC 01 /. Substring(5) drops the five characters 0,"1: to leave ABC 01
            // /, trimming slashes and spaces gives ABC 01, and the first space-separated word,
            // ABC, becomes the sensor name.
            Regex regex = new Regex(@"\d,""\d:.+\s/", RegexOptions.IgnoreCase); //Output like 0,"1:NRV-Z2 01 / F"
            // When the reply does not match, the whole trimmed reply stays in sensor and only
            // reaches a named case if it equals that name exactly.
            if (regex.IsMatch(sensor))
            {
                MatchCollection matches = regex.Matches(sensor);
                if (matches.Count > 0)
                    sensor = matches[0].Value.Substring(5).TrimEnd(new char[] { '/', ' ' }).Split(' ')[0];
            }
          
            string powerrange = "";
            // Cases compare the whole extracted name, case-sensitively. Anything else, including
            // an empty reply, takes the default branch, which sets the widest frequency range, 1Hz
            // to 50GHz, and marks both sensor and power range as unknown.
            switch (sensor)
            {
                case "NRV-Z51":
                    Utils.SetFrequencyRange(descWrapper, "1Hz", "18GHz");
                    powerrange = "-30dBm ... +20dBm";
                    break;
                case "NRV-Z2":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "18GHz");
                    powerrange = "-40dBm ... +27dBm";
                    break;
                case "NRV-Z1":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "18GHz");
                    powerrange = "-67dBm ... +13dBm";
                    break;
                case "URV5-Z4":
                    Utils.SetFrequencyRange(descWrapper, "100kHz", "3GHz");
                    powerrange = "-40dBm ... +53dBm";
                    break;
                case "URV5-Z7":
                    Utils.SetFrequencyRange(descWrapper, "20kHz", "1GHz");
                    powerrange = "-40dBm ... +36dBm";
                    break;
                default:
                    Utils.SetFrequencyRange(descWrapper, "1Hz", "50GHz");
                    sensor = "unknown";
                    powerrange = "unknown";
                    break;
            }
 
            // These writes replace the constructor's defaults; the model comes from the
            // identification reply rather than from the fixed list in the description.
            descWrapper.GetParameter("Sensor").Value = sensor;
            descWrapper.GetParameter("PowerRange").Value = powerrange;
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Initializes the device.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <remarks>
        /// Documentation for abstract method DeviceDriver.InitDevice
        /// </remarks>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            // Resets the instrument, clears its status and zeroes the event and service request
            // enable masks, then presets the status system, so settings left from earlier use do
            // not carry into the setup below.
            Write("*RST;*CLS;*ESE 0;SRE 0;STAT:PRESET");

            // Gives the instrument half a second after the reset before the digit and channel
            // commands are sent.
            Thread.Sleep(500);

            string displaydigits = Utils.ReadParameterValue(parameters, "Digits");
            // Digits is one of 3, 4 or 5 in the description (default 4), and the value is appended
            // as the display resolution.
            WriteSafe("DISP:ANN:AMPL:NRES " + displaydigits);

            string channel = Utils.ReadParameterValue(parameters, "Channel");
            // The channel letter is sent in double quotes, so the default A produces the command
            // INP:SEL "A".
            WriteSafe("INP:SEL \"" + channel + "\"");
        }

        /// <summary>
        /// Has an empty body, so an interrupt request sends no command to the instrument.
        /// </summary>
        public override void Interrupt()
        {
        }


        /// <summary>
        /// Starts the measurement with the given parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <remarks>
        /// Documentation for abstract method DeviceDriver.StartMeasurement
        /// </remarks>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            string channel = Utils.ReadParameterValue(parameters, "Channel");
            string displaydigits = Utils.ReadParameterValue(parameters, "Digits");

            bool usesbchannel = channel.Equals("B");
            // The reset in InitDevice leaves unit and filter unset, so they are sent at the start
            // of every measurement and the reading comes back in dBm with automatic filtering.
            Write("POW:UNIT DBM");
            Write("CALC:FILT:AUTO ON");

            // The timeout is raised only around INIT and lowered to 10 before FETCH?, so the
            // longer limit applies to starting the reading and the fetch that follows uses the
            // shorter one.
            SetSRQTimeout(50); //First measurment can take longer
            Write("INIT");
            SetSRQTimeout(10);
            Write("FETCH?");
            // The FETCH? reply is parsed to a double and then rounded with RoundNicely before it
            // is stored; the level is in dBm because of the unit command above.
            double result = Settings.Utility.StringToDouble(ReadString());
            result = Settings.Utility.RoundNicely(result);
            DeviceDescriptionWrapper param = parameters;
            // Pairs the value read for the Start parameter with the measured level, so each call
            // adds exactly one data point to the description.
            param.AddDataPoint(Settings.Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false, 1.0)),
                result);
            // The wrapped element, now carrying the new point, is passed to
            // MeasurementDataSendAsync inside a DriverEventArgs.
            MeasurementDataSendAsync(new DriverEventArgs(param.WrappedElement));
        }
  }    
}   
