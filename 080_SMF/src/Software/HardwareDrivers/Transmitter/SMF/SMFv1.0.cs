/*
 * Driver for a signal-generator transmitter that keeps its settings in an XML device description
 * and sends text commands to the instrument through WriteSafe and QueryCommand. The constructor
 * builds the static description with default parameter ranges and values. PreInit1 reads the
 * installed options and the reported model, then widens the frequency and power limits and sets
 * the model in the description wrapper. InitDevice resets the instrument and selects the reference
 * oscillator. StartMeasurement writes frequency, power and output state from the chosen
 * parameters.
 */
using System;
using System.Collections.Generic;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;

namespace Daltalix.Hardware.Drivers.Transmitter.SMF
{
    /// <summary>
    /// The namespace Daltalix.Hardware.Drivers.Transmitter.SMF contains the ready-to-use
    /// <see href="Daltalix.Hardware.Drivers.Transmitter.SMF.SMF">SMF</see> driver class.
    /// </summary>
    [Driver()]
    public class SMF : DeviceDriver
    {

        /// <summary>
        /// Sets version, name and device description.
        /// </summary>
        public SMF()
    {  
            
            // Version and name identify the driver; the device description below supplies every
            // parameter's allowed values and defaults.
            version = "1.0";
            name = "Rohde&Schwarz SMF";

            // Static defaults: IEC offers 1 to 30 with 28 preselected, PowerLevel spans -20dBm to
            // 30dBm with -10dBm preselected, Delay defaults to ParameterFile, and the reference
            // oscillator defaults to Internal. The FrequencyRange of 1GHz to 22GHz matches the
            // fallback values in PreInit1, which may later replace these limits for the matched
            // model.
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
                                          <Max>30dBm</Max>
                                          <Values customval='true'>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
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
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>
                                                <Val>SMF100A</Val>
                                            </Values>
                                            <Value>SMF100A</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>1GHz</Min>
                                          <Max>22GHz</Max>
                                          <Value>1GHz - 22GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM081107, SMF100A</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
    }

        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // *OPT? is the IEEE 488.2 query for installed options, parsed into a list of option
            // codes that the checks below search by exact match.
            List<string> options = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));

            // Worked case: options containing B2 and B144 give 100kHz to 43.5GHz; with neither
            // option the range stays 1GHz to 22GHz, the same as the static description.
            string fstart = "1GHz";
            // Each option is accepted in both its prefixed and bare form, so either reporting
            // style enables it.
            if (options.Contains("SMF-B2") || options.Contains("B2"))
            {
                fstart = "100kHz";
            }
            string fstop = "22GHz";
            if (options.Contains("SMF-B144") || options.Contains("B144"))
            {
                fstop = "43.5GHz";
            }

            string powermin = "-20dBm";
            // Any one of B26 or B27 lowers the minimum power to -130dBm; the maximum is always
            // 30dBm.
            if (options.Contains("SMF-B26") || options.Contains("B26") || options.Contains("SMF-B27") || options.Contains("B27"))
            {
                powermin = "-130dBm";
            }

            string model = devIDNInfo.Model;
            // The comparison is exact and case-sensitive, so for any other model string the ranges
            // from the static description stay in force.
            if (model == "SMF100A")
            {

                Utils.SetFrequencyRange(descWrapper, fstart, fstop);
                Utils.SetParameterRange(descWrapper, powermin, "30dBm", "PowerLevel");
            }

            // Runs for every model, so the Model value reflects what the instrument reported even
            // when that model is not in the listed Values.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }
 

        /// <summary>
        /// Perform any initialisation actions on communication interface/driver here.
        /// </summary>
        /// <param name="parameters">
        /// </param>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
         
            // *RST returns the instrument to its reset state and *CLS clears the status and error
            // queue. Both run first, so any earlier settings are lost and the reference oscillator
            // choice below is applied on top of the reset state.
            WriteSafe("*RST");
            WriteSafe("*CLS");

            string rosc = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1d);
            // When the read returns the "!N/A!" marker, no reference command is sent and the
            // instrument keeps its post-reset source.
            if (!rosc.Equals("!N/A!"))
            {
                // The match is exact, so any value other than "Internal" selects the external
                // reference.
                if (rosc.Equals("Internal"))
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

  
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // A null set of parameters returns without writing anything, leaving frequency, power
            // and output unchanged.
            if (parameters == null)
            {
                return;
            }

            // Only the presence of a SingleFrequency parameter triggers this block. The Start and
            // PowerLevel values are pasted as text into the commands, so their string form must be
            // one the instrument accepts. Output is switched on only after frequency and power are
            // written, so the signal appears at the configured settings.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                string fstart = Utils.ReadParameterValue(parameters, "Start", 0, true, 1d);
                WriteSafe("FREQUENCY " + fstart + ";");

                string power = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true, 1d);
                WriteSafe("POWER " + power + ";");

                WriteSafe(":OUTP:STAT ON;");
            }
            
            // Read after the single-frequency block, so its value can override the ON just
            // written; for example, RF set to OFF leaves the output off. The string is appended
            // directly to OUTP:STAT.
            string rf = Utils.ReadParameterValue(parameters, "RF");
            // When the read returns the "!N/A!" marker, the output state is left as the block
            // above set it.
            if (!rf.Equals("!N/A!"))
            {
                WriteSafe(":OUTP:STAT " + rf + ";");
            }
        }

    }
}
