/*
 * Implements a transmitter driver that controls no hardware: it reports its capabilities as a
 * fixed XML description, writes its lifecycle steps to the console, and during a measurement looks
 * up frequency, power and RF parameters in the command wrapper it is given. The only state
 * involved is the inherited version and name, which the constructor sets. None of the methods
 * depends on another having run first.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Transmitter.Demo
{
    [Driver]
    public class Demo_Transmitter : DeviceDriver
    {
        /// <summary>
        /// Fills the inherited version and name fields. The name "Demo" is the same text as the
        /// Model value inside the description returned by GetDescription.
        /// </summary>
        public Demo_Transmitter()
        {
            version = "1.0";
            name = "Demo";
        }

        public override string GetDescription()
        {
            // The description has two sections. Parameters lists the adjustable settings, each
            // pairing a Values list of choices with a single Value. For example, FrequencyMode
            // offers Single and List and its Value is List, while IEC gives Min 1, Max 30, every
            // whole number in between as a Val, and Value 1. DeviceInfo holds fixed facts about
            // the device, each marked editable='false'. Some choices carry units in the text
            // itself (10dBm, 0s), while others are the word ParameterFile.
            string deviceDescription = @"<Devicedescription>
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
                                          <Value>1</Value>
                                    </IEC>          
                                    <CustomCommand>                                        
                                        <Value></Value>
                                    </CustomCommand>
                                    <FrequencyMode>                                         
                                        <Values>
                                           <Val>Single</Val>
                                           <Val>List</Val>                                           
                                        </Values>
                                        <Value>List</Value>
                                    </FrequencyMode>                               
                                    <Delay type='System.Double' unit='s'>                                                                             
                                         <Values customval='true'>
                                            <Val>0s</Val>
                                            <Val>ParameterFile</Val>                                            
                                         </Values>                                         
                                         <Value>0s</Value>                                       
                                    </Delay>                                    
                                    <PowerLevel type='System.Int32' unit='dBm'>                                                                                
                                        <Values customval='true'>
                                            <Val>10dBm</Val>
                                            <Val>ParameterFile</Val>                                            
                                        </Values>                                        
                                        <Value>ParameterFile</Value>
                                    </PowerLevel>                                    
                                </Parameters>
                                <DeviceInfo>                                      
                                    <Manufacturer editable='false'>
                                        <Value>Contoso Instruments</Value>
                                    </Manufacturer>
                                    <Model editable='false'>
                                        <Value>Demo</Value>
                                    </Model>                                    
                                    <FrequencyRange unit='MHz' editable='false'>                                        
                                        <Min>1Hz</Min>
                                        <Max>40GHz</Max>
                                        <Value>1Hz - 40GHz</Value>
                                    </FrequencyRange>                                                                                                   
                                    <Type editable='false'>
                                        <Value>Transmitter</Value>
                                    </Type>
                                    <Interface editable='false'>
                                        <Value>None</Value>
                                    </Interface>                                        
                                </DeviceInfo>                                        
                          </Devicedescription>";

            // The verbatim literal keeps all its line breaks and indentation, so whatever parses
            // the XML receives that whitespace between elements. Each call returns the same text.
            return deviceDescription;
        }

        /// <summary>
        /// Only prints a console line. The supplied parameters are not read, so nothing about the
        /// device changes here.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            Console.WriteLine("*** TRANSMITTER: INITIALIZED ***");
        }

        /// <summary>
        /// Chooses between a single-frequency path and a list-frequency path by whether the
        /// commands contain a parameter named SingleFrequency, not by that parameter's value.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // A null wrapper ends the method before any GetParameter call, so a missing command
            // set produces no output and no exception.
            if (commands == null) return;

            // One variable is reused for every lookup, so each GetParameter result replaces the
            // one before it.
            SettingsParameterWrapper parameter = null;

            // Single Fequency
            if (commands.GetParameter("SingleFrequency") != null)
            {
                // Start is only looked up on the single-frequency path. The null check means a
                // missing Start is skipped rather than dereferenced.
                parameter = commands.GetParameter("Start");
                if (parameter != null)
                {
                    var startValue = parameter.ConvertedValue;
                }

                // PowerLevel is read the same guarded way. In the description its value may be
                // either a number with a dBm suffix or ParameterFile.
                parameter = commands.GetParameter("PowerLevel");
                if (parameter != null)
                {
                    var powerValue = parameter.ConvertedValue;
                }
            }
            else
            {// List Frequency
                // Taken whenever SingleFrequency is absent, including when the wrapper contains
                // neither frequency parameter.
                parameter = commands.GetParameter("ListFrequency");
            }

            // Runs after either branch, so RF is looked up in both modes and replaces whatever the
            // branch stored in the variable.
            parameter = commands.GetParameter("RF");
        }

        /// <summary>
        /// Only prints a console line. No measurement state is held here, so there is nothing to
        /// stop or reset.
        /// </summary>
        public override void Interrupt()
        {
            Console.WriteLine("*** TRANSMITTER: interrupted ***");
        }

        /// <summary>
        /// Only prints a console line. InitDevice acquired nothing, so there is nothing to release.
        /// </summary>
        public override void Deinit()
        {
            Console.WriteLine("*** TRANSMITTER: deinitialized ***");
        }
    }
}
