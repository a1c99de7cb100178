/*
 * Driver for a GPIB signal generator family. It publishes an XML device description with default
 * parameter values and limits. PreInit1 narrows the frequency and power limits from the model
 * reported by the instrument and from its installed options. InitDevice resets the instrument,
 * turns RF output off and selects the reference oscillator. StartMeasurement programs the CW
 * frequency, the power level and the RF output state. All overrides read from or write to a
 * DeviceDescriptionWrapper built around the description set in the constructor.
 */
using System;
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Transmitter.HP8360L_Series
{
    [DriverAttribute()]
    public class HP8360L_Series : DeviceDriver
    {
        #region Public constructor

        /// <summary>
        /// Only fills the inherited version, name and deviceDescription fields; no instrument I/O
        /// happens here, so a driver object can be built without hardware attached.
        /// </summary>
        public HP8360L_Series()
        {
            version = "1.1";
            name = "Hewlett Packard HP8360L Series";
            // Under Parameters, each element gives Min/Max bounds, candidate Values and a default
            // Value: IEC defaults to 28 within 1..30, and PowerLevel defaults to -10dBm within
            // -20..10dBm. Element names act as lookup keys elsewhere, so the spelling
            // "ReferenceOscilator" must match the key read in InitDevice exactly. The
            // FrequencyRange, PowerLevel range and Model default here are only starting values
            // that PreInit1 overwrites for recognised models. DeviceInfo entries are marked
            // editable='false'.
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
                                          <Max>10dBm</Max>
                                          <Values customval='true'>
                                            <Val>10dBm</Val>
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
                                          <Value>Hewlett Packard</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>
                                                <Val>83623L</Val>
                                                <Val>83630L</Val>
                                                <Val>83640L</Val>
                                                <Val>83650L</Val>
                                                <Val>83620A</Val>
                                                <Val>83640A</Val>
                                                <Val>83620B</Val>
                                                <Val>83640B</Val>
                                            </Values>
                                            <Value>83623L</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>10MHz</Min>
                                          <Max>20GHz</Max>
                                          <Value>10MHz - 20GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>checked</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }
        #endregion

        /// <summary>
        /// Set the minimum and maximum level appropriate for the instrument's installed options and model number
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Sends the IEEE 488.2 "*OPT?" query and splits the reply into option codes with
            // HardwareWorker.ParseOPTString. The installed options decide the power floor below.
            List<string> options = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
          
            // The lower power limit is -20dBm unless option "001" is reported, which lowers it to
            // -110dBm. It is then paired with a model-specific maximum. For example, an 83630L
            // with option 001 ends up with PowerLevel -110dBm..13dBm and frequency 10MHz..26.5GHz.
            string lowPowerValue = "-20dBm";
            if (options.Contains("001"))
            {
                lowPowerValue = "-110dBm";
            }
            // The model string from the identification reply must match one of these cases
            // exactly. For any other model, neither range setter is called, so the description
            // keeps its XML limits (10MHz..20GHz and -20..10dBm). This holds even when option 001
            // is installed.
            switch (devIDNInfo.Model)
            {
                case "83623L":
                    // 20GHz top frequency with a 15dBm maximum, the highest power ceiling in this
                    // table.
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "20GHz");
                    Utils.SetParameterRange(descWrapper, lowPowerValue, "15dBm", "PowerLevel");
                    break;
                case "83630L":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "26.5GHz");
                    Utils.SetParameterRange(descWrapper, lowPowerValue, "13dBm", "PowerLevel");
                    break;
                case "83640L":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "40GHz");
                    Utils.SetParameterRange(descWrapper, lowPowerValue, "10dBm", "PowerLevel");
                    break;
                case "83650L":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "50GHz");
                    Utils.SetParameterRange(descWrapper, lowPowerValue, "10dBm", "PowerLevel");
                    break;
                case "83620A":
                    // The same 50GHz and 10dBm limits as the 83650L case.
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "50GHz");
                    Utils.SetParameterRange(descWrapper, lowPowerValue, "10dBm", "PowerLevel");
                    break;
                case "83640A":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "40GHz");
                    Utils.SetParameterRange(descWrapper, lowPowerValue, "10dBm", "PowerLevel");
                    break;
                case "83620B":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "20GHz");
                    Utils.SetParameterRange(descWrapper, lowPowerValue, "13dBm", "PowerLevel");
                    break;
                case "83640B":
                    Utils.SetFrequencyRange(descWrapper, "10MHz", "40GHz");
                    Utils.SetParameterRange(descWrapper, lowPowerValue, "10dBm", "PowerLevel");
                    break;
            }
            // Runs after the switch whether or not a case matched, so the Model parameter always
            // records the instrument's reported model, even one not listed in the description.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }


        /// <summary>
        /// The order matters. SRQ is enabled first, *RST restores instrument defaults and *CLS
        /// clears the status registers. RF output is then forced off, so nothing is emitted until
        /// StartMeasurement sets the RF state.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();
            WriteSafe("*RST");
            WriteSafe("*CLS");
            WriteSafe(":POW:STAT OFF;");
            // The string "!N/A!" is treated as the result for an absent parameter. In that case no
            // ROSC command is sent and the oscillator source stays at its post-reset setting.
            string reference = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false);
            if (!reference.Equals("!N/A!"))
            {
                // The comparison is exact and case-sensitive. Any value other than "Internal"
                // selects the external reference.
                if (reference.Equals("Internal"))
                    WriteSafe("ROSC:SOUR INT;");
                else
                    WriteSafe("ROSC:SOUR EXT;");
            }
            
        }


        /// <summary>
        /// Empty override: nothing is sent to the instrument when interrupted, so output state and
        /// settings stay as they were.
        /// </summary>
        public override void Interrupt()
        {
        }

        /// <summary>
        /// The frequency and power commands are sent only when a SingleFrequency parameter is
        /// present. The RF state is applied in either case.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // The value read is concatenated into the SCPI text unchanged. It must already be
                // in a form the instrument accepts, e.g. "1GHz" produces "FREQ:CW 1GHz;".
                string start = Utils.ReadParameterValue(parameters, "Start", 0, true);
                WriteSafe("FREQ:CW " + start + ";");

                // PowerLevel is inserted the same way, e.g. "-10dBm" produces "POWER -10dBm;".
                // This happens after the frequency is set.
                string powerLevel = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true);
                WriteSafe("POWER " + powerLevel + ";");
            }
            // Read with the shorter overload and checked against the same "!N/A!" marker. A
            // present value such as "ON" is sent as ":POW:STAT ON;". Because InitDevice switched
            // output off, RF stays off until this line supplies a state.
            string powerState = Utils.ReadParameterValue(parameters, "RF");
            if (!powerState.Equals("!N/A!")) WriteSafe(":POW:STAT " + powerState + ";");
        }
    }
}
