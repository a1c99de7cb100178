/*
 * Drives a motorised mast over a text command channel, converting the centimetre heights used by
 * the rest of the driver into metre commands such as POSITION, MAX and MIN. Nearly every command
 * goes through WriteSafe, which reads one reply and turns anything other than OK or the
 * identification banner into a DeviceErrorException. Moves start in moveToHeight, which either
 * blocks and polls the height every 1.5 seconds, or returns at once and leaves isMastMoving to
 * poll. The fields mastMoving, mastTargetHeight, lastPolledHeight and noWaitMove carry that move
 * state between the two methods, and Interrupt ends a blocking poll through the volatile flag.
 */
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using System;
using System.Collections.Generic;

namespace Daltalix.Hardware.Drivers.Mast.DAREMast
{
    [Driver]
    public class DAREMast : MastDriver
    {
        /// <summary>
        /// Last HeightScan value taken by StartMeasurement, in centimetres.
        /// </summary>
        int height = 0;
        /// <summary>
        /// True from the POSITION command until the blocking loop ends or isMastMoving sees the
        /// mast stop.
        /// </summary>
        bool mastMoving = false;
        int mastTargetHeight = 0;
        /// <summary>
        /// Int32.MinValue is a sentinel that a real reading will not match, so the first
        /// isMastMoving poll after a move cannot report a stop by comparing against a reading from
        /// an earlier move.
        /// </summary>
        int lastPolledHeight = Int32.MinValue;
        /// <summary>
        /// Selects whether isMastMoving polls the device (no-wait move) or just returns the flag.
        /// </summary>
        bool noWaitMove = false;
        /// <summary>
        /// A blocking move can only be interrupted from another thread; volatile makes Interrupt's
        /// write visible to the polling loop.
        /// </summary>
        volatile bool interrupted = false;
        /// <summary>
        /// Keys end in a newline, so WriteSafe appends "\n" to the trimmed reply before looking it
        /// up.
        /// </summary>
        private static readonly Dictionary<string, string> ERROR_CODES = new Dictionary<string,string>();

        static DAREMast()
        {
            ERROR_CODES.Add("ERROR 1\n", "Wrong command");
            ERROR_CODES.Add("ERROR 2\n", "Requested position to high");
            ERROR_CODES.Add("ERROR 3\n", "Requested position to low");
            ERROR_CODES.Add("ERROR 4\n", "Already in progress");
            ERROR_CODES.Add("ERROR 5\n", "Motor error.");
            ERROR_CODES.Add("ERROR 6\n", "Upper limit");
            ERROR_CODES.Add("ERROR 7\n", "Lower limit");
            ERROR_CODES.Add("ERROR 8\n", "Emmergency stop");
        }
        public DAREMast()
            : base()
        {
            this.version = "1.1";
            this.name = "DARE!! Mast";
            // Heights are declared in centimetres, the unit moveToHeight and ReadMastHeight work
            // in.
            this.deviceDescription =
               @"<Devicedescription>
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
                                            <Val>450</Val>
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
                                        <MovementPrecision unit='cm' type='System.Int32'>
                                          <Value>5</Value>
                                        </MovementPrecision>                                        
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer>
                                          <Value>DARE!!</Value>
                                        </Manufacturer>
                                        <Model>
                                          <Value>RadiTower</Value>
                                        </Model>
                                        <Type>
                                          <Value>Mast</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>MK110804</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }
        /// <summary>
        /// checks given idn string if it is compatible with this driver
        /// </summary>
        /// <param name="idn">idn string</param>
        /// <returns>deviceinfo object or null if idn string is incompatible with this driver</returns>
        public static DeviceInfo parseIDNString(string idn)
        {
            // Only the prefix is checked; anything after it is treated as version text.
            if (idn.StartsWith("D.A.R.E!! RadiTower"))
            {
                DeviceInfo clsDevInfo = new DeviceInfo();

                clsDevInfo.IDNResponse = idn;
                clsDevInfo.Manufacturer = "DARE!!";
                clsDevInfo.Model = "RadiTower";
                clsDevInfo.SerialNo = "";
                // For example, "D.A.R.E!! RadiTower version 1.2\n" gives "1.2"; without the
                // version part the full trimmed reply remains.
                clsDevInfo.Version = idn.Replace("D.A.R.E!! RadiTower version ", "").TrimEnd();

                return clsDevInfo;
            }
            return null;
        }

        /// <summary>
        /// Queries the devices idn string and initializes the member variable devInfo
        /// </summary>
        /// <param name="card">communication object</param>
        /// <returns>deviceinfo object or null if idn response is incompatible with driver</returns>
        protected override DeviceInfo QueryIDN(ICommunication card)
        {
            card.Write("*IDN?\n");
            // An unrecognised reply yields an empty DeviceInfo rather than null.
            return parseIDNString(card.ReadString(false)) ?? new DeviceInfo();
        }
        
        /// <summary>
        /// Sets the device's travel limits, then moves to the lower height and waits for it.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            string lowerHeight = Utils.ReadParameterValue(parameters,"LowerHeight",0,false,1);
            string upperHeight = Utils.ReadParameterValue(parameters,"UpperHeight",0,false,1);
           
            // The device takes metres with a '.' decimal point, hence the division and
            // InvariantCulture; UpperHeight 450 sends "MAX 4.5m\n". A rejected limit throws here,
            // before any move.
            WriteSafe("MAX "+(Convert.ToSingle(upperHeight) / 100).ToString(System.Globalization.CultureInfo.InvariantCulture) + "m\n");
            WriteSafe("MIN " + (Convert.ToSingle(lowerHeight) / 100).ToString(System.Globalization.CultureInfo.InvariantCulture) + "m\n");
            base.MoveMast(Convert.ToInt16(lowerHeight),false);
        }

        /// <summary>
        /// A null command set or a missing HeightScan parameter leaves the mast where it is.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            if (commands == null)
                return;
            SettingsParameterWrapper clsParm = commands.GetParameter("HeightScan");
            if (clsParm != null)
            {
                height = (int)clsParm.ConvertedValue;
                clsParm = commands.GetParameter("NoWait");
                // NoWait must equal "True" exactly; any other value, or no parameter, gives a
                // blocking move.
                if(clsParm != null && clsParm.Value.Equals(bool.TrueString))
                {
                    base.MoveMast(height,true);
                }else
                base.MoveMast(height, false);
            }
        }

        protected override void moveToHeight(int targetHeight,bool nowaitforstop)
        {
            // Divides by 100 despite the name, so 250 cm is sent as "POSITION 2.5m".
            float cmHeight = targetHeight / 100.0f;
            // Cleared before sending, so an Interrupt from an earlier move does not end this one.
            interrupted = false;
            WriteSafe("POSITION " + cmHeight.ToString(System.Globalization.CultureInfo.InvariantCulture) + "m\n");
            mastTargetHeight = targetHeight;
            lastPolledHeight = Int32.MinValue;
            noWaitMove = nowaitforstop;
            mastMoving = true;
            if (nowaitforstop == false)
            {
                // Both start at the sentinel, so the stall check cannot fire until three real
                // readings exist.
                int oldMastHeight2 = Int32.MinValue;
                int oldMastHeight = Int32.MinValue;
                int mastHeight = 0;
                do
                {
                    // Each iteration waits 1.5 s before reading, so even a move that is already
                    // complete takes at least one wait.
                    System.Threading.Thread.Sleep(1500);
                    mastHeight = ReadMastHeight();
                    // Stall check: readings 120, 120, 120 trigger it on the third pass. The
                    // command is resent once, the method waits another 1.5 s and returns without
                    // confirming the target height.
                    if (!interrupted && oldMastHeight == oldMastHeight2 && oldMastHeight2 == mastHeight)
                    {
                        //now retry command
                        WriteSafe("POSITION " + cmHeight.ToString(System.Globalization.CultureInfo.InvariantCulture) + "m\n");
                        System.Threading.Thread.Sleep(1500);
                        break;
                    }
                    // Shifts the two-reading history so the stall check always compares the last
                    // three readings.
                    oldMastHeight2 = oldMastHeight;
                    oldMastHeight = mastHeight;
                } while (mastHeight != targetHeight && !interrupted);
                // Only the blocking path clears the flag here; a no-wait move is cleared by
                // isMastMoving.
                mastMoving = false;
            }
        }

        /// <summary>
        /// For a no-wait move each call polls the device; the mast counts as stopped when a reading
        /// equals the target or repeats the previous poll. Polls of 180, 195, 195 report stopped on
        /// the third call. The caller sets the polling interval.
        /// </summary>
        protected override bool isMastMoving()
        {
            if (mastMoving && noWaitMove)
            {
                int currentHeight = ReadMastHeight();
                if (currentHeight == mastTargetHeight || currentHeight == lastPolledHeight)
                    mastMoving = false;
                lastPolledHeight = currentHeight;
            }
            return mastMoving;
        }

        protected override int ReadMastHeight()
        {
            // Uses base.Write rather than WriteSafe because the reply is the height, not OK, and
            // is read below.
            base.Write("POSITION?\n");
            // A reply of "2.5m" becomes 2.5 and then 250 cm; the cast truncates, so 2.499 m reads
            // as 249.
            return (int)(Utility.StringToDouble(ReadString().Trim().Replace("m", "")) * 100);
        }

        public override void Interrupt()
        {
            // The flag is set before STOP is sent, so the polling loop stops even if the STOP
            // reply raises an exception.
            interrupted = true;
            WriteSafe("STOP\n");
        }

        protected override void WriteSafe(string command)
        {
            // Each command is expected to produce exactly one reply line, which is consumed here
            // so it does not reach a later read.
            base.Write(command);
            string answer = ReadString().Trim();

            // The "D.A.R.E!!" prefix accepts the identification banner as a valid reply.
            if (answer.Equals("OK") || answer.StartsWith("D.A.R.E!!"))
            {
               //should be fine			         
			}else
            {
                // The reply was trimmed, so the newline is restored to match the table: "ERROR 4"
                // maps to "Already in progress". Unknown replies are thrown as the raw text.
                string errorKey = answer + "\n";
                if (ERROR_CODES.ContainsKey(errorKey))
                {
                    throw new DeviceErrorException(ERROR_CODES[errorKey]);
                }else
                {
                    throw new DeviceErrorException(answer);
                }
            }
        }       
    }
}
