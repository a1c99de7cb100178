/*
 * Drives an antenna mast through text commands sent with WriteSafe and QueryCommand. Heights are
 * held in centimetres and sent to the device in metres. InitDevice selects the antenna, sets the
 * travel limits and moves to the lower height. StartMeasurement applies a speed chosen from a
 * fixed table, then moves to the HeightScan height. moveToHeight either polls until the mast
 * arrives or stalls, or returns at once and leaves isMastMoving to poll later; Interrupt sets a
 * volatile flag that ends that polling and sends an abort.
 */
using System;
using System.Collections.Generic;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Common;
using System.Threading;

namespace Daltalix.Hardware.Drivers.Mast.RohdeSchwarzHCC
{
    [Driver]
    public class RohdeSchwarzHCC : MastDriver
    {

        /// <summary>
        /// Last HeightScan value in centimetres; InitDevice declares a local of the same name, so
        /// only StartMeasurement writes this field.
        /// </summary>
        private Int32 height;
        /// <summary>
        /// Set by moveToHeight and cleared either by its wait loop or by isMastMoving, so a no-wait
        /// move stays flagged until a later poll ends it.
        /// </summary>
        private Boolean mastMoving;
        /// <summary>
        /// Target of the latest move in centimetres, compared against readings in isMastMoving.
        /// </summary>
        private Int32 mastTarget;
        /// <summary>
        /// Reading from the previous isMastMoving poll; a repeat of it counts as the mast having
        /// stopped.
        /// </summary>
        private Int32 lastPolled;
        /// <summary>
        /// Volatile so that the polling loop in moveToHeight reads the latest value that Interrupt
        /// writes.
        /// </summary>
        private volatile Boolean interrupted;
        /// <summary>
        /// Speed strings sent with POS:VEL; entry i holds the speed for the 1-based Speed value i+1
        /// listed in the device description (1..9).
        /// </summary>
        private static List<String> speedTable;

        /// <summary>
        /// Runs once per type, before the first instance is made, so speedTable is filled before
        /// any StartMeasurement.
        /// </summary>
        static RohdeSchwarzHCC()
        {
            speedTable = new List<string>();
            speedTable.Add("0.01 m/s");
            speedTable.Add("0.015 m/s");
            speedTable.Add("0.02 m/s");
            speedTable.Add("0.03 m/s");
            speedTable.Add("0.04 m/s");
            speedTable.Add("0.055 m/s");
            speedTable.Add("0.075 m/s");
            speedTable.Add("0.11 m/s");
            speedTable.Add("0.15 m/s");
        }

        /// <summary>
        /// Sets driver metadata; the XML gives each parameter its allowed values and defaults, such
        /// as Speed 4 and HeightScan 10 cm.
        /// </summary>
        public RohdeSchwarzHCC()
        {
            this.version = "1.1";
            this.name = "Rohde&Schwarz HCC";
            this.deviceDescription = @"<Devicedescription>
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
                                          </Values>
                                          <Value>4</Value>
                                        </Speed>
                                       <MovementPrecision unit='cm' type='System.Int32'>
                                          <Value>2</Value>
                                        </MovementPrecision>                                                                       
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer>
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>
                                        <Model>
                                          <Value>HCC</Value>
                                        </Model>
                                        <Type>
                                          <Value>Mast</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                           <Value>MK101130</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Both limits are read as strings in centimetres.
            String lowerHeight = Utils.ReadParameterValue(parameters, "LowerHeight", 0, false, 1);
            String upperHeight = Utils.ReadParameterValue(parameters, "UpperHeight", 0, false, 1);
            // Lower height is kept as whole centimetres before the strings are converted, because
            // it is the start position.
            int height = (int)Utility.StringToDouble(lowerHeight);
            // Centimetres to metres for the device, e.g. 100 cm becomes 1 and 400 cm becomes 4.
            lowerHeight = Utility.DoubleToString(Utility.StringToDouble(lowerHeight) / 100);
            upperHeight = Utility.DoubleToString(Utility.StringToDouble(upperHeight) / 100);

            // The antenna is selected before the limits are set, and the mast then moves to the
            // lower limit and waits there.
            WriteSafe("INST:SEL ANT");
            WriteSafe("POS:LIM:LOW " + lowerHeight + "m");
            WriteSafe("POS:LIM:HIGH " + upperHeight + "m");
            MoveMast(height, false);
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // A null command set leaves speed and height unchanged.
            if (commands == null)
            {
                return;
            }

            SettingsParameterWrapper foundparam = null;
            String speedVal = Utils.ReadParameterValue(commands, "Speed", 0, false, 1);

            // The speed command is skipped when the read returns "!N/A!".
            if (!speedVal.Equals("!N/A!"))
            {
                // The value is 1-based, so 4 selects speedTable[3], "0.03 m/s"; a value outside
                // 1..9 makes the List indexer throw.
                int index = (int)Utility.StringToDouble(speedVal);
                String speed = speedTable[index - 1];

                WriteSafe(@"POS:VEL " + speed);
            }

            foundparam = commands.GetParameter("HeightScan");
            if (foundparam != null)
            {
                // ConvertedValue is taken as centimetres and kept in the height field.
                height = (int)foundparam.ConvertedValue;
                foundparam = commands.GetParameter("NoWait");
                // Waiting is skipped only when NoWait equals Boolean.TrueString exactly, "True"; a
                // missing parameter or any other text means wait.
                if (foundparam != null && foundparam.Value.Equals(Boolean.TrueString))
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
            // Centimetres to metres in float division, e.g. 250 becomes 2.5.
            String HeightStr = Utility.DoubleToString((double)((float)targetHeight / 100));

            // Cleared before the move so that an earlier Interrupt does not end this wait at once.
            interrupted = false;
            WriteSafe(@"POS:IMM "+ HeightStr + " M");
            mastTarget = targetHeight;
            // MinValue cannot match a real reading, so the first isMastMoving poll cannot pass for
            // a stop.
            lastPolled = Int32.MinValue;
            mastMoving = true;

            if (!nowaitforstop)
            {
                // old and prev hold the two readings before the current one, for detecting a
                // stall.
                int old = int.MinValue;
                int prev = int.MinValue;
                int measuredheight;
                do
                {
                    // Polls the height every 1.5 seconds.
                    Thread.Sleep(1500);
                    measuredheight = ReadMastHeight();
                    // Three equal readings in a row count as a stall. Readings 120, 150, 150, 150
                    // trigger it on the fourth, when old and prev are both 150. The position
                    // command is then sent again, and the loop exits after 1.5 seconds without
                    // reading the height again.
                    if (!interrupted && (prev == old) && (old == measuredheight))
                    {
                        WriteSafe(@"POS:IMM " + HeightStr + " M");
                        Thread.Sleep(1500);
                        break;
                    }
                    old = prev;
                    prev = measuredheight;
                }while (measuredheight != targetHeight && !interrupted);
                // Cleared only on the waiting path; the no-wait path leaves the flag for
                // isMastMoving.
                mastMoving = false;
            }
        }

        /// <summary>
        /// Reads the height only while a move is flagged. It reports a stop when the reading hits
        /// the target or repeats the last poll. With target 300, polls of 210 and then 210 report a
        /// stop even though the mast is short of 300.
        /// </summary>
        protected override Boolean isMastMoving()
        {
            if (mastMoving)
            {
                Int32 measured = ReadMastHeight();
                if (measured == mastTarget || measured == lastPolled)
                {
                    mastMoving = false;
                }
                lastPolled = measured;
            }
            return mastMoving;
        }

        /// <summary>
        /// POS:CDIS? returns metres; times 100 and cast to int truncates toward zero, so 2.457
        /// becomes 245 cm.
        /// </summary>
        protected override int ReadMastHeight()
        {
            String position = QueryCommand(@"POS:CDIS?");
            return (int)(Utility.StringToDouble(position)*100);
        }

        public override void Interrupt()
        {
            // The flag is set before the abort is sent. The wait loop then ends at its next check
            // and does not send the position again on a stall.
            interrupted = true;
            WriteSafe("ABOR");
            Console.WriteLine("R&S HCC: Measurement Interrupted!");
        }
    }
}
