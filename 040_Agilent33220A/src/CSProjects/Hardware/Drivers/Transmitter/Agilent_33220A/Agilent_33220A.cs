/*
 * Driver for a single-frequency signal generator used as a transmitter. The constructor publishes
 * the XML device description: selectable parameters, their defaults and the fixed device info.
 * PreInit1 adjusts that description to the model the instrument reports. InitDevice resets the
 * instrument into a known low-level sine state. StartMeasurement then sends frequency, level and
 * output state taken from the measurement parameters. These are overrides of DeviceDriver, which
 * supplies WriteSafe, QueryCommand, EnableSRQ and the devIDNInfo field they rely on.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Transmitter.Agilent_33220A
{
    [Driver]
    public class Agilent_33220A: DeviceDriver
    {
        /// <summary>
        /// Fills the base-class fields version, name and deviceDescription. No instrument I/O
        /// happens here, so constructing the driver needs no connected device.
        /// </summary>
        public Agilent_33220A()
            : base()
        {
            version = "1.1";
            name = "Agilent Technologies 33220A";
            // Each parameter lists its choices under Values and its default under Value.
            // customval='true' lets a value outside the list be entered, and editable='false'
            // fixes it. PowerLevel is bounded to -36..23 dBm with a -30 dBm default. Delay is
            // bounded to 0..100 s and defaults to taking its value from the parameter file.
            // FrequencyRange holds the widest model's range, which PreInit1 may later narrow.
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
                                            <Val>192.168.10.10</Val>
                                          </Values>
                                          <Value>29</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>                                        
                                        <FrequencyMode editable='false'>
                                            <Value>Single</Value>
                                        </FrequencyMode>
                                        <PowerLevel unit='dBm' type ='System.Double'>
                                          <Min>-36dBm</Min>
                                          <Max>23dBm</Max>
                                          <Values customval='true'>
                                            <Val>23dBm</Val>                                            
                                            <Val>20dBm</Val>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                            <Val>-30dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>-30dBm</Value>
                                        </PowerLevel>
                                        <Delay unit='s' type ='System.Double'>
                                          <Min>0</Min>
                                          <Max>100</Max>
                                          <Values customval ='true'>
                                            <Val>0</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>ParameterFile</Value>
                                        </Delay>
                                      </Parameters>
                                      <DeviceInfo>                                       
                                        <Manufacturer editable='false'>
                                          <Value>AGILENT TECHNOLOGIES</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>
                                                <Val>33120A</Val>
                                                <Val>33220A</Val>
                                            </Values>
                                            <Value>33220A</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>1Hz</Min>
                                          <Max>20MHz</Max>
                                          <Value>1 Hz - 20 MHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='true'>
                                          <Values>
                                            <Val>GPIB</Val>
                                            <Val>TCPIP</Val>                                          
                                          </Values>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>Checked AB131211</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }
          /// <summary>
          /// Uses the model string from the identification reply to set the frequency range for
          /// each known model, e.g. 1 Hz to 15 MHz for "33120A". Any other model string leaves the
          /// range from the XML description unchanged.
          /// </summary>
          protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
             {
                    switch (devIDNInfo.Model)
                        {
                            case "33120A":
                         Utils.SetFrequencyRange(descWrapper, "1Hz", "15MHz");
                         break;
                     case "33220A":
                       Utils.SetFrequencyRange(descWrapper, "1Hz", "20MHz");
                     break;
                      }
                    // Runs after the switch for every model, so the Model parameter always ends up
                    // holding the reported string, even one that is not in its Values list.
                    descWrapper.GetParameter(@"Model").Value =devIDNInfo.Model ;
             }
      /// <summary>
      /// The parameters argument is not read; the same fixed sequence is sent every time.
      /// </summary>
      public override void InitDevice(DeviceDescriptionWrapper parameters)
       {
            // *RST returns the instrument to its default state and *CLS clears its status
            // registers, so earlier errors or events do not carry over.
            WriteSafe("*RST;*CLS");
            // The *OPC? query does not return until the reset has finished, which keeps the
            // following commands from reaching a device that is still resetting.
            QueryCommand("*OPC?");
            EnableSRQ();
            // The amplitude is set to its minimum before the unit changes, so the output starts at
            // the lowest possible level.
            WriteSafe("SOURCE:VOLTAGE MIN");
            // From here on, numbers sent with SOURCE:VOLTAGE are read as dBm, matching the dBm
            // unit of the PowerLevel parameter.
            WriteSafe("SOURCE:VOLTAGE:UNIT DBM");
            WriteSafe("SYSTEM:BEEPER");
            WriteSafe("FUNC:SHAP SIN");
        }
        /// <summary>
        /// Intentionally has no effect: nothing is sent to the instrument when a measurement is
        /// interrupted.
        /// </summary>
        public override void Interrupt()
        {
        }
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // With no parameters the method returns without sending anything, so the output stays
            // as InitDevice left it.
            if (parameters == null)
                return;
            // Prefers the Model parameter that PreInit1 wrote. It falls back to the identification
            // reply only when the description has no such parameter.
            String model = parameters.GetParameter(@"Model") != null ? parameters.GetParameter(@"Model").Value.ToString() : devIDNInfo.Model;

            // Frequency and level are sent only when a SingleFrequency parameter exists; otherwise
            // only the RF step below can run.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
            // The returned string is appended to the command unchanged, so it must already be text
            // the instrument accepts as a frequency.
            string Freq =  Utils.ReadParameterValue(parameters, "Start", 0, true, 1d);
               WriteSafe("SOURCE:FREQUENCY " + Freq);

               // Sent after the frequency and read in dBm because of the unit chosen in
               // InitDevice.
               string PowerLevel = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true, 1d);
               WriteSafe("SOURCE:VOLTAGE " + PowerLevel);

              // For the "33120A" model no OUTP:STAT command is sent here.
              if (!model.Equals("33120A"))
              {
                  WriteSafe("OUTP:STAT ON");
              }
            }
            // This step runs whether or not the SingleFrequency branch ran, so for models other
            // than "33120A" a set RF option can override the ON sent above.
            if (!model.Equals("33120A"))
            {
                // Option RF Startmode
                string modus = Utils.ReadParameterValue(parameters, "RF");
                // When the read returns the "!N/A!" marker, the output state is left as it is.
                if (!modus.Equals("!N/A!"))
                {
                    // The option value is sent as is; a value of "OFF", for example, produces
                    // "OUTP:STAT OFF".
                    WriteSafe("OUTP:STAT " + modus);
                }
            }
        }
    }
}
