/*
 * Drives an HP 8664/8665 series signal generator over GPIB as a transmitter within the
 * DeviceDriver framework. The constructor publishes an XML device description that lists the
 * settable parameters (IEC address, power level, delay, reference oscillator) and fixed device
 * info. PreInit1 adjusts the parameter wrapper to the connected unit, using the *OPT? reply for
 * the power ceiling and the identified model for the frequency span. InitDevice resets the
 * instrument and selects the reference source. StartMeasurement writes frequency, level and RF
 * output state read from the same kind of wrapper, sending each command through WriteSafe.
 */
using System;

using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Transmitter.HP8664_Series
{
    /// <summary>
    /// Driver to control Hewlett Packard Series 8664
    /// </summary>
    [Driver]
    public class HP8664_Series : DeviceDriver
    {
        /// <summary>
        /// Fills the base-class identity fields and the device description; no instrument I/O
        /// happens here.
        /// </summary>
        public HP8664_Series()
        {
            version = "1.0";
            name = "Hewlett Packard HP8664 Series";
            // The IEC entry lets addresses 1 to 30 be chosen or typed in, with 28 as the default.
            // Entries marked editable='false' are fixed info rather than user choices. PowerLevel
            // and Delay also accept the value ParameterFile alongside the numeric choices.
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
                                          <Value>HEWLETT_PACKARD</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>
                                                <Val>8664A</Val>
                                                <Val>8664B</Val>
                                                <Val>8665A</Val>
                                                <Val>8665B</Val>
                                            </Values>
                                            <Value>8665A</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>0.1MHz</Min>
                                          <Max>4.2GHz</Max>
                                          <Value>0.1MHz - 4.2GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>checked WM090811 8665A</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }


        /// <summary>
        /// Matches the description to the connected instrument by querying its installed options
        /// and reading its identified model. It then records that model in the wrapper.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Set power and frequency ranges for device

            List<string> optList = HardwareWorker.ParseOPTString(base.QueryCommand("*OPT?"));

            // Set power range

            String min = "-139.9dBm";

            // The default upper power limit, used when the option reply does not contain 009.
            String max = "13dBm";

            // If the parsed *OPT? list contains 009, the ceiling drops from 13dBm to 9dBm. The
            // lower limit stays at -139.9dBm in both cases.
            if (optList.Contains("009"))
                max = "9dBm";

            // The range computed here for PowerLevel is wider than the -20dBm to 10dBm written in
            // the constructor's XML.
            Utils.SetParameterRange(descWrapper, min, max, "PowerLevel");

            // Set Frequency range

            switch (devIDNInfo.Model)
            {
                // The lower frequency bound is 100kHz for every model. Only the upper bound
                // differs: 3GHz for 8664A, 4.2GHz for 8664B and 8665A, and 6GHz for 8665B.
                case "8664A":
                    Utils.SetFrequencyRange(descWrapper, "100kHz", "3GHz");
                    break;
                case "8664B":
                    Utils.SetFrequencyRange(descWrapper, "100kHz", "4.2GHz");
                    break;
                case "8665A":
                    Utils.SetFrequencyRange(descWrapper, "100kHz", "4.2GHz");
                    break;
                case "8665B":
                    Utils.SetFrequencyRange(descWrapper, "100kHz", "6GHz");
                    // A model string outside these four cases matches no branch, so no frequency
                    // range is set here.
                    break;
            }

            // Stores the model reported by the device, even if it is not one of the four listed
            // values.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;

         }

        /// <summary>
        /// Initialize the device/devices
        /// </summary>
        /// <param name="parameters">The device parameters</param>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Reset and status clear run first, so later settings start from a known state with an
            // empty error queue.
            WriteSafe("*RST");
            WriteSafe("*CLS");
            // The RF output is switched off during initialisation. It is turned on again only when
            // StartMeasurement writes an RF state.
            WriteSafe("AMPL:STATE OFF;");
            // Reads the first value of ReferenceOscilator. When this returns "!N/A!", no reference
            // command is sent and the instrument keeps its post-reset source.
            String rs = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1d);

            if (!rs.Equals("!N/A!"))
            {
                // Only the exact value Internal sends AUTO OFF. External, or any other string,
                // sends AUTO ON.
                if (rs.Equals("Internal"))
                {
                    WriteSafe("ROSC:SOUR:AUTO OFF");
                }
                else
                {
                    WriteSafe("ROSC:SOUR:AUTO ON");
                }
            }


        }

        /// <summary>
        /// Empty, so an interrupt request sends nothing to the instrument.
        /// </summary>
        public override void Interrupt()
        { }

        /// <summary>
        /// Take the measurement. Configure the transmitter to the right level and frequency
        /// </summary>
        /// <param name="parameters"></param>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // Frequency and level are written only when the wrapper has a SingleFrequency
            // parameter. Otherwise the step is skipped and the RF state below is still handled.
            if ((parameters.GetParameter("SingleFrequency") != null))
            {
                // The first Start value is appended directly to FREQ. For example, a value of
                // 100MHz yields the command "FREQ 100MHz".
                string start = Utils.ReadParameterValue(parameters, "Start", 0, true, 1d);
                WriteSafe("FREQ " + start);

                // The level is set after the frequency and before the output state, so the new
                // level applies before RF is switched on.
                string powerLvlVal = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true, 1d);
                WriteSafe("AMPL " + powerLvlVal);
            }
            // Called with only a name, unlike the other reads. A "!N/A!" result leaves the output
            // state as InitDevice left it.
            string rf = Utils.ReadParameterValue(parameters, "RF");
            if (!rf.Equals("!N/A!"))
            {
                // The RF value is inserted verbatim. For example, ON produces "AMPL:STATE ON;".
                WriteSafe("AMPL:STATE " + rf + ";");

            }
        }
    }
}
