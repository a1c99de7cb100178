/*
 * Simulates a receiver without hardware. It publishes an XML list of settable parameters and
 * generates synthetic amplitude values around a configured mean instead of measuring.
 * StartMeasurement reads the mean, deviation, random-data and smoothing settings from the command
 * description. It then adds either one point for a single frequency or a swept series for each
 * start/stop/step segment of a frequency list, and sends the filled description back through
 * MeasurementDataSendAsync. Init, interrupt and deinit only print to the console. Settings read by
 * one StartMeasurement call stay in the fields until a later call overwrites them.
 */
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Threading;

namespace Daltalix.Hardware.Drivers.Receiver.Demo
{
    [Driver]
    public class Demo_Receiver : ReceiverDriver
    {
        /// <summary>
        /// Half-width of the band that generated amplitudes fall into around meanvalue. It keeps
        /// its previous value when a command carries no Deviation parameter.
        /// </summary>
        private double deviation;
        /// <summary>
        /// Centre amplitude for generated values. Like deviation, it is only overwritten when the
        /// command supplies MeanValue.
        /// </summary>
        private double meanvalue;
        /// <summary>
        /// Set on every StartMeasurement call, from the Smoothing parameter, so no smoothing choice
        /// carries over from a previous measurement.
        /// </summary>
        protected bool smoothing;
        /// <summary>
        /// Taken from the Smoothing parameter's converted value and only updated when smoothing is
        /// on, so a stale factor may remain while smoothing is false.
        /// </summary>
        protected double smoothingFactor;
        /// <summary>
        /// Static, so the segment start frequencies are shared by every instance of this driver.
        /// Each list-mode measurement replaces the list, and the Stop and FrequencyStep lists are
        /// read at the same index.
        /// </summary>
        private static List<double> startFrequencies = new List<double>();
        private static List<double> steps = new List<double>();
        private static List<double> stopFrequencies = new List<double>();
        /// <summary>
        /// Created fresh at the start of each measurement, so it is null until StartMeasurement has
        /// run past its null check.
        /// </summary>
        private Random r;
        /// <summary>
        /// Defaults to true, so a command without a RandomData parameter gets random amplitudes in
        /// list mode.
        /// </summary>
        private bool randomData = true;

        public Demo_Receiver()
            : base()
        {
            // Version and name are set on fields the constructor does not declare here.
            version = "1.1";
            name = "Demo";
        }

        /// <summary>
        /// Returns a fixed XML string, so every call gives the same parameter set and defaults
        /// regardless of what was measured or configured.
        /// </summary>
        public override string GetDescription()
        {
            // Each parameter lists its allowed Values, optional Min/Max, and a default Value. The
            // attribute customval='true' marks lists that also accept entries outside the list.
            // The Smoothing default of None is the value StartMeasurement treats as "no
            // smoothing". Deviation, MeanValue and RandomData, which StartMeasurement reads, are
            // not listed here.
            return @"<Devicedescription>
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
                                          <Value>2</Value>
                                    </IEC>                                   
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
                                    <FrequencyMode>          
                                        <Values>
                                           <Val>Single</Val>
                                           <Val>List</Val>                                           
                                        </Values>
                                        <Value>List</Value>
                                    </FrequencyMode>
                                    <SweepTime unit='s' type='System.Double'>                                         
                                         <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>2s</Val>
                                            <Val>3s</Val>
                                            <Val>ParameterFile</Val>
                                            <Val>Auto</Val>
                                         </Values>
                                         <Value>1s</Value>
                                    </SweepTime>
                                    <Input type='System.Int32'>
                                        <Min>1</Min>
                                        <Max>2</Max>                                        
                                        <Value>1</Value>
                                    </Input>
                                    <InputAttenuator unit='dB' type='System.Double'>                                         
                                         <Min>0dB</Min>
                                         <Max>20dB</Max>
                                         <Values customval='true'>
                                            <Val>0dB</Val>                                            
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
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
                                    <Span unit='MHz' type='System.Double'>                                         
                                         <Values customval='true'>
                                            <Val>10Hz</Val>
                                            <Val>1kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>ParameterFile</Val>
                                         </Values>
                                         <Value>10kHz</Value>
                                    </Span>
                                    <Vbw unit='MHz' editable='true' type='System.Double'>                                         
                                         <Values customval='true'>
                                            <Val>100Hz</Val>
                                            <Val>1kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>ParameterFile</Val>
                                         </Values>
                                         <Value>10kHz</Value>
                                    </Vbw>
                                    <Rbw unit='MHz' editable='true' type='System.Double'>                                         
                                         <Values customval='true'>
                                            <Val>100Hz</Val>
                                            <Val>1kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>ParameterFile</Val>
                                         </Values>
                                         <Value>10kHz</Value>
                                    </Rbw>
                                    <S-Parameter>
                                          <Values>
                                            <Val>S11</Val>
                                            <Val>S21</Val>
                                            <Val>S12</Val>
                                            <Val>S22</Val>
                                            <Val>None</Val>
                                          </Values>
                                          <Value>None</Value>
                                    </S-Parameter>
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
                                </Parameters>
                                <DeviceInfo>
                                    <Manufacturer editable='false'>
                                        <Value>Northwind Instruments</Value>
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
                                        <Value>Receiver</Value>
                                    </Type>
                                    <Interface editable='false'>  
                                        <Value>None</Value>
                                    </Interface>                                 
                                </DeviceInfo>
                    </Devicedescription>";
        }

        /// <summary>
        /// Takes no action on the supplied parameters; it only logs that initialization happened.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            Console.WriteLine("*** RECEIVER: INITIALIZED ***");
        }

        /// <summary>
        /// Fills the incoming description with generated data points and sends it. Which branch
        /// runs depends on whether the command carries a SingleFrequency or a ListFrequency
        /// parameter; with neither, nothing is generated or sent.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // With no command description there is nothing to read settings from or send back, so
            // the measurement is silently skipped.
            if (commands == null) return;

            r = new Random();
            SettingsParameterWrapper parameter = null;
            parameter = commands.GetParameter("Deviation");
            // The casts require Value to already hold a double; a value of another type makes the
            // cast throw before any data is generated.
            if (parameter != null) deviation = (double)parameter.Value;
            parameter = commands.GetParameter("MeanValue");
            if (parameter != null) meanvalue = (double)parameter.Value;
            parameter = commands.GetParameter("RandomData");
            // RandomData affects only the list branch; the single-frequency branch always draws
            // random values.
            if (parameter != null) randomData = (bool)parameter.Value;

            parameter = commands.GetParameter("Smoothing");//set parameter for smoothing
            smoothing = false;
            // The parameter's raw Value is compared against the literal None, so any other value,
            // including an empty one, turns smoothing on.
            if (parameter != null && !"None".Equals(parameter.Value))
            {
                smoothing = true;
                smoothingFactor = parameter.ConvertedValue;
            }

            //single frequency measurement  
            if (commands.GetParameter("SingleFrequency") != null)
            {
                // Only Start is read for a single measurement; Stop and FrequencyStep are ignored
                // here.
                parameter = commands.GetParameter("Start");
                if (parameter != null)
                {
                    double freq = parameter.ConvertedValue;
                    // The first random draw picks the sign of the offset, and the second scales it
                    // by a factor in [0, 1). The result therefore lies between meanvalue minus
                    // deviation and meanvalue plus deviation. For mean 10 and deviation 2, draws
                    // 0.3 and 0.25 flip the sign and give 10 - 2 * 0.25 = 9.5.
                    double difference = deviation;
                    double rnd = r.NextDouble();
                    if (rnd < 0.5)
                    {
                        difference = -1 * difference;
                    }
                    rnd = r.NextDouble();
                    // Rounded to three decimals, so 9.51234 is stored as 9.512.
                    double value = Math.Round(meanvalue + difference * rnd, 3);

                    double frequency = freq;
                    DeviceDescriptionWrapper response = commands;
                    response.AddDataPoint(frequency, value);

                    // The single point is sent immediately, without the delay used in the list
                    // branch.
                    MeasurementDataSendAsync(new DriverEventArgs(response.WrappedElement));
                }
            }
            else if (commands.GetParameter("ListFrequency") != null)
            {//list frequency measurement
                parameter = commands.GetParameter("Start");
                if (parameter != null)
                {
                    // The segment lists are read in the parameter's basic unit, so start, stop and
                    // step are compared in the same unit. Entries at the same index of Start, Stop
                    // and FrequencyStep form one segment, and the loop indexes all three by the
                    // Start count.
                    startFrequencies = parameter.ValuesInBasicUnit;
                    parameter = commands.GetParameter("Stop");
                    if (parameter != null)
                    {
                        stopFrequencies = parameter.ValuesInBasicUnit;
                        parameter = commands.GetParameter("FrequencyStep");
                        if (parameter != null)
                        {
                            steps = parameter.ValuesInBasicUnit;
                            DeviceDescriptionWrapper response = commands;
                            // Starts as NaN, and NaN never compares equal, so the first segment's
                            // start point is never skipped by the duplicate check.
                            double lastStopFreq = double.NaN; //last stop freqeuncy
                            for (int ii = 0; ii < startFrequencies.Count; ii++)
                            {
                                double startFreq = startFrequencies[ii];
                                double stopFreq = stopFrequencies[ii];
                                double step = steps[ii];
                                double freq = startFreq;
                                // Records where this segment's points begin, so smoothing can be
                                // limited to the points added in this segment.
                                int lastIndex = response.DataPoints.Count;
                                // Used only for non-random data. It resets to 1 for every segment,
                                // so each segment starts at meanvalue plus deviation.
                                double multiplicator = 1;
                                // Steps from start to stop and clamps the last step onto stop, so
                                // the stop frequency is always included. For start 0, stop 10 and
                                // step 4, the points are 0, 4, 8 and 10.
                                while (freq <= stopFreq)
                                {
                                    // Skips a point whose frequency equals the previous segment's
                                    // stop. A segment list such as 0 to 10 then 10 to 20 therefore
                                    // yields a single point at 10.
                                    if (freq != lastStopFreq)
                                    { //if calculated amplitude is not duplicated due to start frequency equal to last med frequency
                                        double amplitude = 0;
                                        double frequency = freq;

                                        // The random path uses the same sign-then-scale draw as
                                        // the single-frequency branch, giving values between
                                        // meanvalue minus deviation and meanvalue plus deviation.
                                        if (randomData)
                                        {
                                            double difference = deviation;
                                            double rnd = r.NextDouble();
                                            if (rnd < 0.5)
                                            {
                                                difference = -1 * difference;
                                            }
                                            rnd = r.NextDouble();
                                            amplitude = Math.Round(meanvalue + difference * rnd, 3);
                                        }
                                        else
                                        {
                                            // Deterministic data alternates between the two band
                                            // edges. For mean 10 and deviation 2, the points are
                                            // 12, 8, 12, and so on.
                                            amplitude = Math.Round(meanvalue + (multiplicator * deviation), 3);
                                            // The sign flips only when a point is actually added,
                                            // so a skipped duplicate does not disturb the
                                            // alternation.
                                            multiplicator *= -1;
                                        }
                                        response.AddDataPoint(frequency, amplitude);
                                    }
                                    // Leaves the loop right after the stop point has been handled;
                                    // without this, clamping would keep freq at stop forever.
                                    if (freq >= stopFreq) break;
                                    freq += step;
                                    // Clamps an overshooting step back onto stop, so a final
                                    // partial step still lands exactly on the stop frequency.
                                    if (freq > stopFreq) freq = stopFreq;
                                }
                                // Remembered so the next segment can drop its start point if it
                                // repeats this stop.
                                lastStopFreq = stopFreq;
                                // Smoothing runs per segment, over the index range from lastIndex
                                // to the current point count, along with that segment's start,
                                // stop, step and the smoothing factor.
                                if (smoothing)
                                {
                                    smoothData(response.DataPoints, lastIndex, response.DataPoints.Count, startFreq, stopFreq, step, smoothingFactor);
                                }
                            }
                            Thread.Sleep(2000); //we must sleep, because demo driver  has no delay and API does not have time to catch event SeriesFinished before dataCollected event arrives
                            // All segments go out together in one send, after every segment has
                            // been generated and the delay has passed.
                            MeasurementDataSendAsync(new DriverEventArgs(response.WrappedElement));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only logs; nothing is stopped, since generation runs to completion inside
        /// StartMeasurement.
        /// </summary>
        public override void Interrupt()
        {
            Console.WriteLine("*** RECEIVER: interrupted ***");
        }

        /// <summary>
        /// Only logs; no fields or static lists are reset, so they keep their last values.
        /// </summary>
        public override void Deinit()
        {
            Console.WriteLine("*** RECEIVER: deinitialized ***");
        }
    }
}
