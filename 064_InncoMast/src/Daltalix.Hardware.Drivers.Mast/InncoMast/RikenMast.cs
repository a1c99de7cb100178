/*
 * Drives a mast over a text command set: it sends lower limit, upper limit, speed, move and stop
 * commands, and it queries the current position. Setup writes the limits and speed from the device
 * description and then moves to the lower limit. A measurement step may change the speed and then
 * move to the HeightScan height. A move either blocks in moveToHeight, polling the position until
 * it reaches the target or stops changing, or returns at once and leaves isMastMoving to poll on
 * later calls. Interrupt, the blocking loop and isMastMoving share volatile flags, so a stop
 * issued from another caller ends both kinds of wait.
 */
using System;
using System.Threading;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Mast.InncoMast
{
    [DriverAttribute()]
    public class RikenMast : MastDriver
    {
        /// <summary>
        /// Sets the driver's identity and its parameter description; nothing is sent to the device
        /// here.
        /// </summary>
        public RikenMast() {
            version = "1.0";
            name = "Riken Mast";
            // Of these parameters, this class reads LowerHeight, UpperHeight, Speed and
            // HeightScan; IEC, CustomCommand and MovementPrecision are not read in this class.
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
                                            <Val>0</Val>
                                            <Val>100</Val>
                                          </Values>
                                          <Value>100</Value>
                                        </LowerHeight>
                                        <UpperHeight unit='cm' type='System.Int32'>
                                          <Values customval='true'>
                                            <Val>200</Val>
                                            <Val>300</Val>
                                            <Val>400</Val>
                                            <Val>600</Val>
                                          </Values>
                                          <Value>600</Value>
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
                                            <Val>9</Val>
                                            <Val>10</Val>
                                            <Val>11</Val>
                                            <Val>12</Val>
                                            <Val>13</Val>
                                            <Val>14</Val>
                                            <Val>15</Val>
                                            <Val>16</Val>
                                          </Values>
                                          <Value>2</Value>
                                        </Speed>
                                        <MovementPrecision unit='cm' type='System.Int32'>
                                          <Value>5</Value>
                                        </MovementPrecision>
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer>
                                          <Value>Riken</Value>
                                        </Manufacturer>
                                        <Model>
                                          <Value>RPC-150H</Value>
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
        /// Sends the position query "CP" and keeps the raw reply as IDNResponse, while manufacturer
        /// and model are fixed strings matching the description and serial number and version stay
        /// empty.
        /// </summary>
        protected override global::Daltalix.Hardware.Communication.DeviceInfo QueryIDN(ICommunication card) {
            string response = QueryCommand("CP");
            return new global::Daltalix.Hardware.Communication.DeviceInfo() { IDNResponse = response,
                                                           Manufacturer = "Riken",
                                                    Model = "RPC-150H",
                                                    SerialNo = string.Empty,
                                                    Version = string.Empty};
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // The limits and speed are written before the first move, so that move already runs
            // within the new limits and at the new speed.
            string lowerHeight = Utils.ReadParameterValue(parameters, "LowerHeight", 0, false, 1);
            string upperHeight = Utils.ReadParameterValue(parameters, "UpperHeight", 0, false, 1);
            string speed = Utils.ReadParameterValue(parameters, "Speed", 0, false, 1);
            WriteSafe("LL" + lowerHeight);
            WriteSafe("UL" + upperHeight);
            WriteSafe("SP" + speed);

            // Convert.ToInt16 throws for text that is not a whole number or lies outside
            // -32768..32767, so "100" gives 100 but "100.5" throws FormatException; false makes
            // the move blocking, so InitDevice returns only after the mast has reached or stalled
            // near the lower limit.
            MoveMast((int)Convert.ToInt16(lowerHeight), false);
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands) {
            // With no commands nothing is sent and the mast keeps its position.
            if (commands == null)
                return;
            SettingsParameterWrapper parameter = null;

            string speed = Utils.ReadParameterValue(commands, "Speed", 0, false, 1);
            // A Speed of "!N/A!" is skipped, so the speed is only resent when a real value is
            // given.
            if (!speed.Equals("!N/A!")) {
                WriteSafe("SP" + speed);
            }

            // Without a HeightScan parameter no move happens; otherwise its converted value
            // becomes the stored height and the move target.
            parameter = commands.GetParameter("HeightScan");
            if (parameter != null) {
                height = (int)parameter.ConvertedValue;

                // Check whether the NoWait parameter is set
                parameter = commands.GetParameter("NoWait");
                // NoWait only counts when its text equals bool.TrueString ("True") exactly; the
                // comparison is case-sensitive, so "true" or a missing parameter gives a blocking
                // move.
                if (parameter != null && parameter.Value.Equals(bool.TrueString)) {
                    // Move the mast not waiting for the stop...
                    MoveMast(height, true);
                } else {
                    // Move the mast waiting for the stop...
                    MoveMast(height, false);
                }
            }
        }

        protected override void moveToHeight(int targetHeight, bool nowaitforstop) {
            // Interrupt state, target and mode are set before "ATD" is sent, so isMastMoving sees
            // consistent values; resetting lastPolled keeps a reading left over from an earlier
            // move from ending this one at once.
            interrupted = false;
            moveTarget = targetHeight;
            noWaitMove = nowaitforstop;
            lastPolled = int.MinValue;
            WriteSafe("ATD" + targetHeight);
            mastMoving = true;

            if (!nowaitforstop) {
                // The two previous readings start at int.MinValue, so stall detection needs three
                // real readings.
                int tempHeight1 = int.MinValue;
                int tempHeight2 = int.MinValue;
                int tempHeight3;

                // Wait for the movement to be completed
                do {
                    // Polls every 500 ms and keeps the last three readings; the loop ends normally
                    // when a reading equals the target.
                    Thread.Sleep(500);
                    tempHeight3 = ReadMastHeight();
                    // Stall trace toward 300 with readings 150, 150, 150: the first pass compares
                    // against MinValue, the second finds 150 against MinValue, and the third finds
                    // all equal, about 1.5 s in. Unless interrupted, "ATD" is then resent once
                    // with a 200 ms pause, and the loop leaves without checking the target again.
                    if ((tempHeight2 == tempHeight1) && (tempHeight1 == tempHeight3)) {
                        if (!interrupted) {
                            WriteSafe("ATD" + targetHeight);
                            Thread.Sleep(200);
                        }
                        break;
                    }
                    tempHeight1 = tempHeight2;
                    tempHeight2 = tempHeight3;
                } while (tempHeight3 != targetHeight);
            }
            // After a blocking move mastMoving ends false; for a no-wait move it stays true, so
            // isMastMoving keeps polling.
            mastMoving = nowaitforstop;
        }

        /// <summary>
        /// These volatile flags are shared between the thread running a move and callers of
        /// Interrupt and isMastMoving, so each read sees the latest write.
        /// </summary>
        volatile bool mastMoving = false;
        volatile bool interrupted = false;
        volatile bool noWaitMove = false;
        volatile int moveTarget = 0;
        /// <summary>
        /// The previous reading seen by isMastMoving, with int.MinValue meaning none yet.
        /// </summary>
        int lastPolled = int.MinValue;
        /// <summary>
        /// The last HeightScan target set by StartMeasurement.
        /// </summary>
        int height = 0;

        /// <summary>
        /// Polls only for no-wait moves still marked as moving, because blocking moves have already
        /// cleared the flag. Movement counts as over when a reading equals the target or repeats
        /// the previous poll: toward 300, readings 120, 180, 180 make the third call return false.
        /// After an interrupt, the target stands in for a reading, so the next call returns false
        /// without querying.
        /// </summary>
        protected override bool isMastMoving() {
            if (mastMoving && noWaitMove) {
                int measured = interrupted ? moveTarget : ReadMastHeight();
                if (measured == moveTarget || measured == lastPolled)
                    mastMoving = false;
                lastPolled = measured;
            }
            return mastMoving;
        }

        protected override int ReadMastHeight() {
            // Asks "CP?" and casts the reply to int, so it can be compared exactly with integer
            // targets and earlier readings.
            return (int)Utility.StringToDouble(QueryCommand("CP?"));
        }

        public override void Interrupt() {
            // The flag is set before "ST", so a blocking wait loop that sees the stopped mast's
            // readings settle leaves without resending "ATD".
            interrupted = true;
            WriteSafe("ST");
            Console.WriteLine("RikenMast: Measurement Interrupted!");
        }
    }
}
