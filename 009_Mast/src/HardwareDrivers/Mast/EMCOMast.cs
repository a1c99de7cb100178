/*
 * Drives an antenna mast through text commands on the base MastDriver hooks. The constructor
 * publishes an XML description of the selectable parameters and their defaults, and PreInit1
 * prunes that description by firmware version. InitDevice writes the height limits and then moves
 * to the lower limit. StartMeasurement sets the speed and moves to the scan height. moveToHeight
 * and isMastMoving share the mastMovementStarted and opcSet flags. moveToHeight arms the
 * operation-complete report and starts the motion, and isMastMoving then polls "*OPC?" until the
 * device reports completion, clearing both flags when it does.
 */
using System;
using System.Threading;

using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Communication;

namespace Daltalix.Hardware.Drivers.Mast.EMCOMast
{
    [DriverAttribute()]
    public class EMCOMast : MastDriver  
    {
        /// <summary>
        /// Target height in cm taken from the HeightScan parameter in StartMeasurement and passed
        /// to MoveMast.
        /// </summary>
        private int height;
        /// <summary>
        /// Set once "SK" has been sent; while it is false, isMastMoving answers false without
        /// querying the device.
        /// </summary>
        private bool mastMovementStarted;
        /// <summary>
        /// Marks that "*OPC" has been written for the current move, so isMastMoving does not write
        /// it again; it is cleared together with mastMovementStarted.
        /// </summary>
        private bool opcSet;
        public EMCOMast()
        {
            version = "1.1";
            name = "EMCO Mast";
            // Each parameter lists its offered values under Values, and Value holds the default:
            // GPIB address 1, heights 100 to 400 cm, scan height 10 cm and speed 250 within the
            // Min and Max of 1 and 255.
            deviceDescription =              @"<Devicedescription>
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
                                           <Min>1</Min>
                                           <Max>255</Max> 
                                           <Values customval='true'>
                                            <Val>1</Val>
                                            <Val>25</Val>
                                            <Val>50</Val>
                                            <Val>75</Val>
                                            <Val>100</Val>
                                            <Val>125</Val>
                                            <Val>150</Val>
                                            <Val>175</Val>
                                            <Val>200</Val>
                                            <Val>225</Val>
                                            <Val>250</Val>
                                          </Values>
                                          <Value>250</Value>
                                        </Speed>
                                        <MovementPrecision unit='cm' type='System.Int32'>
                                          <Value>5</Value>
                                        </MovementPrecision>                                                                       
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer>
                                          <Value>EMCO</Value>
                                        </Manufacturer>
                                        <Model>
                                            <Values>
                                                <Val>2090-TWR</Val>
                                            </Values>
                                          <Value>2090-TWR</Value>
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
        /// reads the version. Old firmware versions (dated before 7/2011) do not support the speed property
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // The first four characters of the reported version are skipped and the rest is parsed
            // as a number. If the version string is shorter than four characters, Substring
            // throws. For example, "xxxx2.5" parses as 2.5, which is below 3, so Speed is removed.
            // Version 3 or above keeps Speed and removes DiscreteScanOnly instead.
            if (Utility.StringToDouble(devIDNInfo.Version.Substring(4)) < 3)
                descWrapper.RemoveParameter("Speed");
            else
                descWrapper.RemoveParameter("DiscreteScanOnly");
        }
        /**
         *   INIT
         * 
         **/
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            string lowerHeight = Utils.ReadParameterValue(parameters, "LowerHeight");
            string upperHeight = Utils.ReadParameterValue(parameters, "UpperHeight");
            // Several commands go out in one write, separated by semicolons. With the defaults the
            // write is "N2;LL 100;UL 400". The limits are written before the initial move below.
            WriteSafe("N2;LL " + lowerHeight + ";UL " + upperHeight);
            // Convert.ToInt16 throws if the lower height text is not an integer or lies outside
            // -32768..32767.
            MoveMast(Convert.ToInt16(lowerHeight));
            
        }
        /*
         * START MEASUREMNT
         */

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // A null parameter set sends nothing and leaves the mast where it is.
            if (commands == null)
                return;
            SettingsParameterWrapper heightScanParam = null;
            string speedVal = Utils.ReadParameterValue(commands, "Speed");
            // The "!N/A!" marker comes back when Speed is not in the description, which happens
            // when PreInit1 dropped it for old firmware. With the default, "SS1 250" is sent.
            if (!speedVal.Equals("!N/A!")) //new FW version
                WriteSafe("SS1 " + speedVal);
             // The same variable is reused below for the NoWait parameter once the height has been
             // read.
             heightScanParam = commands.GetParameter("HeightScan");
             if (heightScanParam != null)
             {
                height = (int)heightScanParam.ConvertedValue;
                heightScanParam = commands.GetParameter("NoWait");
                // Only the exact, case-sensitive string "True" skips waiting; a missing NoWait or
                // any other value makes MoveMast wait.
                if ((heightScanParam != null) && (heightScanParam.Value.Equals("True")))
                    MoveMast(height, true);
                else
                    MoveMast(height);
             }
        }

        protected override void moveToHeight(int targetHeight, bool nowaitforstop)
        {
            // The order matters: target first, then arming "*OPC", and only then "SK" to start the
            // motion. This lets the completion report cover the move.
            WriteSafe("TG " + targetHeight);
            WriteSafe("*OPC"); //every time the SK command is processed, set bit0 in the Operation Complete Status register. 
            // Recorded so that the first isMastMoving poll does not write "*OPC" a second time.
            opcSet = true;
            WriteSafe("SK");
            // Set only after "SK" is sent, so polls made before the move starts report not moving.
            mastMovementStarted = true;
            /* wait for antenna move to finish or exit if we don't wait. The movement checking is left
             * to scan or determined by GetHeight or query movemnet.*/
            if (!nowaitforstop)
            {
                // Polls every 200 ms with no time limit, returning only once the device answers
                // "1" to "*OPC?".
                do
                    Thread.Sleep(200);
                while (isMastMoving());
            }
        }
        /// <summary>
        /// used in GetStatus inherited method  and also in moveToHeight to find out if the new position has been reached
        /// since we can add *OPC after each command, we can rely on Operation complete status register to signal
        /// if the operation has been completed
        /// </summary>
        /// bit0= OPC=Operation complete, bit 1 = EXE = Execution error, so after each command we need to read bit1
        /// in case some of them failed, e.g. went out of interlock.
        /// we also need to a *OPC when the SK starts.
        protected override bool isMastMoving()
        {
            // When no move was started, false is returned immediately without any device traffic.
            if (mastMovementStarted)
            {
                // Arms the completion report if a started move has not had "*OPC" written yet.
                if (!opcSet)
                {
                    WriteSafe("*OPC");
                    opcSet = true;
                }
                // Only a reply of "1" after trimming counts as complete (0). Any other reply,
                // including an empty one, counts as still moving (1).
                int ret = QueryCommand("*OPC?").Trim() == "1" ? 0 : 1; //checks the Operation Complete Status register
                if (ret == 0) //complete
                {
                    // Clearing both flags makes later calls return false without a query until
                    // moveToHeight starts a new move.
                    mastMovementStarted = false;
                    opcSet = false;
                }
                return ret == 0 ? false : true;
            }
            else
                return false;
        }
        protected override int ReadMastHeight()
        {
            // The "CP?" reply is parsed as a double and truncated toward zero, so "123.7" becomes
            // 123.
            return (int)Utility.StringToDouble(QueryCommand("CP?"));
        }

        public override void Interrupt()
        {
            // Sends the stop command only. The movement flags stay set, so isMastMoving keeps
            // polling "*OPC?" until the device reports completion.
            WriteSafe("ST");
        }
   }
}
