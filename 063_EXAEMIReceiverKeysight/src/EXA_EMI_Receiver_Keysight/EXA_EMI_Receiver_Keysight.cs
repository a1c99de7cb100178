/*
 * Defines a receiver driver that takes all of its behavior from the EXA EMI receiver base class
 * and changes only two inherited values: its display name and its XML device description. The
 * whole class is the parameterless constructor. It first lets the base constructor run, then
 * overwrites those two values, so the base class's own settings for them never remain. The
 * description is a single verbatim string. It declares the measurement parameters a user can set,
 * with their choices, defaults and limits, and a block of fixed device information. Nothing else
 * in the base class is overridden or extended here.
 */
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Drivers.Receiver.EXA_EMI_Receiver;
using System;
using System.Collections.Generic;

namespace Daltalix.Hardware.Drivers.Receiver.EXA_EMI_Receiver_Keysight
{
    /// <summary>
    /// The base type is written as EXA_EMI_Receiver.EXA_EMI_Receiver because the class and the
    /// namespace it lives in share the name EXA_EMI_Receiver. Inside this code, the bare name
    /// EXA_EMI_Receiver is found first as the sibling namespace under
    /// Daltalix.Hardware.Drivers.Receiver, before the using directive is considered. The qualified
    /// form picks the class inside that namespace. If this were shortened to EXA_EMI_Receiver, the
    /// compiler would resolve it to the namespace, and the class declaration would no longer
    /// compile. The class adds no members, so every method it exposes is inherited unchanged.
    /// </summary>
    public class EXA_EMI_Receiver_Keysight : EXA_EMI_Receiver.EXA_EMI_Receiver
    {
        /// <summary>
        /// The explicit call to base() does the same as the implicit call C# would insert, so the
        /// base constructor always runs before this body. That order is what makes the two
        /// assignments below win: whatever the base constructor stores in name and
        /// deviceDescription is replaced once it returns. If logic were later added to the base
        /// constructor that reads these fields, it would still see the base class's values and not
        /// the ones set here. Any code that relies on the final values must run after construction
        /// has finished.
        /// </summary>
        public EXA_EMI_Receiver_Keysight()
            : base()
        {
            // Sets the inherited name field to the model name of this receiver. It replaces the
            // name the base constructor assigned. The field is declared in the base class, so its
            // type and where it is shown come from there. This is plain text and is not one of the
            // values listed in the description string below. A change to the model entries in the
            // description does not update this name, and a change to this name does not update the
            // description. The two must be kept in agreement by hand.
            name = "Keysight N9010A EMI Receiver";

            // A verbatim @ string keeps the line breaks and indentation exactly as written.
            // Single-quoted attributes let the XML sit inside it without escaped double quotes.
            // Any edit must keep the element nesting intact, or the string stops being well-formed
            // XML. Each parameter lists its choices as Val entries under Values, with the default
            // in Value. Numeric parameters also carry unit and type attributes and Min and Max
            // limits with unit suffixes. For example, the Rbw default of 10kHz lies between 1Hz
            // and 8MHz, which is 0.01 in the declared MHz unit. Interface is the only DeviceInfo
            // entry marked editable true.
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
                                          </Values>
                                          <Value>7</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <FrequencyMode>
                                          <Values>
                                            <Val>List</Val>
                                          </Values>
                                          <Value>List</Value>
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
                                        <DwellTime unit='s' type='System.Double'>
                                          <Min>0.001s</Min>
                                          <Max>60s</Max>
                                          <Values customval='true'>
                                            <Val>0.1s</Val>
                                            <Val>0.05s</Val>
                                            <Val>0.01s</Val>
                                            <Val>0.005s</Val>
                                            <Val>0.001s</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </DwellTime>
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
                                           <Value>N9010A</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>10Hz</Min>
                                          <Max>26.5GHz</Max>
                                          <Value>10Hz - 26.5GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>Receiver</Value>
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
    }
}
