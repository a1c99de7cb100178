/*
 * Driver for a GPIB signal source that sets a single output frequency and a power level. The
 * constructor builds an XML device description that lists the user parameters (IEC address, power
 * level, delay and a fixed Single frequency mode) and the device info. PreInit1 uses the identity
 * info and the options reply to set the frequency range and model. InitDevice resets the device
 * and sets power units to dBm. StartMeasurement reads values from the parameter wrapper and sends
 * frequency, power and output-state commands as text.
 */
using System;
using System.Globalization;

using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Transmitter.HM8134
{
    /// <summary>
    /// Interrupt is overridden with an empty body, so this class sends no command to the device
    /// when a measurement is interrupted.
    /// </summary>
    [Driver]
    public class HM8134 : DeviceDriver
    {
        /// <summary>
        /// Конструктор класса драйвера.
        /// </summary>
        public HM8134()
        {
            // The version and name fields are inherited from DeviceDriver; this class only sets
            // their values here.
            version = "1.1";
            name = "HAMEG HM8134";
            // The IEC address may be 1 to 30, defaults to 28 and also accepts custom values. Power
            // level ranges from -127dBm to 13dBm and defaults to -30dBm. Delay ranges from 0 to
            // 100 s and defaults to 0.5s. Power level and delay both offer a ParameterFile choice.
            // The 1Hz to 1.2GHz range here matches what PreInit1 sets for the HM8134-3.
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
                                            <Value>Single</Value>
                                        </FrequencyMode>
                                        <PowerLevel unit='dBm' type ='System.Double'>
                                          <Min>-127dBm</Min>
                                          <Max>13dBm</Max>
                                          <Values customval='true'>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-30dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>-30dBm</Value>
                                        </PowerLevel>
                                        <Delay unit='s' type ='System.Double'>
                                          <Min>0</Min>
                                          <Max>100</Max>
                                          <Values customval ='true'>
                                            <Val>0s</Val>
                                            <Val>0.5s</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0.5s</Value>
                                        </Delay>
                                      </Parameters>
                                      <DeviceInfo>                                       
                                        <Manufacturer editable='false'>
                                          <Value>HAMEG</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>
                                                <Val>HM8134-3</Val>
                                            </Values>
                                            <Value>HM8134-3</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>1Hz</Min>
                                          <Max>1.2GHz</Max>
                                          <Value>1Hz - 1.2GHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>WM150127, HM8134-3</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Определение ID прибора и опций без перевода в локал
        /// </summary>
        /// <param name="descWrapper">Параметры устройства</param>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Sends *OPT? and hands the raw reply to the options parser; this method keeps no
            // result of that call.
            HardwareWorker.ParseOPTString(QueryCommand(@"*OPT?"));
            // The model comes from the identity reply that the caller passes in, not from a query
            // made here.
            string model = devIDNInfo.Model;
            switch (model)
            {
                // Only "HM8134-3" is matched; any other model string leaves the frequency range as
                // the description already holds it.
                case "HM8134-3":
                    Utils.SetFrequencyRange(descWrapper, "1Hz", "1.2GHz");    
                break;
            }
            // The Model parameter is overwritten with the reported model whether or not the switch
            // matched, so an unknown model is still recorded.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }


        /// <summary>
        /// Начальная инициализация прибора.
        /// </summary>
        /// <param name="parameters">Параметры инициализации, задаваемые пользователем.</param>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Заводские установки
            WriteSafe(@"*RST");

            // Очищает таблицу ошибок.
            QueryCommand(":SYST:ERR?");

            // Задает единицы мощности в dBm
            WriteSafe(@":POW:UNIT DBM");
        }

        /// <summary>
        /// Действия при прерывании.
        /// </summary>
        public override void Interrupt()
        {
        }

        /// <summary>
        /// Заступает измерение
        /// </summary>
        /// <param name="parameters">Параметры устройства</param>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // With null parameters nothing is sent at all, including the RF output command further
            // down.
            if (parameters == null)
                return;

             // Only the presence of the SingleFrequency parameter is checked; its value is never
             // read, and Start supplies the frequency.
             if (parameters.GetParameter("SingleFrequency") != null)
            {
                // The invariant culture keeps a '.' decimal separator in the command text whatever
                // the system locale is.
                var formatter = CultureInfo.InvariantCulture.NumberFormat;                
                // The Start value is scaled by 1e6 before it is sent. For example, "100" becomes
                // 100000000.
                var i = Daltalix.Measurement.Settings.Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start")) * 1e+6;
                // The "E" format gives six decimals and a three-digit exponent, so 100000000
                // becomes "1.000000E+008".
                var sFreq = string.Format(formatter, "{0:E}", i);
                // Using the example above, the command sent is ":FREQ 1.000000E+008".
                WriteSafe(@":FREQ " + sFreq);

                // The power level string is sent unparsed and unchecked, unit suffix included, so
                // a value of "-30dBm" becomes ":POW -30dBm".
                var pl = Utils.ReadParameterValue(parameters, "PowerLevel");
                WriteSafe(@":POW " + pl);
                // The output is switched on only after frequency and power have been written, so
                // the device applies the new values before the output turns on.
                WriteSafe(@":OUTP ON");
            }


            // RF is read whether or not the SingleFrequency branch ran. If its value equals
            // "!N/A!", nothing is sent; otherwise the value is appended verbatim to ":OUTP ". That
            // command can override the ON sent just above.
            var rf = Utils.ReadParameterValue(parameters, "RF");
            if (!rf.Equals("!N/A!"))
                WriteSafe(@":OUTP " + rf);
        }

    }
}
