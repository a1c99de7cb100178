/*
 * Runs a spectrum analyzer as a single-frequency receiver. The constructor builds an XML
 * description of selectable parameters. PreInit1 trims it to the options and model the instrument
 * reports. InitDevice resets the instrument and applies the settings that stay fixed, and
 * StartMeasurement tunes, sweeps, peak-reads and reports one averaged level. Fields carry state
 * between these calls: option flags from PreInit1, the averaging count stored by InitDevice and
 * read by every later StartMeasurement, and the last reference level. InitDevice's settings and
 * all of StartMeasurement apply only when the parameters contain "SingleFrequency".
 */
using System;
using System.Threading;
using Daltalix.Hardware.Common;
using Daltalix.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.FSW_Series
{
  /// <summary>
  /// The fields below live for the lifetime of the instance, so values found in one override
  /// (option flags, averaging count) are still present when the next one runs.
  /// </summary>
  [Driver]
  public class FSW_Series : DeviceDriver
  {
    /// <summary>
    /// Set by PreInit1 when an option string contains "B10"; when it stays false, both tracking
    /// generator parameters are removed from the description.
    /// </summary>
    private bool preserveTg = false;
    private bool preserveAt = false;
    /// <summary>
    /// Set by PreInit1 when an option string contains "B24"; when it stays false, the Preamplifier
    /// parameter is removed.
    /// </summary>
    private bool preservePa = false;

    /// <summary>
    /// Holds the last ReferenceLevel read with the fourth argument false, updated only when that
    /// read is not "!N/A!", so a missing value keeps the previous one.
    /// </summary>
    private String revlevel_actual = null;

    /// <summary>
    /// Number of sweeps averaged per data point. It is 1 until InitDevice reads Averaging, and that
    /// value then holds for all later measurements until InitDevice runs again.
    /// </summary>
    private int avg = 1;

    /// <summary>
    /// Fills identity strings and the device description. Each parameter element gives its default
    /// in Value, and most give choices in Values, some with Min and Max limits. PreInit1 removes
    /// and edits elements of this description by name, and the other methods read them by name, so
    /// element names here must match those strings exactly.
    /// </summary>
    public FSW_Series()
      : base()
    {
      version = "1.0";
      name = "Rohde&Schwarz FSW Series";

      // Detector choices other than Auto are sent verbatim by InitDevice as "SENSE:DETECTOR
      // <name>", so every listed name must be accepted by the instrument in that form.
      deviceDescription = @"<Devicedescription>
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
                                          <Value>20</Value>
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
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>80MHz</Max>
                                          <Values customval='true'>                                            
                                            <Val>10MHz</Val>
                                            <Val>1MHz</Val>
                                            <Val>200kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>50kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>
                                        <Vbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>10MHz</Max>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>1kHz</Value>
                                        </Vbw>
                                        <Span unit='MHz' type='System.Double'>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>200kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>50kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>0Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>50kHz</Value>
                                        </Span>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>1ms</Min>
                                          <Max>16000s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>
                                            <Val>50ms</Val>
                                            <Val>10ms</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-130dBm</Min>
                                          <Max>30dBm</Max>
                                          <Values customval='true'>
                                            <Val>20dBm</Val> 
                                            <Val>10dBm</Val> 
                                            <Val>0dBm</Val> 
                                            <Val>-10dBm</Val> 
                                            <Val>-20dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0dBm</Value>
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
                                        <Preamplifier type='System.Boolean'>
                                          <Values>
                                            <Val>True</Val>
                                            <Val>False</Val>                                                                                
                                          </Values>
                                          <Value>False</Value>
                                        </Preamplifier>
                                        <Detector>
                                          <Values> 
                                            <Val>Apeak</Val>
                                            <Val>Negative</Val>
                                            <Val>Positive</Val>
                                            <Val>Qpeak</Val>
                                            <Val>Sample</Val>
                                            <Val>RMS</Val>
                                            <Val>Average</Val>                                            
                                            <Val>CAverage</Val>                                            
                                            <Val>CRMS</Val>                                            
                                            <Val>Auto</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </Detector>
                                        <Averaging type='System.Double'>
                                          <Min>1</Min>
                                          <Max>100</Max>
                                          <Values customval='true'>
                                            <Val>1</Val>
                                            <Val>3</Val>
                                            <Val>10</Val>
                                          </Values>
                                          <Value>1</Value>
                                        </Averaging>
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
                                                <Val>FSW-8</Val>
                                                <Val>FSW-13</Val>
                                                <Val>FSW-26</Val>
                                                <Val>FSW-43</Val>
                                                <Val>FSW-50</Val>                                                
                                                <Val>FSW-67</Val>                                                
                                                <Val>FSW-85</Val>                                                
                                           </Values>
                                           <Value>FSU-26</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>2Hz</Min>
                                          <Max>26.5GHz</Max>
                                          <Value>2Hz - 26.5GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='true'> 
                                          <Values customval='false'>
                                            <Val>GPIB</Val>     
                                            <Val>TCPIP</Val>     
                                          </Values> 
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>User20190212 FSW26</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
    }

    /// <summary>
    /// Adapts the description to the connected unit before use: option flags decide which optional
    /// parameters survive, and the model from the identity query picks the frequency range.
    /// </summary>
    protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
    {
      // The option reply is split into individual option strings; each is checked by substring, so
      // an option string that contains "B10" or "B24" anywhere also matches.
      string[] options = HardwareWorker.ParseOPTString(QueryCommand("*OPT?")).ToArray();

      // Both checks run for every option, so one entry can set both flags. Flags are only ever set
      // to true here, never reset.
      foreach (string o in options)
      {
        if (o.Contains("B10"))
        {
          Console.Out.WriteLine("Tracking generator external.");
          preserveTg = true;
        }
        if (o.Contains("B24"))
        {
          Console.Out.WriteLine("Preamplifier built in.");
          preservePa = true;
        }
      }

      // Tracking generator level and switch are removed together, so InitDevice never sees one
      // without the other.
      if (!preserveTg)
      {
        descWrapper.RemoveParameter("TrackingGeneratorLevel");
        descWrapper.RemoveParameter("TrackingGenerator");
      }
      if (!preservePa)
      {
        descWrapper.RemoveParameter("Preamplifier");
      }

      // Only the seven listed models change the range. Any other model string leaves the
      // description's default of 2Hz to 26.5GHz, with no error.
      switch (devIDNInfo.Model)
      {
        case "FSW-8":
          Utils.SetFrequencyRange(descWrapper, "2Hz", "8GHz");
          break;
        case "FSW-13":
          Utils.SetFrequencyRange(descWrapper, "2Hz", "13.6GHz");
          break;
        case "FSW-26":
          Utils.SetFrequencyRange(descWrapper, "2Hz", "26.5GHz");
          break;
        case "FSW-43":
          Utils.SetFrequencyRange(descWrapper, "2Hz", "43.5GHz");
          break;
        case "FSW-50":
          Utils.SetFrequencyRange(descWrapper, "2Hz", "50GHz");
          break;
        case "FSW-67":
          Utils.SetFrequencyRange(descWrapper, "2Hz", "67GHz");
          break;
        case "FSW-85":
          Utils.SetFrequencyRange(descWrapper, "2Hz", "85GHz");
          break;
      }
      // The Model value is overwritten with the reported model even when it is not one of the
      // listed Values.
      descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
    }

    /// <summary>
    /// Always resets the instrument and sets units and data format. The rest runs only for
    /// single-frequency parameters. The order matters: "*RST;*CLS;" comes first so that every later
    /// setting is applied to a freshly reset state.
    /// </summary>
    public override void InitDevice(DeviceDescriptionWrapper parameters)
    {
      EnableSRQ();
      // Reset and status clear come before any configuration; moving this later would wipe
      // settings written before it.
      WriteSafe("*RST;*CLS;");
      WriteSafe(":UNIT:POW DBM");
      // Power unit dBm means the marker level read in StartMeasurement is a dBm value.
      WriteSafe(":FORM:DATA REAL");

      if (parameters.GetParameter("SingleFrequency") != null)
      {
        // Selects the spectrum analyzer application before the reference source and sweep settings
        // are written to it.
        WriteSafe("INSTRUMENT SANALYZER");

        String osc = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false); 
        // A value of "!N/A!" leaves the reference source untouched.
        if (!osc.Equals("!N/A!"))
        {
          if (osc.Equals("Internal"))
          {
            WriteSafe("ROSC:SOUR INT;");
          }
          else
          {
            // The external path first forces the internal source, then switches to external, with
            // a one-second pause after each change before the status is checked.
            WriteSafe("ROSC:SOUR INT;");
            Thread.Sleep(1000);
            WriteSafe("ROSC:SOUR EXT;");
            Thread.Sleep(1000);
            // The status reply must parse as a byte (0 to 255); any other reply makes Byte.Parse
            // throw here.
            Byte value = Byte.Parse(QueryCommand("STAT:QUES:FREQ?").Trim());
            // When bit 0x2 of the reply is set, the source is put back to internal before the
            // exception, so the instrument is not left on the external reference after a failed
            // lock.
            if ((value & 0x2) > 0)
            {
              WriteSafe("ROSC:SOUR INT;");
              throw new DeviceErrorException("LO UNLOCKED");
            }

          }
        }

        // Continuous sweeping is turned off, so each "INIT;" in StartMeasurement starts one sweep.
        WriteSafe(":INIT:CONT OFF");

        String pre = Utils.ReadParameterValue(parameters, "Preamplifier");
        // Only the exact strings "True" and "False" send a command. Any other value, including one
        // for a removed Preamplifier parameter, leaves the gain state as the reset set it.
        if (pre == bool.TrueString)
        {
          WriteSafe("INP:GAIN:STAT ON");
        }
        else if (pre == bool.FalseString)
        {
          WriteSafe("INP:GAIN:STAT OFF");
        }

        String det = Utils.ReadParameterValue(parameters, "Detector");
        // A detector name is sent as given, e.g. "RMS" gives "SENSE:DETECTOR RMS". "Auto" turns on
        // automatic selection, and "!N/A!" sends nothing.
        if (det != "Auto" && det != "!N/A!")
        {
          WriteSafe("SENSE:DETECTOR " + det);
        }
        else if (det == "Auto")
        {
          WriteSafe("SENSE:DETECTOR:AUTO ON");
        }

        String tg = Utils.ReadParameterValue(parameters, "TrackingGenerator");
        // Only "True" sends commands: the output is switched on, then the level is written
        // verbatim, e.g. "SOUR:POW 0dBm". Any other value sends nothing to the generator.
        if (tg == bool.TrueString)
        {
          String tgl = Utils.ReadParameterValue(parameters, "TrackingGeneratorLevel");
          WriteSafe("OUTP ON");
          WriteSafe("SOUR:POW " + tgl);
        }

        String ave = Utils.ReadParameterValue(parameters, "Averaging");
        // The averaging string is converted to a double and truncated, e.g. "3" gives 3 and "2.7"
        // gives 2. The result replaces avg for all later measurements.
        avg = (int)Daltalix.Common.Utility.StringToDouble(ave);
      }
    }

    /// <summary>
    /// Stops a running sweep by sending ":ABORT".
    /// </summary>
    public override void Interrupt()
    {
      WriteSafe(":ABORT");
    }

    /// <summary>
    /// Applies the per-point settings, checks the instrument status, then runs avg sweeps and sends
    /// one averaged peak level as a data point. Null parameters, or parameters without
    /// "SingleFrequency", return without sending anything.
    /// </summary>
    protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
    {
      if (parameters == null)
      {
        return;
      }

      if (parameters.GetParameter("SingleFrequency") != null)
      {
        // Frequency
        String freq = (Utils.ReadParameterValue(parameters, "Start", 0, true));
        // The Start value becomes the center frequency; with the span set below, the sweep is
        // centred on the point being measured.
        WriteSafe("SENSE:FREQUENCY:CENTER " + freq);

        // Attenuation
        String att = (Utils.ReadParameterValue(parameters, "InputAttenuator", 0, true));
        // "Auto" enables automatic attenuation; any other string is sent verbatim as the
        // attenuation value.
        if (att == "Auto")
        {
          WriteSafe("INPUT:ATTENUATION:AUTO ON");
        }
        else
        {
          WriteSafe("INPUT:ATTENUATION " + att);
        }

        // Reference Level
        String revlevel_stored = Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, false);
        // The reference level is read twice: once with the fourth argument false to update
        // revlevel_actual, and once with true for the value actually written.
        if (revlevel_stored != "!N/A!")
        {
          this.revlevel_actual = revlevel_stored;
        }
        String rev = Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, true);
        WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + rev);

        // Span
        String span = Utils.ReadParameterValue(parameters, "Span", 0, true);
        WriteSafe("SENSE:FREQUENCY:SPAN " + span);

        // Resulution Bandwidth
        String rbw = (Utils.ReadParameterValue(parameters, "Rbw", 0, true));
        WriteSafe("SENSE:BAND:RESOLUTION " + rbw);

        // Video Bandwidth
        String vbw = (Utils.ReadParameterValue(parameters, "Vbw", 0, true));
        WriteSafe("SENSE:BAND:VIDEO " + vbw);

        // Sweep time    
        String time = Utils.ReadParameterValue(parameters, "SweepTime", 0, true);
        // "Auto" turns on automatic sweep time; any other value is written verbatim.
        if (time == "Auto")
        {
          WriteSafe("SENSE:SWEEP:TIME:AUTO ON;");
        }
        else
        {
          WriteSafe("SENSE:SWEEP:TIME " + time);
        }

        // The condition register is read after all settings are written. The reply must fit a
        // UInt16, or Convert.ToUInt16 throws.
        UInt16 errorFlag = Convert.ToUInt16(QueryCommand("STAT:QUES:COND?").Trim());
        // Bit 0x100 aborts before any sweep, so no data point is sent for these settings.
        if ((errorFlag & 0x100) > 0)
        {
          throw new DeviceErrorException("UNCAL: e.g. sweeptime too low");
        }

        // Measure
        double sum = 0.0;

        // Each pass sweeps once and adds one marker reading. With avg 3 and readings of -40, -42
        // and -41, sum is -123 and the reported level is -41 before rounding.
        for (int i = 0; i < avg; i++)
        {
          // The sweep time is queried on every pass, so the timeout follows what the instrument
          // actually uses, including automatic sweep time.
          String time1 = QueryCommand("SWE:TIME?").Trim();
          // The timeout is 10 plus the sweep time truncated to a whole number, e.g. "2.5" gives 12
          // and "0.05" gives 10.
          SetSRQTimeout(10 + (int)Daltalix.Measurement.Settings.Utility.StringToDouble(time1));

          // The status is cleared immediately before the sweep is started, so service requests
          // from earlier commands are discarded before INIT.
          WriteSafe("*CLS");
          WriteSafe("INIT;");

          // The timeout returns to 10 after the sweep, so the marker commands below do not inherit
          // the longer sweep value.
          SetSRQTimeout(10);
          // The marker is moved to the trace maximum before its level is asked for, so each
          // reading is the peak of the latest sweep.
          WriteSafe("CALC:MARK:MAX;");
          // The marker query is written and its reply read separately with ReadString, rather than
          // through QueryCommand as in the other queries.
          Write("CALC:MARK:Y?;");

          String resp = ReadString();
          sum += Daltalix.Measurement.Settings.Utility.StringToDouble(resp);
        }
        // The mean is sum divided by avg. If avg is 0 the loop never runs and this is 0.0 / 0.0,
        // which is NaN in floating point.
        double powVal = Daltalix.Measurement.Settings.Utility.RoundNicely(sum / (double)(avg));

        DeviceDescriptionWrapper outgoing = parameters;
        // The data point is placed at the Start value read with the fourth argument false, which
        // is not necessarily the same string that was sent as the center frequency.
        double pos = Daltalix.Measurement.Settings.Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start",0,false));
        outgoing.AddDataPoint(pos, powVal);

        // The point is added to the incoming description, and that wrapped element is sent as the
        // measurement result.
        MeasurementDataSendAsync(new DriverEventArgs(outgoing.WrappedElement));
      }
    }
  }
}
