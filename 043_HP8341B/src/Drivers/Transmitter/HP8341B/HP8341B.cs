/*
 * Driver for an HP 8341B or 8350B signal source, driven by text commands sent through an
 * ICommunication card. The constructor sets the driver name, version and an XML description of the
 * settable parameters and fixed device data. QueryIDN identifies the connected unit from its
 * reply. InitDevice puts the source into a fixed starting state. StartMeasurement sets the CW
 * frequency and power level when a single-frequency setting is present, then switches the RF
 * output according to the RF parameter.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Transmitter.HP8341B
{
    [Driver]

    public class HP8341B : DeviceDriver
    {
        public HP8341B()
        {
            // Default values
            version = "1.1";
            name = "Hewlett Packard HP8341B";

            // The IEC entry allows bus addresses 1 to 30 and defaults to 28. PowerLevel is bounded
            // from -75 to 20 dBm and defaults to -10 dBm. PowerLevel and Delay also list
            // ParameterFile as a value, and Delay uses it as its default. Model offers 8341B and
            // 8350B, with 8350B as the default.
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
                                          <Min>-75dBm</Min>
                                          <Max>20dBm</Max>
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
                                      </Parameters>
                                      <DeviceInfo>                                       
                                        <Manufacturer editable='false'>
                                          <Value>Hewlett Packard</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>
                                                <Val>8341B</Val>
                                                <Val>8350B</Val>
                                            </Values>
                                            <Value>8350B</Value>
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
                                          <Value>checked KL080715 8350B</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Sends two commands as separate writes, then reads a single reply string. A null reply
        /// yields null instead of a DeviceInfo.
        /// </summary>
        protected override DeviceInfo QueryIDN(ICommunication card)
        {
            card.Write("CS");
            card.Write("OI");
            string resp = card.ReadString(false);
            if (resp != null)
            {
                // Split always returns at least one element, so vals[0] exists even when the reply
                // has no comma. Only that first field is used.
                string[] vals = resp.Split(',');

                DeviceInfo cardInfo = new DeviceInfo();
                cardInfo.IDNResponse = resp;
                cardInfo.Manufacturer = "HEWLETT PACKARD";
                // The model is matched by substring. If both names occur, 8341B wins because it is
                // tested last. If neither occurs, Model is left unset. For example, the reply "X
                // 8341B,Y" gives Model "8341B".
                if (vals[0].Contains("8350B")) cardInfo.Model = "8350B";
                if (vals[0].Contains("8341B")) cardInfo.Model = "8341B";
                // The serial number is the entire trimmed first field, not just a part of it. In
                // the example above it is "X 8341B".
                cardInfo.SerialNo = vals[0].ToString().Trim();
                cardInfo.Version = "";

                return cardInfo;
            }
            return null;
        }

        /// <summary>
        /// Does nothing, so no instrument-specific step runs before initialisation.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
        }

 
        /// <summary>
        /// Sends all settings as one semicolon-separated string. The parameters argument is not
        /// read.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Hold, modulation off
            WriteSafe("SHMO;AM0;FM0;PM0;");
        }

        /// <summary>
        /// Does nothing, so no command is sent to the source when interrupted.
        /// </summary>
        public override void Interrupt()
        {
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            string powerLevel;
            string frequency;
            
            string RF;

            // Only whether a SingleFrequency parameter exists matters here; its value is never
            // read. Without it, frequency and power stay as they were, and only the RF step below
            // runs.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                frequency = Utils.ReadParameterValue(parameters, "Start", 0, false, 1d);
                // The value read from Start is inserted as text between CW and MZ. For example, a
                // value of "1000" produces the command "CW1000MZ;". The frequency is always
                // written before the power level.
                WriteSafe("CW" + frequency + "MZ;");
                powerLevel = Utils.ReadParameterValue(parameters, "PowerLevel", 0, false, 1d);
                // The power value is wrapped the same way. For example, "-10" becomes "PL-10DB;".
                WriteSafe("PL" + powerLevel + "DB;");
            }


            RF = Utils.ReadParameterValue(parameters, "RF");
            // "!N/A!" means the RF parameter is not available. In that case no RF command is sent
            // and the output keeps its current state.
            if (!RF.Equals("!N/A!"))
            {
                // The comparison is exact and case-sensitive. Only the string "ON" turns the
                // output on. Any other value, such as "on" or "OFF", sends RF0; and switches it
                // off.
                if (RF.Equals("ON"))
                {
                    WriteSafe("RF1;");
                }
                else
                {
                    WriteSafe("RF0;");
                }
            }
        }
    }
}
