/*
 * Driver for a GPIB signal source that publishes its settable parameters as an XML description,
 * narrows the advertised frequency range once the identified model is known, and drives the
 * instrument with text commands. The base class supplies the I/O primitives (Write, ReadInt,
 * QueryCommand) and calls the overrides: PreInit1 adjusts the description from identification
 * data, InitDevice resets the unit and selects the reference oscillator, StartMeasurement sets
 * carrier frequency and level, and Interrupt turns the RF output off. Every setting command in
 * this class goes through WriteSafe, which appends an operation-complete request and checks the
 * status registers, throwing DeviceErrorException when the instrument reports an error.
 */
using System;
using Daltalix.Hardware.Communication;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Transmitter.MA2025
{
    [Driver]
    public class MA2024 : DeviceDriver
    {
        /// <summary>
        /// Sets the driver identity and the default description. The description defaults to model
        /// 2025 with its full 9kHz to 2.51GHz range, a 0dBm power level within -140dBm to 13dBm,
        /// and the internal reference oscillator.
        /// </summary>
        public MA2024()
        {
            version = "1.2";
            name = "Marconi 202x";
            // The FrequencyRange and Model entries here match the widest model. PreInit1
            // overwrites both once the real model is read from the device.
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
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </PowerLevel>
                                        <ReferenceOscilator>
                                          <Values>
                                            <Val>Internal</Val>
                                            <Val>Internal Out</Val>
                                            <Val>External In</Val>                                            
                                          </Values>
                                          <Value>Internal</Value>
                                        </ReferenceOscilator>                                                                                                              
                                      </Parameters>
                                      <DeviceInfo>                                       
                                        <Manufacturer editable='false'>
                                          <Value>MARCONI INSTRUMENTS</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>
                                                <Val>2023</Val>
                                                <Val>2024</Val>
                                                <Val>2025</Val>
                                            </Values>
                                            <Value>2025</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>2.51GHz</Max>
                                          <Value>9kHz - 2.51GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>Tested MK120202</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Runs with the identification info already parsed. It narrows the range for the three
        /// known models. For any other model string, the switch matches nothing and the range stays
        /// at the default, but the Model value is still overwritten.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // *OPT? is the IEEE 488.2 option identification query, so the reply lists the options
            // installed in the instrument.
            HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));

            // For example, a device reporting model "2024" ends up advertising 9kHz to 2.4GHz.
            switch (devIDNInfo.Model)
            {
                case "2023":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "1.2GHz");
                    break;
                case "2024":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "2.4GHz");
                    break;
                case "2025":
                    Utils.SetFrequencyRange(descWrapper, "9kHz", "2.51GHz");
                    break;
            }

            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }
        /// <summary>
        /// A null command, or one carrying the "!N/A!" marker that Utils.ReadParameterValue returns
        /// for an unavailable value, is dropped without any I/O or error.
        /// </summary>
        protected override void WriteSafe(string command)
        {
            if ((command != null) && (!(command.Contains("!N/A!"))))
            {
                // The semicolon separates the command from the appended *OPC in one message, e.g.
                // "CFRQ 100MHz" is sent as "CFRQ 100MHz;*OPC".
                if (!(command.EndsWith(";")))
                    command = command + ";";

                Write(command + "*OPC");
                // The status byte reply is read as an integer right after this write, so the query
                // and the read must stay paired with nothing in between.
                Write("*STB?");

                // The event status register is consulted only when bit 7 (value 128) of the status
                // byte is set. Otherwise the command counts as successful. If bit 7 is set but
                // none of the four error bits are, the method also returns normally.
                if ((ReadInt() & 128) > 0)
                {
                    Write("*ESR?");
                    // The bits are tested in ascending order, so the first match decides the
                    // message. For example, res = 48 (bits 4 and 5) throws "Execution error." and
                    // never reports the command error.
                    int res = ReadInt();
                    // this bit is set on a query error :
                    if ((res & 4) > 0)
                        throw new DeviceErrorException("Query error.");

                    // a bit is set if a device dependent error occurs :
                    if ((res & 8) > 0)
                        throw new DeviceErrorException("Device-dependent error.");

                    // a bit is set if an execution error occurs :
                    if ((res & 16) > 0)
                        throw new DeviceErrorException("Execution error.");

                    // this bit is set if a command error occurs :
                    if ((res & 32) > 0)
                        throw new DeviceErrorException("Command error.");
                }
            }
        }

        /// <summary>
        /// SRQ is enabled before any command is sent. *CLS follows *RST so that status left over
        /// from earlier activity cannot make later WriteSafe checks throw. RFLV:ON switches the RF
        /// output on.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();

            WriteSafe("*RST");
            WriteSafe("*CLS");
            WriteSafe("RFLV:ON");

            // A "!N/A!" result skips oscillator setup entirely, leaving whatever *RST selected.
            string reflevel = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1d);
            if (!reflevel.Equals("!N/A!"))
            {
                // Only the exact strings "Internal" and "Internal Out" select internal modes. Any
                // other value, expected or not, falls through to the external input command.
                if (reflevel.Equals("Internal"))
                {
                    WriteSafe("FSTD INT");
                }
                else if (reflevel.Equals("Internal Out"))
                {
                    WriteSafe("FSTD INT10OUT");
                }
                else
                    WriteSafe("FSTD EXT10IND");
            }
        }

        /// <summary>
        /// Because this goes through WriteSafe, a device error while switching off surfaces as
        /// DeviceErrorException.
        /// </summary>
        public override void Interrupt()
        {
            WriteSafe("RFLV:OFF");
        }

        /// <summary>
        /// Nothing is sent unless the description contains a "SingleFrequency" parameter.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            SettingsParameterWrapper cparFreq = parameters.GetParameter("SingleFrequency");

            if (cparFreq != null)
            {
                // The frequency comes from the "Start" parameter. If it is unavailable, the
                // command becomes "CFRQ !N/A!", which WriteSafe drops, so the instrument keeps its
                // previous frequency.
                string frequency = Utils.ReadParameterValue(parameters, "Start", 0, true, 1d);
                WriteSafe("CFRQ " + frequency);

                // The level is read and sent independently of the frequency, so an unavailable
                // level is skipped in the same way while the frequency is still applied.
                string powerlevel = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true, 1d);
                WriteSafe("RFLV " + powerlevel);
            }
        }
    }
}
