/*
 * Drives a network analyzer over text commands. The constructor publishes the XML parameter
 * description. PreInit1 presets the device and narrows the frequency range to the reported model.
 * InitDevice turns the chosen parameters into setup commands and programs one sweep segment per
 * Start/Stop/FrequencyStep entry. StartMeasurement must run after InitDevice with the same segment
 * lists: it triggers a sweep, decodes the binary trace block into floats, pairs each float with a
 * frequency rebuilt by the same segment arithmetic, and sends the points on as measurement data.
 */
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System;

namespace Daltalix.Hardware.Drivers.Receiver.AdvantestR3770
{
    [DriverAttribute]
    public class AdvantestR3770 : DeviceDriver
    {
        /// <summary>
        /// Only fills the base-class fields; no command goes to the device here.
        /// </summary>
        public AdvantestR3770()
            : base()
        {
            version = "1.2";
            name = "Advantest R3770 Series";
            // Each parameter element offers its choices under Values and its default under Value,
            // some with Min/Max bounds. PowerLevel, Rbw and SweepTime also offer ParameterFile as
            // a choice. DeviceInfo fields are marked editable='false', and the 300kHz to 20GHz
            // range here is only the starting value that PreInit1 may narrow.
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
                                        <FrequencyMode>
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
                                          <Min>-22dBm</Min>
                                          <Max>10dBm</Max>
                                          <Values customval='true'>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-5dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-15dBm</Val>
                                            <Val>-20dBm</Val>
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
                                            <Val>5kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>50Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>100Hz</Value>
                                        </Rbw>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>2ms</Min>
                                          <Max>86400s</Max>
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
                                          <Value>Advantest</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                            <Val>R3860A</Val>
                                            <Val>R3770</Val>
                                            <Val>R3768</Val>
                                          </Values>
                                          <Value>R3770</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>300kHz</Min>
                                          <Max>20GHz</Max>
                                          <Value>300kHz - 20GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>NetworkAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                           <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                           <Value>WM080328, R3770</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";          
        }


        //============================================================================
        //                            PreInit1
        //============================================================================
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Service requests are enabled and the device is then preset, so every later setting
            // starts from the preset state and not from what was left on the instrument.
            EnableSRQ();
            WriteSafe("SYST:PRES;");
            // A model that matches no case keeps the frequency range from the description
            // unchanged.
            switch (devIDNInfo.Model)
            {
                case "R3860A":
                    Utils.SetFrequencyRange(descWrapper, "300kHz", "8GHz");
                    break;
                case "R3770":
                    Utils.SetFrequencyRange(descWrapper, "300kHz", "20GHz");
                    break;
                case "R3768":
                    Utils.SetFrequencyRange(descWrapper, "300kHz", "8GHz");
                    break;
            }

            // Stores the model the device reported, replacing the description's default, so the
            // description matches the connected unit.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;            
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {            
            ASCIIEncoding ascii = new ASCIIEncoding();

            //s-parameter
            string svalue = Utils.ReadParameterValue(parameters, "S-Parameter");
            // Reflection parameters (S11, S22) are shown as SWR, and transmission parameters (S21,
            // S12) as log magnitude. Any other value sends nothing, leaving the trace as the
            // preset set it.
            switch (svalue)
            {
                case "S11":
                    WriteSafe("CALC1:TRAC1:PAR " + svalue);
                    WriteSafe("CALC1:TRAC1:FORM SWR;");
                    break;
                case "S21":
                    WriteSafe("CALC1:TRAC1:PAR " + svalue);
                    WriteSafe("CALC1:TRAC1:FORM MLOG;");
                    break;
                case "S22":
                    WriteSafe("CALC1:TRAC1:PAR " + svalue);
                    WriteSafe("CALC1:TRAC1:FORM SWR;");
                    break;
                case "S12":
                    WriteSafe("CALC1:TRAC1:PAR " + svalue);
                    WriteSafe("CALC1:TRAC1:FORM MLOG;");
                    break;
            }

            //reference level
            string rlvalue = Utils.ReadParameterValue(parameters, "ReferenceLevel");
            // Reference level and power level are sent as the strings ReadParameterValue returns;
            // no unit suffix is added here.
            WriteSafe("DISP1:Y1:SCAL:RLEV " + rlvalue);
            //power level
            string powerlvl = Utils.ReadParameterValue(parameters, "PowerLevel");
            Write("POW1 " + powerlvl);

            //RBW
            string rbwval = Utils.ReadParameterValue(parameters, "Rbw");

            // The Rbw string gets the MHZ suffix, matching unit='MHz' on Rbw in the description.
            WriteSafe("BAND1 " + rbwval + "MHZ");

            //sweep time
            string strSweepTime = Utils.ReadParameterValue(parameters, "SweepTime", 0, true, 1);

            // Auto maps to a sweep time of 0. Any other value is passed through as read.
            if (strSweepTime == "Auto")
            {
                WriteSafe("SWE1:TIME 0");
            }
            else
            {
                WriteSafe("SWE1:TIME " + strSweepTime);
            }


            #region MULTIRANGE
            // The three lists are indexed together, so Stop and FrequencyStep need at least as
            // many entries as Start, whose count sets the number of segments.
            List<double> multiRangeStart = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> multiRangeStop = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> multiRangeStep = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;

            // Continuous sweeping is switched off here, so the INIT in StartMeasurement starts a
            // sweep on demand.
            WriteSafe("INIT:CONT OFF");

            for (int i = 0; i < multiRangeStart.Count; i++)
            {
                double startToWrite = multiRangeStart[i];
                double stopToWrite = multiRangeStop[i];
                // The 0.0000001 added before the int cast keeps a quotient such as 9.9999999 from
                // truncating to 9 points when it should give 10.
                double stepToWrite = multiRangeStep[i];

                //make sure datapoints don't get appended
                if (i > 0)
                {
                    // The first point of each later segment would repeat the previous segment's
                    // stop frequency, so it is moved one step further. Example: segment 0 is 100
                    // to 200 with step 10, giving 11 points. Segment 1 is 200 to 300 with step 10,
                    // is written as 210 to 300, and gives 10 points.
                    startToWrite += stepToWrite;
                }

                //get number of datapoints
                int numPoints = (int)((stopToWrite - startToWrite) / stepToWrite + 1 + 0.0000001);

                //write start and stop frequency
                Write("PSW1:FREQ" + (i + 1) + " " + Utility.DoubleToString(startToWrite) + "MHZ" + ", " + Utility.DoubleToString(stopToWrite) + "MHZ");

                //write number of datapoints
                Write("PSW1:POIN" + (i + 1) + " " + numPoints + "");
            }

            //set segmented sweep mode           
            Write("PSW1:MODE FREQ");

            // The device's actual sweep time is read back because Auto leaves the choice to the
            // device.
            string strSweeptime = QueryCommand("SWE1:TIME?");
            sweeptimefromnwa = (float)Utility.StringToDouble(strSweeptime);

            #endregion

        }

        /// <summary>
        /// Holds the sweep time read back at the end of InitDevice; it is 10 until InitDevice has
        /// run.
        /// </summary>
        private float sweeptimefromnwa = 10f;

        public override void Interrupt()
        {
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            ASCIIEncoding ascii = new ASCIIEncoding();
            // A null description returns without any device traffic and without sending data.
            if (commands == null) return;

            ReadSTB();

            List<double> multiRangeStart = commands.GetParameter("Start").ValuesInBasicUnit;
            List<double> multiRangeStop = commands.GetParameter("Stop").ValuesInBasicUnit;
            List<double> multiRangeStep = commands.GetParameter("FrequencyStep").ValuesInBasicUnit;

            // Counts the points the same way InitDevice does: each segment contributes
            // (stop-start)/step, and the single +1 after the loop is the first segment's start
            // point. With the example segments 100-200 and 200-300 at step 10, this gives 10 + 10
            // + 1 = 21.
            int numPointsDev = 0;
            for (int i = 0; i < multiRangeStart.Count; i++)
            {
                numPointsDev += (int)((multiRangeStop[i] - multiRangeStart[i]) / multiRangeStep[i] + 0.0000001);
            }
            numPointsDev += 1;

            // Asks for 32-bit real values with swapped byte order, so the four bytes of each value
            // can go to BitConverter.ToSingle without being reordered.
            Write("FORM:DATA REAL,32");
            Write("FORM:BORD SWAP");

            string strSweepTime = QueryCommand("SWE1:TIME?").Trim();
            double sweepTime = Utility.StringToDouble(strSweepTime);
            // The SRQ timeout is set to 30 plus the integer part of the queried sweep time (2.5
            // gives 32), so a long sweep does not time out. It is set back to 10 once the trace
            // has been read.
            SetSRQTimeout(30 + (int)Utility.StringToDouble(strSweepTime));

            // The sweep is started before the trace is requested. The whole block is read in a
            // single Read call with argument 100000, and the parsing below assumes the complete
            // block is in that buffer.
            WriteSafe("INIT");
            Write("TRAC? 0");
            byte[] bytCommand = Read(100000);

            SetSRQTimeout(10);

            Write("DISP1:Y1:SCAL:AUTO ONCE"); //Y-Achsenskalierung automatisch anpassen

            // The reply is a definite-length block: byte 0 is '#', byte 1 is the count n of length
            // digits, and the n digits that follow give the byte count. Example: a reply starting
            // "#3084" has n=3 and 84 data bytes starting at index 5.
            char tracecounter = Convert.ToChar(bytCommand[1]);
            int tracecount = int.Parse(tracecounter.ToString().ToString());

            byte[] bytetracecount = new byte[tracecount];
            for (int i = 0; i < tracecount; i++)
            {
                bytetracecount[i] = bytCommand[2 + i];
            }
            int test = int.Parse(ascii.GetString(bytetracecount), CultureInfo.InvariantCulture);

            // The count of values decoded comes from numPointsDev, not from the block's length
            // field. Each value i is taken from offset 2 + n + 4*i.
            Single[] valueArray = new Single[numPointsDev];

            for (int i = 0; i < numPointsDev; ++i)
            {
                byte[] chunk = new Byte[4];
                chunk[0] = bytCommand[tracecount + 2 + i * 4];
                chunk[1] = bytCommand[tracecount + 2 + i * 4 + 1];
                chunk[2] = bytCommand[tracecount + 2 + i * 4 + 2];
                chunk[3] = bytCommand[tracecount + 2 + i * 4 + 3];
                valueArray[i] = System.BitConverter.ToSingle(chunk, 0);
            }
            int valueIndex = 0;

            DeviceDescriptionWrapper tmpCmd = commands;

            // This repeats InitDevice's segment arithmetic so each decoded value gets the
            // frequency it was measured at. valueIndex runs straight through valueArray across all
            // segments.
            for (int segment = 0; segment < multiRangeStart.Count; segment++)
            {
                double xStart = multiRangeStart[segment];
                double xStop = multiRangeStop[segment];
                double pointsize = multiRangeStep[segment];

                double xValueTemp = xStart;

                if (segment > 0)
                {
                    xValueTemp += pointsize;
                }

                // Only the first segment gets the +1 for its start point, because each later
                // segment starts one step past the previous stop. These counts add up to
                // numPointsDev.
                int segPoints = (int)((xStop - xStart) / pointsize + 0.0000001) + (segment > 0 ? 0 : 1);
                for (int p = 0; p < segPoints; p++)
                {
                    double xValue = xValueTemp + p * pointsize;
                    // The points are added to the passed-in description itself, since tmpCmd
                    // refers to the same object as commands.
                    tmpCmd.AddDataPoint(xValue, valueArray[valueIndex]);
                    valueIndex++;
                }
            }

            // The filled description, with all of its data points, is passed on asynchronously as
            // the measurement result.
            MeasurementDataSendAsync(new DriverEventArgs(tmpCmd.WrappedElement));
        }
    }
}
