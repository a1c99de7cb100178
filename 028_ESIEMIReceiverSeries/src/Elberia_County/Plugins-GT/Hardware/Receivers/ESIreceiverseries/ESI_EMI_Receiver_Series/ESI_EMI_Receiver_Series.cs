/*
 * Drives a receiver that measures levels over a list of frequency ranges. PreInit1 trims the
 * parameter description to what the connected unit reports. InitDevice resets the unit and
 * programs one numbered scan range per entry of the Start, Stop and FrequencyStep lists.
 * StartMeasurement triggers the scan, reads the whole trace as one binary block and turns it back
 * into frequency/level data points. The two methods share state through fields: totalsweeptime,
 * summed in InitDevice, sizes the wait in StartMeasurement, and the smoothing fields are set
 * before points are built. Both do their scan work only when a ListFrequency parameter exists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Hardware.Communication;

namespace Daltalix.Hardware.Drivers.Receiver.ESI_EMI_Receiver_Series
{
	/// <summary>
	/// Inherits from ReceiverDriver, whose members such as WriteSafe, Write, Read, QueryCommand and
	/// the SRQ helpers are called unqualified throughout this class.
	/// </summary>
	[DriverAttribute]
	public class ESI_EMI_Receiver_Series : ReceiverDriver
	{
		/// <summary>
		/// Set true in PreInit1 when any installed option string contains B10; nothing in this
		/// class sets it back to false, so once set it stays set for the life of the instance.
		/// </summary>
		bool preserveTg;
		/// <summary>
		/// Sum over all scan ranges of points times parsed sweep-time value times 1.6, built in
		/// InitDevice and added to 300 for the SRQ timeout in StartMeasurement; it keeps its last
		/// value if InitDevice skips the list setup.
		/// </summary>
		double totalsweeptime = 0;

		/// <summary>
		/// Recomputed at the start of each list measurement from the Smoothing parameter; it
		/// becomes true for any value other than None.
		/// </summary>
		protected bool smoothing = false;
		/// <summary>
		/// Only used when smoothing is true; otherwise it keeps whatever value it had before.
		/// </summary>
		protected double smoothingFactor;

		/// <summary>
		/// Sets the version, display name and the XML description from which the parameter set is
		/// built; PreInit1 later removes or overwrites parts of it. Its Values lists hold words the
		/// methods below react to: Auto for InputAttenuator and Preamplifier, None for Smoothing,
		/// True for TrackingGenerator. The ampersand inside the Manufacturer value is written as an
		/// entity because the string must parse as XML.
		/// </summary>
		public ESI_EMI_Receiver_Series()
		{
			version = "1.6";
			name = "Rohde&Schwarz ESI EMI Receiver Series";
			//Initialize DeviceDescription
			deviceDescription =
			  "<Devicedescription>\r\n" +
			  "                                      <Parameters>\r\n" +
			  "                                        <IEC>\r\n" +
			  "                                          <Values customval='true' type ='System.Double'>\r\n" +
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
			  "                                        <ForceInit type='System.Boolean'>\r\n" +
			  "                                          <Value>False</Value>\r\n" +
			  "                                        </ForceInit>\r\n" +
			  "                                        <FrequencyMode>\r\n" +
			  "                                          <Values>\r\n" +
			  "                                            <Val>List</Val>\r\n" +
			  "                                          </Values>\r\n" +
			  "                                          <Value>List</Value>\r\n" +
			  "                                        </FrequencyMode>\r\n" +
			  "                                        <Rbw unit='MHz' type='System.Double'>\r\n" +
			  "                                          <Min>10Hz</Min>\r\n" +
			  "                                          <Max>10MHz</Max>\r\n" +
			  "                                          <Values customval='true'>                                            \r\n" +
			  "                                            <Val>10MHz</Val>\r\n" +
			  "                                            <Val>1MHz</Val>\r\n" +
			  "                                            <Val>120kHz</Val>\r\n" +
			  "                                            <Val>100kHz</Val>\r\n" +
			  "                                            <Val>10kHz</Val>\r\n" +
			  "                                            <Val>9kHz</Val>\r\n" +
			  "                                            <Val>1kHz</Val>\r\n" +
			  "                                            <Val>200Hz</Val>\r\n" +
			  "                                            <Val>100Hz</Val>\r\n" +
			  "                                            <Val>10Hz</Val>\r\n" +
			  "                                            <Val>ParameterFile</Val>\r\n" +
			  "                                          </Values>\r\n" +
			  "                                          <Value>10kHz</Value>\r\n" +
			  "                                        </Rbw>\r\n" +
			  "                                        <SweepTime unit='ms' type='System.Double'>\r\n" +
			  "                                          <Min>0.001ms</Min>\r\n" +
			  "                                          <Max>1000s</Max>\r\n" +
			  "                                          <Values customval='true'>\r\n" +
			  "                                            <Val>1s</Val>\r\n" +
			  "                                            <Val>100ms</Val>\r\n" +
			  "                                            <Val>50ms</Val>\r\n" +
			  "                                            <Val>10ms</Val>\r\n" +
			  "                                            <Val>ParameterFile</Val>\r\n" +
			  "                                          </Values>\r\n" +
			  "                                          <Value>10ms</Value>\r\n" +
			  "                                        </SweepTime>\r\n" +
			  "                                        <InputAttenuator unit='dB' type='System.Double'>\r\n" +
			  "                                          <Min>0dB</Min>\r\n" +
			  "                                          <Max>70dB</Max>\r\n" +
			  "                                          <Values customval='true'>\r\n" +
			  "                                            <Val>10dB</Val>\r\n" +
			  "                                            <Val>20dB</Val>\r\n" +
			  "                                            <Val>30dB</Val>\r\n" +
			  "                                            <Val>40dB</Val>\r\n" +
			  "                                            <Val>50dB</Val>\r\n" +
			  "                                            <Val>60dB</Val>\r\n" +
			  "                                            <Val>70dB</Val>\r\n" +
			  "                                            <Val>Auto</Val>                                            \r\n" +
			  "                                            <Val>ParameterFile</Val>\r\n" +
			  "                                          </Values>\r\n" +
			  "                                          <Value>10dB</Value>\r\n" +
			  "                                        </InputAttenuator>\r\n" +
			  "                                        <Input>\r\n" +
			  "                                          <Min>1</Min>\r\n" +
			  "                                          <Max>2</Max>\r\n" +
			  "                                          <Values customval ='false'>\r\n" +
			  "                                            <Val>1</Val>\r\n" +
			  "                                            <Val>2</Val>                                            \r\n" +
			  "                                          </Values>\r\n" +
			  "                                          <Value>1</Value>\r\n" +
			  "                                        </Input>\r\n" +
			  "                                        <Preamplifier type='System.Boolean'>\r\n" +
			  "                                          <Values>\r\n" +
			  "                                            <Val>True</Val>\r\n" +
			  "                                            <Val>False</Val>\r\n" +
			  "                                            <Val>Auto</Val>                                            \r\n" +
			  "                                          </Values>\r\n" +
			  "                                          <Value>False</Value>\r\n" +
			  "                                        </Preamplifier>\r\n" +
			  "                                        <Detector>\r\n" +
			  "                                          <Values>\r\n" +
			  "                                            <Val>Average</Val>\r\n" +
			  "                                            <Val>Positive</Val>\r\n" +
			  "                                            <Val>Negative</Val>\r\n" +
			  "                                            <Val>RMS</Val>\r\n" +
			  "                                           </Values>\r\n" +
			  "                                          <Value>Average</Value>\r\n" +
			  "                                        </Detector>\r\n" +
			  "                                        <Smoothing unit='%' type='System.Integer'>\r\n" +
			  "                                            <Min>1%</Min>\r\n" +
			  "                                            <Max>100%</Max>\r\n" +
			  "                                            <Values customval='true'>\r\n" +
			  "                                            <Val>4%</Val>\r\n" +
			  "                                            <Val>8%</Val>\r\n" +
			  "                                            <Val>12%</Val>\r\n" +
			  "                                            <Val>None</Val>\r\n" +
			  "                                            </Values>\r\n" +
			  "                                            <Value>None</Value>\r\n" +
			  "                                        </Smoothing>\r\n" +
			  "                                        <ReferenceOscilator>\r\n" +
			  "                                          <Values>\r\n" +
			  "                                            <Val>Internal</Val>\r\n" +
			  "                                            <Val>External</Val>                                            \r\n" +
			  "                                          </Values>\r\n" +
			  "                                          <Value>Internal</Value>\r\n" +
			  "                                        </ReferenceOscilator>\r\n" +
			  "                                        <TrackingGenerator type='System.Boolean'>\r\n" +
			  "                                          <Value>False</Value>\r\n" +
			  "                                        </TrackingGenerator>\r\n" +
			  "                                        <TrackingGeneratorLevel unit='dBm' type='System.Double'>\r\n" +
			  "                                          <Min>-90dBm</Min>\r\n" +
			  "                                          <Max>0dBm</Max>\r\n" +
			  "                                          <Values customval='true'>\r\n" +
			  "                                            <Val>0dBm</Val>\r\n" +
			  "                                            <Val>-10dBm</Val>\r\n" +
			  "                                            <Val>-20dBm</Val>\r\n" +
			  "                                          </Values>\r\n" +
			  "                                          <Value>0dBm</Value>\r\n" +
			  "                                        </TrackingGeneratorLevel>\r\n" +
			  "                                     </Parameters>\r\n" +
			  "                                     <DeviceInfo>\r\n" +
			  "                                        <Manufacturer editable='false'>\r\n" +
			  "                                          <Value>Rohde&amp;Schwarz</Value>\r\n" +
			  "                                        </Manufacturer>\r\n" +
			  "                                        <Model editable='false'>\r\n" +
			  "                                          <Values>\r\n" +
			  "                                                <Val>ESI 7</Val>\r\n" +
			  "                                                <Val>ESIB 7</Val>\r\n" +
			  "                                                <Val>ESI 26</Val>\r\n" +
			  "                                                <Val>ESIB 26</Val>\r\n" +
			  "                                                <Val>ESI 40</Val>\r\n" +
			  "                                                <Val>ESIB 40</Val>\r\n" +
			  "                                           </Values>\r\n" +
			  "                                           <Value>ESI 26</Value>\r\n" +
			  "                                        </Model>\r\n" +
			  "                                        <FrequencyRange editable='false'>\r\n" +
			  "                                          <Min>1kHz</Min>\r\n" +
			  "                                          <Max>26.5GHz</Max>\r\n" +
			  "                                          <Value>1kHz - 7GHz</Value>\r\n" +
			  "                                        </FrequencyRange>\r\n" +
			  "                                        <Type editable='false'>\r\n" +
			  "                                          <Value>Receiver</Value>\r\n" +
			  "                                        </Type>\r\n" +
			  "                                        <Interface editable='false'>  \r\n" +
			  "                                          <Value>GPIB</Value>\r\n" +
			  "                                        </Interface>\r\n" +
			  "                                        <DriverChecked editable='false'>  \r\n" +
			  "                                          <Value>WM090525 ESI7</Value>\r\n" +
			  "                                        </DriverChecked>\r\n" +
			  "                                     </DeviceInfo>\r\n" +
			  "                                    </Devicedescription>";

		}

		/// <summary>
		/// Queries the installed options with *OPT? and uses the identity in devIDNInfo, then edits
		/// descWrapper in place so tracking-generator settings appear only when the option is
		/// present and the frequency range matches the model.
		/// </summary>
		protected override void PreInit1(Daltalix.Measurement.Settings.DeviceDescriptionWrapper descWrapper, Daltalix.Hardware.Communication.DeviceInfo devIDNInfo)
		{
			string options = QueryCommand("*OPT?");
			// ParseOPTString splits the reply into option strings; the test below is a substring
			// match, so any option containing B10 counts.
			string[] options_array = HardwareWorker.ParseOPTString(options).ToArray();
			foreach (string opt in options_array)
			{
				if (opt.Contains("B10"))
				{
					Console.Out.WriteLine("Tracking generator built in.");
					preserveTg = true;
				}
			}
			// remove tracking generator if not in built in
			if (!preserveTg)
			{
				// Both tracking-generator parameters are removed together so neither is offered
				// without the other.
				descWrapper.RemoveParameter("TrackingGeneratorLevel");
				descWrapper.RemoveParameter("TrackingGenerator");
			}
            // set the model and the frequency range
            if (devIDNInfo.Model.StartsWith("ESI"))
            {
                // Checks run in this order, so a model name with a 7 anywhere gets the 7 GHz range
                // before 26 or 40 is tested; an ESI name holding none of the three keeps the XML
                // range of 1kHz to 26.5GHz.
                if (devIDNInfo.Model.Contains("7"))
                {
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "7GHz");
				}
                else if (devIDNInfo.Model.Contains("26"))
                {
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "26.5GHz");
                }
                else if (devIDNInfo.Model.Contains("40"))
                {
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "40GHz");
                }
            }
            // Runs for every model, including ones not starting with ESI, replacing the XML
            // default Model value with the model from the identity reply.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;

        }

		/// <summary>
		/// Enables service requests and resets the instrument, then, for list measurements,
		/// programs one scan range per list entry and sums the expected sweep duration into
		/// totalsweeptime for StartMeasurement.
		/// </summary>
		public override void InitDevice(Daltalix.Measurement.Settings.DeviceDescriptionWrapper parameters)
		{

			EnableSRQ();
			Write("*ESE 253");
			SetSTBFilter(172);

			WriteSafe(":SYSTem:PRESet:COMPatible OFF");
			WriteSafe("*RST;*CLS;");
			// REAL format makes the trace query return binary floating-point values, which
			// StartMeasurement decodes four bytes at a time with BitConverter.ToSingle.
			WriteSafe(":FORM:DATA REAL");
			WriteSafe(":UNIT:PROB OFF;*CLS");
			// Levels read back in StartMeasurement are therefore in dBm.
			WriteSafe(":UNIT:POW DBM");

			// Without a ListFrequency parameter only the reset and format setup above is done and
			// totalsweeptime is left as it was.
			if (parameters.GetParameter("ListFrequency") != null)
			{
				if (parameters == null) return;

				// The three lists are read in parallel by index, so they must have the same
				// length; Stop is also read at its last entry for the overall stop frequency.
				List<double> start_frequency = parameters.GetParameter("Start").ValuesInBasicUnit;
				List<double> stop_frequency = parameters.GetParameter("Stop").ValuesInBasicUnit;
				List<double> step_frequency = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;
				string value = String.Empty;

				// Continuous scanning is turned off so a scan runs only when StartMeasurement
				// triggers it with INIT2:IMM.
				WriteSafe(":INIT2:CONT OFF");
				WriteSafe(":DISP:TRACE1:Y:TOP 0");
				WriteSafe(":DISP:TRACE1:Y:BOTT -120");
				WriteSafe(":DISP:TRACE1:MODE WRITE");
				WriteSafe(":DISP:TRACE2 OFF");


				value = Utils.ReadParameterValue(parameters, "TrackingGenerator");
				// Only the exact string True switches the output on and sets its level; any other
				// value leaves the output as the reset left it.
				if (value == bool.TrueString)
				{
					value = Utils.ReadParameterValue(parameters, "TrackingGeneratorLevel");
					WriteSafe("OUTP ON");
					WriteSafe("SOUR:POW " + value);

				}

				// The range count and overall start and stop go first; values from
				// ValuesInBasicUnit get an MHZ suffix, so this code treats the basic unit as
				// megahertz.
				WriteSafe("SENSE:SCAN:RANGES " + start_frequency.Count);
				WriteSafe("FREQ:START " + Daltalix.Measurement.Settings.Utility.DoubleToString(start_frequency[0]) + "MHZ");
				WriteSafe("FREQ:STOP " + Daltalix.Measurement.Settings.Utility.DoubleToString((stop_frequency[stop_frequency.Count - 1])) + "MHZ");

				WriteSafe("SWEEP:SPACING LIN");

				value = Utils.ReadParameterValue(parameters, "Detector");
				WriteSafe("SENSE:DETECTOR " + value);
                // Reset before the loop so a repeated InitDevice call does not add onto the
                // previous total.
                totalsweeptime = 0;
				for (int i = 0; i < start_frequency.Count; i++)
				{
					// Passing each value through decimal trims binary noise, since the decimal
					// constructor keeps 15 significant digits: 30.000000000000004 becomes 30.
					double start = (double)new decimal(start_frequency[i]);
					double stop = (double)new decimal(stop_frequency[i]);
					double step = (double)new decimal(step_frequency[i]);

                    // Both endpoints count: start 30, stop 1000, step 10 gives 970 / 10 + 1 = 98
                    // points; the cast truncates, so a step that does not divide the span drops
                    // the partial last step.
                    int frequencyPoints = (int)((stop - start) / step + 1);

                    // Scan ranges on the instrument are numbered from 1 while the lists are
                    // indexed from 0.
                    int num = i + 1;
					WriteSafe("SENSE:SCAN" + (num) + ":START " + Daltalix.Measurement.Settings.Utility.DoubleToString(start) + "MHZ;");
					WriteSafe("SENSE:SCAN" + (num) + ":STOP " + Daltalix.Measurement.Settings.Utility.DoubleToString(stop) + "MHZ;");
					WriteSafe("SENSE:SCAN" + (num) + ":STEP " + Daltalix.Measurement.Settings.Utility.DoubleToString(step) + "MHZ;");

					//RBW
					value = Utils.ReadParameterValue(parameters, "Rbw", i, true, 1);
					// Rbw, SweepTime and InputAttenuator are read with index i, so each range can
					// carry its own value.
					WriteSafe("SENSE:SCAN" + (num) + ":BAND:RES " + value + ";");

					//SWEEP TIME
					value = Utils.ReadParameterValue(parameters, "SweepTime", i, true, 1);
					// The check comes before this range's time is sent, so the exception stops
					// setup partway with earlier ranges already programmed.
					if (value == "Auto")
					{
						throw new Exception("errSweepTimeAutoNotSupported");
					}
					WriteSafe("SENSE:SCAN" + (num) + ":TIME " + value + ";");
					// Read again with the fourth argument false and parsed as a number for the
					// timeout sum: 98 points with a parsed value of 0.01 add 98 × 0.01 × 1.6 =
					// 1.568.
					value = Utils.ReadParameterValue(parameters, "SweepTime", i, false, 1);
					totalsweeptime = totalsweeptime + (frequencyPoints * Daltalix.Measurement.Settings.Utility.StringToDouble(value) * 1.6);

					//INPUT
					value = Utils.ReadParameterValue(parameters, "Input", 0, true, 1);
					// Index 0 is used for every range, so all ranges get the same input connector.
					WriteSafe("SENSE:SCAN" + (num) + ":INP:TYPE INPUT" + value);

					//Input Attenuation
					value = Utils.ReadParameterValue(parameters, "InputAttenuator", i, true, 1);
					// Auto switches on automatic attenuation for this range; any other text is
					// sent as the attenuation value itself.
					if (value == "Auto")
					{

						WriteSafe("SENSE:SCAN" + (num) + ":INPUT:ATTENUATION:AUTO ON;");
					}
					else
					{
						WriteSafe("SENSE:SCAN" + (num) + ":INPUT:ATTENUATION " + value + ";");
					}

					//PREAMPLIFIER
					value = Utils.ReadParameterValue(parameters, "Preamplifier");
					// Read once per range without an index, so all ranges share it; a value other
					// than True, False or Auto sends nothing and leaves the reset state.
					if (value == bool.TrueString)
					{
						WriteSafe("SENSE:SCAN" + (num) + ":INP:GAIN:STAT ON;");
					}
					else if (value == bool.FalseString)
					{
						WriteSafe("SENSE:SCAN" + (num) + ":INP:GAIN:STAT OFF;");
					}
					else if (value == "Auto")
					{
						WriteSafe("SENSE:SCAN" + (num) + ":INP:GAIN:AUTO ON;");
					}

				}
			}
		}


        // Method to abort the measurement. 
        public override void Interrupt()
        {
            WriteSafe(":ABORT");
        }

        /// <summary>
        /// Triggers one scan over all ranges programmed in InitDevice, waits with a timeout sized
        /// from totalsweeptime, reads the trace as a single binary block, splits it back into
        /// per-range data points on dw, optionally smooths each range, then sends all points in one
        /// event.
        /// </summary>
        protected override void StartMeasurement(Daltalix.Measurement.Settings.DeviceDescriptionWrapper parameters)
		{

            if (parameters == null) return;
            // Turns header bytes of the binary reply into text for parsing and logging.
            System.Text.ASCIIEncoding aSCIIE = new System.Text.ASCIIEncoding();


            // Without ListFrequency nothing is measured or sent.
            if (parameters.GetParameter("ListFrequency") != null)
			{


				if (parameters == null) return;

				List<double> start_frequency = parameters.GetParameter("Start").ValuesInBasicUnit;
				List<double> stop_frequency = parameters.GetParameter("Stop").ValuesInBasicUnit;
				List<double> step_frequency = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

                WriteSafe(":UNIT:PROB OFF;*CLS");

                // A missing Smoothing parameter, or the value None, leaves smoothing off for this
                // run.
                Daltalix.Measurement.Settings.SettingsParameterWrapper param = parameters.GetParameter("Smoothing");
                smoothing = false;
                if (param != null && !("None").Equals(param.Value))
				{
					smoothing = true;
					smoothingFactor = (double)param.ConvertedValue; 
				}

                // The SRQ timeout is widened by the summed sweep estimate, truncated to an int,
                // while the scan is started: with 1.568 from InitDevice it is 301, and it drops to
                // 10 once the scan has been triggered.
                SetSRQTimeout(300 + (int)totalsweeptime);

                WriteSafe("*CLS");
                WriteSafe("INIT2:IMM");
                SetSRQTimeout(10);

                // The reply is read in pieces that follow the IEEE 488.2 definite-length block: a
                // # sign, one digit giving how many length digits follow, those digits giving the
                // byte count, then the data; this first one-byte read takes the # and is
                // discarded.
                Write("TRAC? TRACE1");
                Read(1);
                // This second byte is the count of length digits that follow.
                byte[] response = Read(1);
                string s = "";
                foreach (byte b in response)
                {
                    s += (b + "|");
                }

                Log.Info("Bytes: " + s);
                Log.Info("String: " + aSCIIE.GetString(response));
                // int.Parse throws FormatException if this byte is not a decimal digit; for a
                // header #3804 it gives res = 3, and Read(3) below returns the text 804.
                int res = int.Parse(aSCIIE.GetString(response));
                Log.Info("Number: " + res);

                response = Read(res);
                Log.Info("-----");
                s = "";
                foreach (byte b in response)
                {
                    s += (b + "|");
                }
                Log.Info(s);

                // The byte count is divided by four because each REAL value is four bytes: 804
                // gives 201 levels.
                int num_bytes_of_level = (int)Daltalix.Measurement.Settings.Utility.StringToDouble(aSCIIE.GetString(response)) / 4;

                // One byte past the data is read as well and not decoded.
                response = Read(num_bytes_of_level * 4 + 1);
                float[] levels = new float[num_bytes_of_level];
                for (int byteCounter = 0; byteCounter < num_bytes_of_level; byteCounter++)
                {
                    // ToSingle uses the host's byte order, so the instrument's REAL byte order
                    // must match it for the levels to come out right.
                    levels[byteCounter] = BitConverter.ToSingle(response, byteCounter * 4);
                }
                Console.WriteLine("READ VALUES: " + levels.Length);

                // levelCounter runs across all ranges, so the flat levels array is consumed in
                // range order and the points built here must not outnumber the floats read.
                int levelCounter = 0;
                Daltalix.Measurement.Settings.DeviceDescriptionWrapper dw = parameters;
                for (int i = 0; i < start_frequency.Count; i++)
                {
                    double start = start_frequency[i];
                    double stop = stop_frequency[i];
                    double step = step_frequency[i];

                    double index = start; // start from the beginning of this range, add one step unless it is the first range

                    if (i > 0) // if it is not the first, we need to start one step from the last point
                    {
                        index += step;
                    }

                    // Remembered so smoothData receives the index span of only this range's
                    // points.
                    int dataPointsInitiallyInSession = dw.DataPoints.Count;

                    // Ranges 30 to 40 step 5 and 40 to 50 step 5 yield 30, 35, 40 and then 45, 50,
                    // so the shared 40 is recorded once; the exact-equality break stops on the
                    // stop point, and the loop condition ends the range if a step passes stop.
                    while (index <= stop)
                    {
                        double freq = index;
                        // Each level is rounded with RoundNicely before it is stored against its
                        // frequency.
                        double lvl = Daltalix.Measurement.Settings.Utility.RoundNicely(levels[levelCounter++]);

                        dw.AddDataPoint(freq, lvl);

                        if (index == stop)
                        {
                            break;
                        }
                        // add the step
                        index = (double)(new decimal(index) + new decimal(step)); // avoid rounding errors
                    }
                    if (smoothing)
                    {
                        // Applied after each range is appended, with the start and end counts
                        // bounding just that range's points.
                        smoothData(dw.DataPoints, dataPointsInitiallyInSession, dw.DataPoints.Count, start, stop, step, smoothingFactor);
                    }
                }
                // One event carries the data of all ranges and is sent once after the loop.
                MeasurementDataSendAsync(new DriverEventArgs(dw.WrappedElement));
                
            }
		}
	}
}
