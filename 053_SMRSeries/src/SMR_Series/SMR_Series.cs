/*
 * Drives a signal generator used as a transmitter over an instrument bus with text commands. The
 * constructor fills in a description document that holds the parameter defaults and the device
 * info. PreInit1 reads the options installed on the instrument and the model it reports, then
 * narrows the frequency range in that description. InitDevice resets the instrument, switches its
 * output off and picks the reference oscillator. StartMeasurement sets the frequency and power,
 * turns the output on and may then apply an explicit RF on/off value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Communication;

namespace Daltalix.Hardware.Drivers.Transmitter.SMR_Series
{
    /// <summary>
    /// The constructor fixes only the version, display name and description document; it sends
    /// nothing to the instrument.
    /// </summary>
    [Driver]
    public class SMR_Series : Daltalix.Hardware.Common.DeviceDriver
    {
        public SMR_Series()
            : base()
        {
            version = "1.0";
            name = "Rohde&Schwarz SMR Series";
            // The description holds these defaults: bus address 28 (of 1–30), output level -30dBm
            // (within -30 to 13dBm), Delay taken from the parameter file, and the internal
            // reference. FrequencyRange starts at 10MHz–40GHz and Model at SMR40, and PreInit1
            // overwrites both with what the connected instrument reports.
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
                                                <Val>SMR20</Val>
                                                <Val>SMR27</Val>
                                                <Val>SMR30</Val>
                                                <Val>SMR40</Val>
                                            </Values>
                                            <Value>SMR40</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>10MHz</Min>
                                          <Max>40GHz</Max>
                                          <Value>10MHz - 40GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM070824, SMR40</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }
        
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {            
            // *OPT? is the standard query for installed options, and its reply is split into a
            // list of option names. The check accepts both the long and the short name of the
            // option, so either form of reporting lowers the minimum frequency.
            System.Collections.Generic.List<string> opts = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
            // Without that option the lower limit is 1GHz. For example, an SMR27 without B11 gets
            // 1GHz–27GHz, and with B11 it gets 10MHz–27GHz.
            String min_freq = "1GHz";
            if (opts.Contains("SMR-B11") || opts.Contains("B11"))
            {
                min_freq = "10MHz";
            }
            // A model name not listed here leaves the frequency range as the description set it.
            // The Model parameter below is still set to the reported name.
            switch (devIDNInfo.Model)
            {
                case "SMR20":
                    Utils.SetFrequencyRange(descWrapper, min_freq, "20GHz");
                    break;
                case "SMR27":
                    Utils.SetFrequencyRange(descWrapper, min_freq, "27GHz");
                    break;
                case "SMR30":
                    Utils.SetFrequencyRange(descWrapper, min_freq, "30GHz");
                    break;
                case "SMR40":
                    Utils.SetFrequencyRange(descWrapper, min_freq, "40GHz");
                    break;
            }
            // This replaces the SMR40 default so the description matches the connected instrument.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Service requests are enabled first, then *RST restores the instrument defaults and
            // *CLS clears the status and error registers. The output is switched off so nothing is
            // transmitted until StartMeasurement turns it on.
            EnableSRQ();
            WriteSafe("*RST;*CLS;OUTP:STAT OFF;");
            // "!N/A!" is the value that marks a missing parameter, and in that case the reference
            // source is left at the instrument default after reset.
            string refOsc = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1d);
             
            if (!refOsc.Equals("!N/A!"))
            {
                // Any value other than "Internal" selects the external reference, including
                // unexpected text.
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

        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // With no parameters nothing is sent, and the output keeps whatever state InitDevice
            // or an earlier call left.
            if (parameters == null)
            {
                return;
            }
            
            // Only the presence of the SingleFrequency parameter matters here; its value is not
            // read. The frequency comes from the "Start" parameter.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                string freq = Utils.ReadParameterValue(parameters, "Start", 0, true, 1d);
                // The parameter text is joined into the command as it stands, so it must already
                // be in a form the instrument accepts.
                WriteSafe("FREQUENCY " + freq + ";");

                string power = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true, 1d);                
                WriteSafe("POWER " + power + ";");
                
                //Start RF transmission.
                WriteSafe(":OUTP:STAT ON;");
            }

            // This check runs after the single-frequency block as well, so it can override it. For
            // example, RF = "OFF" sends ":OUTP:STAT OFF;" right after the output was turned on. A
            // missing RF parameter ("!N/A!") leaves the output state unchanged.
            string rf = Utils.ReadParameterValue(parameters, "RF");
            if (!rf.Equals("!N/A!"))
            {
                WriteSafe(":OUTP:STAT " + rf + ";");
            }
        }   
    }
}
