/*
 * Drives a mast over text commands, keeping two height scales: callers use centimetres, and the
 * device uses those values minus an offset. InitDevice derives the offset from the configured
 * current and lower heights, sends the limits and speed in device units, and then asks MoveMast
 * for the lower height. StartMeasurement reads speed and target height from measurement commands
 * and passes the target to MoveMast, with or without waiting. moveToHeight, isMastMoving and
 * Interrupt coordinate through the shared flags mastMoving and interrupted and the fields
 * mastTarget and lastPolled. ReadMastHeight converts the device reading back to caller
 * centimetres.
 */
using System;
using System.Threading;

using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Mast.MaturoMast
{
    [Driver]
    public class MaturoMast : MastDriver
    {
        /// <summary>
        /// Last target taken from the HeightScan parameter, in caller centimetres.
        /// </summary>
        private int height;

        /// <summary>
        /// Caller height minus device height. It is set once in InitDevice and used in both
        /// directions, so every move and every reading must use the same value.
        /// </summary>
        private int offset;

        /// <summary>
        /// True from the moment a move command is sent until the wait loop finishes or isMastMoving
        /// detects arrival or a standstill.
        /// </summary>
        private volatile Boolean mastMoving;
        /// <summary>
        /// Volatile so that a value written by Interrupt on one thread is seen by a polling loop
        /// running on another thread.
        /// </summary>
        private volatile Boolean interrupted;
        /// <summary>
        /// Both values are in device units. lastPolled starts at int.MinValue for each move, so the
        /// first poll in isMastMoving can never look like a standstill.
        /// </summary>
        private int mastTarget, lastPolled;

        private const String CURRENT_HEIGHT_XML = "CurrentHeight";

        public MaturoMast()
        {
            version = "1.3";
            name = "Maturo Mast";

            // Declares each parameter with its allowed values and defaults. InitDevice and
            // StartMeasurement read parameters by these element names, so the names must stay in
            // step with the code.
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
                                        <CurrentHeight unit='cm' type='System.Int32'>
                                          <Values customval='true'>
                                            <Val>100</Val>
                                          </Values>
                                          <Value>100</Value>
                                        </CurrentHeight>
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
                                          <Value>Maturo GMBH</Value>
                                        </Manufacturer>
                                        <Model>
                                          <Value>MCU</Value>
                                        </Model>
                                        <Type>
                                          <Value>Mast</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>MK110606 MCU/247/7400411</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Each value comes back as a string. The Convert.ToInt16 calls below throw on text
            // that is not a number or lies outside the Int16 range.
            String lowerHeight = Utils.ReadParameterValue(parameters, "LowerHeight", 0, false, 1);
            String upperHeight = Utils.ReadParameterValue(parameters, "UpperHeight", 0, false, 1);
            String speed = Utils.ReadParameterValue(parameters, "Speed", 0, false, 1);
            String currentHeight = Utils.ReadParameterValue(parameters, CURRENT_HEIGHT_XML, 0, false, 1);

            // For example, CurrentHeight 150 and LowerHeight 100 give an offset of 50. The device
            // is then told that its lower limit is 50 and, with UpperHeight 400, that its upper
            // limit is 350.
            offset = (Convert.ToInt16(currentHeight) - Convert.ToInt16(lowerHeight));
            lowerHeight = Convert.ToString(Convert.ToInt16(lowerHeight) - offset);
            upperHeight = Convert.ToString(Convert.ToInt16(upperHeight) - offset);

            // These setup commands are sent in this order, before any movement.
            WriteSafe("LD 0 DV");
            WriteSafe("LD " + lowerHeight + " CM LL");
            WriteSafe("LD " + upperHeight + " CM UL");
            WriteSafe("LD " + speed + " CM SP");

            // Adds the offset back because the target is given in caller centimetres. In the
            // example above, 50 + 50 asks for 100 cm.
            MoveMast(Convert.ToInt16(lowerHeight) + offset, false);
        } 

        /// <summary>
        /// Does nothing when commands is null. A missing HeightScan parameter also means no move,
        /// although the speed may still be sent.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            if (commands == null) return;

            SettingsParameterWrapper param = null;

            String Speed = Utils.ReadParameterValue(commands, "Speed", 0, false, 1);

            // ReadParameterValue returns this marker string when there is no usable speed, and in
            // that case the current device speed is kept.
            if (!Speed.Equals("!N/A!"))
            {
                WriteSafe("LD " + Speed + " SP");
            }

            param = commands.GetParameter("HeightScan");

            if (param != null)
            {
                height = (int)(param.ConvertedValue);

                param = commands.GetParameter("NoWait");

                // The move waits for the mast to stop unless NoWait is present and its Value
                // equals the string "True".
                if ((param != null) && ((object)param.Value).Equals(Boolean.TrueString))
                {
                    MoveMast(height, true);
                }
                else
                {
                    MoveMast(height, false);
                }
            }
        }

        protected override void moveToHeight(int targetHeight, Boolean nowaitforstop)
        {
            // Converts to device units. The target is stored in mastTarget before the command is
            // sent, so isMastMoving compares readings against the same scale.
            targetHeight -= offset;
            interrupted = false;
            mastTarget = targetHeight;
            lastPolled = int.MinValue;
            WriteSafe("LD " + targetHeight + " CM NP BU GO");

            mastMoving = true;

            // heightactual, heightbefore and heightnow hold the last three readings. Both older
            // values start at int.MinValue, so a standstill needs at least three real polls, which
            // is about 4.5 seconds.
            int heightactual = int.MinValue;
            int heightbefore = int.MinValue;
            int heightnow = 0;

            // When the caller does not wait, mastMoving stays true and the caller is expected to
            // poll isMastMoving.
            if (!nowaitforstop)
            {
                do
                {
                    Thread.Sleep(1500);

                    heightnow = ReadMastHeight0();

                    // Three equal readings while not yet at the target count as a stall. For
                    // example, with a target of 200 and readings 180, 190, 195, 195, 195, the
                    // fifth poll resends the move command once, waits another 1.5 s and leaves the
                    // loop without checking again. An interrupted move is never resent.
                    if (!interrupted && (heightactual == heightbefore) && (heightbefore == heightnow))
                    {
                        WriteSafe("LD " + targetHeight + " CM NP BU GO");
                        Thread.Sleep(1500);
                        break;
                    }
                    else
                    {
                        heightactual = heightbefore;
                        heightbefore = heightnow;
                    }

                } while (heightnow != targetHeight && !interrupted);
                mastMoving = false;
            }
        }

        protected override bool isMastMoving()
        {
            // Reads the device only while a move is being tracked. The flag clears when a reading
            // equals the target, or equals the previous poll, which means the mast made no
            // progress between two calls.
            if (mastMoving)
            {
                int current = ReadMastHeight0();
                if ((current == mastTarget) || (current == lastPolled))
                    mastMoving = false;
                lastPolled = current;
            }
            return mastMoving;
        }

        /// <summary>
        /// Returns the position in device units. Readings are parsed as a double and truncated
        /// toward zero, so 99.8 becomes 99.
        /// </summary>
        protected int ReadMastHeight0()
        {
            String heightString;
            heightString = QueryCommand("CP");

            // When the device answers with this particular reply, the query is repeated once.
            // Whatever the second reply is, it goes to the parser.
            if (heightString.Equals("E - V\n"))
            {

                heightString = QueryCommand("CP");
            }

            return (int)(Utility.StringToDouble(heightString));
        }

        protected override int ReadMastHeight()
        {
            // Converts the device reading back to caller centimetres using the offset from
            // InitDevice.
            return (ReadMastHeight0() + offset);
        }

        public override void Interrupt()
        {
            // The flag is set before the stop command so that a wait loop that wakes in between
            // does not resend the move because of a stall.
            interrupted = true;
            WriteSafe("ST"); //stops mast
        }

    }

}
