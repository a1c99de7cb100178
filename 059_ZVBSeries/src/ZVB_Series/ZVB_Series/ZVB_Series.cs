/*
 * Drives a vector network analyzer as a receiver over SCPI, in two phases. PreInit1 resets the
 * instrument, reads its options and narrows the frequency range to the detected model. InitDevice
 * builds one sweep segment per Start/Stop/FrequencyStep entry and sums the segments' sweep times
 * into totalsweeptime. StartMeasurement uses that sum as the sweep timeout, triggers a single
 * sweep and reads the complex result as a binary block. It then converts each point to VSWR or dB,
 * adds it to the sweep and sends the result asynchronously, so InitDevice must run before
 * StartMeasurement.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Common;
using System.Text;



namespace Daltalix.Hardware.Drivers.Receiver.ZVB_Series
{
	/// <summary>
	/// Receiver driver whose parameter choices come from the XML in deviceDescription and whose
	/// instrument setup is split between PreInit1, InitDevice and StartMeasurement.
	/// </summary>
	[Driver()]
	public class ZVB_Series : ReceiverDriver
	{
		/// <summary>
		/// Sum of the per-segment sweep times reported by the instrument; reset and filled by
		/// InitDevice and read by StartMeasurement to size the sweep timeout, so it stays 0 if
		/// InitDevice has not run.
		/// </summary>
		private double totalsweeptime;
		/// <summary>
		/// Set again at the start of every StartMeasurement call, so a Smoothing setting from an
		/// earlier run never carries over.
		/// </summary>
		protected bool smoothing;
		/// <summary>
		/// Only meaningful while smoothing is true; taken from the converted Smoothing parameter
		/// value.
		/// </summary>
		protected double smoothingFactor;

		public ZVB_Series()
		{
			// Replies are read without relying on a termination character, which matters for the
			// binary data block read in StartMeasurement.
			TerminationCharacterEnabled = false;
			version = "1.6";
			name = "Rohde&Schwarz ZVB_Series";
			// The parameter names declared here (S-Parameter, ReferenceLevel, PowerLevel, Rbw,
			// SweepTime, Smoothing, ReferenceOscilator) are the names the other methods read by
			// string, so renaming one here breaks the lookup there.
			deviceDescription =
                @"<Devicedescription>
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
                                            <Val>TCPIP0::169.254.237.236::inst0::INSTR</Val>
                                            <Val>ZVA8-100130</Val>
                                          </Values>
                                          <Value>20</Value>
                                        </IEC>
                                        <CustomCommand>
                                          <Value></Value>
                                        </CustomCommand>
                                        <FrequencyMode editable='false'>
                                          <Values>
                                            <Val>List</Val>
                                          </Values>
                                          <Value>List</Value>
                                        </FrequencyMode>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <Calibrate>
                                          <Values>
                                            <Val>Yes</Val>
                                            <Val>No</Val>
                                            <Val>Auto</Val>                                            
                                          </Values>
                                          <Value>Auto</Value>
                                        </Calibrate>
                                        <S-Parameter>
                                          <Values>
                                            <Val>S11</Val>
                                            <Val>S21</Val>
                                            <Val>S12</Val>
                                            <Val>S22</Val>
                                          </Values>
                                          <Value>S21</Value>
                                        </S-Parameter>
                                          <PowerLevel type='System.Double' unit='dBm'>
                                          <Min>-25dBm</Min>
                                          <Max>13dBm</Max>
                                          <Values customval='true'>
                                            <Val>13dBm</Val>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-5dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-15dBm</Val>
                                            <Val>-20dBm</Val>
                                            <Val>-25dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </PowerLevel>                                        
                                        <ReferenceLevel unit='dB' type ='System.Double'>
                                          <Values>
                                            <Val>0dB</Val>
                                            <Val>-10dB</Val>
                                            <Val>-20dB</Val>
                                            <Val>-30dB</Val>
                                            <Val>-40dB</Val>
                                          </Values>
                                          <Value>0dB</Value>
                                        </ReferenceLevel>
                                        <Rbw unit='MHz' type ='System.Double'>
                                          <Values>
                                            <Val>100kHz</Val>
                                            <Val>5kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>50Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>1Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>100Hz</Value>
                                        </Rbw>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>2ms</Min>
                                          <Max>1000s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>Auto</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>
                                        <Smoothing unit='%' type='System.Integer'>
                                            <Min>1%</Min>
                                            <Max>100%</Max>
                                            <Values customval='true'>
                                            <Val>4%</Val>
                                            <Val>8%</Val>
                                            <Val>12%</Val>
                                            <Val>None</Val>
                                            </Values>
                                            <Value>None</Value>
                                        </Smoothing>
                                        <ReferenceOscilator>
                                          <Values>
                                            <Val>Internal</Val>
                                            <Val>External</Val>                                            
                                          </Values>
                                          <Value>Internal</Value>
                                        </ReferenceOscilator>
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                            <Val>ZVA8</Val>
                                            <Val>ZVA24</Val>
                                            <Val>ZVA40</Val>
                                            <Val>ZVB4</Val>
                                            <Val>ZVB8</Val>
                                            <Val>ZVB20</Val>
                                          </Values>
                                          <Value>ZVB_Series</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>10MHz</Min>
                                          <Max>20GHz</Max>
                                          <Value>10MHz - 20GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>NetworkAnalyzer</Value>
                                        </Type>
                                        <Interface editable='true'>
                                          <Values>
                                            <Val>GPIB</Val>
                                            <Val>TCPIP</Val>                                          
                                          </Values>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                           <Value>WM131211, ZVA8</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
		}

		protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
		{
		    // SRQ is enabled before any command, since WriteSafe and the SRQ timeout in
		    // StartMeasurement rely on service requests.
		    EnableSRQ();

            // Reset first so the later setup starts from the instrument's default state.
            WriteSafe("*RST");
			
			// The *OPT? reply is handed to HardwareWorker for parsing before the model-specific
			// range is chosen.
			HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));

			// The IDN model may carry a suffix after a hyphen, for example "XYZ4-123"; only the
			// part before the hyphen, "XYZ4", is matched below, and the hyphen is searched for
			// only within the first eight characters.
			string model = devIDNInfo.Model;
			if (devIDNInfo.Model.Contains("-"))
			{
				model = devIDNInfo.Model.Substring(0, devIDNInfo.Model.IndexOf("-", 0, Math.Min(8, devIDNInfo.Model.Length)));
			}

			// A model not listed here leaves the frequency range from the XML description
			// unchanged.
			switch (model)
			{
				case "ZVA8":
					Utils.SetFrequencyRange(descWrapper, "300kHz", "8GHz");
					break;

				case "ZVA24":
					Utils.SetFrequencyRange(descWrapper, "10MHz", "24GHz");
					break;

				case "ZVA40":
					Utils.SetFrequencyRange(descWrapper, "10MHz", "40GHz");
					break;

				case "ZVB4":
					Utils.SetFrequencyRange(descWrapper, "300kHz", "4GHz");
					break;

				case "ZVB8":
					Utils.SetFrequencyRange(descWrapper, "300kHz", "8GHz");
					break;

				case "ZVB20":
					Utils.SetFrequencyRange(descWrapper, "10MHz", "20GHz");
					break;
			}
			// The full IDN model string, suffix included, is stored, not the shortened one used
			// for the switch.
			descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
		}

		public override void InitDevice(DeviceDescriptionWrapper parameters)
		{
			// The chosen S-parameter name is inserted into the measured function, for example S21
			// gives "XFR:POW:S21"; the trace is shown in log magnitude.
			string sParam = Utils.ReadParameterValue(parameters, "S-Parameter");
			WriteSafe("CALC:FORM MLOG");
			WriteSafe("SENS1:FUNC:ON \"XFR:POW:" + sParam + "\"");

			string refLevel = Utils.ReadParameterValue(parameters, "ReferenceLevel");
			// The reference level text is sent with a DBM suffix, and the scale is fixed at 20 dB
			// per division.
			WriteSafe("DISP:WIND:TRAC:Y:RLEV " + refLevel + "DBM");
			WriteSafe("DISP:WIND:TRAC:Y:PDIV 20DB");

			// Continuous sweeping is switched off so that INIT1 in StartMeasurement triggers
			// exactly one sweep.
			WriteSafe(":INITIATE:CONT OFF");
			// All existing segments are deleted so that only the segments inserted below take part
			// in the sweep.
			WriteSafe("SENSE:SEGMENT:DELETE:ALL");

            string refOscilator = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false, 1);
            // A reply of "!N/A!" means the parameter could not be read, and then the reference
            // source is left as it is; any value other than Internal selects the external source.
            if (!refOscilator.Equals("!N/A!"))
            {
                if (refOscilator.Equals("Internal"))
                {
                    WriteSafe("ROSC:SOUR INT;");
                }
                else
                    WriteSafe("ROSC:SOUR EXT;");
            }

			List<double> startParam = parameters.GetParameter("Start").ValuesInBasicUnit;
			List<double> stopParam = parameters.GetParameter("Stop").ValuesInBasicUnit;
			List<double> stepParam = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;
			// Cleared here because the loop below only adds to it.
			totalsweeptime = 0;

			StringBuilder strBldr = new StringBuilder();

			for (int i = 0; i < startParam.Count; i++)
			{
				double start = startParam[i];
				double stop = stopParam[i];
				double step = stepParam[i];
				// Every segment after the first starts one step later, the same skip
				// StartMeasurement applies, so the point counts here match the points read back
				// there.
				if (i > 0) start += step;

				string powerLevel = Utils.ReadParameterValue(parameters, "PowerLevel", i, true, 1);
                string rbw = Utils.ReadParameterValue(parameters, "Rbw", i, true, 1);
                string sweepTime = Utils.ReadParameterValue(parameters, "SweepTime", i, true, 1);

				// Adding 1.5 before truncating rounds the interval count to the nearest whole
				// number and counts both ends: start 100, stop 200, step 10 gives 10 + 1.5 = 11.5,
				// so 11 points; a later segment 200 to 300 starts at 210 and gives 9 + 1.5, so 10
				// points.
				int pointCount = (int)((stop - start) / step + 1.5);

				// The builder is emptied each pass so every segment gets its own command string.
				strBldr.Remove(0, strBldr.Length);
				strBldr.Append("SENSE:SEGM" + (i + 1) + ":INS ");
				// The fields are start, stop, point count, power, sweep time, a fixed 0 and the
				// bandwidth, in the order the segment insert command takes them; frequencies are
				// sent with an MHZ suffix.
				strBldr.Append(Utility.DoubleToString(start) + "MHZ, " + Utility.DoubleToString(stop) + "MHZ, " + pointCount + ", ");
				strBldr.Append(powerLevel + ", ");
				strBldr.Append(sweepTime + ", 0, ");
				// A missing bandwidth is sent as an empty field rather than as the text "null".
				strBldr.Append(rbw ?? "");
				WriteSafe(strBldr.ToString());

				// The instrument's own sweep time for this segment is read back rather than using
				// the requested value, since a SweepTime of Auto has no number to add.
				string stime = QueryCommand("SENSE:SEGM" + (i + 1) + ":SWE:TIME?").Trim();
				totalsweeptime += Utility.StringToDouble(stime);
			}

			// The segmented sweep is selected only after all segments exist.
			WriteSafe("SENS:SWE:TYPE SEGMENT");
			// Binary real data format; StartMeasurement decodes the reply as 4-byte floats and
			// depends on this setting.
			WriteSafe("FORM REAL");
		}


		public override void Interrupt()
		{
		}

		protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
		{
			// Without parameters no command is sent and no data is produced.
			if (parameters == null) return;

		    SettingsParameterWrapper para;
			ASCIIEncoding ascii = new ASCIIEncoding();

			string sParam = Utils.ReadParameterValue(parameters, "S-Parameter");

			para = parameters.GetParameter("Start");
			List<double> xData = para.ValuesInBasicUnit;
			para = parameters.GetParameter("Stop");
			List<double> yData = para.ValuesInBasicUnit;
			para = parameters.GetParameter("FrequencyStep");
			List<double> stepData = para.ValuesInBasicUnit;

			para = parameters.GetParameter("Smoothing");
			smoothing = false;

			// Smoothing stays off when the parameter is absent or set to None; otherwise its
			// converted value becomes the factor.
			if (para != null && !"None".Equals(para.Value))
			{
				smoothing = true;
				smoothingFactor = (double)para.ConvertedValue;
			}
			// Truncation drops the fraction of the summed sweep time, so 3.7 becomes 3; with
			// correction off the timeout is then 23, with correction on 3 * 2 + 20 = 26.
			int totalTimeout = (int)totalsweeptime;
			string corrOn = QueryCommand("CORR:SST?");

			// An empty reply is treated the same as a reply of CAL OFF.
			if (corrOn.Equals("") || corrOn.Equals("CAL OFF") )
            {
				totalTimeout += 20;
			}
			else
            {
				totalTimeout = (totalTimeout * 2) + 20;
			}
			SetSRQTimeout(totalTimeout);  //The manual recommends to double the sweeptime (if correction is on)
										  //because of the Sweeptime measuring method of RS
			WriteSafe("INIT1");
			// Back to a short timeout for the data transfer that follows.
			SetSRQTimeout(10);
			Write("CALC:DATA? MDAT");
			// The reply is an IEEE 488.2 definite-length block: this first byte is the leading
			// '#', which is discarded.
			byte[] buffer = Read(1);
			// The next single byte is the number of digits in the byte count, for example '4'.
			buffer = Read(1);
			int length = int.Parse(ascii.GetString(buffer));
			// Those digits give the byte count of the data, for example "2400" gives 2400 / 4 =
			// 600 floats.
			buffer = Read(length);
			int size = int.Parse(ascii.GetString(buffer), CultureInfo.InvariantCulture) / 4;
			// One byte more than the data is read so the terminator after the block is consumed as
			// well.
			buffer = Read(size * 4 + 1);
			float[] buff = new float[size];
			for (int i = 0; i < size; i++)
			{
				// Each float is decoded with the byte order of the running machine, four bytes per
				// value.
				buff[i] = BitConverter.ToSingle(buffer, i * 4);
			}

			double x, y, realPart, imaginaryPart, magnitude;
			int pos = 0;
			DeviceDescriptionWrapper sweep = parameters;
			// The floats are consumed in real/imaginary pairs, segment by segment, in the same
			// order the segments were inserted by InitDevice.
			for (int segment = 0; segment < xData.Count; segment++)
			{
				double start = xData[segment];
				double stop = yData[segment];
				double step = stepData[segment];

				// Don't add the same frequency twice (and just checking this is just not good enough, as this would best be checked by the UI)
				x = start;
				if (segment > 0) x += step;

				// The point count before this segment marks where its points begin, so smoothing
				// can be limited to the points this segment adds.
				int count = sweep.DataPoints.Count;

				while (x <= stop)
				{
					realPart = buff[pos];
					imaginaryPart = buff[pos + 1];
					magnitude = Math.Sqrt((realPart * realPart + imaginaryPart * imaginaryPart));

					// For the reflection parameters the magnitude is turned into VSWR, (1 + |Γ|) /
					// (1 - |Γ|): a magnitude of 0.5 gives 1.5 / 0.5 = 3.
					if (sParam == "S11" || sParam == "S22")
					{
					    y = Utility.RoundNicely(((1 + magnitude) / (1 - magnitude)));
					}                    
					else
					{
					    // For the transmission parameters the magnitude is given in dB: a
					    // magnitude of 0.1 gives 20 * -1 = -20.
					    y = Utility.RoundNicely(20 * Math.Log10(magnitude));
					}

                    sweep.AddDataPoint(x, y);

					pos += 2;  // we alreday read the value, so we can skip it
					// The tolerance ends the segment on its stop frequency even when repeated
					// adding of the step leaves x slightly off stop.
					if (Math.Abs(x - stop) < 1E-6) break;
					x += step;
					// Rounding to six decimals keeps the repeated addition from drifting: start
					// 100, step 0.1 gives 100.1, 100.2, 100.3 exactly, so a stop of 100.3 is
					// reached and matched above.
					x = Utility.RoundNicely(x, 6);
				}

                if (smoothing)
                {
					// Receives the index range of this segment's points together with its start,
					// stop, step and the smoothing factor, so each segment is smoothed on its own.
					smoothData(sweep.DataPoints, count, sweep.DataPoints.Count, start, stop, step, smoothingFactor);
				}

			}
			// Sent once, after all segments have been converted, with the whole sweep element.
			MeasurementDataSendAsync(new DriverEventArgs(sweep.WrappedElement));
		}
	}
}
