/*
 * Drives a mast's height over a text command link: every command goes out with a trailing CR LF,
 * and each reply is read back as a string. InitDevice sends the configured upper limit, lower
 * limit and speed, then moves to the lower height. StartMeasurement applies a speed and a
 * HeightScan height for each measurement. moveToHeight sends the target and then either polls
 * until the mast arrives, stalls or is interrupted, or returns at once and leaves isMastMoving to
 * detect the stop on later calls. The fields mastMoving, moveTarget, lastPolled and interrupted
 * carry that shared state between moveToHeight, isMastMoving and Interrupt.
 */
using System;
using System.IO.Ports;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;

namespace Daltalix.Hardware.Drivers.Mast.TDK
{
    [Driver]
    public class TDK : MastDriver
    {
        /// <summary>
        /// Last HeightScan height taken from the measurement commands, in the same integer units
        /// that are sent to the device.
        /// </summary>
        private Int32 height = 0;
        /// <summary>
        /// True from the moment a move command is sent until the wait loop ends or isMastMoving
        /// sees the height stop changing.
        /// </summary>
        private Boolean mastMoving = false;
        /// <summary>
        /// Height passed to the latest moveToHeight, so isMastMoving can recognise arrival.
        /// </summary>
        private Int32 moveTarget = 0;
        /// <summary>
        /// Height read by the previous isMastMoving call. Int32.MinValue means no reading yet, and
        /// a parsed Int16 height can never equal it.
        /// </summary>
        private Int32 lastPolled = Int32.MinValue;
        /// <summary>
        /// Volatile so the polling loop in moveToHeight sees the flag that Interrupt sets while a
        /// move is in progress.
        /// </summary>
        private volatile Boolean interrupted = false;

        public TDK()
        {
            version = "1.0";
            name = "TDK";

            // Replies are read up to character code 10, the line feed that ends the CR LF sequence
            // Write1 appends to commands.
            TerminationCharacterEnabled = true;
            TerminationCharacter = 10;

            // Default parameter set for this device: IEC choices 1 to 30, a lower height of 100
            // cm, an upper height of 200, 300 or 400 cm, scan steps, speeds 1 to 4 and a movement
            // precision.
            deviceDescription =
                "<Devicedescription>\r\n" +
                "                                      <Parameters>\r\n" +
                "                                        <IEC>\r\n" +
                "                                          <Values customval='false'>\r\n" +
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
                "                                          <Value>1</Value>\r\n" +
                "                                        </IEC>\r\n" +
                "                                        <CustomCommand >\r\n" +
                "                                          <Value></Value>\r\n" +
                "                                        </CustomCommand>                                        \r\n" +
                "                                        <LowerHeight unit='cm' type='System.Int32'>\r\n" +
                "                                          <Values customval='true'>\r\n" +
                "                                            <Val>100</Val>\r\n" +
                "                                          </Values>\r\n" +
                "                                          <Value>100</Value>\r\n" +
                "                                        </LowerHeight>\r\n" +
                "                                        <UpperHeight unit='cm' type='System.Int32'>\r\n" +
                "                                          <Values customval='true'>\r\n" +
                "                                            <Val>200</Val>\r\n" +
                "                                            <Val>300</Val>\r\n" +
                "                                            <Val>400</Val>\r\n" +
                "                                          </Values>\r\n" +
                "                                          <Value>400</Value>\r\n" +
                "                                        </UpperHeight>\r\n" +
                "                                        <HeightScan unit='cm' type='System.Int32'>\r\n" +
                "                                          <Values customval='true'>\r\n" +
                "                                            <Val>5</Val>\r\n" +
                "                                            <Val>10</Val>\r\n" +
                "                                            <Val>15</Val>\r\n" +
                "                                            <Val>20</Val>\r\n" +
                "                                            <Val>50</Val>\r\n" +
                "                                            <Val>100</Val>\r\n" +
                "                                            <Val>ParameterFile</Val>\r\n" +
                "                                          </Values>\r\n" +
                "                                          <Value>10</Value>\r\n" +
                "                                        </HeightScan>\r\n" +
                "                                        <Speed type='System.Int32'>\r\n" +
                "                                          <Values customval='false'>\r\n" +
                "                                            <Val>1</Val>\r\n" +
                "                                            <Val>2</Val>\r\n" +
                "                                            <Val>3</Val>                                            \r\n" +
                "                                            <Val>4</Val>                                            \r\n" +
                "                                          </Values>\r\n" +
                "                                          <Value>2</Value>\r\n" +
                "                                        </Speed>\r\n" +
                "                                        <MovementPrecision unit='cm' type='System.Int32'>\r\n" +
                "                                          <Value>5</Value>\r\n" +
                "                                        </MovementPrecision>                                        \r\n" +
                "                                      </Parameters>\r\n" +
                "                                      <DeviceInfo>\r\n" +
                "                                        <Manufacturer>\r\n" +
                "                                          <Value>TDK</Value>\r\n" +
                "                                        </Manufacturer>\r\n" +
                "                                        <Model>\r\n" +
                "                                          <Values>\r\n" +
                "                                            <Val>KSC-2100F</Val>                                            \r\n" +
                "                                          </Values>                          \r\n" +
                "                                          <Value>KSC-2100F</Value>\r\n" +
                "                                        </Model>\r\n" +
                "                                        <Type>\r\n" +
                "                                          <Value>Mast</Value>\r\n" +
                "                                        </Type>\r\n" +
                "                                        <Interface editable='false'>  \r\n" +
                "                                            <Value>GPIB</Value>\r\n" +
                "                                        </Interface>\r\n" +
                "                                        <DriverChecked editable='true'>  \r\n" +
                "                                          <Value>XX20151102</Value>\r\n" +
                "                                        </DriverChecked>\r\n" +
                "                                      </DeviceInfo>\r\n" +
                "                                    </Devicedescription>";
        }
        
        #region InitDevice
        override public  void InitDevice(DeviceDescriptionWrapper parameters)
        {
            String LowerHeight;
            String UpperHeight;
            String Speed;

            // Each value is read as text and sent to the device unchanged, so it must already be
            // in the form the device accepts.
            LowerHeight = Utils.ReadParameterValue(parameters, "LowerHeight", 0, false, 1.0);
            UpperHeight = Utils.ReadParameterValue(parameters, "UpperHeight", 0, false, 1.0);
            Speed = Utils.ReadParameterValue(parameters, "Speed", 0, false, 1.0);

            // Both limits and the speed are sent before the first move, so that move runs under
            // the configured settings.
            Write1("LDUL+"+UpperHeight);
            Write1("LDLL+"+LowerHeight);
            Write1("LVA"+Speed);

            // Convert.ToInt16 throws if LowerHeight is not an integer in Int16 range. Passing
            // false waits for the move to finish before InitDevice returns.
            MoveMast(Convert.ToInt16(LowerHeight), false);
        }
        #endregion

        /// <summary>
        /// Returns fixed identification and does not use card, so no query is sent to the hardware.
        /// </summary>
        protected override DeviceInfo QueryIDN(ICommunication card)
        {
            return new DeviceInfo() { Model = "KSC-2100F", Manufacturer = "TDK", Address = "2", Interface = "GPIB" };
        }


        #region Driver Specific Functions

        #region write functions
        /// <summary>
        /// Every command in this driver goes through this method, so all of them end in CR LF.
        /// </summary>
        protected void Write1( String str )
        {
            Write( str + "\r\n" );
        }
        #endregion


        #region Mast functions

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // With no commands, a measurement step changes neither speed nor height.
            if (commands == null)
            {
                return;
            }

            String Speed;
  
            Speed = Utils.ReadParameterValue(commands, "Speed", 0, false, 1.0);
            
            // The code treats the text "!N/A!" as "no Speed given" and leaves the device speed
            // unchanged in that case.
            if (!Speed.Equals("!N/A!"))
            {
                Write1("VA" + Speed);
            }

            SettingsParameterWrapper scanParam = commands.GetParameter("HeightScan");
            if (scanParam != null)
            {
                // The cast unboxes, so ConvertedValue must hold a boxed Int32; any other type
                // throws InvalidCastException.
                height = (Int32)scanParam.ConvertedValue;

                scanParam = commands.GetParameter("NoWait");
                // Only the exact string "True" turns on no-wait mode. Any other value, or a
                // missing NoWait parameter, waits for the move to finish.
                if (scanParam != null && scanParam.Value.Equals(Boolean.TrueString))
                {
                    MoveMast(height, true);
                }
                else
                {
                    MoveMast(height, false);
                }
            }
        }


        protected override void moveToHeight(Int32 targetHeight, Boolean nowaitforstop)
        {
            // The flag is cleared first so that an Interrupt from an earlier move does not end
            // this one immediately.
            interrupted = false;
            Write1("ATPS+"+targetHeight+".0");
            moveTarget = targetHeight;
            // Resetting lastPolled keeps isMastMoving from comparing the first new reading with a
            // height left over from an earlier move.
            lastPolled = Int32.MinValue;
            mastMoving = true;
            if (!nowaitforstop)
            {
                // The two previous readings start at Int32.MinValue, so a stall can only be
                // detected from the third poll onward, about 4.5 s after the move starts.
                Int32 lastReadHeight2 = Int32.MinValue;
                Int32 lastReadHeight1 = Int32.MinValue;
                Int32 readHeight = 0;

                do
                {
                    System.Threading.Thread.Sleep(1500);
                    readHeight = this.ReadMastHeight();
                    
                    // Three equal readings in a row count as stopped short of the target. For
                    // example, reads of 150, 150, 150 with a target of 300 resend the target once,
                    // wait 1.5 s and leave the loop without checking again.
                    if (!interrupted && lastReadHeight1 == lastReadHeight2 && lastReadHeight2 == readHeight)
                    {
                        Write1("ATPS+" + targetHeight + ".0");
                        System.Threading.Thread.Sleep(1500);
                        break;
                    }
                    else
                    {
                        lastReadHeight2 = lastReadHeight1;
                        lastReadHeight1 = readHeight;
                    }
                } while (readHeight != targetHeight && !interrupted);
                // Cleared only on the waiting path. In no-wait mode mastMoving stays true until
                // isMastMoving clears it.
                mastMoving = false;
            }
        }

        protected override Boolean isMastMoving()
        {
            if (mastMoving)
            {
                Int32 current = this.ReadMastHeight();
                // The mast counts as stopped when it reports the target height or the same height
                // as the previous poll. For example, with a target of 300, polls of 180, 240 and
                // 240 give true, true and then false.
                if (current == moveTarget || current == lastPolled)
                {
                    mastMoving = false;
                }
                lastPolled = current;
            }
            return mastMoving;
        }

        protected override Int32 ReadMastHeight()
        {
            Write1("RDCA");
            String str = ReadString();
            str = str.Trim();
            
            // Drops the first character and the last two. A trimmed reply "+250.0" (length 6)
            // becomes Substring(1, 3), which is "250". A trimmed reply shorter than 3 characters
            // makes Substring throw.
            str = str.Substring(1, str.Length - 3);
            
            // Convert.ToInt16 throws unless the remaining text is an integer between -32768 and
            // 32767.
            return (Int32)Convert.ToInt16(str);
        }

        override public void Interrupt()
        {
            // The flag is set before the command is sent, so a wait loop that is polling stops on
            // its next check and does not resend the target.
            interrupted = true;
            Write1("SA");
        }

        #endregion

        #endregion
    }
}
