using System;

using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;


namespace Daltalix.Hardware.Drivers.Mast.EMControl
{
    /// <summary>
    /// Driver for a mast unit addressed by slot and device ID over a shared card. Every command
    /// goes out through WriteSafe or QueryCommand with that prefix.
    /// </summary>
    [DriverAttribute]
    public class EMControl : Daltalix.Hardware.Common.MastDriver
    {
        

        /// <summary>
        /// Set first from the description in QueryIDN, then from the parameters in InitDevice.
        /// </summary>
        private string slotNumber; // number of mast slot of EM Control. Always will be communicated with via this slot.
        private string deviceID; // ID of the mast. Can be A or B.
        private int height;
        bool mastMovementStarted;
        private bool opcSet;




        public EMControl()
        {
            version = "1.2";
            name = "EMControl";

            // Default parameters: Speed is limited to 1..8, and HeightScan may take the value
            // "ParameterFile" as well as a number of centimetres.
            deviceDescription = @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='true'>
                                            <Val>192.168.0.1</Val>                                            
                                          </Values>
                                          <Value>192.168.0.1</Value>
                                        </IEC>
                                        <Slot>
                                          <Values customval='true'>
                                            <Val>1</Val>
                                            <Val>2</Val>
                                            <Val>3</Val>
                                            <Val>4</Val>
                                            <Val>5</Val>
                                            <Val>6</Val>
                                            <Val>7</Val>
                                          </Values>
                                          <Value>1</Value>
                                        </Slot>
                                        <DeviceID>
                                          <Values customval='false'>
                                            <Val>A</Val>
                                            <Val>B</Val>                                            
                                          </Values>
                                          <Value>A</Value>
                                        </DeviceID>
                                        <CustomCommand >
                                          <Value></Value>
                                        </CustomCommand>
                                        <LowerHeight unit='cm' type='System.Int32'>
                                          <Values customval='true'>
                                            <Val>100</Val>
                                          </Values>
                                          <Value>100</Value>
                                        </LowerHeight>
                                        <UpperHeight unit='cm' type='System.Int32'>
                                          <Values customval='true'>
                                            <Val>200</Val>
                                            <Val>300</Val>
                                            <Val>400</Val>
                                          </Values>
                                          <Value>400</Value>
                                        </UpperHeight>
                                        <HeightScan unit='cm' type='System.Int32'>
                                          <Values customval='true'>
                                            <Val>5</Val>
                                            <Val>10</Val>
                                            <Val>15</Val>
                                            <Val>20</Val>
                                            <Val>50</Val>
                                            <Val>100</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10</Value>
                                        </HeightScan>
                                        <Speed type='System.Int32'>
                                           <Min>1</Min>
                                           <Max>8</Max> 
                                           <Values customval='false'>
                                            <Val>1</Val>
                                            <Val>2</Val>
                                            <Val>3</Val>
                                            <Val>4</Val>
                                            <Val>5</Val>
                                            <Val>6</Val>
                                            <Val>7</Val>
                                            <Val>8</Val>                                            
                                          </Values>
                                          <Value>3</Value>
                                        </Speed>
                                        <MovementPrecision unit='cm' type='System.Int32'>
                                          <Value>5</Value>
                                        </MovementPrecision>                                                                       
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer>
                                          <Value>ETS-Lindgren</Value>
                                        </Manufacturer>
                                        <Model>
                                            <Values>
                                                <Val>EMCONTROL 7006-001</Val>
                                            </Values>
                                          <Value>EMCONTROL 7006-001</Value>
                                        </Model>
                                        <Type>
                                          <Value>Mast</Value>
                                        </Type>
                                        <Interface editable='true'>  
                                          <Values customval='false'>
                                            <Val>GPIB</Val>     
                                            <Val>TCPIP</Val>     
                                          </Values> 
                                          <Value>GPIB</Value>
                                        </Interface>
                                      </DeviceInfo>
                                    </Devicedescription>";                                                                        

        }






        protected override DeviceInfo QueryIDN(ICommunication card)
        {

            System.Xml.XmlDocument descXml = new System.Xml.XmlDocument();
            descXml.LoadXml(GetDescription());
            DeviceDescriptionWrapper descWrapper = new DeviceDescriptionWrapper((System.Xml.XmlElement)descXml.FirstChild);
            // temporarily get slot number
            SettingsParameterWrapper par = descWrapper.GetParameter("Slot");
            slotNumber = Utils.ReadParameterValue(descWrapper, "Slot");


            // The slot prefix is read from the description here because InitDevice has not yet
            // run. The IDN query carries only the slot, with no device ID.
            card.Write(slotNumber + ":*IDN?" + '\n');
            DeviceInfo devIDNInfo = HardwareWorker.ParseIDNString(card.ReadString());
            // A reply that does not parse gets exactly one retry; if that fails too, null is
            // returned to the caller.
            if (devIDNInfo == null)
            {
                card.Write(slotNumber + ":*IDN?" + '\n');
                devIDNInfo = HardwareWorker.ParseIDNString(card.ReadString());
            }

            return devIDNInfo;
        }

        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Replaces the Model parameter with the model the device reports, so devIDNInfo must
            // not be null here.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

       

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // set remote mode
            WriteSafe("TWR NRM"); // return card to normal operation
            slotNumber = Utils.ReadParameterValue(parameters, "Slot");            
            deviceID = Utils.ReadParameterValue(parameters, "DeviceID");
            string lowerHeight = Utils.ReadParameterValue(parameters, "LowerHeight");
            string upperHeight = Utils.ReadParameterValue(parameters, "UpperHeight");

            // set mast limits
            WriteSafe("LL " + lowerHeight);
            WriteSafe("UL " + upperHeight);

            // move mast to lower position
            MoveMast((int)Convert.ToInt16(lowerHeight), false);                    
        }





        protected override void WriteSafe(string command)
        {
            // Every command is prefixed with slot and device ID and ended with a newline, e.g.
            // slot "1", ID "A", "LL 100" gives "1ALL 100\n".
            base.WriteSafe(slotNumber +  deviceID + command + "\n");
        }

        protected string QueryCommand(string query)
        {
            // Queries use the same framing as WriteSafe, e.g. "1ACP?\n".
            return base.QueryCommand(slotNumber + deviceID + query + "\n");
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            if (commands == null)
            {
                return;
            }

            SettingsParameterWrapper par = null;

            // Preparing device for measurement
            // set mast speed            

            string speed = Utils.ReadParameterValue(commands, "Speed");
            // "!N/A!" means no speed value was supplied, so the device keeps its current speed.
            // Otherwise "3" is sent as "S3".
            if (!speed.Equals("!N/A!"))
            {
                WriteSafe("S" + speed);            
            }

            // start mast movement
            par = commands.GetParameter("HeightScan");
            // Without a HeightScan parameter the mast is not moved.
            if (par != null)
            {                                                
                // Kept as the last requested scan height.
                height = (int)par.ConvertedValue;

                par = commands.GetParameter("NoWait");
                // Only the exact string "True" selects the non-blocking move; any other value, or
                // no NoWait parameter, waits for the mast to stop.
                if (par != null && par.Value.Equals(Boolean.TrueString))
                {
                    MoveMast(height, true);
                }
                else
                {
                    MoveMast(height, false);
                }
            }

            return;
        }

        protected override void moveToHeight(int targetHeight, bool nowaitforstop)
        {
            WriteSafe("SK " + targetHeight);            
            if (!nowaitforstop)
            {
                // The sleep runs before the first poll, so the device has 200 ms to report motion.
                // The loop then polls every 200 ms for as long as isMastMoving returns true.
                do
                {
                    System.Threading.Thread.Sleep(200);
                }
                while (isMastMoving());
            }
        }

        protected override bool isMastMoving()
        {
            // Any trimmed reply other than "0" counts as moving, including an empty or unexpected
            // reply.
            return !(QueryCommand("DIR?").Trim().Equals("0")); 
        }

        protected override int ReadMastHeight()
        {            
            string response = Utility.TrimUnit(QueryCommand("CP?"));
            try
            {
                // The fraction is cut toward zero, e.g. "123.7" gives 123.
                return (int)Utility.StringToDouble(response);
            }
            catch (System.Exception)
            {
                Console.WriteLine("Invalid height string: " + response);
                // A reply that cannot be parsed reads as height 0, the same value as a real
                // reading of 0.
                return 0;
            }                                
        }



        
        public override void Interrupt()
        {
            // Sends the stop command and returns at once without waiting for the mast to halt.
            WriteSafe("ST"); // stop mast
        }
    }
}
