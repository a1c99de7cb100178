/*
 * Drives a mast over text commands. Setup writes the limits and speed, and measurements move the
 * mast to a scan height. The height is read back by sending CP and parsing the ASCII reply as an
 * integer. Move commands are sent by moveToHeight, which records the target and then either
 * blocks, polling the height every 1.5 s, or returns at once and leaves isMastMoving to detect the
 * end of the move on later polls. The mastMoving, interrupted, mastTarget and lastPolled fields
 * carry one move's state between these methods. The volatile flags let a call to Interrupt from
 * another thread end either kind of wait.
 */
using System;
using System.Text;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Mast.HDMast
{
    /// <summary>
    /// Driver for the HD2000 mast by HD GmbH
    /// </summary>
    [DriverAttribute()]
    public class HDMast : MastDriver
    {
        /// <summary>
        /// Scan height from the HeightScan parameter of the latest StartMeasurement, passed on to
        /// the MoveMast call that follows.
        /// </summary>
        private int height;
        /// <summary>
        /// True from sending a move until the blocking wait ends, a poll sees the mast stopped, or
        /// Interrupt runs; volatile because Interrupt may write it while another thread waits or
        /// polls.
        /// </summary>
        private volatile bool mastMoving;
        /// <summary>
        /// Set by Interrupt and checked after each sleep of the blocking wait; cleared at the start
        /// of every move so an earlier interrupt doesn't cancel the next one.
        /// </summary>
        private volatile bool interrupted;
        /// <summary>
        /// Target of the current move and the height seen at the previous isMastMoving poll.
        /// </summary>
        private int mastTarget, lastPolled;

        public HDMast()
        {
            version = "1.2";
            name = "HD Mast";
            // Parameter schema with choices and defaults: InitDevice reads LowerHeight,
            // UpperHeight and Speed from it, StartMeasurement reads Speed and HeightScan; the
            // Value elements give 100 cm lower, 400 cm upper, speed 5 and scan step 10.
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
                                          <Value>1</Value>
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
                                        <Speed type='System.Int32'>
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
                                          <Value>5</Value>
                                        </Speed>
                                        <MovementPrecision unit='cm' type='System.Int32'>
                                          <Value>5</Value>
                                        </MovementPrecision>
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer>
                                          <Value>HD-GmbH</Value>
                                        </Manufacturer>
                                        <Model>
                                          <Value>HD2000</Value>
                                        </Model>
                                        <Type>
                                          <Value>Mast</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Actual init device.
        /// </summary>
        /// <param name="parameters">Object containing the parameters.</param>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // These strings go into the command text unchanged, so the device receives them
            // exactly as stored in the parameters.
            string lowerHeight = Utils.ReadParameterValue(parameters, "LowerHeight",0,false,1);
            string upperHeight = Utils.ReadParameterValue(parameters, "UpperHeight",0,false,1);
            string speed = Utils.ReadParameterValue(parameters, "Speed",0,false,1);
            
            //LD 0 DV
            WriteSafe("LD 0 DV");
            //LD 150 CM LL
            WriteSafe("LD " + lowerHeight + " CM LL");
            //LD 200 CM UL
            WriteSafe("LD " + upperHeight + " CM UL");
            //LD 5 CM SP
            WriteSafe("LD " + speed + " CM SP");
            // Limits and speed are written before this first move. Convert.ToInt16 throws if the
            // lower height isn't a number or exceeds 32767, after the commands above have already
            // been sent.
            MoveMast(Convert.ToInt16( lowerHeight), false);
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // Without commands nothing is sent and the mast stays where it is.
            if (commands == null)
                return;

            SettingsParameterWrapper swrapper = null;

            string speed = Utils.ReadParameterValue(commands, "Speed", 0, false, 1);
            // Speed is re-sent only when the lookup didn't return the !N/A! marker, so a
            // measurement without Speed keeps the speed set earlier.
            if (!speed.Equals("!N/A!"))
                WriteSafe("LD " + speed + " CM SP");
            
            //Scan height
            swrapper = commands.GetParameter("HeightScan");
            // Without a HeightScan parameter this measurement doesn't move the mast.
            if (swrapper != null)
            {
                // Unboxing cast: ConvertedValue must hold a boxed Int32, otherwise
                // InvalidCastException is thrown.
                height = (int)swrapper.ConvertedValue;
                swrapper = commands.GetParameter("NoWait");
                // Compared with bool.TrueString, so only the exact text "True" selects the
                // non-blocking move; "true" or a missing NoWait waits for the mast.
                if(swrapper != null && swrapper.Value.Equals(bool.TrueString))
                {
                    // No wait for HDMast doesn't matter.. just move on.
                    MoveMast(height, true);
                }
                else
                {
                    //Normal measurement wait for it 
                    MoveMast(height, false);
                }
            }
        }

        protected override void moveToHeight(int targetHeight, bool nowaitforstop)
        {            
            interrupted = false;
            mastTarget = targetHeight;
            // int.MinValue can't match any reading, so the first isMastMoving poll after this move
            // can't look like a stall.
            lastPolled = int.MinValue;
            WriteSafe("LD " + targetHeight + " CM NP BU GO");
            mastMoving = true;
            if (!nowaitforstop)
            {
                // Both history values start at int.MinValue, so the stall test needs at least
                // three real readings before it can match.
                int lastHeight = int.MinValue;
                int lastlastHeight = int.MinValue;
                int currHeight = 0;
                do
                {
                    // Readings are 1.5 s apart, so even a mast already at target blocks for one
                    // interval before the loop sees the match.
                    System.Threading.Thread.Sleep(1500);

                    // Leaving here skips the reading and ends the wait with mastMoving cleared
                    // below.
                    if (interrupted)
                        break;

                    currHeight = ReadMastHeight();
                    // Example: readings 120, 135, 135, 135 match on the fourth pass, about 6 s in,
                    // and the move command is sent again.
                    if (lastlastHeight == lastHeight && lastHeight == currHeight)
                    {
                        // We've stayed at the same height three times in a row.. must have stopped moving..
                        // Try again.
                        String cmd = "LD " + targetHeight + " CM NP BU GO";
                        WriteSafe(cmd);
                        System.Threading.Thread.Sleep(1500);
                        // After the re-send the wait ends without reading the height again, so the
                        // method returns whether or not the mast reaches the target.
                        break;
                    }

                    lastlastHeight = lastHeight;
                    lastHeight = currHeight;
                } while (currHeight != targetHeight);
                // Only the blocking path clears the flag; after a no-wait move it stays true until
                // isMastMoving or Interrupt clears it.
                mastMoving = false;
            }
        }

        protected override bool isMastMoving()
        {
            // Once the flag is false no reading is taken, so polling after a finished move costs
            // no device traffic.
            if (mastMoving)
            {
                int current = ReadMastHeight();
                // Stopped means at target or unchanged since the previous poll: with target 200,
                // polls reading 150 and then 150 return true and then false.
                mastMoving = current != mastTarget && current != lastPolled;
                lastPolled = current;
            }
            return mastMoving; 
        }

        /// <summary>
        /// Reads the current height.
        /// </summary>
        /// <returns>The height.</returns>
        protected override int ReadMastHeight()
        {
            // The reply to CP is decoded as ASCII; int.Parse accepts surrounding whitespace but
            // throws FormatException on other text and OverflowException past int range.
            WriteSafe("CP");
            byte[] response = Read(1024);
            
            return int.Parse(new ASCIIEncoding().GetString(response));
        }

        /// <summary>
        /// Interrupts the measurement.
        /// </summary>
        public override void Interrupt()
        {
            // Set first so a blocking wait on another thread leaves at its next wake-up without
            // reading the height again.
            interrupted = true;
            // ST is sent whether or not a move is running.
            WriteSafe("ST");            
            // Cleared directly so isMastMoving returns false without polling the device.
            mastMoving = false;
            System.Console.WriteLine("InncoMast: Measurement Interrupted!");
        }
    }
}
