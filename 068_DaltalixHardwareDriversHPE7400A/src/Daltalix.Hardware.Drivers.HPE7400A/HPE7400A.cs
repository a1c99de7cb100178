/*
 * Drives a spectrum analyzer over GPIB by sending SCPI text commands to it. The constructor sets
 * the parameter schema as XML, with a default for each setting. PreInit1 narrows the frequency
 * range to the model the device reports and records that model. InitDevice resets the instrument.
 * StartMeasurement then writes each setting, runs one sweep, reads the peak marker level and sends
 * it on as a single data point. Both the sweep-mode setup in InitDevice and all of
 * StartMeasurement's work happen only when the parameter set contains a SingleFrequency entry.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.HPE7400A
{
    [Driver()]
    public class HPE7400A: DeviceDriver
    {
        /// <summary>
        /// Sets the driver's version, display name and device description. In the description, each
        /// parameter lists its selectable Val entries, optional Min/Max bounds and a default in
        /// Value. IEC offers 1 to 30 with 18 as default, and the frequency range defaults to the
        /// widest model's 9kHz to 26.5GHz until PreInit1 changes it.
        /// </summary>
        public HPE7400A()
            : base()
        {
            version = "1.0";
            name = "Hewlett Packard E7400A";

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
                                          <Value>18</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <FrequencyMode editable='false'>
                                          <Values>
                                            <Val>Single</Val>                                            
                                          </Values>
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-149dBm</Min>
                                          <Max>30dBm</Max>
                                          <Values customval='true'>
                                            <Val>20dBm</Val> 
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                            <Val>-30dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </ReferenceLevel>
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>0dB</Min>
                                          <Max>65dB</Max>
                                          <Values customval='true'>
                                            <Val>Auto</Val>                                            
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </InputAttenuator>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>10Hz</Min>
                                          <Max>5MHz</Max>
                                          <Values customval='true'>                                            
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>5kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>
                                        <Vbw unit='MHz' type='System.Double'>
                                          <Min>30Hz</Min>
                                          <Max>3MHz</Max>
                                          <Values customval='true'>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>5kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>1kHz</Value>
                                        </Vbw>
                                        <Span unit='MHz' type='System.Double'>
                                          <Min>0Hz</Min>
                                          <Max>2GHz</Max>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>50kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>50Hz</Val>
                                            <Val>0Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>100kHz</Value>
                                        </Span>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>1ms</Min>
                                          <Max>4000s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>50ms</Val>
                                            <Val>10ms</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>                                                                                
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Hewlett Packard</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                            <Values>
                                                <Val>E7401A</Val>
                                                <Val>E7402A</Val>
                                                <Val>E7403A</Val>
                                                <Val>E7404A</Val>
                                                <Val>E7405A</Val>                                                
                                            </Values>
                                            <Value>E7405A</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>26.5GHz</Max>
                                          <Value>9kHz - 26.5GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>MK100303 E7405A</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Picks the frequency range by matching the reported model string exactly against the five
        /// models in the description's Model list. For example, a device reporting the third model
        /// gets 9kHz to 6.7GHz. A model string that matches no case leaves the range at the
        /// description's 9kHz to 26.5GHz default.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            switch (devIDNInfo.Model)
            {
                case "E7401A": Utils.SetFrequencyRange(descWrapper, "9kHz", "1.5GHz"); break;
                case "E7402A": Utils.SetFrequencyRange(descWrapper, "9kHz", "3GHz"); break;
                case "E7403A": Utils.SetFrequencyRange(descWrapper, "9kHz", "6.7GHz"); break;
                case "E7404A": Utils.SetFrequencyRange(descWrapper, "9kHz", "13.2GHz"); break;
                case "E7405A": Utils.SetFrequencyRange(descWrapper, "9kHz", "26.5GHz"); break;
            }
            // Runs for every model, matched or not, so the Model parameter shows whatever the
            // device reported, even a string that is not among its listed values.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // SRQ is enabled before the reset, and the reset is sent with the status clear as one
            // combined write.
            EnableSRQ();
            WriteSafe("*RST;*CLS;");

            // Continuous sweep is switched off only for single-frequency measurements, so the
            // instrument sweeps only when StartMeasurement sends INIT. Setting the power unit to
            // dBm makes the marker value read later come back in dBm.
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                WriteSafe(":INIT:CONT OFF");
                WriteSafe("UNIT:POW DBM");
            }
        }

        public override void Interrupt()
        {
        }

        /// <summary>
        /// Sends nothing and produces no data when parameters is null or has no SingleFrequency
        /// entry.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters == null) return;

			if (parameters.GetParameter("SingleFrequency") != null)
			{
				
				// The Start frequency becomes the center frequency, and the Span written below is
				// spread around it. The same local string is reused for each parameter's text in
				// turn.
				string fStart = Utils.ReadParameterValue(parameters, "Start"); 
                WriteSafe(":FREQ:CENT " + fStart);
				
				// Each setting is read as text and written with its unit text unchanged, for
				// example ":POW:ATT 10dB". Only the exact, case-sensitive string "Auto" switches
				// the instrument to automatic mode instead.
				fStart = Utils.ReadParameterValue(parameters, "InputAttenuator");
				if (fStart == "Auto")
				{
					WriteSafe(":POW:ATT:AUTO ON");
				}
				else
				{
					WriteSafe(":POW:ATT " + fStart);
				}

				// Reference level has no "Auto" choice in the description, so its value is always
				// written directly.
				fStart = Utils.ReadParameterValue(parameters, "ReferenceLevel");
                WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + fStart);
				
				fStart = Utils.ReadParameterValue(parameters, "Span");
                WriteSafe(":FREQ:SPAN " + fStart);
				
				// Resolution and video bandwidth follow the same pattern: an exact "Auto" turns on
				// automatic coupling, and any other text is written as the bandwidth.
				fStart = Utils.ReadParameterValue(parameters, "Rbw");
				if (fStart == "Auto")
				{
					WriteSafe(":BAND:RES:AUTO ON");
				}
				else
				{
					WriteSafe(":BAND:RES " + fStart);
				}
				
				fStart = Utils.ReadParameterValue(parameters, "Vbw");
				if (fStart == "Auto")
				{
					WriteSafe(":BAND:VID:AUTO ON");
				}
				else
				{
					WriteSafe(":BAND:VID " + fStart);
				}
				
				// Sweep time must be set before the read-back below, because that read-back sizes
				// the SRQ timeout.
				fStart = Utils.ReadParameterValue(parameters, "SweepTime");
				if (fStart == "Auto")
				{
					WriteSafe("SENSE:SWEEP:TIME:AUTO ON;");
				}
				else
				{
					WriteSafe("SENSE:SWEEP:TIME " + fStart);
				}
				
				// Read back sweeptime to set window
				string sSweepTime = QueryCommand("SWE:TIME?").Trim();
				// The timeout is 10 plus the whole-number part of the reported sweep time. For
				// example, a reply of "0.05" parses to 0.05, the int cast truncates it to 0, and
				// the timeout is 10. A reply of "1.5" gives 11.
				SetSRQTimeout(10 + (int)Utility.StringToDouble(sSweepTime));
				
				// Clears the status registers right before the sweep is started.
				WriteSafe("*CLS");
				// With continuous sweep off, this starts a single sweep under the enlarged
				// timeout.
				WriteSafe("INIT;");

				// The timeout goes back to 10 for the marker commands that follow.
				SetSRQTimeout(10);
				
				// Moves the marker to the highest point of the trace that was just swept.
				WriteSafe("CALC:MARK:MAX;");

				// The marker amplitude is fetched with a separate write and read rather than
				// QueryCommand. It comes back as text and is parsed to a double.
				Write("CALC:MARK:Y?;");
				string sResults = ReadString();
                
                double y = Utility.StringToDouble(sResults);
                
                // The peak level is rounded with RoundNicely before it is stored.
                y = Utility.RoundNicely(y);

                // res refers to the same object as parameters, so the data point is added to the
                // caller's parameter set itself.
                DeviceDescriptionWrapper res = parameters;
                
                // The point pairs the Start frequency, read here through the overload with 0 and
                // false and parsed to a double, with the rounded peak level. The whole wrapped
                // element is then sent asynchronously as measurement data.
                res.AddDataPoint(Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false)), y);
                MeasurementDataSendAsync(new DriverEventArgs(res.WrappedElement));
            }
        }
    }
}
