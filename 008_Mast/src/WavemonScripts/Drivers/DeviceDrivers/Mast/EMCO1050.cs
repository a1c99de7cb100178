/*
 * Drives a motorised mast through text commands, reading its position with "CP" and sending "UP",
 * "DN" and "ST" to start and stop travel. InitDevice writes the lower and upper limits, takes the
 * stop tolerance from MovementPrecision and sends the mast to the lower height. StartMeasurement
 * passes each HeightScan target to the inherited MoveMast. moveToHeight starts travel, polls the
 * height until it is within the tolerance of the target, sends "ST", then waits until motion
 * ceases, either on the caller's thread or on a background thread. The mastMovementStarted flag is
 * shared by that polling loop, isMastMoving and Interrupt, and any of them can end a move by
 * clearing it.
 */
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using System;
using System.Threading;
using Settings = Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Mast.EMCO1050
{
    /// <summary>
    /// Mast driver whose settings, limits and defaults come from the XML description built in the
    /// constructor.
    /// </summary>
    [Driver]
    public class EMCO1050 : MastDriver
    {
        /// <summary>
        /// Last target height in cm taken from the HeightScan parameter.
        /// </summary>
        private int height;
        /// <summary>
        /// Tolerance in cm around the target, taken from MovementPrecision. A move is skipped when
        /// the mast is already this close, and the stop command is sent once the mast comes this
        /// close.
        /// </summary>
        private int stoplimit;
        /// <summary>
        /// Set when a move starts. Cleared by isMastMoving once two readings match, or by
        /// Interrupt, and clearing it ends the polling loop in moveToHeight.
        /// </summary>
        private bool mastMovementStarted;
        private bool opcSet; // OPC = OperationComplete          


        /// <summary>
        /// Builds the XML description: IEC choices 1 to 30 with default 8, lower height 100 cm,
        /// upper height 200, 300 or 400 cm with default 400, scan step default 10 cm, and movement
        /// precision 2 cm.
        /// </summary>
        public EMCO1050()
        {
            version = "1.0";
            name = "EMCO1050";
            deviceDescription = @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='false'>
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
                                          <Value>8</Value>
                                        </IEC>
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
                                       <MovementPrecision unit='cm' type='System.Int32'>
                                          <Value>2</Value>
                                        </MovementPrecision>                                                                       
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer>
                                          <Value>EMCO</Value>
                                        </Manufacturer>
                                        <Model>
                                          <Value>1050</Value>
                                        </Model>
                                        <Type>
                                          <Value>Mast</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                           <Value>WM090325, EMCO1050</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Sends the current-position query in place of an identity query and stores that reply as
        /// the IDN response. Manufacturer and model are fixed, and serial number and version are
        /// empty.
        /// </summary>
        protected override DeviceInfo QueryIDN(ICommunication card)
        {
            //
            // *IDN? gibt es nicht.
            //
            string idn = QueryCommand("CP");
            // Uebernehmen
            DeviceInfo di = new DeviceInfo()
               {
                  IDNResponse = idn,
                  Manufacturer = "EMCO",
                  Model = "1050",
                  SerialNo = String.Empty,
                  Version = String.Empty,
               };

            return di;
        }


        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Despite its name, iec holds the LowerHeight value, which is used both as the lower
            // limit and as the first target.
            string iec = Utils.ReadParameterValue(parameters, "LowerHeight", 0, false, 1);
            string upperheight = Utils.ReadParameterValue(parameters, "UpperHeight", 0, false, 1);

            // With the default heights the device receives "LD 100 CM LL" and then "LD 400 CM UL".
            WriteSafe("LD " + iec + " CM LL");
            WriteSafe("LD " + upperheight + " CM UL");
            string minMovement = Utils.ReadParameterValue(parameters, "MovementPrecision", 0, false, 1);
            // The cast truncates toward zero, so a precision of 2.7 gives a tolerance of 2 cm.
            stoplimit = (int)Settings.Utility.StringToDouble(minMovement);
            // The lower height must be an integer string in Int16 range, or Convert.ToInt16 throws
            // before the mast moves.
            MoveMast(Convert.ToInt16(iec), false);
        }


        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // A null command set leaves the mast where it is.
            if (commands == null)
            {
                return;
            }

            SettingsParameterWrapper p = null;
            // Without a HeightScan parameter nothing moves, so commands that carry no height are
            // ignored.
            p = commands.GetParameter("HeightScan");
            // Scanning ?
            if (p != null)
            {
                height = (int)p.ConvertedValue;
                p = commands.GetParameter("NoWait");
                // Only the exact string "True" selects the non-blocking move; a missing NoWait or
                // any other value makes the caller wait until the mast stops.
                if (p != null && p.Value.Equals(Boolean.TrueString))
                {
                    MoveMast(height, true);
                }
                else
                {
                    MoveMast(height, false);
                }
            }
        }

        protected override void moveToHeight(int targetHeight, bool nowaitforstop)
        {
            int curr_height = ReadMastHeight();
            string command = "";
            string resp;
            int mast_curr_speed;
            // A target equal to the current height counts as downward, but the distance check
            // below stops any command from being sent in that case.
            if (targetHeight > curr_height)
            {
                command = "UP";
                resp = QueryCommand("UL");
            }
            else
            {
                command = "DN";
                resp = QueryCommand("LL");
            }
            mast_curr_speed = (int)Settings.Utility.StringToDouble(resp);
            // start moving
            int currHeight_to_targetHeight = Math.Abs(targetHeight - curr_height);
            curr_height = ReadMastHeight();

            // Travel starts only when the distance exceeds the tolerance. For example, at 100 cm
            // with a target of 101 and a tolerance of 2 nothing is sent, and a distance exactly
            // equal to the tolerance also sends nothing.
            if (currHeight_to_targetHeight > stoplimit)
            {
                // Set before the drive command so that the polling loop and isMastMoving treat the
                // mast as in motion.
                mastMovementStarted = true;
                WriteSafe(command);
                // Polls the height, stops the mast near the target, then waits for standstill. The
                // same delegate runs inline or on a thread.
                ThreadStart stopAtTarget = () =>
                {
                    bool movementlimit = false;
                    do
                    {
                        int height;
                        height = ReadMastHeightThreadSafe();

                        if (command == "UP")
                        {
                            // Going up, the stop is sent once height reaches target minus
                            // tolerance. With a target of 300 and a tolerance of 2, a reading of
                            // 298 ends the loop.
                            if (height - targetHeight + stoplimit >= 0)
                            {
                                movementlimit = true;
                            }
                        }
                        else
                        {
                            // Going down, the stop is sent once height falls to target plus
                            // tolerance. With a target of 100 and a tolerance of 2, a reading of
                            // 102 ends the loop.
                            if (height - targetHeight - stoplimit <= 0)
                            {
                                movementlimit = true;
                            }
                        }
                        // A cleared flag, from Interrupt or a stationary reading, also ends
                        // polling, so the stop is still sent.
                        if (mastMovementStarted == false)
                        {
                            movementlimit = true;
                        }
                    }
                    while (movementlimit == false);
                    // stop mast movement now 
                    WriteSafe("ST");
                    // Sleeps at least once, then repeats in 200 ms steps until the motion check
                    // reports standstill.
                    do
                    {
                        Thread.Sleep(200); // wait for a while
                    } while (isMastMovingThreadSafe());
                };
                // With nowaitforstop the delegate runs on a background thread that does not keep
                // the process alive, and its exceptions are only written to the console. Otherwise
                // the caller blocks until the mast has stopped.
                if (nowaitforstop)
                    new Thread(() => { try { stopAtTarget(); } catch (Exception e) { Console.WriteLine("EMCO1050: " + e.Message); } }) { IsBackground = true }.Start();
                else
                    stopAtTarget();
            }

        }

        /// <summary>
        /// Returns false without querying when no move is flagged. Otherwise it compares two
        /// position readings taken 200 ms apart, reports motion only if they differ, and clears the
        /// flag when they match.
        /// </summary>
        protected override bool isMastMoving()
        {
            if (mastMovementStarted == true)
            {
                int currHeight;
                int nextHeight;
                currHeight = ReadMastHeight();
                Thread.Sleep(200); //Delay 200 ms
                nextHeight = ReadMastHeight();
                bool motion;
                if (currHeight == nextHeight)
                {
                    motion = false;
                }
                else
                {
                    motion = true;
                }
                if (motion == false)
                {
                    mastMovementStarted = false;
                }
                // true -> moving 
                return motion;
            }
            return false;
        }

        /// <summary>
        /// Parses the position reply and truncates it to whole centimetres, so 123.9 becomes 123.
        /// </summary>
        protected override int ReadMastHeight()
        {
            string curr_height = QueryCommand("CP");
            return (int)(Settings.Utility.StringToDouble(curr_height));
        }


        /// <summary>
        /// Sends the stop command and clears the flag, so a polling loop on a background thread
        /// leaves its loop at its next check.
        /// </summary>
        public override void Interrupt()
        {
            WriteSafe("ST");
            mastMovementStarted = false;
            Console.WriteLine("EMCOMast: Measurement Interrupted!");
        }

    }
}
