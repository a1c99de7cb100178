/*
 * Drives a GPIB power meter as a device driver. The constructor sets up an XML description that
 * holds the editable parameters and the fixed device info. PreInit1 asks the meter which sensor is
 * attached and fills in the model, sensor, frequency range and power range from the answer.
 * InitDevice enables service requests, resets and clears the instrument, and sets the display
 * resolution from Digits. Each StartMeasurement call configures, triggers and fetches one power
 * reading on the selected channel. It then adds the rounded reading as a data point against the
 * Start parameter and sends the description out asynchronously as measurement data.
 */
using System;
using System.Text;
using System.Threading;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.E4418_Powermeter
{
  [Driver()]
  public partial class E4418_Powermeter : DeviceDriver
  {
    #region INIT ***********************************************************

    private int sweeptimefromnwa = 10;

    public E4418_Powermeter()
    {
        version = "1.2";
        name = "Agilent E4418 Powermeter";
        // The description offers IEC addresses 1 to 30 with default 20 and also accepts custom
        // values, Digits 1 to 4 with default 3, and Channel A or B with default A; FrequencyMode
        // is fixed to Single and cannot be edited.
        deviceDescription = @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Min>1</Min>
                                          <Max>30</Max>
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
                                        <CustomCommand>
                                          <Value></Value>
                                        </CustomCommand>
                                        <FrequencyMode editable='false'>
                                          <Values>
                                            <Val>Single</Val>
                                          </Values>
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <Digits>
                                          <Values>
                                            <Val>1</Val>
                                            <Val>2</Val>
                                            <Val>3</Val>
                                            <Val>4</Val>
                                          </Values>
                                          <Value>3</Value>
                                        </Digits>
                                        <Channel>
                                          <Values>
                                            <Val>A</Val>
                                            <Val>B</Val>
                                          </Values>
                                          <Value>A</Value>
                                        </Channel>

                                    </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Agilent Technologies</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                            <Val>E4418B</Val>
                                            <Val>E4419A</Val>
                                            <Val>E4419B</Val>
                                          </Values>
                                          <Value>E4418B</Value>
                                        </Model>
                                        <Sensor editable='false'>
                                          <Values>
                                            <Val>9304A</Val>
                                          </Values>
                                          <Value>9305A</Value>
                                        </Sensor>
                                        <FrequencyRange editable='false'>
                                          <Min>10MHz</Min>
                                          <Max>50GHz</Max>
                                          <Value>10MHz - 50GHz</Value>
                                        </FrequencyRange>
                                        <PowerRange editable='false'>
                                          <Min>-20dBm</Min>
                                          <Max>0dBm</Max>
                                          <Value>-20dBm - 0dBm</Value>
                                        </PowerRange>
                                        <Type editable='false'>
                                          <Value>PowerMeter</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                           <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                           <Value>WM161013, E4419A</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
    }
    

    /// <summary>
    /// Add a specific device specific info
    /// </summary>
    /// <param name="descWrapper"></param>
    /// <param name="devIDNInfo"></param>
    protected override void PreInit1(
      DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
    {
      // get the Power Sensor
      string sensor = QueryCommand("SERVICE:SENSOR:TYPE?").Trim();
      // Every branch of the switch below assigns powerRange, so it never reaches the description
      // still empty.
      string powerRange = "";

      // set frequency and power ranges depending on the power sensor
      switch (sensor)
      {
        case "E9304A": // freq range 9kHZ to 6GHz
          Utils.SetFrequencyRange(descWrapper, "9kHz", "6GHz");
          powerRange = "-60dBm ... +20dBm";
          break;
        case "A":     // freq range 0.1MHZ to 4.2 GHz
          Utils.SetFrequencyRange(descWrapper, "100kHz", "4.2GHz");
          sensor = "8482A";
          powerRange = "-30dBm ... +20dBm";
          break;
        case "D":     // freq range 10MHz to 50 GHz
          Utils.SetFrequencyRange(descWrapper, "10MHz", "50GHz");
          sensor = "8487D";
          powerRange = "-70dBm ... -20dBm";
          break;
        default:
          Utils.SetFrequencyRange(descWrapper, "1Hz", "50GHz");
          sensor = "unknown";
          powerRange = "unknown";
          break;
      }
      // The model comes from the identification info and replaces the description default; the
      // sensor and power range are written after the switch, so the renamed values such as "8482A"
      // are the ones stored.
      descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
      descWrapper.GetParameter("Sensor").Value = sensor;
      descWrapper.GetParameter("PowerRange").Value = powerRange;
    }


    public override void InitDevice(Daltalix.Measurement.Settings.DeviceDescriptionWrapper parameters)
    {
      ASCIIEncoding asyncin = new System.Text.ASCIIEncoding();
      EnableSRQ(190, 253);

      // *RST returns the instrument to its default state and *CLS clears its status registers,
      // with a 500 ms pause between the two commands.
      Write("*RST");
      Thread.Sleep(500);
      Write("*CLS");

      // set the number of digits for the power meter to display
      string digitstring = Utils.ReadParameterValue(parameters, "Digits");
      // The Digits value is sent unchanged, so the default gives "DISPLAY:RESOLUTION 3"; because
      // it is sent after *RST, the reset does not undo it.
      Write("DISPLAY:RESOLUTION " + digitstring);
    }

    public override void Interrupt()
    {
    }

    #endregion

    protected override void StartMeasurement(Daltalix.Measurement.Settings.DeviceDescriptionWrapper
      parameters)
    {
      ASCIIEncoding asyncin = new System.Text.ASCIIEncoding();

      // Only the exact, case-sensitive value "B" selects channel 2; "A", "b" or any other text
      // falls through to channel 1.
      string channel = Utils.ReadParameterValue(parameters, "Channel");
      //check which channel is to be used
      if(channel.Equals("B"))
      {
          channel = "2";
      }
      else
      {
          channel = "1";
      }

      string digitstring = Utils.ReadParameterValue(parameters, "Digits");

      // For channel B the command sequence becomes CONF2:POW:AC, INIT2:IMM, then FETCH2?, so all
      // three commands address the same channel.
      Write("CONF" + channel + ":POW:AC");
      // The SRQ timeout is raised to 50 only while the trigger is written through WriteSafe, and
      // is set back to 10 before the fetch.
      SetSRQTimeout(50);
      WriteSafe("INIT" + channel + ":IMM");
      SetSRQTimeout(10);
      Write("FETCH" + channel + "?");
      // The reply to FETCH is parsed as a double and then passed through RoundNicely before it is
      // stored.
      double value = Utility.StringToDouble(ReadString());
      value = Utility.RoundNicely(value);
      DeviceDescriptionWrapper devParams = parameters;
      // The x value comes from the Start parameter converted to a double and the y value is the
      // rounded reading, so each call adds exactly one point.
      devParams.AddDataPoint(Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false, 1)), value);
      // The event carries the wrapped element of the description, which now includes the point
      // added above.
      MeasurementDataSendAsync(new DriverEventArgs(devParams.WrappedElement));
    } 
  } // end of class
}
