/*
 * Drives a Sunol Sciences antenna mast over GPIB by sending text commands through the inherited
 * WriteSafe and QueryCommand helpers. The constructor sets the driver's identity and an XML device
 * description that declares the adjustable parameters and their defaults. PreInit1 copies the
 * identified model into that description. InitDevice resets the device, applies the height limits
 * and moves to the lower limit. StartMeasurement then sets speed and moves to the requested scan
 * height, with moveToHeight, isMastMoving and ReadMastHeight as the overrides for motion and
 * position, and Interrupt to stop.
 */
using System;
using System.Threading;

using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Mast.SunolSciencesMast
{
    /// <summary>
    /// Mast driver whose device-specific behaviour is only these overrides; generic mast handling
    /// such as MoveMast comes from MastDriver.
    /// </summary>
    [Driver]
    public class SunolSciencesMast : MastDriver
    {
        /// <summary>
        /// Last scan target in cm. It is written only in StartMeasurement and keeps its value
        /// across measurements where HeightScan is absent.
        /// </summary>
        private int height;

        public SunolSciencesMast()
        {
            version = "1.1";
            name = "Sunol Sciences Mast";
            
            // Defaults declared here: IEC choices 1 to 30 (default 1), LowerHeight 100,
            // UpperHeight 200/300/400 (default 400), HeightScan default 10, Speed 0 to 3 (default
            // 2) and MovementPrecision 5. Lists marked customval='true' also accept values not
            // listed.
            deviceDescription = "<Devicedescription>\r\n                                      <Parameters>\r\n                                        <IEC>\r\n                                          <Values customval='false'>\r\n                                            <Val>1</Val>\r\n                                            <Val>2</Val>\r\n                                            <Val>3</Val>\r\n                                            <Val>4</Val>\r\n                                            <Val>5</Val>\r\n                                            <Val>6</Val>\r\n                                            <Val>7</Val>\r\n                                            <Val>8</Val>\r\n                                            <Val>9</Val>\r\n                                            <Val>10</Val>\r\n                                            <Val>11</Val>\r\n                                            <Val>12</Val>\r\n                                            <Val>13</Val>\r\n                                            <Val>14</Val>\r\n                                            <Val>15</Val>\r\n                                            <Val>16</Val>\r\n                                            <Val>17</Val>\r\n                                            <Val>18</Val>\r\n                                            <Val>19</Val>\r\n                                            <Val>20</Val>\r\n                                            <Val>21</Val>\r\n                                            <Val>22</Val>\r\n                                            <Val>23</Val>\r\n                                            <Val>24</Val>\r\n                                            <Val>25</Val>\r\n                                            <Val>26</Val>\r\n                                            <Val>27</Val>\r\n                                            <Val>28</Val>\r\n                                            <Val>29</Val>\r\n                                            <Val>30</Val>\r\n                                          </Values>\r\n                                          <Value>1</Value>\r\n                                        </IEC>\r\n                                        <CustomCommand >\r\n                                          <Value></Value>\r\n                                        </CustomCommand>\r\n                                        <LowerHeight unit='cm' type='System.Int32'>\r\n                                          <Values customval='true'>\r\n                                            <Val>100</Val>\r\n                                          </Values>\r\n                                          <Value>100</Value>\r\n                                        </LowerHeight>\r\n                                        <UpperHeight unit='cm' type='System.Int32'>\r\n                                          <Values customval='true'>\r\n                                            <Val>200</Val>\r\n                                            <Val>300</Val>\r\n                                            <Val>400</Val>\r\n                                          </Values>\r\n                                          <Value>400</Value>\r\n                                        </UpperHeight>\r\n                                        <HeightScan unit='cm' type='System.Int32'>\r\n                                          <Values customval='true'>\r\n                                            <Val>5</Val>\r\n                                            <Val>10</Val>\r\n                                            <Val>15</Val>\r\n                                            <Val>20</Val>\r\n                                            <Val>50</Val>\r\n                                            <Val>100</Val>\r\n                                            <Val>ParameterFile</Val>\r\n                                          </Values>\r\n                                          <Value>10</Value>\r\n                                        </HeightScan>\r\n                                        <Speed type='System.Int32'>\r\n                                           <Min>0</Min>\r\n                                           <Max>3</Max> \r\n                                           <Values customval='true'>\r\n                                            <Val>0</Val>\r\n                                            <Val>1</Val>\r\n                                            <Val>2</Val>\r\n                                            <Val>3</Val>\r\n                                          </Values>\r\n                                          <Value>2</Value>\r\n                                        </Speed>\r\n                                        <MovementPrecision unit='cm' type='System.Int32'>\r\n                                          <Value>5</Value>\r\n                                        </MovementPrecision>\r\n                                      </Parameters>\r\n                                      <DeviceInfo>\r\n                                        <Manufacturer>\r\n                                          <Value>SC</Value>\r\n                                        </Manufacturer>\r\n                                        <Model editable='false'>\r\n                                          <Values>\r\n                                            <Val>99V</Val>\r\n                                            <Val>104V</Val>\r\n                                            <Val>106V</Val>\r\n                                          </Values>\r\n                                          <Value>99V</Value>\r\n                                        </Model>\r\n                                        <Type>\r\n                                          <Value>Mast</Value>\r\n                                        </Type>\r\n                                        <Interface editable='false'>  \r\n                                            <Value>GPIB</Value>\r\n                                        </Interface>\r\n                                        <DriverChecked editable='false'>  \r\n                                           <Value>WM100317, SC104V</Value>\r\n                                        </DriverChecked>\r\n                                      </DeviceInfo>\r\n                                    </Devicedescription>";
        }

        override protected void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Replaces the default Model value 99V with whatever model the device reported, so the
            // stored description matches the connected unit.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        

        override public void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Reset and clear the status first, so the limits sent below are not followed by a
            // reset that could discard them.
            WriteSafe("*RST");
            WriteSafe("*CLS");
            string lowerHeight = Utils.ReadParameterValue(parameters, "LowerHeight");
            string upperHeight = Utils.ReadParameterValue(parameters, "UpperHeight");
            // Both limits go in one write, separated by a semicolon. With the defaults this sends
            // "SLL 100;SUL 400". The strings are passed through exactly as read.
            WriteSafe("SLL " + lowerHeight + ";SUL " + upperHeight);
            // Convert.ToInt16 throws on text that is not a whole number or is outside
            // -32768..32767, so an unusual LowerHeight fails here after the limits were already
            // sent.
            MoveMast(Convert.ToInt16(lowerHeight));
        }

        override protected void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // With no commands, neither speed nor height changes, and the height field keeps its
            // previous target.
            if (commands == null)
                return;
            
            string speed = Utils.ReadParameterValue(commands, "Speed");
            // ReadParameterValue returns the literal "!N/A!" for a missing parameter. In that case
            // no SP command is sent and the mast keeps its current speed.
            if (!speed.Equals("!N/A!")) //Speed is not mandatory
                WriteSafe("SP " + speed);
            
            //Ggf. Hoehenvorgabe aus Testdefinition holen
            SettingsParameterWrapper heightp = commands.GetParameter("HeightScan");
            if (heightp != null)
            {
                // The cast unboxes ConvertedValue and throws InvalidCastException unless it holds
                // an int.
                height = (int) heightp.ConvertedValue;
                heightp = commands.GetParameter("NoWait");
                // Only an exact Boolean.TrueString ("True") selects the non-waiting move. Any
                // other NoWait text, or no NoWait parameter at all, waits for the mast to stop.
                if (heightp != null && heightp.Value.Equals(Boolean.TrueString))
                {
                    MoveMast(height, true);
                }
                else
                    MoveMast(height);
            }
        }

        //Parameter: Heighttarget in cm
        override protected void moveToHeight(int targetHeight, bool nowaitforstop)
            {
            // Sends the target as a whole number of cm, e.g. 150 becomes "GOTO 150".
            WriteSafe("GOTO " + targetHeight);
            if (!nowaitforstop)
            {
                // The do-while sleeps 200 ms before the first check, so the mast has time to start
                // before motion is tested. The loop keeps going until isMastMoving returns false.
                do
                {
                    System.Threading.Thread.Sleep(200);
                } while (isMastMoving());
            }
          }

        override protected bool isMastMoving()
        {
            // No motion-status command is sent here. The answer comes entirely from the inherited
            // isMastMovingDifferntialCheck.
            return isMastMovingDifferntialCheck();
        }

        override protected int ReadMastHeight()
        {
            // The "CP" reply is turned into a double by StringToDouble and then cast to int, which
            // truncates toward zero, so a reply of 123.7 gives 123.
            return (int)Daltalix.Measurement.Settings.Utility.StringToDouble(QueryCommand("CP"));
        }

        override public void Interrupt()
        {
            // Sends the stop command and returns at once without waiting for the mast to settle.
            WriteSafe("ST");
        }

     }
   }
