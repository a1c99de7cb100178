/*
 * Drives a serial mast controller that raises and lowers a mast and rotates it, and exposes it to
 * the measurement framework as a mast driver. Probotic801 turns each operation into a text
 * command, sends it through an ICommunication session and reads the reply up to a '>' marker, with
 * one lock around each exchange. Position is read with the TPM query and parsed into a
 * MastPosition holding a horizontal value and an angle. ProboticMast builds a Probotic801 on the
 * base driver's session in InitDevice, so that call must come before any move, height read or
 * Interrupt.
 */
using System;
using System.Threading;
using System.Text;
using System.IO.Ports;

using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

/**
 * For more see http://www.probotic.com/products.html
 **/

namespace Daltalix.Hardware.Drivers.Mast.Probotic
{
    /// <summary>
    /// Low-level controller client; every public operation ends up in Send, which needs a session
    /// from the constructor or from Connect.
    /// </summary>
    public class Probotic801
    {
        /// <summary>
        /// Set by the constructor or by Connect; Send refuses to run while it is null.
        /// </summary>
        private ICommunication comm = null;
     	/// <summary>
     	/// Serializes Send so a command and the bytes of its reply are never interleaved between
     	/// threads.
     	/// </summary>
     	private readonly object lockObject = new object();

        /// <summary>
        /// Leaves comm null, so Connect must be called before any command; Main uses this path.
        /// </summary>
        public Probotic801 ()
	    {}

        /// <summary>
        /// Configures the given session immediately, so a session that is not a VISA serial session
        /// makes construction throw.
        /// </summary>
        public Probotic801 (ICommunication comm)
	    {
            this.comm = comm;
            InitConnectionParameters(comm);
	    }

        /// <summary>
        /// Obtains a session from HardwareWorker only when none was supplied, opens the given port
        /// as a serial interface, then runs the same setup as the session constructor.
        /// </summary>
        public void Connect(string comPort)
        {
            if (comm == null)
            {
                comm = HardwareWorker.GetCardInstance();
            }

            comm.OpenConnection(comPort, "Serial");
            InitConnectionParameters(comm);
        }

        /// <summary>
        /// Sets the line to 9600 baud, 8 data bits, no parity and one stop bit, drains any pending
        /// input, stops motion and enables the command execution protocol; does nothing when comm
        /// is null.
        /// </summary>
        private void InitConnectionParameters(ICommunication comm)
        {
            if (comm != null)
            {
                // Only a VISA serial session exposes the line settings; any other kind is rejected
                // in the else branch.
                if (comm.getSession() is NationalInstruments.VisaNS.SerialSession)
                {
                    var session = (NationalInstruments.VisaNS.SerialSession)comm.getSession();
                    session.BaudRate = 9600;
                    session.DataBits = 8;
                    session.Parity = NationalInstruments.VisaNS.Parity.None;
                    session.StopBits = NationalInstruments.VisaNS.StopBitType.One;

                    try
                    {
                        // Reads out whatever is already waiting so it is not taken as the reply to
                        // the first command; a VISA error during this read is ignored.
                        comm.ReadString(false);
                    }
                    catch (NationalInstruments.VisaNS.VisaException)
                    {
                        //it's garbage, we need to read it out. known issue with the controller
                    }

                    // Stop goes through Send, so the controller must already answer here, or Send
                    // throws "No response from device.".
                    Stop();
                    Send("COMEXC1"); //enable command execution protocol
                }
                else
                {
                    // The session is captured before closing so its type name can go into the
                    // exception message, or "null" when there is none.
                    object invalidSession = comm.getSession();
                    comm.CloseConnection();
                    comm = null;
                    throw new Exception("Invalid NI Visa session " + (invalidSession == null ? "null" : invalidSession.GetType().FullName));
                } 
            }
        }

        /// <summary>
        /// Closes the session but keeps the reference, so a later Send does not throw "Connection
        /// is not established." and instead goes to the closed session.
        /// </summary>
        public void Disconect()
        {
            if (comm != null)
            {
                comm.CloseConnection();
            }
        }

        /**
         * Angle in degrees. Positive to the right, negative to the left
         **/
        public void Rotate(int angle, bool blocking)
        {
            // The value comes after the comma, the second field, matching the angle position in
            // the TPM reply; GO01 then starts the move.
            Send("D," + angle);
            Send("GO01");

            if (blocking)
            {
                // Returns only once two polls 200 ms apart report the same angle.
                WaitForAngleReached();
            }
        }

        /**
         * Angular speed in degres/sec
         * min 1 max 90
         * default 10
         **/
        public void SetRotatioSpeed(int val)
        {
            // Same comma layout as Rotate, so the value goes into the second field.
            Send("V," + val);
        }

        /**
         * Angular Acceleration in degres/sec^2
         * min 1
         * default 10
         **/
        public void SetRotatioAcceleration(int val)
        {
            Send("A," + val); 
        }

        /**
         * Positive to the top, negative to the bottom
         **/
        public void Move(int distance, bool blocking)
        {
            // The value comes before the comma, the first field, which ParsePosition reads as
            // horizontal; GO10 then starts the move.
            Send("D" + distance + ",");
            Send("GO10");

            if (blocking)
            {
                WaitForHorizontalPositionReached();
            }
        }

        /**
         * Speed in m/s
         * min 0.01 max 0.4
         * default 0.3
         **/
        public void SetMovementSpeed(double val)
        {
            // Invariant culture keeps the decimal point, e.g. 0.3 becomes "V0.3" rather than
            // "V0,3" under a comma-decimal culture.
            Send("V" + val.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /**
         * Horizontal acceleration in mm/sec^2
         * min 0.1
         * default 1.0
         */
        public void SetMovementAcceleration(int val)
        {
            // Takes an int although the comment above lists a 0.1 minimum, so fractional
            // accelerations cannot be sent.
            Send("A" + val);
        }

        public void Stop()
        {
            // Used by InitConnectionParameters and by ProboticMast.Interrupt to halt motion.
            Send("!S");
        }

        //Query's last sent stop coordinates in increments
        public MastPosition GetPosition()
        {
            // Parses the reply with ParsePosition, so a reply without the *TPM prefix or a comma
            // raises FormatException.
            return ParsePosition(Send("TPM"));
        }

        /// <summary>
        /// Writes the command with a carriage return and returns the reply with whitespace and
        /// '&gt;' removed; it throws when nothing printable arrives.
        /// </summary>
        public String Send(String command)
        {
            if (comm == null)
            {
                throw new Exception("Connection is not established.");
            }

	        lock (lockObject)
	        {
                // Command and reply bytes are echoed to the console as they are exchanged.
                Console.Out.WriteLine(" sending: " + command);

	            comm.Write(command + "\r");

	            //read everything until we receive the complete response or timeout
                Console.Out.Write(" response: ");
                StringBuilder str = new StringBuilder();
	            try
	            {
		            // Reads one byte at a time until the end marker or a VISA timeout.
		            byte[] buffer = comm.Read(1);
                    Console.Out.Write((char)buffer[0]);
		            while (buffer.Length > 0)
		            {
			            // Whitespace and the '>' marker are never kept, e.g. "*TPM120,15\r\n>"
			            // yields "*TPM120,15".
			            if (!Char.IsWhiteSpace((char) buffer[0]) && buffer[0] != (byte) '>')
			            {
				            str.Append((char) buffer[0]);
			            }

			            //end of message marker
			            if (str.ToString().Length > 0 && buffer[0] == (byte) '>')
			            {
				            break;
			            }

			            buffer = comm.Read(1);
                        Console.Out.Write((char)buffer[0]);
		            }
	            }
	            catch (NationalInstruments.VisaNS.VisaException e)
	            {
		            // A timeout ends the read normally and keeps what was collected; any other
		            // VISA error is wrapped and rethrown.
		            if (!e.ErrorCode.ToString ().Equals ("ErrorTimeout"))
		            {
			            throw new Exception ("Device response error.", e);
		            }
	            }

	            // Covers both a timeout with nothing read and a reply made only of whitespace and
	            // markers.
	            if (str.ToString().Length == 0)
	            {
		            throw new Exception ("No response from device.");
	            }

	            return str.ToString();
	        }
        }

        /**
         * Parses TPM response
         **/
        private MastPosition ParsePosition(String str)
        {
            // Expects "*TPM<horizontal>,<angle>", e.g. "*TPM120,15": prefix at 0, values start at
            // 4, comma at 7, so val1 is "120" and val2 is "15".
            String prefix = "*TPM";
            int prefixStart = str.IndexOf(prefix);
            if (prefixStart == -1)
            {
                throw new FormatException("Invalid position string format " + str);
            }

            int valueStart = prefixStart + prefix.Length;
            // The comma is searched from the start of the whole string, not from after the prefix.
            int separatorPos = str.IndexOf(",");
            if (separatorPos == -1)
            {
                throw new FormatException("Invalid position string format " + str);
            }

            int valueLen = separatorPos - valueStart;
            String val1 = str.Substring(valueStart, valueLen);
            // Everything after the comma is taken as the angle, trimmed of surrounding whitespace.
            String val2 = str.Substring(valueStart + valueLen + 1).Trim();

            return new MastPosition(parseNumber(val1), parseNumber(val2));
        }

        private double parseNumber(String val)
        {
            try
            {
                // Invariant culture, so "12.5" parses with '.' as the decimal separator on any
                // machine.
                return Double.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                // Replaces the parser's message with one that includes the offending text.
                throw new FormatException("Invalid number format " + val);
            }
        }

        /// <summary>
        /// Treats the move as finished when two readings 200 ms apart are equal; prev starts as
        /// NaN, which equals nothing, so at least two queries are always made.
        /// </summary>
        private void WaitForHorizontalPositionReached()
        {
            // NaN guarantees the first comparison fails.
            double prev = Double.NaN;
            while (true)
            {
                var current = GetPosition().Horizontal;
                if (prev == current)
                {
                    break;
                }

                prev = current;
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Same stop rule as WaitForHorizontalPositionReached, applied to the angle.
        /// </summary>
        private void WaitForAngleReached()
        {
            double prev = Double.NaN;
            while (true)
            {
                var current = GetPosition().Angle;
                if (prev == current)
                {
                    break;
                }

                prev = current;
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Manual check: connects on port "1", rotates 90 at speed 10, then -90 at speed 20, each
        /// waiting for the angle to settle.
        /// </summary>
        public void Test()
        {
            String port = "1";
            Console.Out.WriteLine("Opening connection to COM port: " + port);
            Connect(port);

            //test setting rotation speed
            int angle = 90;
            int speed = 10;
            Console.Out.WriteLine("Rotating speed " + speed);
            SetRotatioSpeed(speed);

            Console.Out.WriteLine("Rotating " + angle);
            Rotate(angle, true);

            angle = -90;
            speed = 20;
            Console.Out.WriteLine("Rotating speed " + speed);
            SetRotatioSpeed(speed);

            Console.Out.WriteLine("Rotating " + angle);
            Rotate(angle, true);
        }

        /// <summary>
        /// Uses the parameterless constructor, so Connect fetches a session from HardwareWorker.
        /// </summary>
        static void Main(string[] args)
        {
            new Probotic801().Test();
        }
    }

    /// <summary>
    /// Immutable pair built by ParsePosition from the first and second TPM values.
    /// </summary>
    public class MastPosition
    {
        private double horizontal;
        private double angle;

        public double Angle
        {
            get { return angle; }
        }
        public double Horizontal
        {
            get { return horizontal; }
        }

        public MastPosition(double horizontal, double angle)
        {
            this.horizontal = horizontal;
            this.angle = angle;
        }
    }

    /// <summary>
    /// Framework driver that adapts the controller to MastDriver, delegating moves, height reads
    /// and stop to a Probotic801.
    /// </summary>
    [Driver]
    public class ProboticMast : MastDriver
    {
        /// <summary>
        /// Null until InitDevice runs; every override that touches it depends on that.
        /// </summary>
        private Probotic801 controller;
        /// <summary>
        /// Speed used for moves where the target is not below the current height; replaced by the
        /// Speed parameter in StartMeasurement.
        /// </summary>
        private double mastSpeed = 5;

        public ProboticMast() : base()
        {
            // The XML below declares the editable parameters and their defaults; InitDevice reads
            // Angle and StartMeasurement reads HeightScan, NoWait and Speed from the wrapped
            // values.
            version = "1.0";
            name = "Probotic";
            deviceDescription = 
                                @"<Devicedescription>
                               <Parameters>
                                    <IEC>
                                          <Min>1</Min>
                                          <Max>30</Max>
                                          <Values customval='true' type ='System.Int32'>                                            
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
                                    <CustomCommand>                                        
                                        <Value></Value>
                                    </CustomCommand>
                                    <LowerHeight unit='cm' type='System.Double'>
                                          <Values customval='true'>
                                            <Val>0cm</Val>
                                          </Values>
                                          <Value>0cm</Value>
                                    </LowerHeight>
                                    <UpperHeight unit='cm' type='System.Double'>
                                          <Values customval='true'>
                                            <Val>10cm</Val>
                                            <Val>20cm</Val>
                                            <Val>30cm</Val>
                                          </Values>
                                          <Value>25cm</Value>
                                    </UpperHeight>
                                    <HeightScan type='System.Double' unit='cm'>                                         
                                         <Values customval='true'>                                            
                                            <Val>1cm</Val>                                            
                                            <Val>5cm</Val>
                                            <Val>10cm</Val>
                                            <Val>20cm</Val>
                                            <Val>50cm</Val>
                                            <Val>ParameterFile</Val>
                                         </Values>
                                         <Value>5cm</Value>
                                    </HeightScan>
                                    <Angle type='System.Int32'>                                                                                  
                                         <Value>15</Value>
                                    </Angle>
                                    <Speed type='System.Double'>
                                         <Min>0</Min>
                                         <Max>5</Max> 
                                         <Values customval='true'>
                                            <Val>1</Val>
                                            <Val>2</Val>
                                            <Val>3</Val>                                            
                                            <Val>4</Val>
                                            <Val>5</Val>
                                         </Values>
                                         <Value>5</Value>
                                    </Speed>   
                                    <MovementPrecision unit='cm' type='System.Int32'>
                                      <Value>5cm</Value>
                                    </MovementPrecision>                                                                                                  
                                </Parameters>
                                <DeviceInfo>                                      
                                    <Manufacturer editable='false'>
                                        <Value>Probotic</Value>
                                    </Manufacturer>
                                    <Model editable='false'>
                                        <Value>801</Value>
                                    </Model>                                                                                                                               
                                    <Type editable='false'>
                                        <Value>Mast</Value>
                                    </Type>
                                    <Interface editable='true'>
                                         <Values customval='false'>
                                            <Val>Serial</Val>                                           
                                         </Values>  
                                        <Value>Serial</Value>
                                    </Interface>
                                </DeviceInfo>                                        
                          </Devicedescription>";
        }

        public override bool isHighPrecisionMast()
        {
            return true;
        }

        /// <summary>
        /// Returns fixed identification without sending anything over the card.
        /// </summary>
        protected override DeviceInfo QueryIDN(ICommunication card)
        {
            return new DeviceInfo() { Manufacturer = "Probotic", Model = "801" };
        }

        /// <summary>
        /// Creates the controller on the base session, then turns the mast to the configured Angle
        /// if one is given.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {   
            Console.WriteLine("*** Mast: Initializing device ***");

            controller = new Probotic801(base.comm);

            var p = parameters.GetParameter("Angle");
            if (p != null)
            {
                // The current angle is floored before comparing, e.g. target 15 and current 10.7
                // give 10, so the mast is turned by 5.
                int angle = (int)p.ConvertedValue;
                int currentAngle = (int)Math.Floor(controller.GetPosition().Angle);

                if (angle != currentAngle)
                {
                    // The difference is passed, treating Rotate as relative, and the call blocks
                    // until the angle settles.
                    controller.Rotate(angle - currentAngle, true);
                }
            }
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // Nothing happens without commands.
            if (commands == null)
                return;

            SettingsParameterWrapper p = null;
            p = commands.GetParameter("HeightScan");
            if (p != null)
            {
                int height = (int)p.ConvertedValue;
                p = commands.GetParameter("NoWait");
                // NoWait counts only when its value equals "True" exactly; otherwise false is
                // passed.
                if (p != null && p.Value.Equals(Boolean.TrueString))
                {
                    this.MoveMast(height, true);
                }
                else
                {
                    this.MoveMast(height, false);
                }

                // Speed is stored only after MoveMast has been called for this command, and only
                // when HeightScan is present.
                p = commands.GetParameter("Speed");
                if (p != null)
                {
                    mastSpeed = p.ConvertedValue;
                }
            }
        }

        /// <summary>
        /// Computes a relative distance from the current truncated height, e.g. current 40 and
        /// target 25 give -15.
        /// </summary>
        protected override void moveToHeight(int targetHeight, bool nowaitforstop)
        {
            Console.WriteLine("Moving mast with speed: " + mastSpeed);

            int currentHeight = ReadMastHeight();
            // When the target is below the current height, speed is fixed at 5 and mastSpeed is
            // not used.
            if (currentHeight > targetHeight)
            {
                controller.SetMovementSpeed(5);
                // nowaitforstop is inverted because Move takes a blocking flag.
                controller.Move(targetHeight - currentHeight, !nowaitforstop);
            }
            else
            {
                controller.SetMovementSpeed(mastSpeed);
                controller.Move(targetHeight - currentHeight, !nowaitforstop);
            }
        }

        /// <summary>
        /// Reports moving when two height readings 200 ms apart differ; both are whole numbers from
        /// ReadMastHeight, so changes within one unit count as still.
        /// </summary>
        protected override bool isMastMoving()
        {
            double currentHeight = ReadMastHeight();
            Thread.Sleep(200);
            double currentHeight2 = ReadMastHeight();

            return !currentHeight.Equals(currentHeight2);
        }

        protected override int ReadMastHeight()
        {
            // Casting truncates toward zero, e.g. 25.9 becomes 25 and -0.5 becomes 0.
            return (int)ReadMastHeightPrecise();
        }

        protected override double ReadMastHeightPrecise()
        {
            // Each call sends a TPM query and returns its first value.
            return controller.GetPosition().Horizontal;
        }

        public override void Interrupt()
        {
            // Sends the stop command through the shared lock, so it waits for any exchange in
            // progress to finish first.
            controller.Stop();
        }

        /// <summary>
        /// Does not close the session or stop the mast.
        /// </summary>
        public override void Deinit()
        {
        }

    }
}
