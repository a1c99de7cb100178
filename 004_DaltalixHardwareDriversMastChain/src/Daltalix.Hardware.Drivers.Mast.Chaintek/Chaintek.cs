/*
 * Drives a mast by sending text commands and reading heights back. The parameters it accepts are
 * declared as an XML description. InitDevice writes the lower and upper limits to the device,
 * stores the movement precision and moves to the lower height. StartMeasurement may set the speed,
 * then moves to the HeightScan height, waiting or not according to NoWait. moveToHeight starts
 * travel up or down, polls the reported height until it is within the precision of the target,
 * then sends ST. The mastMovementStarted flag is shared by that polling, isMastMoving and
 * Interrupt, and clearing it ends the polling early.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using System.Threading;

namespace Daltalix.Hardware.Drivers.Mast.Chaintek
{
    /// <summary>
    /// Sends LL, UL, SS#, UP, DN and ST as plain text, and reads values with the CP?, UL? and LL?
    /// queries, turning replies into whole numbers.
    /// </summary>
    [Driver]
    public class Chaintek : MastDriver
    {
        #region Private

        /// <summary>
        /// Target height taken from the HeightScan parameter of the last StartMeasurement call.
        /// </summary>
        private int height;
        /// <summary>
        /// Tolerance from MovementPrecision: a move is skipped when the target is no farther than
        /// this, and travel is stopped once the mast comes within this distance of the target.
        /// </summary>
        private int stoplimit;
        /// <summary>
        /// Set when travel starts and cleared by Interrupt, or when isMastMoving sees two equal
        /// readings; a cleared flag ends the stop-polling loop at its next check.
        /// </summary>
        private bool mastMovementStarted;
        private bool opcSet;
        #endregion


        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        public Chaintek()
        {
            version = "1.0";
            name = "Chaintek";
            // Each parameter lists its offered values under Values and its default under Value.
            // For example, IEC offers 1 to 30 with a default of 8, Speed is bounded by Min 1 and
            // Max 25 with a default of 15, and MovementPrecision defaults to 2 cm and becomes
            // stoplimit in InitDevice.
            deviceDescription = "<Devicedescription>\r\n" +
                                     "<Parameters>\r\n" +
                                        "<IEC>\r\n" +
                                          "<Values customval='false'>\r\n" +
                                            "<Val>1</Val>\r\n" +
                                            "<Val>2</Val>\r\n" +
                                            "<Val>3</Val>\r\n" +
                                            "<Val>4</Val>\r\n" +
                                            "<Val>5</Val>\r\n" +
                                            "<Val>6</Val>\r\n" +
                                            "<Val>7</Val>\r\n" +
                                            "<Val>8</Val>\r\n" +
                                            "<Val>9</Val>\r\n" +
                                            "<Val>10</Val>\r\n" +
                                            "<Val>11</Val>\r\n" +
                                            "<Val>12</Val>\r\n" +
                                            "<Val>13</Val>\r\n" +
                                            "<Val>14</Val>\r\n" +
                                            "<Val>15</Val>\r\n" +
                                            "<Val>16</Val>\r\n" +
                                            "<Val>17</Val>\r\n" +
                                            "<Val>18</Val>\r\n" +
                                            "<Val>19</Val>\r\n" +
                                            "<Val>20</Val>\r\n" +
                                            "<Val>21</Val>\r\n" +
                                            "<Val>22</Val>\r\n" +
                                            "<Val>23</Val>\r\n" +
                                            "<Val>24</Val>\r\n" +
                                            "<Val>25</Val>\r\n" +
                                            "<Val>26</Val>\r\n" +
                                            "<Val>27</Val>\r\n" +
                                            "<Val>28</Val>\r\n" +
                                            "<Val>29</Val>\r\n" +
                                            "<Val>30</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>8</Value>\r\n" +
                                        "</IEC>\r\n" +
                                        "<CustomCommand >\r\n" +
                                          "<Value></Value>\r\n" +
                                        "</CustomCommand>\r\n" +                                         
                                        "<LowerHeight unit='cm' type='System.Int32'>\r\n" +
                                          "<Values customval='true'>\r\n" +
                                            "<Val>100</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>100</Value>\r\n" +
                                        "</LowerHeight>\r\n" +
                                        "<UpperHeight unit='cm' type='System.Int32'>\r\n" +
                                          "<Values customval='true'>\r\n" +
                                            "<Val>200</Val>\r\n" +
                                            "<Val>300</Val>\r\n" +
                                            "<Val>400</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>400</Value>\r\n" +
                                        "</UpperHeight>\r\n" +
                                        "<HeightScan unit='cm' type='System.Int32'>\r\n" +
                                          "<Values customval='true'>\r\n" +
                                            "<Val>5</Val>\r\n" +
                                            "<Val>10</Val>\r\n" +
                                            "<Val>15</Val>\r\n" +
                                            "<Val>20</Val>\r\n" +
                                            "<Val>50</Val>\r\n" +
                                            "<Val>100</Val>\r\n" +
                                            "<Val>ParameterFile</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>10</Value>\r\n" +
                                        "</HeightScan>\r\n" +
                                        "<Speed type='System.Int32'>\r\n" +
                                           "<Min>1</Min>\r\n" +
                                           "<Max>25</Max> \r\n" +
                                           "<Values customval='true'>\r\n" +
                                            "<Val>1</Val>\r\n" +
                                            "<Val>5</Val>\r\n" +
                                            "<Val>10</Val>\r\n" +
                                            "<Val>15</Val>\r\n" +
                                            "<Val>20</Val>\r\n" +
                                            "<Val>25</Val>\r\n" +
                                          "</Values>\r\n" +
                                          "<Value>15</Value>\r\n" +
                                        "</Speed>\r\n" +
                                       "<MovementPrecision unit='cm' type='System.Int32'>\r\n" +
                                          "<Value>2</Value>\r\n" +
                                        "</MovementPrecision>\r\n" +                                 
                                      "</Parameters>\r\n" +
                                      "<DeviceInfo>\r\n" +
                                        "<Manufacturer>\r\n" +
                                          "<Value>MaxFull</Value>\r\n" +
                                        "</Manufacturer>\r\n" +
                                        "<Model>\r\n" +
                                          "<Value>MF7802</Value>\r\n" +
                                        "</Model>\r\n" +
                                        "<Type>\r\n" +
                                          "<Value>Mast</Value>\r\n" +
                                        "</Type>\r\n" +
                                        "<Interface editable='false'>  \r\n" +
                                            "<Value>GPIB</Value>\r\n" +
                                        "</Interface>\r\n"+
                                        "<DriverChecked editable='false'>  \r\n" +
                                           "<Value>WM090722 not tested, Chaintek</Value>\r\n" +
                                        "</DriverChecked>\r\n" +
                                      "</DeviceInfo>\r\n" +
                                    "</Devicedescription>";

		}
        #endregion


        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Both limits are read as raw strings and forwarded unchanged, so with the defaults
            // the device receives "LL 100" and "UL 400".
            string lowerheight = Utils.ReadParameterValue(parameters, "LowerHeight", 0, false);
            string upperheight = Utils.ReadParameterValue(parameters, "UpperHeight", 0, false);

            WriteSafe("LL " + lowerheight);
            WriteSafe("UL " + upperheight);

            // stoplimit is set before the move below because moveToHeight compares the distance
            // and the stop point against it; the double is truncated, so 2.9 would give 2.
            string precision = Utils.ReadParameterValue(parameters, "MovementPrecision", 0, false);
            stoplimit = (int)Utility.StringToDouble(precision);

            // Convert.ToInt16 throws if the lower height is not a whole number within the Int16
            // range; false means the move waits for the mast to stop.
            MoveMast(Convert.ToInt16(lowerheight), false);                        
        }
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // Without commands, no speed is sent and the mast is not moved.
            if (commands == null)
                return;

            // The literal !N/A! is returned for a missing Speed, and only then is the SS# command
            // skipped.
            string speed = Utils.ReadParameterValue(commands, "Speed", 0, false);
            if (!speed.Equals("!N/A!"))
                WriteSafe("SS# " + speed);
            
            SettingsParameterWrapper dp = commands.GetParameter("HeightScan");
            // Without a HeightScan parameter the speed may already have been sent, but no move
            // happens.
            if (dp == null)
                return;
            height = (int)dp.ConvertedValue;

            // NoWait counts only when present and exactly equal to Boolean.TrueString ("True"); a
            // lower-case "true" falls through to the waiting move.
            dp = commands.GetParameter("NoWait");
            if (dp != null)
                if (dp.Value.Equals(Boolean.TrueString))
                {
                    MoveMast(height, true);                    
                    return;
                }

            MoveMast(height, false);
        }
        protected override void moveToHeight(int targetHeight, bool nowaitforstop)
        {            
            // The current height decides the direction. A target equal to it takes the DN branch,
            // but the distance check below then skips the move.
            int cpheight = ReadMastHeight();          
            string direction = "";
            string heightlimit = "";
            if (targetHeight > cpheight)
            {
                direction = "UP";
                heightlimit = QueryCommand("UL?");
            }
            else
            {
                direction = "DN";
                heightlimit = QueryCommand("LL?");
            }
            int chaintekheightlimit = (int)Utility.StringToDouble(heightlimit);

            // Example: at 100 cm with target 300 and stoplimit 2 the difference is 200, so travel
            // starts; at 99 with target 100 the difference is 1, nothing is sent and the call
            // returns at once.
            int heightdifference = Math.Abs(targetHeight - cpheight);
            cpheight = ReadMastHeight();
            if (heightdifference > stoplimit)
            {                
                // The flag is raised before the direction command so that isMastMoving and the
                // polling loop treat the mast as moving from the first reading.
                mastMovementStarted = true;
                WriteSafe(direction);
                
                // This stop logic runs either on the caller's thread or on a background thread, so
                // it uses the thread-safe height read and movement check.
                ThreadStart stopAtTarget = () =>
                {
                    bool mastreachedheight = false;
                    do
                    {
                        // Heights are queried back to back, with no pause, until a stop condition
                        // holds.
                        int cp = ReadMastHeightThreadSafe();
                 
                        // Going up, the loop ends at the first reading at or above target minus
                        // stoplimit (298 for target 300 and stoplimit 2). Going down, it ends at
                        // the first reading at or below target plus stoplimit (102 for target
                        // 100).
                        if (direction == "UP")
                        {
                            if (cp - targetHeight +  stoplimit >= 0)
                                mastreachedheight = true;
                        }
                        else
                        {
                            if (cp - targetHeight - stoplimit <= 0)
                                mastreachedheight = true;
                        }
                        // A flag cleared by Interrupt or isMastMoving ends the loop even if the
                        // target was not reached.
                        if (!mastMovementStarted)
                            mastreachedheight = true;

                    }while(!mastreachedheight);
                    // After ST the loop waits in 200 ms steps until movement is no longer
                    // reported, so a waiting caller returns only once the mast is still.
                    WriteSafe("ST");
                    do
                    {
                        Thread.Sleep(200);
                    } while (isMastMovingThreadSafe());
                };
                // On the background thread the caller continues at once. Any exception is caught
                // and written to the console, since an unhandled exception on a thread would end
                // the process, and IsBackground keeps the thread from holding the process open.
                if (nowaitforstop)
                    new Thread(() => { try { stopAtTarget(); } catch (Exception e) { Console.WriteLine("Chaintek: " + e.Message); } }) { IsBackground = true }.Start();
                else
                    stopAtTarget();
            }
        }
        protected override bool isMastMoving()
        {
            // With no started movement, no query is sent and the mast counts as still.
            if (mastMovementStarted == true)
            {
                // Movement is judged from two CP? readings 200 ms apart; equal whole-number
                // readings count as stopped and clear the flag, which also ends any stop-polling
                // loop still running.
                int cpheight1 = ReadMastHeight();
                Thread.Sleep(200);
                int cpheight2 = ReadMastHeight();
                if (cpheight1 == cpheight2)
                    mastMovementStarted = false;

                if (cpheight1 == cpheight2)
                    return false;

                return true;
            }
            else
                return false;
        }

        protected override int ReadMastHeight()
        {
            // The reply is parsed as a double and truncated toward zero, so "123.7" gives 123; the
            // local variable hides the height field, which stays unchanged.
            string rs = QueryCommand("CP?");

            int height = (int)Utility.StringToDouble(rs);
            return height;
        }

        public override void Interrupt()
        {
            // ST is sent before the flag is cleared. A running stop-polling loop then exits at its
            // next check and sends ST once more.
            WriteSafe("ST");
            mastMovementStarted = false;

            Console.WriteLine("Chaintek: Measurement Interrupted!");
        }
	}
}
