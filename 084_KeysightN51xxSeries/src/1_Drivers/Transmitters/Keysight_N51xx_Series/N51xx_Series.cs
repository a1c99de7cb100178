/*
 * Driver for a signal generator family that talks to the instrument through text commands. The
 * constructor fills in the driver's version, its name and an XML device description that lists
 * parameters with their ranges and choices, plus fixed device info. PreInit1 runs with the
 * identity already read from the device. It asks which options are installed, narrows the
 * frequency and power ranges in the description to match, and records the reported model.
 * InitDevice then resets the instrument and turns RF output off. StartMeasurement writes the
 * frequency, the level and optionally the RF output state; Interrupt does nothing.
 */
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Communication;
using System.Collections.Generic;

namespace Daltalix.Hardware.Drivers.Transmitter.Keysight_N51xx_Series
{
    [Driver()]
    // N51xx Series products including the N5161A, N5162A, N5171B, N5181A, N5182A and N5183A
    public class N51xx_Series : DeviceDriver
    {
        /// <summary>
        /// Sets only static metadata; nothing is sent to the instrument here, so constructing the
        /// driver needs no connection.
        /// </summary>
        public N51xx_Series()
        {
            version = "1.2";
            name = "Keysight N51xx Series";
            // The description gives the default ranges: 100kHz to 6GHz for frequency and -110dBm
            // to 13dBm for level. PreInit1 later rewrites these per device. In the value lists,
            // customval='true' lets the user enter values outside the list, and editable='false'
            // marks entries the user cannot change. The IEC list holds the choices offered for the
            // device address, with 28 selected by default.
            deviceDescription = @"<Devicedescription>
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
                                            <Val>192.168.10.10</Val>
                                          </Values>
                                          <Value>28</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>                                        
                                        <FrequencyMode editable='false'>
                                            <Value>Single</Value>
                                        </FrequencyMode>
                                        <PowerLevel unit='dBm' type ='System.Double'>
                                          <Min>-110dBm</Min>
                                          <Max>13dBm</Max>
                                          <Values customval='true'>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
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
                                          <Value>0.01</Value>
                                        </Delay>
                                      </Parameters>
                                      <DeviceInfo>                                       
                                        <Manufacturer editable='false'>
                                          <Value>Keysight</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>
                                                <Val>N5161A</Val>
                                                <Val>N5162A</Val>
                                                <Val>N5171B</Val>
                                                <Val>N5181A</Val>
                                                <Val>N5182A</Val>
                                                <Val>N5183A</Val>                                                
                                            </Values>
                                            <Value>N5161A</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>100kHz</Min>
                                          <Max>6GHz</Max>
                                          <Value>100kHz - 6GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='false'>  
                                          <Values customval='false'>
                                            <Val>GPIB</Val>     
                                            <Val>TCPIP</Val>     
                                          </Values> 
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>checked</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";

        }

        /// <summary>
        /// The range changes run in a fixed order, so later calls override earlier ones. The
        /// frequency comes from option codes, then the level bounds come from option codes, and
        /// then a model special case overwrites both.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // The option reply is split into a list of codes, and each check below tests whether
            // that list contains a given code.
            List<string> opts = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
            // If neither 503 nor 506 is present, the frequency range stays as written in the
            // description (100kHz to 6GHz).
            if (opts.Contains("503"))    //check what frequency range
            {
                Utils.SetFrequencyRange(descWrapper, "100kHz", "3GHz");
            }
            else if (opts.Contains("506"))
            {
                Utils.SetFrequencyRange(descWrapper, "100kHz", "6GHz");
            }

            // These are the level bounds used when neither power option is present. Both bounds
            // are always written back below, so any level range already in the description is
            // replaced.
            string minLevel = "-110dBm"; //normal case
            string maxlevel = "13dBm";
            // The two option checks are independent. For example, a device reporting both 1EQ and
            // 1EA ends with a level range of -127dBm to 23dBm.
            if (opts.Contains("1EQ")) //low power option
            {
                minLevel = "-127dBm";
            }
            if (opts.Contains("1EA")) //high power option
            {
                maxlevel = "23dBm";
            }
            Utils.SetParameterRange(descWrapper, minLevel, maxlevel, "PowerLevel");

            // This runs after the option checks, so for this model it replaces both ranges
            // whatever the options are. For example, such a device with 1EA gets a 26dBm maximum
            // rather than 23dBm.
            if (devIDNInfo.Model.StartsWith("N5171B")) //special case setting
            {
                Utils.SetFrequencyRange(descWrapper, "9kHz", "6GHz");
                Utils.SetParameterRange(descWrapper, "-144dBm", "26dBm", "PowerLevel");
            }
            // The description defaults to the first model in the list, so the model the device
            // reports is stored over it.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model; //add correct model info
        }

        /// <summary>
        /// These are standard IEEE 488.2 commands. *RST returns the instrument to its default state
        /// and *CLS clears its status registers. The output is switched off last, so the device
        /// starts with no RF signal until StartMeasurement turns it on.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // SRQ is enabled before the reset and clear commands are sent.
            EnableSRQ();
            WriteSafe("*RST");
            WriteSafe("*CLS");
            WriteSafe("OUTP:STAT OFF");
        }



        /// <summary>
        /// This leaves the device as it is, so frequency, level and the output state keep their
        /// last written values.
        /// </summary>
        public override void Interrupt()
        {

        }
        /// <summary>
        /// Only single-frequency settings are applied. If the parameters are null or have no
        /// SingleFrequency entry, nothing is sent.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters != null)
            {
                if (parameters.GetParameter("SingleFrequency") != null) //Frequency sweep does not exist in N51xx series
                {
                    // The frequency sent to the device comes from the "Start" parameter, not from
                    // "SingleFrequency", which is only tested for presence.
                    string val = Utils.ReadParameterValue(parameters, "Start", 0, true, 1d);
                    WriteSafe("FREQ " + val);

                    // The level is written after the frequency, each as its own command.
                    val = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true, 1d);
                    WriteSafe("POW:AMPL " + val);

                    // The RF value is sent as given (for example ON or OFF) inside the OUTP:STAT
                    // command. When the parameter is reported as "!N/A!", no output command is
                    // sent and the output keeps its current state.
                    string RFon = Utils.ReadParameterValue(parameters, "RF");
                    if (!RFon.Equals("!N/A!"))
                        WriteSafe("OUTP:STAT " + RFon + ";");
                }
            }
        }
    }
}
