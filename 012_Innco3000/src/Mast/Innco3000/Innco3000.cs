/*
 * Drives a mast controller through newline-terminated command/reply exchanges, filling in the
 * MastDriver hooks. InitDevice asks the device for its type, selects it, loads the height limits
 * and speed, then moves to the lower height. StartMeasurement may update the speed and then moves
 * to the HeightScan height, with or without waiting. moveToHeight either polls until the mast
 * arrives or stalls, or returns at once and leaves isMastMoving to poll on later calls. Those two
 * methods share mastMoving, mastTarget and lastPolled, and Interrupt sets a flag that the wait
 * loop reads.
 */
using System;
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Mast.Innco3000
{
	[Driver]

	public class Innco3000: MastDriver
	{    
		/// <summary>
		/// Last HeightScan value taken from the measurement commands; only StartMeasurement writes
		/// it.
		/// </summary>
		private int height;
		/// <summary>
		/// True from sending a move command until the wait loop ends or isMastMoving detects a
		/// stop.
		/// </summary>
		private bool mastMoving;
		/// <summary>
		/// Volatile so the wait loop in moveToHeight rereads the flag that Interrupt sets on every
		/// pass.
		/// </summary>
		private volatile bool interrupted;
		/// <summary>
		/// mastTarget is the height of the current move. lastPolled is the previous reading seen by
		/// isMastMoving; it starts at Int32.MinValue so the first poll cannot match it.
		/// </summary>
		private int mastTarget, lastPolled;

		/// <summary>
		/// Keys end in a newline, so a reply counts as an error only when it matches exactly,
		/// terminator included; any other reply is handled as data.
		/// </summary>
		private static readonly Dictionary<string,string> ERROR_CODES;
		static Innco3000()
		{
		 	ERROR_CODES = new Dictionary<string, string>();
		 	ERROR_CODES.Add("E - P\n", "Power Supply was lost");
		 	ERROR_CODES.Add("E - S\n","Syntax Error in Command");
		 	ERROR_CODES.Add("E - V\n","Value out of Limits");
		 	ERROR_CODES.Add("E - D\n","Device not responding or present");
		}

		public Innco3000()
		{
		 	// Byte 10 is a line feed, the same terminator that ends each error-code key.
		 	this.TerminationCharacterEnabled = true;
		 	this.TerminationCharacter = (byte) 10;

		 	this.version = "1.1";
		 	this.name = "Innco 3000";
			// Parameter catalogue with defaults: lower height 100 cm, upper height 400 cm, speed 5
			// on a fixed 1–8 list, and a height-scan step of 10 cm.
			this.deviceDescription = "<Devicedescription>\r\n" +
			"                                      <Parameters>\r\n" +
			"                                        <IEC>\r\n" +
			"                                          <Values customval='true'>\r\n" +
			"                                            <Val>1</Val>\r\n" +
			"                                            <Val>2</Val>\r\n" +
			"                                            <Val>3</Val>\r\n" +
			"                                            <Val>4</Val>\r\n" +
			"                                            <Val>5</Val>\r\n" +
			"                                            <Val>6</Val>\r\n" +
			"                                            <Val>7</Val>\r\n" +
			"                                            <Val>8</Val>\r\n" +
			"                                            <Val>9</Val>\r\n" +
			"                                            <Val>10</Val>                                        \r\n" +
			"                                            <Val>TCPIP0::192.168.0.100::5025::SOCKET</Val>\r\n" +
			"                                          </Values>\r\n" +
			"                                          <Value>7</Value>\r\n" +
			"                                        </IEC>\r\n" +
			"                                        <CustomCommand >\r\n" +
			"                                          <Value></Value>\r\n" +
			"                                        </CustomCommand>\r\n" +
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
			"                                            <Val>3</Val>\r\n" +
			"                                            <Val>4</Val>\r\n" +
			"                                            <Val>5</Val>\r\n" +
			"                                            <Val>6</Val>\r\n" +
			"                                            <Val>7</Val>\r\n" +
			"                                            <Val>8</Val>\r\n" +
			"                                          </Values>\r\n" +
			"                                          <Value>5</Value>\r\n" +
			"                                        </Speed>\r\n" +
			"                                        <MovementPrecision unit='cm' type='System.Int32'>\r\n" +
			"                                          <Value>5</Value>\r\n" +
			"                                        </MovementPrecision>\r\n" +
			"                                        <Devicetype>\r\n" +
			"                                          <Values customval='true'>\r\n" +
			"                                            <Val>MA1</Val>     \r\n" +
			"                                            <Val>MM1</Val>     \r\n" +
			"                                            <Val>TM1</Val>     \r\n" +
			"                                            <Val>TW1</Val>     \r\n" +
			"                                            <Val>TMPM1</Val>     \r\n" +
			"                                          </Values>\r\n" +
			"                                          <Value>MA1</Value>                           \r\n" +
			"                                        </Devicetype>\r\n" +
			"                                      </Parameters>\r\n" +
			"                                      <DeviceInfo>\r\n" +
			"                                        <Manufacturer>\r\n" +
			"                                          <Value>Innco GmbH</Value>\r\n" +
			"                                        </Manufacturer>\r\n" +
			"                                        <Model>\r\n" +
			"                                          <Value>CO3000</Value>\r\n" +
			"                                        </Model>\r\n" +
			"                                        <Type>\r\n" +
			"                                          <Value>Mast</Value>\r\n" +
			"                                        </Type>\r\n" +
			"                                        <Interface editable='true'> \r\n" +
			"                                          <Values customval='false'>\r\n" +
			"                                            <Val>GPIB</Val>     \r\n" +
			"                                            <Val>TCPIP</Val>     \r\n" +
			"                                          </Values> \r\n" +
			"                                          <Value>GPIB</Value>\r\n" +
			"                                        </Interface>\r\n" +
			"                                        <DriverChecked editable='false'>  \r\n" +
			"                                          <Value>Checked WM131118</Value>\r\n" +
			"                                        </DriverChecked>\r\n" +
			"                                      </DeviceInfo>\r\n" +
			"                                    </Devicedescription>";
		}

		#region // overriden abstract methods
		/// <summary>
		/// The order of steps matters: the device type is selected first, then the limits and speed
		/// are loaded, and only then does the mast move.
		/// </summary>
		public override void InitDevice( DeviceDescriptionWrapper parameters )
		{ 

			// Innco GmbH
			// Model  : CO3000
			string lowerHeight = Utils.ReadParameterValue(parameters, "LowerHeight", 0, false, 1.0);
			// Values stay as strings and are inserted unchanged into the command text, for example
			// "LD 400 CM UL".
			string upperHeight = Utils.ReadParameterValue(parameters, "UpperHeight", 0, false, 1.0);
			string speed = Utils.ReadParameterValue(parameters, "Speed", 0, false, 1.0);
			
			// identification
			string res = QueryCommand( "*OPT?");
			// Error replies are only checked here and after the DV command; the replies to the
			// limit and speed commands are discarded.
			if (ERROR_CODES.ContainsKey(res))
			{
				throw new Communication.DeviceErrorException(ERROR_CODES[res]);
			}
			// Only the first comma-separated field of the reply is used. For example, "MA1,xyz"
			// gives "MA1", so the next command is "LD MA1 DV".
			string name = res.Split(new char[]{','})[0];
			res = QueryCommand( "LD " + name + " DV");
			if (ERROR_CODES.ContainsKey(res)){
				throw new Communication.DeviceErrorException("Command LD "+name+" DV\n"+ERROR_CODES[res]);
			}
			res = QueryCommand( "LD " + lowerHeight + " CM LL");
			res = QueryCommand( "LD " + upperHeight + " CM UL");
			res = QueryCommand( "LD " + speed + " SP");

			// Convert.ToInt16 throws if lowerHeight is not numeric or does not fit in a short.
			// false means this call waits for the move to end.
			MoveMast( Convert.ToInt16(lowerHeight), false);
		}

		protected override void StartMeasurement(DeviceDescriptionWrapper commands)
		{
			// A null command set changes nothing: the speed and the height stay as they are.
			if ( commands == null) { return; }

			SettingsParameterWrapper parameter = null;
			// speed
			string speed = Utils.ReadParameterValue(commands, "Speed", 0, false, 1.0);
			// "!N/A!" means no speed was given, so the speed already loaded on the device is kept.
			if (!speed.Equals( "!N/A!"))
				QueryCommand("LD " + speed + " SP");

			// height
			parameter = commands.GetParameter("HeightScan");
			if (parameter != null)
			{
				height = (int)parameter.ConvertedValue; 
				parameter = commands.GetParameter("NoWait" );
				// The comparison is case-sensitive, so only the exact text "True" selects the
				// no-wait move.
				if ( parameter != null && parameter.Value.Equals("True")) { // if field exists and is true
					MoveMast(height, true); // true -> don't wait for move to end
				} else {
					MoveMast(height, false); // false -> wait for move to end
				}
			}
		}

		protected override void moveToHeight( int targetHeight, bool nowaitforstop )
		{
			// Example: targetHeight 250 produces "LD 250 CM NP GO".
			string command = "LD " + targetHeight + " CM NP GO";
			// The flag and poll state are reset before the command is sent, so an old interrupt or
			// reading cannot end this move early.
			interrupted = false;
			mastTarget = targetHeight;
			lastPolled = Int32.MinValue;
			QueryCommand( command ); // NP No Pulse, no trigger pulse

			// In no-wait mode this flag stays true until isMastMoving sees the mast arrive or
			// stop.
			this.mastMoving = true;
			if ( !nowaitforstop) { // wait for stop
				// Both start at Int32.MinValue, so a stall cannot be detected until three real
				// readings, taken 300 ms apart, agree.
				int prev_prev = Int32.MinValue;
				int prev = Int32.MinValue; 
				int cur ; // read twice to detect until mast is stabilized on targetheight
				do {
					System.Threading.Thread.Sleep(300);
					cur = ReadMastHeight();
					// Example: readings 240, 240, 240 for a target of 250 count as a stall. The
					// command is resent once, unless interrupted, and the loop then exits after a
					// short wait without another check.
					if (prev == prev_prev && prev_prev == cur)
					{
						// Not resent after Interrupt, so the mast does not restart after the "ST"
						// stop command.
						if (!interrupted)
							QueryCommand( command ); // NP No Pulse, no trigger pulse
	                    System.Threading.Thread.Sleep(300);
						break;
					}
					prev_prev = prev;
					prev = cur;
				} while (cur != targetHeight && !interrupted);
				this.mastMoving = false;
			}
		}

		/// <summary>
		/// Each call takes at most one reading, so stall detection depends on how often the caller
		/// polls. Two calls with the same reading report the mast as stopped even if it is short of
		/// the target.
		/// </summary>
		protected override bool isMastMoving()
		{
			if (mastMoving) {
				int cur = ReadMastHeight();
				// The first poll after a move can match only mastTarget, because lastPolled was
				// reset to Int32.MinValue.
				if (cur == mastTarget || cur == lastPolled)
					mastMoving = false;
				lastPolled = cur;
			}
			return mastMoving;
		}

		protected override int ReadMastHeight()
		{
			string countper = QueryCommand( "CP" );
			try {
				// The cast truncates toward zero; a parsed value of 123.7 becomes 123.
				return (int)Utility.StringToDouble( countper );
			}
			catch (Exception ex) {
				// The raw reply is kept in the message so an unreadable response can be seen.
				throw new Exception( "Invalid height value " + countper, ex);
			}
		}

		public override void Interrupt()
		{
			// The flag is set before "ST" is sent, so a wait loop running at the same time will
			// not resend the move command after the stop.
			interrupted = true;
			QueryCommand("ST"); // stop
			Console.WriteLine("Innco3000: Measurement Interrupted!");
		}
		#endregion
	}
}
