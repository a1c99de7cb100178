/*
 * Drives a mast through short text commands: the constructor supplies an XML description of
 * selectable parameters and their defaults, InitDevice sends the configured height limits and
 * speed and then moves to the lower height, and StartMeasurement sets the speed and moves to the
 * HeightScan height. The moveToHeight override records the target, sends AMV, and then either
 * returns at once or polls the height every 1.5 s until the target is reached, the height stops
 * changing, or Interrupt is called. For moves that do not wait, isMastMoving polls the mast,
 * sharing mastMoving, mastTarget and lastPolled with moveToHeight.
 */
using System;
using System.Threading;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Mast.ACT {
    [DriverAttribute]
    public class ACT: MastDriver {
        /// <summary>
        /// Sets the identity strings and the description XML. Its defaults are IEC 1 of 1–30,
        /// LowerHeight 100 cm, UpperHeight 400 cm of 200/300/400, HeightScan 10 cm, Speed 50 of
        /// 1–99, and MovementPrecision 5 cm.
        /// </summary>
        public ACT() {
            version = "1.1";
            name = "ACT";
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
                                            <Val>10</Val>
                                            <Val>20</Val>
                                            <Val>30</Val>
                                            <Val>40</Val>
                                            <Val>50</Val>
                                            <Val>60</Val>
                                            <Val>70</Val>
                                            <Val>80</Val>
                                            <Val>90</Val>
                                            <Val>99</Val>
                                          </Values>
                                          <Value>50</Value>
                                        </Speed>
                                        <MovementPrecision unit='cm' type='System.Int32'>
                                          <Value>5</Value>
                                        </MovementPrecision>                                        
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer>
                                          <Value>EM Electronics</Value>
                                        </Manufacturer>
                                        <Model>
                                          <Values>
                                            <Val>EM-1000</Val>
                                            <Val>AM2000A</Val>                                           
                                          </Values>                          
                                          <Value>EM-1000</Value>
                                        </Model>
                                        <Type>
                                          <Value>Mast</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='true'>  
                                          <Value>WM150213</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
		}
        /// <summary>
        /// Reads each value as a string and sends it unchanged as a command argument, writing both
        /// limits and the speed before the first move is issued.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters) {
            string LowerHeight = Utils.ReadParameterValue(parameters, "LowerHeight", 0, false, 1d);
            string UpperHeight = Utils.ReadParameterValue(parameters, "UpperHeight", 0, false, 1d);
            string Speed       = Utils.ReadParameterValue(parameters, "Speed", 0, false, 1d);

            WriteSafe("AUL," + UpperHeight);
            WriteSafe("ADL," + LowerHeight);
            WriteSafe("ASP," + Speed);

            // Convert.ToInt16 throws FormatException if the LowerHeight text is not numeric and
            // OverflowException if it lies outside −32768..32767.
            MoveMast(Convert.ToInt16(LowerHeight), false);
        }

        /// <summary>
        /// A null command set does nothing. A missing HeightScan returns without moving, although a
        /// speed read earlier may already have been sent.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper commands) {
            if (commands == null) {
                return;
            }

            string Speed = Utils.ReadParameterValue(commands, "Speed", 0, false, 1d);
            // The speed command is skipped only when the read returns the "!N/A!" marker. Any
            // other text is sent as is.
            if (!Speed.Equals("!N/A!")) {
                WriteSafe("ASP," + Speed);
            }

            SettingsParameterWrapper param = commands.GetParameter("HeightScan");
            if (param != null) {
                // The cast requires ConvertedValue to hold a boxed int, otherwise it throws
                // InvalidCastException. The value is kept in the height field.
                height = (int)param.ConvertedValue;
            } else {
                return;
            }

            if ((param = commands.GetParameter("NoWait")) != null) {
                // Boolean.TrueString is "True" and Equals is case-sensitive, so "true" or "1"
                // falls through to the waiting move below.
                if (param.Value.Equals(Boolean.TrueString)) {
                    MoveMast(height, true);
                    return;
                }
            }

            MoveMast(height, false);
        }

        /// <summary>
        /// State is reset before AMV is sent. lastPolled = int.MinValue keeps the first
        /// isMastMoving poll from matching a real reading, which ReadMastHeight limits to Int16
        /// range.
        /// </summary>
        protected override void moveToHeight(int targetHeight, bool nowaitforstop) {
            interrupted = false;
            mastTarget = targetHeight;
            lastPolled = int.MinValue;
            WriteSafe("AMV," + targetHeight);
            mastMoving = true;

            // Blocking path. Both old readings start at int.MinValue, so a stall needs three equal
            // real readings in a row, about 4.5 s at the earliest.
            if (!nowaitforstop) {
                int oldHeight2 = int.MinValue;
                int oldHeight1 = int.MinValue;
                int newHeight;
                do {
                    Thread.Sleep(1500);
                    newHeight = ReadMastHeight();
                    // Example with target 200 and readings 120, 150, 150, 150. After the third
                    // poll old2=150 and old1=150, so the fourth 150 matches. AMV is re-sent once,
                    // the code waits 1.5 s and leaves the loop. It does not check the height
                    // again.
                    if (!interrupted && oldHeight1 == oldHeight2 && oldHeight2 == newHeight) {
                        WriteSafe("AMV," + targetHeight);
                        Thread.Sleep(1500);
                        break;
                    }
                    oldHeight2 = oldHeight1;
                    oldHeight1 = newHeight;
                } while (newHeight != targetHeight && !interrupted);
                mastMoving = false;
            }
        }

        /// <summary>
        /// Queries the device only while mastMoving is set, making one poll per call. The flag
        /// clears when the reading equals the target or repeats the previous poll. With target 300
        /// and polls of 250 and then 250, the second call returns false.
        /// </summary>
        protected override bool isMastMoving() {
            if (mastMoving) {
                int current = ReadMastHeight();
                if (current == mastTarget || current == lastPolled)
                    mastMoving = false;
                lastPolled = current;
            }
            return mastMoving;
        }

        /// <summary>
        /// Sends ACP? and parses the reply text as Int16. Non-numeric or out-of-range replies
        /// throw, and that exception propagates to moveToHeight and isMastMoving.
        /// </summary>
        protected override int ReadMastHeight() {
            Write("ACP?");
            return Convert.ToInt16(ReadString());
        }

        /// <summary>
        /// The flag is set before AST is sent, so a blocking moveToHeight loop ends after its
        /// current sleep and poll without re-sending AMV. mastMoving is left set for isMastMoving
        /// to clear.
        /// </summary>
        public override void Interrupt() {
            interrupted = true;
            WriteSafe("AST");
        }
        
        /// <summary>
        /// The last HeightScan value from StartMeasurement.
        /// </summary>
        private int height;
        /// <summary>
        /// These flags are volatile because Interrupt can run on another thread while moveToHeight
        /// blocks in its loop. Without volatile, the loop might not see the change.
        /// </summary>
        private volatile bool mastMoving;
        private volatile bool interrupted;
        /// <summary>
        /// mastTarget is the height most recently sent with AMV. lastPolled is the previous reading
        /// seen by isMastMoving.
        /// </summary>
        private int mastTarget, lastPolled;
    }
}
