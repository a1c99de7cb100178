/*
 * Drives a GPIB signal generator with SCPI-style text commands. The constructor publishes an XML
 * description of its editable parameters and fixed device facts. PreInit1 adjusts that description
 * to the model the instrument reports. InitDevice resets the unit and selects its reference
 * oscillator. StartMeasurement sets frequency and power and switches the RF output. Parameter
 * values are read through Utils.ReadParameterValue and sent by WriteSafe.
 */
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using System;
using Daltalix.Measurement.Common;

namespace Daltalix.Hardware.Drivers.Transmitter.SMT_Series
{
    [Driver()]
    public class SMT_Series : DeviceDriver
    {
        /// <summary>
        /// Sets the driver's version, display name and description. The Value elements in the
        /// description are its defaults: GPIB address 28 within 1 to 30, power -30 dBm within -144
        /// to 13 dBm, Delay taken from the parameter file, the internal reference, and model SMT03
        /// with a 5 kHz to 3 GHz range.
        /// </summary>
        public SMT_Series()
        {
            this.version = "1.0";
            this.name = "Rohde&Schwarz SMT Series";
            // The XML uses single-quoted attributes, so the verbatim string needs no doubled
            // quotes. The ampersand in the Manufacturer value must stay escaped as &amp; for the
            // XML to parse.
            this.deviceDescription = @"<Devicedescription>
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
                                          <Min>-144dBm</Min>
                                          <Max>13dBm</Max>
                                          <Values customval='true'>
                                            <Val>13dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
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
                                                <Val>SMT02</Val>
                                                <Val>SMT03</Val>
                                                <Val>SMT06</Val>
                                            </Values>
                                            <Value>SMT03</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>5kHz</Min>
                                          <Max>3GHz</Max>
                                          <Value>5kHz - 3GHz</Value>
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

        /// <summary>
        /// Replaces the description's frequency limits with those of the model in the
        /// identification reply. For example, SMT06 gives 5 kHz to 6 GHz and SMT02 gives 5 kHz to
        /// 1.5 GHz. Any other model string matches no case and keeps the range already in the
        /// description.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            switch (devIDNInfo.Model)
            {
                case "SMT02":
                    Utils.SetFrequencyRange(descWrapper, "5kHz", "1.5GHz");
                    break;
                case "SMT03":
                    Utils.SetFrequencyRange(descWrapper, "5kHz", "3GHz");
                    break;
                case "SMT06":
                    Utils.SetFrequencyRange(descWrapper, "5kHz", "6GHz");
                    break;
            }

            // Runs after the switch for every model, including unrecognised ones. The reported
            // string is stored even if it is not among the Model Values list.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Order matters here: *RST returns the instrument to its defaults, so the reference
        /// oscillator is chosen afterwards, or the reset would undo it. *CLS clears the status
        /// registers after service requests are enabled. The output is switched off so no RF is
        /// emitted until StartMeasurement turns it on.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();

            WriteSafe("*RST");
            WriteSafe("*CLS");
            WriteSafe(":OUTP:STAT OFF;");
            //Set internal/external referenz oszillator
            string reference = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false);
            // Sends no reference command when the read returns the marker !N/A!. In that case the
            // source left by *RST stays in effect.
            if (!reference.Equals("!N/A!"))
            {
                // Only the exact text Internal selects the internal source.
                if (reference.Equals("Internal"))
                {
                    WriteSafe("ROSC:SOUR INT;");
                }
                else
                {
                    // Any other value reaches this branch, not just External.
                    WriteSafe("ROSC:SOUR EXT;");
                }
            }
        }

        /// <summary>
        /// Sends nothing to the instrument when called.
        /// </summary>
        public override void Interrupt()
        {
        }

        /// <summary>
        /// Frequency and power are only written when a SingleFrequency parameter is present. The
        /// returned strings are pasted into the commands unchanged. For example, if PowerLevel
        /// reads back as -30dBm, the command sent is POWER -30dBm;, so the value must already be in
        /// a form the instrument accepts.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                string parameterValue = Utils.ReadParameterValue(parameters, "Start", 0);
                // Takes the frequency from the Start parameter, not from SingleFrequency, which is
                // only tested for presence.
                WriteSafe("FREQUENCY " + parameterValue + ";");

                parameterValue = Utils.ReadParameterValue(parameters, "PowerLevel", 0);
                WriteSafe("POWER " + parameterValue + ";");
            }

            // Runs whether or not SingleFrequency exists. Because it comes after frequency and
            // power, the output is switched on with the new settings already applied.
            string onoff = Utils.ReadParameterValue(parameters, "RF");
            if (!onoff.Equals("!N/A!"))
            {
                // The RF value is inserted verbatim after :OUTP:STAT. A value of ON gives
                // :OUTP:STAT ON;, and the !N/A! marker skips the command, leaving the output as
                // InitDevice set it.
                WriteSafe(":OUTP:STAT " + onoff + ";");
            }
        }
    }
}
