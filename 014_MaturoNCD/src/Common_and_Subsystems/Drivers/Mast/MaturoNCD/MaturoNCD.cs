/*
 * Drives a mast controller over a GPIB or TCP/IP link with text commands, converting between the
 * heights callers use and the device's own coordinates through an offset. InitDevice resets the
 * device, derives the offset from the configured current and lower heights, loads the limits and
 * speed, checks for errors and moves to the lower height. StartMeasurement and moveToHeight send
 * move commands and, unless told not to wait, poll the position until it reaches the target,
 * stalls, or Interrupt sets the shared interrupted flag. In no-wait mode, isMastMoving does the
 * polling instead, using mastTarget and lastPolled set by the last move. All writes and queries go
 * through wrappers that append a null byte while termination is enabled.
 */
using System;
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Mast.MaturoNCD
{
    [DriverAttribute]
    public class MaturoNCD : MastDriver
    {
        /// <summary>
        /// Last HeightScan value taken by StartMeasurement, in caller coordinates.
        /// </summary>
        private int height;
        /// <summary>
        /// Caller height minus device height, so the device is sent caller height minus offset;
        /// with CurrentHeight 150 and LowerHeight 100, offset is 50 and a request for 200 goes out
        /// as 150.
        /// </summary>
        private int offset;
        /// <summary>
        /// Set when a move is sent and cleared by the waiting loop or by isMastMoving; volatile so
        /// a poll on another thread sees the latest value.
        /// </summary>
        private volatile bool mastMoving;
        /// <summary>
        /// Set by Interrupt and cleared at the start of each move; it ends the waiting loop and
        /// suppresses the stall resend.
        /// </summary>
        private volatile bool interrupted;
        /// <summary>
        /// mastTarget is in device coordinates; lastPolled holds the previous isMastMoving reading
        /// and starts at int.MinValue so the first poll cannot match it.
        /// </summary>
        private int mastTarget, lastPolled;

        private const string CURRENT_HEIGHT_XML = "CurrentHeight";
        private const string FCU_MAST_ID = "BAM4.5-P/999";

        /// <summary>
        /// Keys are raw responses including their line endings and are matched exactly, so a reply
        /// that differs only in whitespace is not treated as an error.
        /// </summary>
        private static readonly Dictionary<string, string> ERROR_CODES;

        static MaturoNCD()
        {
            ERROR_CODES = new Dictionary<string, string>();
            ERROR_CODES.Add("0\r\n", "Device not Referenced");
            ERROR_CODES.Add("E - P\n", "Power Supply was lost");
            ERROR_CODES.Add("E - S\n", "Syntax Error in Command");
            ERROR_CODES.Add("E - V\n", "Value out of Limits");
            ERROR_CODES.Add("E - D\n", "Device not responding or present");
        }

        /// <summary>
        /// The description XML lists each parameter's choices and default, which InitDevice and
        /// StartMeasurement later read through Utils.ReadParameterValue.
        /// </summary>
        public MaturoNCD()
        {
            version = "1.8";
            name = "Maturo NCD";
            deviceDescription = @"<Devicedescription>
                                      <Parameters>
                                        <IEC>                                         
                                          <Values customval='true'>                                            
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
                                            <Val>TCPIP0::172.16.21.50::200::SOCKET</Val>
                                            <Val>NCD</Val>
                                          </Values>
                                          <Value>7</Value>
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
                                         <Deviceaddress>
                                          <Values customval='true'>
                                            <Val>0</Val>     
                                            <Val>4</Val>     
                                            <Val>8</Val>     
                                            <Val>12</Val>     
                                          </Values>
                                          <Value>0</Value>                           
                                        </Deviceaddress>
                                     </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer>
                                          <Value>Maturo</Value>
                                        </Manufacturer>
                                        <Model>
                                           <Values>
                                                <Val>NCD</Val> 
                                                <Val>BAM4.5-P/999</Val>
                                          </Values>
                                           <Value>NCD</Value>                                          
                                        </Model>
                                        <Type>
                                          <Value>Mast</Value>
                                        </Type>
                                        <Interface editable='true'>
                                          <Values>
                                            <Val>GPIB</Val>
                                            <Val>TCPIP</Val>                                          
                                          </Values>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM150504, NCD999</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Splits the *IDN? reply on commas and the second field on underscores; "Maturo,NCD_1234"
        /// gives manufacturer "Maturo", model "NCD" and serial "1234", while "A,B,C" gives model
        /// "B" and version "C". With fewer than two fields only IDNResponse is filled.
        /// </summary>
        protected override DeviceInfo QueryIDN(ICommunication card)
        {
            // Must run before the query, because it decides whether QueryCommand1 appends the null
            // terminator.
            SetupTerminationCharacter();
            string idn = QueryCommand1("*IDN?");
            string[] tmp = idn.Split(',');
            DeviceInfo devInfo = new DeviceInfo();
            devInfo.IDNResponse = idn;
            if (tmp.Length > 1)
            {
                string[] tmpModelSN = tmp[1].Split('_');
                devInfo.Manufacturer = tmp[0].ToString().Trim();
                devInfo.Model = tmpModelSN[0].ToString().Trim();
                if (tmpModelSN.Length > 1)
                {
                    devInfo.SerialNo = tmpModelSN[1].ToString().Trim();
                    devInfo.Version = string.Empty;
                }
                else if(tmp.Length > 2)
                {
                    devInfo.Version = tmp[2];
                }
            }

            return devInfo;
        }

        /// <summary>
        /// With termination on, appends a null byte and then waits 500 ms after every write, so
        /// each command sequence costs half a second per command.
        /// </summary>
        protected override void WriteSafe(string command)
        {
            if (TerminationCharacterEnabled)
            {
                base.WriteSafe(command + "\x00");
                System.Threading.Thread.Sleep(500);
            }
            else
            {
                base.WriteSafe(command);
            }
        }

        /// <summary>
        /// Same null-byte handling as WriteSafe, but for queries and without the delay.
        /// </summary>
        protected string QueryCommand1(string query)
        {
            if (TerminationCharacterEnabled)
            {
                return base.QueryCommand(query + "\x00");
            }
            else
            {
                return base.QueryCommand(query);
            }
        }

        /// <summary>
        /// Stores the trimmed model from the IDN reply in the Model parameter, which InitDevice
        /// reads to decide whether to run the status check.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        { 
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model.Trim();
        }

        /// <summary>
        /// Null-byte termination is switched on only for TCPIP while it is off; every other case
        /// leaves it off.
        /// </summary>
        private void SetupTerminationCharacter()
        {
            if (comInterface == "TCPIP" && !TerminationCharacterEnabled)
            {
                TerminationCharacterEnabled = true;
                TerminationCharacter = 0; //NULL
            }
            else
            {
                TerminationCharacterEnabled = false;
            }
            // Set in every branch, whatever the interface.
            Timeout = 5000;
        }

        /// <summary>
        /// Order matters: reset and clear, compute offset, select the address, check for an error
        /// reply, check status, then load limits and speed before the first move.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            String deviceAddress = Utils.ReadParameterValue(parameters, "Deviceaddress");
            String lowerHeight = Utils.ReadParameterValue(parameters, "LowerHeight");
            String upperHeight = Utils.ReadParameterValue(parameters, "UpperHeight");
            String speed = Utils.ReadParameterValue(parameters, "Speed");
            String currentHeight = Utils.ReadParameterValue(parameters, CURRENT_HEIGHT_XML);
            WriteSafe("*RST");
            WriteSafe("*CLS");
            // Convert.ToInt16 throws on text that is not a number or lies outside the short range,
            // aborting initialisation before any limit is written.
            offset = Convert.ToInt16(currentHeight) - Convert.ToInt16(lowerHeight);
            // Limits are shifted into device coordinates; with offset 50, limits 100 and 400 are
            // sent as 50 and 350.
            lowerHeight = Convert.ToString(Convert.ToInt16(lowerHeight) - offset);
            upperHeight = Convert.ToString(Convert.ToInt16(upperHeight) - offset);
            // Sends the configured Deviceaddress before the position query.
            WriteSafe("LD " + deviceAddress + " DV");

            // The raw CP reply is looked up in ERROR_CODES before it is ever parsed as a number.
            string result = QueryCommand1("CP");
            if (ERROR_CODES.ContainsKey(result))
            {
                throw new DeviceErrorException(ERROR_CODES[result]);
            }
        
            if (Utils.ReadParameterValue(parameters, "Model") != "NCD")
            {
                // new char[1] is a single '\0', so trailing null bytes are trimmed before the
                // reply is parsed as hex.
                String status = QueryCommand1("S?").TrimEnd(new char[1]);
                // Bit 0x10 must be set; a reply of "1F" gives 0x1F & 0x10 = 0x10 and passes, while
                // "0F" throws.
                if ((Convert.ToInt32("0x" + status, 16) & 0x0010) != 0x0010)
                {
                    throw new Exception("Please Enable/Reference the device first.");
                }
            }

            WriteSafe("LD " + lowerHeight + " CM LL");
            WriteSafe("LD " + upperHeight + " CM UL");
            WriteSafe("LD " + speed + " SP");
            // lowerHeight is now in device coordinates, so adding offset back gives the configured
            // lower height, the caller-coordinate value that moveToHeight expects.
            MoveMast(Convert.ToInt16(lowerHeight) + offset, false);
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // A null command set leaves speed and position unchanged.
            if (commands == null)
            {
                return;
            }

            SettingsParameterWrapper parameter = null;
            string speed = Utils.ReadParameterValue(commands, "Speed");
            // "!N/A!" is the value read when the command set has no Speed entry, so the current
            // speed is kept.
            if (!speed.Equals("!N/A!"))
            {
                WriteSafe("LD " + speed + " SP");
            }
            parameter = commands.GetParameter("HeightScan");
            if (parameter != null)
            {
                // ConvertedValue must hold a boxed int here; any other boxed type makes the cast
                // throw.
                height = (int)parameter.ConvertedValue;

                parameter = commands.GetParameter("NoWait");
                // Only the exact text "True" selects the no-wait move; any other value waits for
                // the mast to stop.
                if ((parameter != null) && (parameter.Value.Equals(bool.TrueString)))
                {
                    MoveMast(height, true);
                }
                else
                {
                    MoveMast(height, false);
                }
            }
        }
        
        /// <summary>
        /// Converts the target to device coordinates, resets the tracking state, sends the move,
        /// and in waiting mode polls every 1.5 s until the reading equals the target exactly, the
        /// mast stalls, or Interrupt fires.
        /// </summary>
        protected override void moveToHeight(int targetHeight, bool nowaitforstop)
        {
            targetHeight -= offset;
            interrupted = false;
            mastTarget = targetHeight;
            lastPolled = int.MinValue;
            // lastPolled is reset before the command so an earlier isMastMoving reading cannot end
            // the new move.
            WriteSafe("LD " + targetHeight + " CM NP GO");

            // Gives the device time to start moving before the first position read.
            System.Threading.Thread.Sleep(500);

            // In no-wait mode this stays true until isMastMoving sees the mast stop.
            mastMoving = true;
            if (!nowaitforstop)
            {
                int previousHeight = int.MinValue;
                int currentHeight = int.MinValue;
                int newHeight;
                do
                {
                    System.Threading.Thread.Sleep(1500);
                    newHeight = ReadMastHeight0();
                    // A stall is three equal readings in a row; for readings 120, 130, 130, 130
                    // the check fails until the fourth read, because the histories start at
                    // int.MinValue. The move command is then resent once and the loop exits
                    // without confirming the target.
                    if (!interrupted && (currentHeight == previousHeight) &&
                        (previousHeight == newHeight))
                    {
                        WriteSafe("LD " + targetHeight + " CM NP GO");
                        System.Threading.Thread.Sleep(1500);
                        break;
                    }

                    previousHeight = currentHeight;
                    currentHeight = newHeight;
                }
                while (newHeight != targetHeight && !interrupted);
                // Reached after every loop exit, including the stall break.
                mastMoving = false;
            }
        }

        /// <summary>
        /// Each call while moving reads the position and reports the mast stopped when it equals
        /// the target or repeats the last poll; with target 150, polls of 120, 140, 140 return
        /// true, true, false.
        /// </summary>
        protected override bool isMastMoving()
        {
            if (mastMoving)
            {
                int current = ReadMastHeight0();
                if ((current == mastTarget) || (current == lastPolled))
                    mastMoving = false;
                lastPolled = current;
            }
            return mastMoving;
        }

        protected int ReadMastHeight0()
        {
            // A single "E - V\n" reply is retried once; any other text, or a second error, goes
            // straight to parsing.
            string response = QueryCommand1("CP");
            if(response.Equals("E - V\n"))
                response = QueryCommand1("CP");//try again

            // The parsed value is truncated toward zero and is in device coordinates.
            return (int)Utility.StringToDouble(response);
        }

        protected override int ReadMastHeight()
        {
            // Adds offset to give the height in caller coordinates.
            return ReadMastHeight0() + offset;
        }

        public override void Interrupt()
        {
            // The flag is set before the stop command so the waiting loop does not treat the
            // halted mast as a stall and resend the move.
            interrupted = true;
            WriteSafe("ST");
        }
     }
}
