/*
 * Drives an Agilent N5181A, N5182A or N5183A signal generator as a transmitter by sending SCPI
 * commands. The constructor builds an XML description of the settable parameters, their allowed
 * values and their defaults. PreInit1 then edits that description: it sets the frequency and power
 * limits from the reported model and installed options. InitDevice resets the instrument, turns
 * the RF output off and selects the reference oscillator. StartMeasurement sets a CW frequency and
 * power level, then sets the RF output state.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Communication;

#endregion

namespace Daltalix.Hardware.Drivers.Transmitter.Agilent_N5183A_Series
{
    /// <summary>
    /// Transmitter driver whose behaviour is spread over the overridden setup and measurement hooks
    /// below, all working from one device description.
    /// </summary>
    [DriverAttribute()]
    public class Agilent_N5183A_Series : DeviceDriver
    {
        public Agilent_N5183A_Series()
        {
            version = "1.2";
            name = "Agilent N5183A Series";

            // The Values lists with customval='true' also allow entries outside the list, within
            // Min and Max. The FrequencyRange, PowerLevel limits and Model shown here are only
            // defaults. PreInit1 overwrites them for any of the three listed models.
            // ReferenceOscilator is the parameter read back by InitDevice, and PowerLevel is read
            // by StartMeasurement.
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
                                          <Value>28</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>                                        
                                        <FrequencyMode editable='false'>
                                            <Value>Single</Value>
                                        </FrequencyMode>
                                        <PowerLevel unit='dBm' type ='System.Double'>
                                          <Min>-20dBm</Min>
                                          <Max>7dBm</Max>
                                          <Values customval='true'>
                                            <Val>7dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>-10dBm</Value>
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
                                                <Val>N5181A</Val>
                                                <Val>N5182A</Val>
                                                <Val>N5183A</Val>
                                            </Values>
                                            <Value>N5183A</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>100kHz</Min>
                                          <Max>20GHz</Max>
                                          <Value>100kHz - 20GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM080929, N5183A</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }


        /// <summary>
        /// Changes the description to fit the connected unit. It asks the instrument for its
        /// options, picks the limits from the model reported by the identity query, writes them
        /// into the wrapper and records the model name.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Each entry of the parsed option list is tested with Contains, so an entry matches
            // even if the code is only part of a longer string.
            List<string> optStrings = HardwareWorker.ParseOPTString(QueryCommand(":DIAG:INFO:OPT?"));

            string freq = "20GHz";
            string lowPower = "-20dBm";
            string hiPower = "11dBm";

            //Min and Max Frequency [option + standard]
            switch (devIDNInfo.Model)
            {
                // N5181A and N5182A use the same starting limits and the same option table, so
                // both branches always yield the same ranges for the same options.
                case "N5181A":
                    freq = "1GHz";
                    lowPower = "-110dBm";
                    hiPower = "11dBm";
                    // Later matches overwrite earlier ones. With options "503" then "506" in the
                    // list, freq ends at "6GHz". The power checks are separate, so "1EQ" and "1EA"
                    // can both apply.
                    foreach (string opt in optStrings)
                    {
                        if (opt.Contains("501")) { freq = "1GHz"; }
                        if (opt.Contains("503")) { freq = "3GHz"; }
                        if (opt.Contains("506")) { freq = "6GHz"; }
                        if (opt.Contains("1EQ")) { lowPower = "-144dBm"; }
                        if (opt.Contains("1EA")) { hiPower = "30dBm"; }
                    }
                    break;

                case "N5182A":
                    freq = "1GHz";
                    lowPower = "-110dBm";
                    hiPower = "11dBm";
                    foreach (string opt in optStrings)
                    {
                        if (opt.Contains("501")) { freq = "1GHz"; }
                        if (opt.Contains("503")) { freq = "3GHz"; }
                        if (opt.Contains("506")) { freq = "6GHz"; }
                        if (opt.Contains("1EQ")) { lowPower = "-144dBm"; }
                        if (opt.Contains("1EA")) { hiPower = "30dBm"; }
                    }
                    break;

                // With no matching option the N5183A keeps 20GHz, -20dBm and 11dBm. That upper
                // power limit is higher than the 7dBm in the constructor's description.
                case "N5183A":
                    freq = "20GHz";
                    lowPower = "-20dBm";
                    hiPower = "11dBm";
                    // The last matching frequency option wins here too. A list holding "540" and
                    // then "520" leaves freq at "20GHz", not "40GHz".
                    foreach (string opt in optStrings)
                    {
                        if (opt.Contains("540")) { freq = "40GHz"; }
                        if (opt.Contains("532")) { freq = "31.8GHz"; }
                        if (opt.Contains("520")) { freq = "20GHz"; }
                        if (opt.Contains("1E1")) { lowPower = "-90dBm"; }
                        if (opt.Contains("1EA")) { hiPower = "30dBm"; }
                    }
                    break;

                // For an unknown model only the Model value is written. The early return leaves
                // the frequency and power ranges from the constructor's XML untouched.
                default:
                    descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
                    return;
            }
            // The lower frequency bound is fixed at 100kHz for every known model. Only the upper
            // bound comes from the option table.
            Utils.SetFrequencyRange(descWrapper, "100kHz", freq);
            Utils.SetParameterRange(descWrapper, lowPower, hiPower, "PowerLevel");
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Sets the instrument to a known state before any measurement, starting with service
        /// requests enabled.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            //Initial device settings
            EnableSRQ();
            // *RST restores the instrument defaults and *CLS clears the status and error queues.
            // After this, only settings sent later by this driver are in effect.
            WriteSafe("*RST");
            WriteSafe("*CLS");
            // The RF output is switched off right after the reset, so nothing is emitted until
            // StartMeasurement sends an RF state.
            WriteSafe(":POW:STAT OFF;");
            string refOscil = Utils.ReadParameterValue(
                        parameters,
                        "ReferenceOscilator",
                        0,
                        false,
                        1);
            // When the parameter is missing, the read returns the "!N/A!" marker. In that case no
            // reference source command is sent and the instrument keeps the source set by the
            // reset.
            if (!refOscil.Equals("!N/A!"))
            {
                // Only the exact string "Internal" selects the internal source. Any other value,
                // including "External", selects the external reference.
                if (refOscil.Equals("Internal"))
                {
                    WriteSafe("ROSC:SOUR INT;");
                }
                else
                {
                    WriteSafe("ROSC:SOUR EXT;");
                }
            }


        }

        public override void Interrupt()
        {
            
        }

        /// <summary>
        /// Sets the frequency and power only when a SingleFrequency parameter exists. The RF state
        /// is set last, so when the output is turned on the new frequency and power are already in
        /// place.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {

            // A non-null lookup is the only test. The value of SingleFrequency itself is never
            // read.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                string freq = Utils.ReadParameterValue(
                        parameters,
                        "Start",
                        0,
                        true,
                        1);
                // The returned string is appended to the command unchanged. For example, "1GHz"
                // becomes "FREQ:CW 1GHz;", so the value must already be a form the instrument
                // accepts.
                WriteSafe("FREQ:CW " + freq + ";");
                string power = Utils.ReadParameterValue(
                        parameters,
                        "PowerLevel",
                        0,
                        true,
                        1);
                // PowerLevel is sent the same way. A description entry such as "-10dBm" would be
                // passed through as text, not converted to a number.
                WriteSafe("POWER " + power + ";");

            }
            // This read takes only the parameter name. As in InitDevice, "!N/A!" means the
            // parameter is absent.
            string rf = Utils.ReadParameterValue(parameters, "RF");
            if (!rf.Equals("!N/A!"))
            {
                // The RF value is inserted as is into the output state command, so it must be a
                // word the instrument accepts, such as ON or OFF.
                WriteSafe(":POW:STAT " + rf + ";");

            }


        }

    }

}
