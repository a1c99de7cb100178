/*
 * Simulates a mast with no hardware behind it. The mast's height and motion exist only as fields,
 * and it logs to the console where a real device would talk to hardware. StartMeasurement reads
 * the target height and the NoWait flag from the command description and hands them to MoveMast,
 * and only afterwards stores any Speed value. moveToHeight changes the shared fields
 * lastReachedHeight and mastMoving, and isMastMoving and ReadMastHeight report them.
 * GetDescription returns a fixed XML listing of the parameters and device info this driver offers.
 */
using System;
using Daltalix.Measurement.Settings;


using System.Threading;

using Daltalix.Hardware.Common;


namespace Daltalix.Hardware.Drivers.Mast.Demo
{
    /// <summary>
    /// All simulated state lives in the three fields below, so each Demo_Mast instance is its own
    /// independent mast.
    /// </summary>
    [Driver]
    public class Demo_Mast : MastDriver
    {

        /// <summary>
        /// Current simulated height. The value -1 means no height has been reached yet, and
        /// moveToHeight uses it to choose the jump branch on the first move.
        /// </summary>
        int lastReachedHeight;
        /// <summary>
        /// True only while moveToHeight is running. Because that method blocks, only another thread
        /// calling isMastMoving can see it as true.
        /// </summary>
        bool mastMoving;
        /// <summary>
        /// Sets the step delay in moveToHeight, which is 150 ms divided by this value per height
        /// step. The default of 5 gives 30 ms per step until a Speed command replaces it.
        /// </summary>
        int mastSpeed;


        /// <summary>
        /// Sets version and name, which are declared outside this class, and starts the mast with
        /// no known height.
        /// </summary>
        public Demo_Mast()
        {
            lastReachedHeight = -1;
            mastSpeed = 5;

            this.version = "1.0";
            this.name = "Demo";
        }


 
        public override string GetDescription()
        {

            // Returns constant XML that describes the selectable parameters. Defaults include IEC
            // 3, UpperHeight 400, HeightScan 20cm and Speed 20. The Speed default here does not
            // change mastSpeed; only StartMeasurement does that.
            return "<Devicedescription>\r\n" +
"                               <Parameters>\r\n" +
"                                    <IEC>\r\n" +
"                                          <Min>1</Min>\r\n" +
"                                          <Max>30</Max>\r\n" +
"                                          <Values customval='true' type ='System.Double'>" +
"                                            \r\n" +
"                                            <Val>1</Val>\r\n" +
"                                            <Val>2</Val>\r\n" +
"                                            <Val>3</Val>\r\n" +
"                                            <Val>4</Val>\r\n" +
"                                            <Val>5</Val>\r\n" +
"                                            <Val>6</Val>\r\n" +
"                                            <Val>7</Val>\r\n" +
"                                            <Val>8</Val>\r\n" +
"                                            <Val>9</Val>\r\n" +
"                                            <Val>10</Val>\r\n" +
"                                            <Val>11</Val>\r\n" +
"                                            <Val>12</Val>\r\n" +
"                                            <Val>13</Val>\r\n" +
"                                            <Val>14</Val>\r\n" +
"                                            <Val>15</Val>\r\n" +
"                                            <Val>16</Val>\r\n" +
"                                            <Val>17</Val>\r\n" +
"                                            <Val>18</Val>\r\n" +
"                                            <Val>19</Val>\r\n" +
"                                            <Val>20</Val>\r\n" +
"                                            <Val>21</Val>\r\n" +
"                                            <Val>22</Val>\r\n" +
"                                            <Val>23</Val>\r\n" +
"                                            <Val>24</Val>\r\n" +
"                                            <Val>25</Val>\r\n" +
"                                            <Val>26</Val>\r\n" +
"                                            <Val>27</Val>\r\n" +
"                                            <Val>28</Val>\r\n" +
"                                            <Val>29</Val>\r\n" +
"                                            <Val>30</Val>\r\n" +
"                                          </Values>\r\n" +
"                                          <Value>3</Value>\r\n" +
"                                    </IEC>" +
"                                     \r\n" +
"                                    <CustomCommand>                                        \r\n" +
"                                        <Value></Value>\r\n" +
"                                    </CustomCommand>\r\n" +
"                                    <LowerHeight unit='cm' type='System.Int32'>\r\n" +
"                                          <Values customval='true'>\r\n" +
"                                            <Val>100</Val>\r\n" +
"                                          </Values>\r\n" +
"                                          <Value>100</Value>\r\n" +
"                                    </LowerHeight>\r\n" +
"                                    <UpperHeight unit='cm' type='System.Int32'>\r\n" +
"                                          <Values customval='true'>\r\n" +
"                                            <Val>200</Val>\r\n" +
"                                            <Val>300</Val>\r\n" +
"                                            <Val>400</Val>\r\n" +
"                                          </Values>\r\n" +
"                                          <Value>400</Value>\r\n" +
"                                    </UpperHeight>\r\n" +
"                                    <HeightScan type='System.Int32' unit='cm'>                                         \r\n" +
"                                         <Values customval='true'>" +
"                                            \r\n" +
"                                            <Val>1cm</Val>" +
"                                            \r\n" +
"                                            <Val>5cm</Val>\r\n" +
"                                            <Val>10cm</Val>\r\n" +
"                                            <Val>20cm</Val>\r\n" +
"                                            <Val>50cm</Val>\r\n" +
"                                            <Val>ParameterFile</Val>\r\n" +
"                                         </Values>\r\n" +
"                                         <Value>20cm</Value>\r\n" +
"                                    </HeightScan>\r\n" +
"                                    <Speed type='System.Int32'>\r\n" +
"                                         <Min> 1 </Min>\r\n" +
"                                         <Max> 30 </Max> \r\n" +
"                                         <Values customval='true'>\r\n" +
"                                            <Val>1</Val>\r\n" +
"                                            <Val>5</Val>\r\n" +
"                                            <Val>10</Val>\r\n" +
"                                            <Val>15</Val>\r\n" +
"                                            <Val>20</Val>\r\n" +
"                                            <Val>25</Val>\r\n" +
"                                            <Val>30</Val>\r\n" +
"                                         </Values>\r\n" +
"                                         <Value>20</Value>\r\n" +
"                                    </Speed>   \r\n" +
"                                    <MovementPrecision unit='cm' type='System.Int32'>\r\n" +
"                                      <Value>5</Value>\r\n" +
"                                    </MovementPrecision>                                                                                                  \r\n" +
"                                </Parameters>\r\n" +
"                                <DeviceInfo>                                      \r\n" +
"                                    <Manufacturer editable='false'>\r\n" +
"                                        <Value>Northfield Instruments</Value>\r\n" +
"                                    </Manufacturer>\r\n" +
"                                    <Model editable='false'>\r\n" +
"                                        <Value>Demo</Value>\r\n" +
"                                    </Model>                                                                                                                               \r\n" +
"                                    <Type editable='false'>\r\n" +
"                                        <Value>Mast</Value>\r\n" +
"                                    </Type>\r\n" +
"                                    <Interface editable='false'>  \r\n" +
"                                        <Value>None</Value>\r\n" +
"                                    </Interface>\r\n" +
"                                </DeviceInfo>                                        \r\n" +
"                          </Devicedescription>";
        }




        /// <summary>
        /// Ignores the parameters and only logs, so creating the mast needs no setup before a move.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            System.Console.WriteLine("*** MAST: INITIALIZED ***");
        }



        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // With no commands, nothing moves and the speed is left unchanged.
            if (commands == null) return;
            SettingsParameterWrapper parameter = null;

            // Without a HeightScan parameter, both the move and the speed update are skipped.
            parameter = commands.GetParameter("HeightScan");
            if (parameter != null)
            {
                int targetheight = (int)parameter.ConvertedValue;


                // No-wait is chosen only when the value equals bool.TrueString ("True"). A missing
                // parameter or any other value makes the move wait.
                parameter = commands.GetParameter("NoWait");
                if(parameter!=null && parameter.Value.Equals(bool.TrueString))
                    MoveMast(targetheight,true);
                else
                     MoveMast(targetheight, false);


                // Speed is stored only after MoveMast returns, so a Speed sent in these commands
                // applies to later moves, not to this one.
                SettingsParameterWrapper paramSpeed = commands.GetParameter("Speed");
                if (paramSpeed != null)
                    mastSpeed = Convert.ToInt32(paramSpeed.Value);
             }
        }





        /// <summary>
        /// nowaitforstop is not read here, and both branches block the caller until the simulated
        /// move ends.
        /// </summary>
        protected override void moveToHeight(int targetHeight, bool nowaitforstop)
        {
            System.Console.WriteLine("Moving mast with speed: " + mastSpeed);



            // A downward move, or the first move from the unknown height -1, jumps straight to the
            // target after a fixed one-second pause. For an equal target, the else branch's loop
            // never runs and the method returns at once.
            if ((lastReachedHeight > targetHeight) || (lastReachedHeight == -1))
            {
                mastMoving = true;

                System.Threading.Thread.Sleep(1000);

                lastReachedHeight = targetHeight;
                mastMoving = false;
            }
            else
            {
                // An upward move climbs one unit per step. For example, going from 100 to 300 at
                // speed 5 takes 200 steps of 30 ms, about 6 s.
                mastMoving = true;

                while (lastReachedHeight < targetHeight)
                {
                    // The integer cast truncates the delay. At speed 20, 150/20 = 7.5 becomes 7 ms
                    // per step, and at speed 30 it becomes 5 ms.
                    System.Threading.Thread.Sleep((int)(150d / mastSpeed));
                    lastReachedHeight += 1;
               }
                mastMoving = false;
            }

        }

        /// <summary>
        /// Reports the flag set by moveToHeight and takes no reading of its own.
        /// </summary>
        protected override bool isMastMoving()
        {
            return mastMoving;
        }

        /// <summary>
        /// Returns the simulated height, which is -1 until the first move completes.
        /// </summary>
        protected override int ReadMastHeight()
        {
            return lastReachedHeight;
        }



        /// <summary>
        /// Only logs. A climb already running in moveToHeight carries on to its target.
        /// </summary>
        public override void Interrupt()
        {
            System.Console.WriteLine("*** MAST: interrupted ***");
        }


        /// <summary>
        /// Only logs. The height and speed fields keep their values for any later use.
        /// </summary>
        public override void Deinit()
        {
            System.Console.WriteLine("*** MAST: deinitialized ***");
        }

    }
}
