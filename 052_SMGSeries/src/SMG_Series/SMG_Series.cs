/*
 * Drives a GPIB signal generator as a transmitter in the measurement framework. The constructor
 * publishes an XML description of user parameters and device info. PreInit1 then queries the
 * instrument's options and narrows the frequency range and model to the identified unit.
 * InitDevice switches RF output off and selects the reference oscillator, and StartMeasurement
 * sets frequency and level and turns output on. Every write is a plain text command built from
 * parameter values read through Utils.ReadParameterValue and sent with WriteSafe.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Transmitter.SMG_Series
{
    /// <summary>
    /// Marks the class as a driver for the framework; QueryCommand and WriteSafe used below are
    /// inherited from DeviceDriver.
    /// </summary>
    [Driver()]
    public class SMG_Series : DeviceDriver
    {
        public SMG_Series()
        {
            version = "1.1";
            name = "Rohde&Schwarz SMG Series";
            // The description holds editable defaults: GPIB address 28 within 1 to 30, power -30
            // dBm within -30 to 13 dBm, delay from the parameter file, and internal reference.
            // Entries marked editable='false' are fixed. Model (SMH) and FrequencyRange (10kHz -
            // 2GHz) are only defaults that PreInit1 replaces once the instrument is identified.
            // "&amp;" keeps the manufacturer name valid XML, since a bare ampersand would break
            // parsing.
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
                                          <Min>-30dBm</Min>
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
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>
                                                <Val>SMG</Val>
                                                <Val>SMH</Val>
                                                <Val>SMHU</Val>
                                                <Val>SMX</Val>
                                                <Val>SMY</Val>
                                            </Values>
                                            <Value>SMH</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>10kHz</Min>
                                          <Max>2GHz</Max>
                                          <Value>10kHz - 2GHz</Value>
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

        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {                       
            // Options are read before the model-specific range is applied, and the raw *OPT? reply
            // goes to HardwareWorker.ParseOPTString without any check here.
            String devOPT = QueryCommand("*OPT?");
            HardwareWorker.ParseOPTString(devOPT);

            // Prefix tests run in order and the first match wins, so SMHU must be tested before
            // SMH. A model "SMHU58" also starts with "SMH" and would otherwise get 10kHz to 2GHz
            // instead of 100kHz to 4.32GHz. A model matching no prefix keeps the range from the
            // description.
            if (devIDNInfo.Model.StartsWith("SMG"))
            {
                Utils.SetFrequencyRange(descWrapper, "10kHz", "1GHz");
            }
            else if (devIDNInfo.Model.StartsWith("SMHU"))
            {
                Utils.SetFrequencyRange(descWrapper, "100kHz", "4.32GHz");
            }
            else if (devIDNInfo.Model.StartsWith("SMH"))
            {
                Utils.SetFrequencyRange(descWrapper, "10kHz", "2GHz");
            }
            else if (devIDNInfo.Model.StartsWith("SMX"))
            {
                Utils.SetFrequencyRange(descWrapper, "100kHz", "1GHz");
            }
            else if (devIDNInfo.Model.StartsWith("SMY"))
            {
                Utils.SetFrequencyRange(descWrapper, "9kHz", "1.04GHz");
            }

            // Runs for every model, including unmatched ones, and overwrites the SMH default with
            // the identified model string.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Output is switched off first, so no RF is emitted at an old level while the
            // reference changes or before StartMeasurement sets new values.
            WriteSafe("LEVEL OFF");

            string strRefMode = Utils.ReadParameterValue(parameters, "ReferenceOscilator");

            // This code treats "!N/A!" as an absent parameter: no reference command is sent, and
            // the instrument keeps its current setting.
            if (!strRefMode.Equals("!N/A!"))
            {
                // The comparison is exact and case-sensitive. "Internal" selects internal, and any
                // other string, not only "External", selects external.
                if (strRefMode.Equals("Internal"))
                {
                    WriteSafe("REFERENCE:INTERNAL");
                }
                else
                {
                    WriteSafe("REFERENCE:EXTERNAL");
                }
            }            
        }

        /// <summary>
        /// Empty: nothing is sent to the instrument, so an interrupted measurement leaves output at
        /// its last frequency and level.
        /// </summary>
        public override void Interrupt()
        {
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // A null parameter set sends nothing and leaves output in the off state InitDevice
            // set.
            if (parameters == null) return;
            
            // Frequency and level are programmed only when a SingleFrequency parameter exists; its
            // value is not read.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // The Start value is appended to "RF " as read, so a value of 100MHz goes out as
                // "RF 100MHz".
                string frequency = Utils.ReadParameterValue(parameters,
                    "Start", 0, true);
                WriteSafe("RF " + frequency);

                string pwr_level = Utils.ReadParameterValue(parameters,
                    "PowerLevel", 0, true);
                WriteSafe("LEVEL " + pwr_level);
                
                // Output is turned on only after both frequency and level are written, so the
                // first emitted signal already has the requested values.
                WriteSafe("LEVEL ON");
            }

            // This is checked whether or not SingleFrequency exists. A present RF value is sent as
            // a LEVEL command after the block above, so it is the last level written and follows
            // any PowerLevel value.
            string strDevRFVal = Utils.ReadParameterValue(parameters, "RF");
            if (!strDevRFVal.Equals("!N/A!")) {
                WriteSafe("LEVEL " + strDevRFVal);                
            }
            
        }
    }
}
