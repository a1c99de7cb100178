/*
 * Defines a spectrum analyzer driver variant that inherits all its behaviour from the shared
 * EXA_Spectrum_Analyzer base class. It changes only two inherited fields, name and
 * deviceDescription. The constructor body runs after the base constructor, so both assignments
 * replace whatever the base set. The description is an XML string that lists each adjustable
 * measurement setting with its allowed values, limits and default, followed by fixed device
 * information. Nothing in this file parses that XML or sends commands. Any reading of these fields
 * happens outside this class.
 */
using System;
using Daltalix.Hardware.Drivers.Receiver.EXA_Spectrum_Analyzer;

namespace Daltalix.Hardware.Drivers.Receiver.EXA_Spectrum_Analyzer_Keysight
{
  /// <summary>
  /// The base type must be written as namespace plus class. The enclosing Receiver namespace
  /// contains a namespace of that same name, and C# finds that namespace before it checks the using
  /// directive. A bare EXA_Spectrum_Analyzer would therefore name the namespace rather than the
  /// class, and the declaration would not compile. The class declares no members of its own. Every
  /// method, property and field it exposes comes from the base class, so changing how the
  /// instrument is driven means changing the base.
  /// </summary>
  public class EXA_Spectrum_Analyzer_Keysight : EXA_Spectrum_Analyzer.EXA_Spectrum_Analyzer
  {
    #region Constructor
    /// <summary>
    /// The constructor takes no arguments, so every instance receives the same name and the same
    /// parameter defaults. C# calls the base class's parameterless constructor before this body
    /// runs. Any initialisation the base performs on these two fields is therefore overwritten
    /// here, not merged. To change which settings or defaults are offered, edit the string below.
    /// No separate data source feeds it.
    /// </summary>
    public EXA_Spectrum_Analyzer_Keysight()
    {
      // This label replaces the inherited name. Instances of this class report this text through
      // the base field rather than the base class's own value.
      name = "Agilent N90xx Spectrum Analyzer Keysight";

      // Parameters holds one element per setting. Each can carry a unit and a System type name,
      // Min and Max bounds, a Values list and a Value default. Entries keep their own suffixes:
      // Rbw's unit is MHz, while its default 10kHz equals 0.01 MHz and lies within 1Hz to 8MHz.
      // Lists mix numbers with words such as Auto and ParameterFile, and SweepTime defaults to
      // Auto, so not every entry parses as a number. Span has no Min or Max. DeviceInfo marks most
      // entries editable='false'. Interface is editable, limited to GPIB and TCPIP, and defaults
      // to GPIB.
      deviceDescription = @"<Devicedescription>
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
                                            <Val>TCPIP0::169.254.237.236::inst0::INSTR</Val>
                                          </Values>
                                          <Value>7</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <FrequencyMode>
                                          <Values>
                                            <Val>Single</Val>
                                          </Values>
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>8MHz</Max>
                                          <Values customval='true'>                                                                                        
                                            <Val>1MHz</Val>
                                            <Val>120kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>9kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>
                                        <Vbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>50MHz</Max>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>Auto</Val>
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
                                        <SweepTime unit='s' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>6000s</Max>
                                          <Values customval='true'>
                                            <Val>0.1s</Val>
                                            <Val>0.05s</Val>
                                            <Val>0.001s</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-250dBm</Min>
                                          <Max>250dBm</Max>
                                          <Values customval='true'>
                                            <Val>20dBm</Val> 
                                            <Val>10dBm</Val> 
                                            <Val>0dBm</Val> 
                                            <Val>-10dBm</Val> 
                                            <Val>-20dBm</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </ReferenceLevel>
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>0dB</Min>
                                          <Max>60dB</Max>
                                          <Values customval='true'>
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
                                            <Val>30dB</Val>                                           
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10dB</Value>
                                        </InputAttenuator>                                        
                                         <Preamplifier>
                                          <Values>
                                            <Val>No</Val>
                                            <Val>Low</Val>                                       
                                            <Val>Full</Val>                                       
                                          </Values>
                                          <Value>No</Value>
                                        </Preamplifier>
                                        <Coupling>
                                          <Values>
                                            <Val>AC</Val>
                                            <Val>DC</Val>                                       
                                          </Values>
                                          <Value>DC</Value>
                                        </Coupling>                                                                                         
                                        <Detector>
                                          <Values>
                                            <Val>Normal</Val>
                                            <Val>Average</Val>
                                            <Val>Positive</Val>
                                            <Val>Sample</Val>
                                            <Val>Negative</Val>
                                            <Val>Qpeak</Val>
                                            <Val>Eaverage</Val>
                                            <Val>Raverage</Val>
                                          </Values>
                                          <Value>Average</Value>
                                        </Detector>                                                                                 
                                      </Parameters>
                                     <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Keysight Technologies</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>N9010A</Val>
                                                <Val>N9010B</Val>
                                                <Val>N9020A</Val>
                                                <Val>N9038A</Val>
                                                <Val>N9040A</Val>
                                           </Values>
                                           <Value>N9010B</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>10Hz</Min>
                                          <Max>26.5GHz</Max>
                                          <Value>10Hz - 26.5GHz</Value>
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
                                          <Value>MK12012015 N9010A</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
    }
    #endregion //Constructor
  }
}
