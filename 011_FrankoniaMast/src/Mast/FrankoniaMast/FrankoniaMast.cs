/*
 * Drives a motorised antenna mast over a SCPI-style command link, built on the MastDriver base
 * class. The constructor publishes the editable parameters as device-description XML, with heights
 * in centimetres. InitDevice calibrates when asked, resets the instrument, sets the height limits
 * and speed in metres, then parks the mast at the lower limit. StartMeasurement reads the scan
 * height and moves there, and moveToHeight and isMastMoving share two flags that track one
 * movement at a time. Completion is detected by arming *OPC and polling bit 0 of the standard
 * event status register.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using System.Threading;

namespace Daltalix.Hardware.Drivers.Mast.FrankoniaMast
{
    [Driver]
    public class FrankoniaMast : MastDriver
    {
        /// <summary>
        /// Last scan height taken from the HeightScan parameter, in centimetres.
        /// </summary>
        private int height;
        /// <summary>
        /// Set by moveToHeight and cleared by isMastMoving once the operation-complete bit is seen;
        /// while it is false, isMastMoving reports a stopped mast without talking to the device.
        /// </summary>
        private bool mastMovementStarted = false;
        /// <summary>
        /// Ensures *OPC is sent only once per movement, on the first isMastMoving poll after a move
        /// starts.
        /// </summary>
        private bool opcSet = false;

        public FrankoniaMast()
        {

        version = "1.2";
        name = "Frankonia Mast";
        // Heights in this description are centimetres, while the device is commanded in metres.
        // Speed is limited to 1 to 30, with a default of 20. HeightScan may also take the value
        // ParameterFile.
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
                                           <Min> 1 </Min>
                                           <Max> 30 </Max> 
                                           <Values customval='true'>
                                            <Val>1</Val>
                                            <Val>5</Val>
                                            <Val>10</Val>
                                            <Val>15</Val>
                                            <Val>20</Val>
                                            <Val>25</Val>
                                            <Val>30</Val>
                                          </Values>
                                          <Value>20</Value>
                                        </Speed>
                                        <MovementPrecision unit='cm' type='System.Int32'>
                                          <Value>5</Value>
                                        </MovementPrecision>
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Frankonia</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                            <Val>FC02</Val>
                                            <Val>FC04</Val>
                                          </Values> 
                                          <Value>FCxx</Value>
                                        </Model>
                                        <Type editable='false'>
                                          <Value>Mast</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>Not Checked</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        public override void InitDevice(Daltalix.Measurement.Settings.DeviceDescriptionWrapper parameters)
        {
            // The calibration query's text is parsed as a number. When it is positive, *CAL is
            // sent with the SRQ timeout raised to 60 s, because calibration outlasts the usual 10
            // s.
            if (Utility.StringToDouble(QueryCommand("*CAL?")) > 0)
            {
                SetSRQTimeout(60);

                WriteSafe("*CAL");

                SetSRQTimeout(10);
            }

            Utility.StringToDouble(QueryCommand("*CAL?"));

            string sLowerHeight = 
                Utils.ReadParameterValue(parameters, "LowerHeight", 0, false,1.0);
            // Converts centimetres to metres, for example 100 cm becomes 1 and 400 cm becomes 4,
            // because the POS:LIM commands below carry a " m" unit.
            double dLowerHeight = Utility.StringToDouble(sLowerHeight) / 100;
            sLowerHeight = Utility.DoubleToString(dLowerHeight);

            string sUpperHeight =
                Utils.ReadParameterValue(parameters, "UpperHeight", 0, false, 1.0);
            double dUpperHeight = Utility.StringToDouble(sUpperHeight) / 100;
            sUpperHeight = Utility.DoubleToString(dUpperHeight);

            string sSpeed =
                Utils.ReadParameterValue(parameters, "Speed", 0, false, 1.0);

            // Selects the antenna axis before the reset and status clear, so the limit and
            // velocity commands that follow apply to it.
            WriteSafe("INST:SEL ANT");
            
            WriteSafe("*RST");

            WriteSafe("*CLS");

            // When the reported position is below 0.5, it is queried again with a 60 s timeout,
            // after which the timeout returns to 10 s.
            if (Utility.StringToDouble(QueryCommand("POS?")) < 0.5)
            {
                SetSRQTimeout(60);

                QueryCommand("POS?");

                SetSRQTimeout(10);
            }
           

            WriteSafe("POS:LIM:LOW " + sLowerHeight + " m");

            WriteSafe("POS:LIM:HIGH " + sUpperHeight + " m");

            // Speed is sent as read from the parameters, without any unit conversion.
            WriteSafe("POS:VEL " + sSpeed);

            // Converts the lower limit back to centimetres (1.0 m becomes 100) and moves there,
            // waiting for the stop, so the mast starts each run at its lowest allowed height.
            MoveMast((int)(dLowerHeight*100), false);
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // A null set of commands leaves the mast where it is.
            if (commands == null)
            {
                return;
            }

            SettingsParameterWrapper wrapperPara = null;

            string sSpeed =
                Utils.ReadParameterValue(commands, "Speed", 0, false, 1.0);
            // The literal !N/A! returned by ReadParameterValue means no Speed was supplied, so the
            // current velocity is kept.
            if (!sSpeed.Equals("!N/A!"))
            {
                WriteSafe("POS:VEL " + sSpeed);
            }

            wrapperPara = commands.GetParameter("HeightScan");
            if (wrapperPara != null)
            {
                // ConvertedValue is cast to int centimetres. When HeightScan is absent, nothing
                // moves.
                height = (int)wrapperPara.ConvertedValue;

                wrapperPara = commands.GetParameter("NoWait");
                if (wrapperPara != null)
                {
                    // string.Equals is case-sensitive here, so only the exact text "True" selects
                    // a non-blocking move. A missing NoWait parameter or any other value waits for
                    // the mast to stop.
                    if (wrapperPara.Value.Equals(Boolean.TrueString))
                    {
                        MoveMast(height, true);
                    }
                    else
                    {
                        MoveMast(height, false);
                    }
                }
                else
                {
                    MoveMast(height, false);
                }
            }
        }

        protected void MoveMast_old(int height, bool nowaitforstop)
        {
            // Centimetres to metres, for example 250 cm gives 2.5.
            string sHeight = Utility.DoubleToString((double)height / (double)100);

            SetSRQTimeout(30);

            WriteSafe("POS " + sHeight + " m");

            if (nowaitforstop)
            {
                SetSRQTimeout(10);
                return;
            }

            // *OPC arms the operation-complete bit, and the loop below polls *ESR? every 1.5 s
            // until bit 0 is set, with no upper bound on the wait.
            WriteSafe("*OPC");

            int esr = 0;

            do
            {
                System.Threading.Thread.Sleep(1500);

                Write("*ESR?");

                esr = ReadInt();
            }
            while ((esr & 1) <= 0);

            // Restores the normal 10 s SRQ timeout once the mast reports completion.
            SetSRQTimeout(10);
        }

        /// <summary>
        /// The move is issued in metres, for example 150 cm becomes POS 1.5 m. The start flag is
        /// then raised so isMastMoving will query the device. When nowaitforstop is true, the flag
        /// stays set and a later isMastMoving call completes the handshake.
        /// </summary>
        protected override void moveToHeight(int targetHeight, bool nowaitforstop)
        {
            string sHeight = Utility.DoubleToString((double)targetHeight / (double)100);

            // A 30 s SRQ timeout is used while the move is issued, and the timeout returns to 10 s
            // on both the waiting and non-waiting paths.
            SetSRQTimeout(30);

            WriteSafe("POS " + sHeight + " m");

            this.mastMovementStarted = true;

            if (!nowaitforstop)
            {
                // Sleeps 1.5 s before each status check, so even a move that is already finished
                // costs at least one delay.
                do
                {
                    Thread.Sleep(1500);
                }
                while (this.isMastMoving());
            }

            SetSRQTimeout(10);
        }

        /// <summary>
        /// Reports whether the movement started by moveToHeight is still running, working through
        /// one poll per call.
        /// </summary>
        protected override bool isMastMoving()
        {
            if (this.mastMovementStarted)
            {
                if (!this.opcSet)
                {
                    // *OPC is sent only on the first poll of a movement, so repeated polls don't
                    // re-arm it.
                    WriteSafe("*OPC");

                    opcSet = true;
                }

                int esr = 0;

                // Reads the standard event status register. Bit 0 is Operation Complete, for
                // example an ESR of 1 or 33 means the mast has stopped, while 0 or 32 means it is
                // still busy.
                Write("*ESR?");

                esr = ReadInt();

                bool isBusy = false;

                if ((esr & 1) > 0)
                {
                    isBusy = false;
                }
                else
                {
                    isBusy = true;
                }

                // On completion both flags are cleared, so the next move sends a fresh *OPC, and
                // later calls return false without a query.
                if (!isBusy)
                {
                    this.mastMovementStarted = false;
                    this.opcSet = false;
                }

                return isBusy;
            }

            // No movement is being tracked, so the mast is reported as stopped.
            return false;
        }

        protected override int ReadMastHeight()
        {
            string sValue = QueryCommand("POS?");
            // POS? answers in metres, which are scaled to centimetres and truncated toward zero,
            // for example 2.349 gives 234.
            double dHeight = Utility.StringToDouble(sValue) * 100;
            return (int)dHeight;
        }

        public override void Interrupt()
        {
            // Sends ABOR to stop the mast. The movement flags are left unchanged, so a later
            // isMastMoving call still waits for the operation-complete bit.
            WriteSafe("ABOR");
        }
    }
}
