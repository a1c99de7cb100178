/*
 * Drives a SCPI signal source. The constructor supplies an XML description of the settable
 * parameters and fixed device info, with their defaults. PreInit1 replaces the model and
 * manufacturer with the instrument's identification data and narrows the frequency and power
 * ranges to limits queried from the instrument. InitDevice resets the instrument with output off,
 * waits for the reset to finish and selects the reference oscillator. StartMeasurement then
 * programs either a single frequency or a frequency/power list and turns the output on, or turns
 * it off when an "RF" parameter is present.
 */
using System;
using System.Linq;
using Daltalix.Hardware.Common;
using System.Collections.Generic;
using System.Xml.XPath;

namespace SCPITransmitter
{
    [Driver()]
    public class SCPITransmitter : DeviceDriver
    {
        public SCPITransmitter()
            : base()
        {
            version = "1.0";
            name = "SCPI";
            // IEC offers 1 to 30 and defaults to 28. Delay and PowerLevel default to
            // "ParameterFile". The PowerLevel range of -30dBm to 25dBm here is replaced in
            // PreInit1 by the limits the instrument reports.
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
                                        <FrequencyMode editable='true'>
                                          <Values>
                                            <Val>Single</Val>
                                            <Val>List</Val>                                            
                                          </Values>  
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                        <Delay unit='s' type ='System.Double'>
                                          <Min>0</Min>
                                          <Max>100</Max>
                                          <Values customval ='true'>
                                            <Val>0</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>ParameterFile</Value>
                                        </Delay>
                                        <PowerLevel unit='dBm' type ='System.Double'>                                         
                                          <Min>-30dBm</Min>
                                          <Max>25dBm</Max>
                                          <Values customval='true'>                                          
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>-30dBm</Value>
                                        </PowerLevel>
                                        <ReferenceOscilator>
                                          <Values customval='true'>
                                            <Val>Internal</Val>
                                            <Val>External</Val>                                            
                                          </Values>
                                          <Value>Internal</Value>
                                        </ReferenceOscilator>
                                      </Parameters>
                                      <DeviceInfo>                                       
                                        <Manufacturer editable='false'>
                                          <Value>Northwind-Instruments</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>                                            
                                            <Value>SCPI</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>1MHz</Min>
                                          <Max>40GHz</Max>
                                          <Value>10MHz - 40GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>                                       
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        protected override void PreInit1(Daltalix.Measurement.Settings.DeviceDescriptionWrapper descWrapper, Daltalix.Hardware.Communication.DeviceInfo devIDNInfo)
        {
            // The identification data overwrites the "SCPI" model and the manufacturer value from
            // the description.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
            descWrapper.GetParameter("Manufacturer").Value = devIDNInfo.Manufacturer;

            // IEC and DeviceType are filled out from the desc. file
            // rest from instr

            string min = QueryCommand("FREQ? MIN") + "Hz";
            // The frequency replies are used verbatim with "Hz" appended, so a reply like "4E10"
            // becomes "4E10Hz".
            string max = QueryCommand("FREQ? MAX") + "Hz";

            Utils.SetFrequencyRange(descWrapper, min, max);
            // Unlike the frequency replies, the power replies are parsed to a number first and
            // then formatted again before "dBm" is appended.
            min = Daltalix.Measurement.Settings.Utility.StringToDouble(QueryCommand("POWER? MIN")) + "dBm";
            max = Daltalix.Measurement.Settings.Utility.StringToDouble(QueryCommand("POWER? MAX")) + "dBm";
            Utils.SetParameterRange(descWrapper, min, max, "PowerLevel");

        }

        public override void InitDevice(Daltalix.Measurement.Settings.DeviceDescriptionWrapper parameters)
        {
            // Resets, clears status and switches RF output off in one write, so the instrument
            // starts from a known state with no signal.
            WriteSafe("*RST;*CLS;:OUTP:STAT OFF;");
            // The reply is discarded. Querying *OPC? waits until the reset has completed before
            // any further command is sent.
            QueryCommand("*OPC?");
            EnableSRQ();
            // reference oscillator
            string val;
            val = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1.0);
            // "!N/A!" means no value is available, and then no oscillator command is sent, leaving
            // the instrument's default after *RST.
            if (!val.Equals("!N/A!"))
            {
                // Any value other than "Internal", including a custom entry, selects the external
                // reference.
                if (val.Equals("Internal"))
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

        protected override void StartMeasurement(Daltalix.Measurement.Settings.DeviceDescriptionWrapper commands)
        {
            // A null command description sends nothing to the instrument.
            if (commands == null)
            {
                return;
            }
            WriteSafe("*CLS");
            // The three parameter checks are independent. A description holding both
            // SingleFrequency and ListFrequency programs both in turn, and RF, checked last,
            // switches the output off after either.
            if (commands.GetParameter("SingleFrequency") != null)
            {
                // Only index 0 of Start and PowerLevel is used in single-frequency mode.
                string val = Utils.ReadParameterValue(commands, "Start", 0, true, 1.0);
                WriteSafe("FREQUENCY " + val + ";");
                string power = Utils.ReadParameterValue(commands, "PowerLevel", 0, true, 1.0);
                WriteSafe("POWER " + power + ";");
                WriteSafe("OUTP:STAT ON;");

            }
            if (commands.GetParameter("ListFrequency") != null)
            {
                // the points of all ranges, as a list receiver sweeps them; each with the power of its range
                List<double> starts = commands.GetParameter("Start").ValuesInBasicUnit;
                List<double> stops = commands.GetParameter("Stop").ValuesInBasicUnit;
                List<double> steps = commands.GetParameter("FrequencyStep").ValuesInBasicUnit;
                List<string> frequencies = new List<string>();
                List<string> powers = new List<string>();
                for (int i = 0; i < starts.Count; i++)
                {
                    // The small epsilon keeps a quotient that lands just below an integer from
                    // truncating one point short. For example, start 10, stop 20 and step 2.5 give
                    // 4 + 1e-7, which truncates to 4, so there are 5 points: 10, 12.5, 15, 17.5
                    // and 20.
                    int points = (int)((stops[i] - starts[i]) / steps[i] + 0.0000001) + 1;
                    // From the second range on, k starts at 1, so each later range drops its own
                    // start point. When a range starts where the previous one stopped, that
                    // frequency is not listed twice.
                    for (int k = (i > 0) ? 1 : 0; k < points; k++)
                    {
                        // Decimal arithmetic keeps values such as 10 + 3 × 0.1 exact as "10.3"
                        // instead of a binary rounding tail. The invariant culture always writes
                        // "." as the separator, and each point gets an "MHz" suffix.
                        frequencies.Add(((decimal)starts[i] + k * (decimal)steps[i]).ToString(System.Globalization.CultureInfo.InvariantCulture) + "MHz");
                        // Every point takes the PowerLevel of its own range i, so the powers list
                        // stays the same length as the frequencies list and aligned with it.
                        powers.Add(Utils.ReadParameterValue(commands, "PowerLevel", i, true, 1.0));
                    }
                }
                // Both lists are loaded before list mode is switched on, so the sweep starts with
                // matching frequency and power tables.
                WriteSafe("LIST:FREQ " + string.Join(",", frequencies) + ";");
                WriteSafe("LIST:POW " + string.Join(",", powers) + ";");
                WriteSafe("FREQ:MODE LIST;");
                WriteSafe("OUTP:STAT ON;");
            }
            if (commands.GetParameter("RF") != null)
            {
                // Switches the RF output off. Because this check follows the other two, it
                // overrides any output enabled above in the same call.
                WriteSafe("OUTP:STAT OFF;");
            }
        }


    }



}
