using System;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Transmitter.HP83732B
{
  /// <summary>
  /// Driver for the 83732B signal source, controlled over GPIB with plain SCPI strings. Frequency
  /// and power are set only when a measurement starts.
  /// </summary>
  [Driver]
  public class HP83732B : DeviceDriver
  {
    /// <summary>
    /// The defaults offer IEC addresses 1 to 30, with 28 preselected, and custom addresses are
    /// allowed. Power is limited to -20 dBm to 10 dBm and defaults to 0 dBm. The frequency mode
    /// cannot be edited and stays at the single value, which is why StartMeasurement reads only one
    /// frequency.
    /// </summary>
    public HP83732B()
    {
      version = "1.0";
      name = "Hewlett Packard 83732B";

      //default device description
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
                                          <Value>28</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>                                        
                                        <FrequencyMode editable='false'>
                                            <Value>" + Constants.SINGLEVAL_XMLELEMENT + @"</Value>
                                        </FrequencyMode>
                                        <PowerLevel unit='dBm' type ='System.Double'>
                                          <Min>-20dBm</Min>
                                          <Max>10dBm</Max>
                                          <Values customval='true'>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>" + Constants.PARAMETERFILE_XMLVALUE + @"</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </PowerLevel>                                                                          
                                      </Parameters>
                                      <DeviceInfo>                                       
                                        <Manufacturer editable='false'>
                                          <Value>Hewlett Packard</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>
                                                <Val>83732B</Val>
                                            </Values>
                                            <Value>83732B</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>10MHz</Min>
                                          <Max>20GHz</Max>
                                          <Value>10MHz - 20GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='false'>  
                                            <Value>" + HardwareWorker.GPIB_INTERFACE + @"</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>checked</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
    }

    /// <summary>
    /// Update device description on first connection to historical data 
    /// </summary>
    /// <param name="descWrapper"></param>
    protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
    {
      //update elements based on device identifier
      descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
    }

    /// <summary>
    /// Initialise device (do per measurement)
    /// </summary>
    public override void InitDevice(DeviceDescriptionWrapper parameters)
    {
      // Reset and clear are sent after this call, so they run last and do not undo any state it
      // sets up.
      EnableSRQ();

      //reset device
      WriteSafe("*RST");
      //clear the device
      WriteSafe("*CLS");
      //turn on the output
      WriteSafe("OUTP:STATE ON");
    }

    /// <summary>
    /// Interrupt action
    /// </summary>
    public override void Interrupt()
    {
      //turn the output off
      WriteSafe("OUTP:STATE OFF");
    }

    /// <summary>
    /// Start measurement actions
    /// </summary>
    protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
    {
      // When this parameter is absent, no frequency or power command is sent. The source then
      // keeps whatever InitDevice left after the reset, with its output already on.
      if (parameters.GetParameter("SingleFrequency") != null)
      {
        // The frequency is read from the "Start" parameter, not from "SingleFrequency", which is
        // only checked for presence.
        string fVal = Utils.ReadParameterValue(parameters, "Start", 0, true, 1d);
        // The value is appended after a single space with no unit added, so the returned string
        // must already be in a form the instrument accepts.
        WriteSafe("FREQ " + fVal);

        // PowerLevel may hold a custom value or the parameter-file marker from the description,
        // and it reaches the instrument as the same returned string.
        string pVal = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true, 1d);
        // Power is written after frequency, so both are in place before the measurement continues.
        WriteSafe("POWER:LEVEL " + pVal);
      }
    }
  }
}
