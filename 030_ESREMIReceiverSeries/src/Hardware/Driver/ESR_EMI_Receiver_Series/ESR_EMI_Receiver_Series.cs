/*
 * Drives an EMI receiver by sending SCPI-style text commands and reading back one binary trace per
 * measurement. The constructor fills in an XML description of the adjustable parameters, their
 * choices and limits, and fixed device facts. PreInit1 then queries the instrument's option list
 * and model to narrow that description, and removes the tracking-generator parameters when no
 * matching option is found. InitDevice resets the instrument, programs one scan range per entry of
 * the Start, Stop and FrequencyStep lists, and stores an expected total sweep time.
 * StartMeasurement must run after InitDevice because it uses that stored total as its SRQ timeout;
 * it then triggers one scan, decodes the trace and pairs each value with its frequency before
 * sending the data event asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.ESR_EMI_Receiver_Series
{
	[DriverAttribute]
	
	public class ESR_EMI_Receiver_Series : DeviceDriver 
	{
        /// <summary>
        /// Starts false and is set to true only in PreInit1 when an option string contains one of
        /// the two tracking-generator codes; while false, the tracking-generator parameters are
        /// removed from the description.
        /// </summary>
        private bool preserveTg;
        /// <summary>
        /// Sum over all ranges of point count times per-range sweep time, rebuilt by every
        /// InitDevice run and read by StartMeasurement to size the SRQ timeout.
        /// </summary>
        private double totalsweeptime;
		
			public ESR_EMI_Receiver_Series()
		{
			version = "1.1";
			name = "Rohde&Schwarz ESR EMI Receiver Series";

            // Each parameter element lists selectable Val entries, a default Value and, where
            // given, Min/Max limits; customval='true' marks lists that also accept values not in
            // the list. PreInit1 later rewrites the tracking-generator level range, the frequency
            // range and the Model value in this description.
            deviceDescription =
                @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='true' type ='System.Double'>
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
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <FrequencyMode editable='false'>
                                          <Values>
                                            <Val>List</Val>
                                          </Values>
                                          <Value>List</Value>
                                        </FrequencyMode>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>10Hz</Min>
                                          <Max>10MHz</Max>
                                          <Values customval='true'>                                            
                                            <Val>10MHz</Val>
                                            <Val>2MHz</Val>
                                            <Val>1MHz</Val>
                                            <Val>120kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>9kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>
                                       <SweepTime unit='ms' type='System.Double'>
                                          <Min>0.000001s</Min>
                                          <Max>16000s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>
                                            <Val>10ms</Val>
                                            <Val>1ms</Val>
                                            <Val>0.1ms</Val>
                                          </Values>
                                          <Value>0.1s</Value>
                                        </SweepTime>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-120dBm</Min>
                                          <Max>20dBm</Max>
                                          <Values customval='true'>
                                            <Val>10dBm</Val> 
                                            <Val>0dBm</Val> 
                                            <Val>-10dBm</Val> 
                                            <Val>-20dBm</Val>
                                            <Val>-30dBm</Val>
                                          </Values>
                                          <Value>-10dBm</Value>
                                        </ReferenceLevel>
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>0dB</Min>
                                          <Max>75dB</Max>
                                          <Values customval='true'>
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
                                            <Val>30dB</Val>
                                            <Val>Auto</Val>                                            
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10dB</Value>
                                        </InputAttenuator>
                                        <Input>
                                          <Min>1</Min>
                                          <Max>2</Max>
                                          <Values customval ='false'>
                                            <Val>1</Val>
                                            <Val>2</Val>                                            
                                          </Values>
                                          <Value>1</Value>
                                        </Input>
                                        <Preamplifier type='System.Boolean'>
                                          <Values>
                                            <Val>True</Val>
                                            <Val>False</Val>
                                            <Val>Auto</Val>                                            
                                          </Values>
                                          <Value>False</Value>
                                        </Preamplifier>
                                        <Detector>
                                          <Values>                                            
                                            <Val>NEG</Val>
                                            <Val>POS</Val>
                                            <Val>SAMP</Val>                                            
                                            <Val>RMS</Val>
                                            <Val>AVER</Val>
                                          </Values>
                                          <Value>AVER</Value>
                                        </Detector>
                                        <ReferenceOscilator>
                                          <Values>
                                            <Val>Internal</Val>
                                            <Val>External</Val>                                            
                                          </Values>
                                          <Value>Internal</Value>
                                        </ReferenceOscilator>
                                        <TrackingGenerator type='System.Boolean'>
                                          <Value>False</Value>
                                        </TrackingGenerator>
                                        <TrackingGeneratorLevel unit='dBm' type='System.Double'>
                                          <Min>-30dBm</Min>
                                          <Max>5dBm</Max>
                                          <Values customval='true'>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </TrackingGeneratorLevel>
                                     </Parameters>
                                     <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>ESR-3</Val>
                                                <Val>ESR-7</Val>
                                                <Val>ESR-26</Val>
                                           </Values>
                                           <Value>ESR-7</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>7GHz</Max>
                                          <Value>20Hz - 8GHz</Value>
                                        </FrequencyRange>
                                        <PreamplifierRange editable='false'>
                                          <Min>20Hz</Min>
                                          <Max>3.6GHz</Max>
                                          <Value>20Hz - 3.6GHz</Value>
                                        </PreamplifierRange>
                                        <Type editable='false'>
                                          <Value>Receiver</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>MK20150620 ESR-7</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
		}

        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // The option reply is split into a list, and each entry is tested against all three
            // codes by substring match.
            List<string> optionsList = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
            String trackMinFreq = "9kHz";
            
            foreach (string opt in optionsList)
            {
                if (opt.Contains("B9"))
                {
                    System.Console.Out.WriteLine("Tracking generator built in.");
                    // If both tracking-generator codes are present, whichever appears later in the
                    // option list sets the final level range, because each match overwrites the
                    // range.
                    Utils.SetParameterRange(descWrapper, "-30dBm", "5dBm", "TrackingGeneratorLevel");
                    preserveTg = true;
                }

                if (opt.Contains("B12"))
                {
                    System.Console.Out.WriteLine("Tracking generator with extended power range built in.");
                    Utils.SetParameterRange(descWrapper, "-100dBm", "5dBm", "TrackingGeneratorLevel");
                    preserveTg = true;
                }

                if (opt.Contains("B29"))
                {
                    // Only the lower frequency limit changes here; it is applied below only when
                    // the model string starts with "ESR".
                    trackMinFreq = "10Hz";
                }
            }

            // Without a matching option the two tracking-generator parameters are dropped, so
            // later readers of the description no longer see them.
            if (!preserveTg)
            {
                descWrapper.RemoveParameter("TrackingGeneratorLevel");
                descWrapper.RemoveParameter("TrackingGenerator");
            }

            if (devIDNInfo.Model.StartsWith("ESR"))
            {
                // The checks run in order and the first match wins: a model string ending in 26
                // contains neither 3 nor 7, so it reaches the last branch. A model that starts
                // with "ESR" but matches none of the three keeps the range from the constructor's
                // XML.
                if (devIDNInfo.Model.Contains("3"))
                {
                    Utils.SetFrequencyRange(descWrapper, trackMinFreq, "3.6GHz");
                }
                else if (devIDNInfo.Model.Contains("7"))
                {
                    Utils.SetFrequencyRange(descWrapper, trackMinFreq, "7GHz");
                }
                else if (devIDNInfo.Model.Contains("26"))
                {
                    Utils.SetFrequencyRange(descWrapper, trackMinFreq, "26.5GHz");
                }
            }

            // The Model value is overwritten with the identification string's model, whether or
            // not that model appears among the listed choices.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }		
		
		public override void InitDevice(DeviceDescriptionWrapper parameters)
		{			
			// SRQ is enabled before the reset so that StartMeasurement can wait for the service
			// request within its timeout.
			EnableSRQ();

			// *RST returns the instrument to its default state and *CLS clears the status
			// registers, so every later setting starts from a known state.
			WriteSafe("*RST;*CLS;");

			WriteSafe("SYST:DISP:UPDATE ON");
			WriteSafe("INST:SEL REC");
			WriteSafe("FREQ:MODE SCAN");
			WriteSafe(":UNIT:POW DBM");
			// REAL format makes trace data come back as 4-byte floats, which is the layout
			// StartMeasurement decodes with BitConverter.ToSingle.
			WriteSafe(":FORM:DATA REAL");
									
            WriteSafe("INP:ATT:PROT OFF");    
				                
			if (parameters.GetParameter("ListFrequency") != null)
			{
				if (parameters != null)
				{
					// Start, Stop and FrequencyStep are parallel lists with one entry per scan
					// range; their values are sent below with an MHZ suffix, so they must already
					// be in MHz.
					List<double> start = parameters.GetParameter("Start").ValuesInBasicUnit;
					List<double> stop = parameters.GetParameter("Stop").ValuesInBasicUnit;
					List<double> step = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;
					string val = string.Empty;


                    val = Utils.ReadParameterValue(parameters, "Detector");
                    WriteSafe("SENSE:DETECTOR " + val);
					    
                    // Continuous scanning is switched off so that StartMeasurement's INIT2:IMM
                    // runs exactly one scan per measurement.
                    WriteSafe(":INIT2:CONT OFF");

					WriteSafe(":DISP:TRACE1:Y:TOP 0");
					WriteSafe(":DISP:TRACE1:Y:BOTT -120");
					WriteSafe(":DISP:TRACE1:MODE WRITE");

					WriteSafe(":DISP:TRACE2 OFF");

                    // Can be null; the preamplifier block below is then skipped for every range.
                    ValuesPair PreamplifierLimits = Utils.GetParameterRange(parameters, "PreamplifierRange");
																	

                    val = Utils.ReadParameterValue(parameters, "TrackingGenerator");
                    // The level is written only when tracking is enabled; otherwise the output
                    // keeps its state from the reset.
                    if (val == "True")
				    {	
                         val = Utils.ReadParameterValue(parameters, "TrackingGeneratorLevel");
				         WriteSafe("OUTP ON");
				         WriteSafe("SOUR:POW " + val);
				    }
				
					// The instrument is told how many ranges follow, and the overall start and
					// stop come from the first Start and the last Stop, so the lists are expected
					// in ascending order. With an empty Start list, start[0] throws.
					WriteSafe("SENSE:SCAN:RANGES " + start.Count);
					WriteSafe("FREQ:START "+Utility.DoubleToString(start[0])+"MHZ");
					WriteSafe("FREQ:STOP "+Utility.DoubleToString(stop[stop.Count-1])+"MHZ");
					WriteSafe("SWE:SPAC LIN");

                    totalsweeptime = 0;
					for (int i=0;i<start.Count;i++) 
					{							
						double fstart = start[i];
						double fstop = stop[i];
						double fstep = step[i];

                        // Example: start 30, stop 230, step 0.5 gives 200 / 0.5 + 1 = 401 points.
                        // The result is truncated, so a quotient of 399.9999 from rounding yields
                        // 400 points, unlike the small tolerance StartMeasurement adds.
                        int pointsCount = (int)((fstop - fstart) / fstep + 1);
                        int id = i+1;
						
						WriteSafe("SENSE:SCAN"+id+":START "+Utility.DoubleToString(fstart)+"MHZ;");
						WriteSafe("SENSE:SCAN"+id+":STOP "+Utility.DoubleToString(fstop)+"MHZ;");
						WriteSafe("SENSE:SCAN"+id+":STEP "+Utility.DoubleToString(fstep)+"MHZ;");

                        // Each RBW and sweep-time value is read per range index i, so different
                        // ranges can have different settings.
                        val = Utils.ReadParameterValue(parameters, "Rbw", i, true);
                        WriteSafe("SENSE:SCAN" + id + ":BAND:RES " + val + ";");

                        val = Utils.ReadParameterValue(parameters, "SweepTime", i);
                        if (val == "Auto")
                        {
                            // Throwing here leaves the ranges before this one already programmed
                            // on the instrument.
                            throw new Exception("errSweepTimeAutoNotSupported");
                        }
                        WriteSafe("SENSE:SCAN" + id + ":TIME " + val + ";");
                        // The sweep time is read a second time with false, and that value is
                        // parsed as a number and weighted by the point count; with 401 points and
                        // a value of 0.01 the range adds 4.01 to the total.
                        val = Utils.ReadParameterValue(parameters, "SweepTime", i, false);                        
                        totalsweeptime += pointsCount * Utility.StringToDouble(val);

                        // The input is always read at index 0, so every range uses the same input
                        // connector.
                        val = Utils.ReadParameterValue(parameters, "Input" , 0);
                        WriteSafe("SENSE:SCAN" + id + ":INP:TYPE INPUT" + val);

                        val = Utils.ReadParameterValue(parameters, "InputAttenuator", i);
                        // "Auto" switches the range to automatic attenuation; any other value is
                        // sent as the fixed attenuation.
                        if (val == "Auto")
                        {
                            WriteSafe("SENSE:SCAN" + id + ":INPUT:ATTENUATION:AUTO ON;");
                        }
                        else
                        {
                            WriteSafe("SENSE:SCAN" + id + ":INPUT:ATTENUATION " + val + ";");
                        }

						// The preamplifier is set only for ranges that lie entirely within the
						// preamplifier limits; a range crossing a limit keeps the instrument's
						// state from the reset.
						if (PreamplifierLimits != null && PreamplifierLimits.A <= fstart && fstop <= PreamplifierLimits.B) 
						{
                            val = Utils.ReadParameterValue(parameters, "Preamplifier");
						    if (val == "True") 
						    {								
							    WriteSafe(":SCAN"+id+":INP:GAIN:STAT ON;");
						    } 
						    else if (val == "False") 
						    {
							    WriteSafe(":SCAN"+id+":INP:GAIN:STAT OFF;");
						    } 
						    else if (val == "Auto") 
						    {
							    WriteSafe(":SCAN"+id+":INP:GAIN:AUTO ON;");
						    }
						}
                    }
				}
			}		
		}
		
		public override void Interrupt() {
			// Stops a running scan; it does not change the range setup, so a later measurement can
			// reuse the configuration from InitDevice.
			WriteSafe(":ABORT");
		}

		protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
		{
			if (parameters != null) 
			{	
                ASCIIEncoding encode = new ASCIIEncoding();
				if (parameters.GetParameter("ListFrequency") != null) 
				{
					if (parameters != null) 
					{
						List<double> start = parameters.GetParameter("Start").ValuesInBasicUnit;
						List<double> stop = parameters.GetParameter("Stop").ValuesInBasicUnit;
						List<double> step = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

                        // The timeout is a base of 60 plus the sweep-time sum from InitDevice,
                        // truncated to int; if InitDevice has not run, only its last stored sum,
                        // or 0, is used.
                        SetSRQTimeout(60 + (int)totalsweeptime);

						// Status is cleared before the immediate scan so the scan's completion is
						// not mixed with earlier events.
						WriteSafe("*CLS");
            			WriteSafe("INIT2:IMM");

                        Write("TRAC? TRACE1");
                        // The reply is an IEEE 488.2 definite-length block: '#', one digit giving
                        // the length of the byte-count field, that field, then the data. This read
                        // discards the '#'.
                        Read(1);
                        byte[] buffer = Read(1);
                        // Example header "#41604": this digit is 4, the next four characters read
                        // "1604", and 1604 / 4 gives 401 float points.
                        int numChars = Int32.Parse(encode.GetString(buffer));
                        
                        buffer = Read(numChars);
                        int numBytes = Int32.Parse(encode.GetString(buffer), System.Globalization.CultureInfo.InvariantCulture) / 4; //binary format has 4 bytes per sweep point
                        buffer = Read(numBytes * 4 + 1); //one termination character there
                        // The timeout returns to a short fixed value once the long scan has been
                        // read.
                        SetSRQTimeout(10);
                        float[] dataAmplitude = new float[numBytes];
                        for (int count = 0; count < numBytes; count++) //convert bytes to float sweep points
                        {
                            dataAmplitude[count] = System.BitConverter.ToSingle(buffer, count * 4);
                        }

						int index = 0;
						for (int i=0;i<start.Count;i++) 
						{							
							double fstart = start[i];
							double fstop = stop[i];
							double fstep = step[i];
							double freq = fstart;
							int k = 0;
							// The added 0.0000001 keeps a quotient such as 399.99999999 from
							// truncating to one point too few; 200 / 0.5 gives 400 + 1 = 401
							// points.
							int pointsCount = (int)((fstop - fstart) / fstep + 0.0000001) + 1;
							// For every range after the first, k starts at 1, so that range's
							// first frequency gets no data point and no trace value is used for
							// it. The trace values are consumed strictly in order across all
							// ranges through index.
							if (i>0) 
							{
								k = 1;
								freq = fstart + k * fstep;
							}

							while (k < pointsCount) 
							{
								double f = freq;
								// index is not bounds-checked against numBytes, so the ranges must
								// add up to no more points than the trace delivered.
								double level = Utility.RoundNicely(dataAmplitude[index]);

								
								parameters.AddDataPoint(f,level);
																
								index++;
								
								// The loop ends as soon as the computed frequency equals the
								// range's stop exactly; otherwise it ends when k reaches
								// pointsCount.
								if(freq == fstop)
								{
									break;
								}	
								k++;
								freq = fstart + k * fstep;
							}
						}
						
						// The event carries the wrapped parameter element, with all data points
						// added above, and is sent without waiting for the receivers.
						MeasurementDataSendAsync(new DriverEventArgs(parameters.WrappedElement));
					}
				}
			}
		}        
	}
}
