/*
 * Controls a height mast with text commands through the MastDriver base class, which supplies
 * WriteSafe, QueryCommand and MoveMast. The constructor builds an XML device description that
 * lists the selectable parameters and their defaults. InitDevice resets the unit, sets its height
 * limits and moves to the lower limit. StartMeasurement applies a speed and moves to the
 * HeightScan height. Completion of a move is tracked by two flags that moveToHeight sets and
 * isMastMoving clears once a "*OPC?" query answers "1".
 */
using System;
using System.Xml.XPath;
using System.Threading;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;

namespace Daltalix.Hardware.Drivers.Mast.SUNOLMast
{
    [Daltalix.Hardware.Common.Driver()]
    public class SUNOLMast : MastDriver
    {
        /// <summary>
        /// Target height in cm, taken from HeightScan in StartMeasurement and passed on to
        /// MoveMast.
        /// </summary>
        int height;
        /// <summary>
        /// Sets the driver's version and name and its description; the XML gives each parameter its
        /// choices under Values and its default under Value.
        /// </summary>
        public SUNOLMast()
            : base()
        {
            this.version = "1.1";
            this.name = "SUNOL Mast";
            // Defaults are IEC 1, LowerHeight 100, UpperHeight 400, HeightScan 10,
            // MovementPrecision 5 and Speed 2, with Speed bounded by Min 0 and Max 3.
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
                                           <Min>0</Min>
                                           <Max>3</Max> 
                                           <Values customval='true'>
                                            <Val>0</Val>
                                            <Val>1</Val>
                                            <Val>2</Val>
                                            <Val>3</Val>
                                          </Values>
                                          <Value>2</Value>
                                        </Speed>
                                        <MovementPrecision unit='cm' type='System.Int32'>
                                          <Value>5</Value>
                                        </MovementPrecision>
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer>
                                          <Value>SUNOL</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                            <Val>99V</Val>
                                            <Val>104V</Val>
                                          </Values>
                                          <Value>99V</Value>
                                        </Model>
                                        <Type>
                                          <Value>Mast</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                           <Value>WM080326, SC99V</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Set when a GOTO is issued and cleared by isMastMoving once the unit reports completion;
        /// while false, isMastMoving answers false without querying.
        /// </summary>
        bool mastMovementStarted = false;
        /// <summary>
        /// Records whether "*OPC" has been written for the current move, so isMastMoving writes it
        /// only when this is false.
        /// </summary>
        bool opcSet = false;

        /// <summary>
        /// Copies the model reported by the connected unit into the Model parameter, replacing the
        /// default 99V.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

 
        /// <summary>
        /// Reset and status clear come before the limits are sent, so the limits are the last
        /// settings applied before the move.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            WriteSafe("*RST");
            WriteSafe("*CLS");
            string lowerheight = Utils.ReadParameterValue(parameters, "LowerHeight");
            string upperheight = Utils.ReadParameterValue(parameters, "UpperHeight");
            // Both limits go in one message joined by a semicolon; with the defaults this sends
            // "SLL 100;SUL 400". The values are passed as the raw parameter strings.
            WriteSafe("SLL " + lowerheight + ";SUL " + upperheight);
            // Convert.ToInt16 throws on a lower height that is not a whole number or lies outside
            // -32768 to 32767.
            MoveMast(Convert.ToInt16(lowerheight), false);
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // With no commands the mast keeps both its speed and its position.
            if (commands == null) return;
            string speed = Utils.ReadParameterValue(commands, "Speed");
            // No speed command is sent when the value reads "!N/A!"; a Speed of 2 sends "SP 2".
            if (!speed.Equals("!N/A!")) WriteSafe("SP " + speed);

            SettingsParameterWrapper swrap = commands.GetParameter("HeightScan");
            if (swrap != null)
            {
                // ConvertedValue is cast straight to int; the description declares HeightScan as
                // System.Int32.
                this.height = (int)swrap.ConvertedValue;
                swrap = commands.GetParameter("NoWait");
                // Only a value equal to bool.TrueString ("True") skips waiting; a missing NoWait
                // parameter or any other value makes the move wait.
                if (swrap != null && swrap.Value.Equals(bool.TrueString))
                    MoveMast(this.height, true);
                else
                    MoveMast(this.height, false);
            }
        }

        /// <summary>
        /// Sends GOTO and "*OPC", then, unless told not to wait, polls "*OPC?" every 200 ms until
        /// the trimmed reply is "1". It sets neither flag.
        /// </summary>
        protected void MoveMast_old1(int targetHeight, bool nowaitforstop)
        {
            WriteSafe("GOTO " + targetHeight);

            WriteSafe("*OPC");
            if(!nowaitforstop) {
                string ret;
                do
                {
                    Thread.Sleep(200);
                    ret = this.QueryCommand("*OPC?").Trim();
                }
                while (ret.Equals("1") == false);
            }
        }

        /// <summary>
        /// Sends GOTO and "*OPC" and sets both flags, so later isMastMoving calls poll the unit for
        /// this move.
        /// </summary>
        protected override void moveToHeight(int targetHeight, bool nowaitforstop)
        {
            WriteSafe("GOTO " + targetHeight);

            WriteSafe("*OPC");
            opcSet = true;
            mastMovementStarted = true;
            // When waiting, the first check comes after a 200 ms sleep, so the call takes at least
            // 200 ms even if the mast is already in place. The loop ends on the isMastMoving call
            // that also clears the flags.
            if (!nowaitforstop)
            {
                do
                {
                    Thread.Sleep(200);                    
                }
                while (isMastMoving());                
            }
        }

        /// <summary>
        /// Each call while a move is pending sends one "*OPC?" query, so callers control the
        /// polling rate.
        /// </summary>
        protected override bool isMastMoving()
        {
            if (mastMovementStarted == true)
            {
                if (opcSet == false)
                {
                    // Re-arms the completion report when a move is pending but opcSet is false.
                    WriteSafe("*OPC");
                    opcSet = true;
                }

                // Any reply other than "1" after trimming, an empty one included, counts as still
                // moving.
                bool move = (QueryCommand("*OPC?").Trim()!="1");
                
                // Clearing both flags on completion makes the next call return false without
                // sending a query.
                if (move == false)
                {
                    mastMovementStarted = false;
                    opcSet = false;
                }

                return move;
            }
            else
                return false;
        }

        protected override int ReadMastHeight()
        {
            // The "CP" reply is parsed as a double and truncated toward zero when cast, so "150.7"
            // gives 150.
            return (int)Utility.StringToDouble(this.QueryCommand("CP"));
        }

        /// <summary>
        /// Sends the stop command "ST" and logs to the console. Neither flag is cleared, so a
        /// pending move is still polled through "*OPC?" until the unit answers "1".
        /// </summary>
        public override void Interrupt()
        {
            WriteSafe("ST");
            Console.WriteLine("SUNOLMast: Measurement Interrupted!");
        }
    }
}
