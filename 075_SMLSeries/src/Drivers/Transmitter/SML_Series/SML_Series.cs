/*
 * Drives a GPIB signal generator that acts as a transmitter in the measurement framework. The
 * constructor publishes a version, a name and an XML description that sets each setting's limits,
 * offered values and defaults. PreInit1 asks the instrument for its options, then narrows the
 * frequency range and model in that description from the identified model. InitDevice resets the
 * instrument with RF output off and picks the reference oscillator. RF output comes back on only
 * in StartMeasurement, after frequency and power are written, or through the explicit RF setting.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;


namespace Daltalix.Hardware.Drivers.Transmitter.SML_Series
{
    [Driver]
    public class SML_Series : DeviceDriver
    {
        public SML_Series()
            : base()
        {
            version = "1.0";
            // In the description below, the IEC entry offers 1 to 30 with 28 as default and
            // PowerLevel runs from -140dBm to 13dBm with -30dBm as default. Delay and PowerLevel
            // also offer a ParameterFile entry, and Delay defaults to it. The FrequencyRange of
            // 9kHz to 1.1GHz is only a starting value that PreInit1 can replace. The ampersand in
            // the manufacturer value is written as &amp; because a bare & is invalid in XML.
            name = "Rohde&Schwarz SML Series";

            //don't forget to update description with tabs and spaces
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
                                          <Min>-140dBm</Min>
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
                                                <Val>SML01</Val>
                                                <Val>SML02</Val>
                                                <Val>SML03</Val>
                                            </Values>
                                            <Value>SML01</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>1.1GHz</Max>
                                          <Value>9kHz - 1.1GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>JD071215, SML03</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Runs against an instrument that is already identified. It adjusts the description to
        /// match the model reported in devIDNInfo, so later range checks use that model's own
        /// frequency limits.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // *OPT? asks the instrument for its installed options, and the reply text goes
            // straight to HardwareWorker.ParseOPTString.
            HardwareWorker.ParseOPTString(base.QueryCommand("*OPT?"));
            // Each of the three listed model strings keeps the 9kHz lower limit and raises the
            // upper limit in steps of 1.1GHz. For example, the second model gets 9kHz to 2.2GHz. A
            // model string not listed here matches no case, so the range keeps the 1.1GHz maximum
            // from the constructor.
            switch (devIDNInfo.Model)
            {
                case "SML01":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "1.1GHz");
                    break;
                case "SML02":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "2.2GHz");
                    break;
                case "SML03":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "3.3GHz");
                    break;
            }
            // The reported model is stored even when it matched no case above, so the description
            // can show a model outside its own list of values.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Instrument initialisation
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();
            // *RST and *CLS return the instrument to its default state and clear its status. The
            // following OUTP:STAT OFF makes sure nothing is transmitted until StartMeasurement
            // turns the output on.
            WriteSafe("*RST;*CLS;OUTP:STAT OFF;");

            string refOsc = Daltalix.Hardware.Common.Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1d);
            // The oscillator source is sent only when the read value is not the "!N/A!" marker.
            // With that marker, the instrument keeps the source it has after the reset.
            if(! refOsc.Equals("!N/A!"))
            { 
                // Only the exact string Internal selects the internal source. Any other value,
                // External included, sends the external selection.
                if (refOsc.Equals("Internal"))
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
        /// Sends the settings for one measurement step. It writes nothing when parameters is null.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {

            if(parameters == null)
                return;

            // The SingleFrequency setting only acts as a gate here. The frequency actually sent is
            // read from the Start setting.
            SettingsParameterWrapper p = parameters.GetParameter("SingleFrequency");
            if (p != null)
            {
                string singlefreq = Daltalix.Hardware.Common.Utils.ReadParameterValue(parameters, "Start", 0, true, 1d);
                // The read value is pasted into the command as it stands. If Start reads as
                // 1000000, the command sent is "FREQUENCY 1000000;".
                WriteSafe("FREQUENCY " + singlefreq + ";");
                
                string singleptlvl = Daltalix.Hardware.Common.Utils.ReadParameterValue(parameters, "PowerLevel", 0, true, 1d);
                // Power is written after the frequency and before the output is switched on. This
                // way the carrier first appears at the requested level and frequency.
                WriteSafe("POWER " + singleptlvl + ";");

                
                // This switches on RF output, which InitDevice left off.
                WriteSafe(":OUTP:STAT ON;");
            }

            // The RF setting is read without the extra arguments used above and is handled on its
            // own, whether or not SingleFrequency exists.
            string RFOn = Daltalix.Hardware.Common.Utils.ReadParameterValue(parameters, "RF");
            if(!RFOn.Equals("!N/A!"))
            {
                // The RF value goes in verbatim after OUTP:STAT and is sent after the ON above, so
                // it decides the final output state. For example, a value of OFF sends ":OUTP:STAT
                // OFF;" and leaves the output off even when SingleFrequency is present.
                WriteSafe(":OUTP:STAT " + RFOn + ";");
            }
        }

    }
}
