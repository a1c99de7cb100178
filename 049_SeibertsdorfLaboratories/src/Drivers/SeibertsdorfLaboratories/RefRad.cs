/*
 * Acts as a driver for a transmitter that has no data interface: it never talks to hardware and
 * only shows localized info messages asking the operator to switch the device on or off and to
 * choose a spectrum setting. StartMeasurement reads the "Start" value of each command, sorts it
 * into one of three numeric bands, and shows that band's prompt the first time the band is
 * reached. The check flags, the on flag and the last frequency are instance state that persists
 * across calls. Deinit shows the off prompt only if StartMeasurement has set the on flag.
 */
using System;

using System.Collections.Generic;
using System.IO.Ports;

using System.Resources;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Transmitter.RefRad
{
    [Driver]
    public class RefRad : DeviceDriver
    {  
        /// <summary>
        /// Looked up by LocalizeString; set once in the constructor from the language resource
        /// loader.
        /// </summary>
        private ResourceManager resourceManager;

        /// <summary>
        /// Last value parsed from a command's "Start" parameter; it is kept only as state and is
        /// not read anywhere else in this class.
        /// </summary>
        private double frequency = 0;
        /// <summary>
        /// One flag per frequency band, set once that band's prompt has been shown. Nothing in this
        /// class clears them, so each band prompt appears at most once per driver instance, even
        /// after Deinit.
        /// </summary>
        bool check1 = false;
        bool check2 = false;
        bool check3 = false;
        /// <summary>
        /// Set only by StartMeasurement and cleared by Deinit; InitDevice shows the on prompt
        /// without setting it.
        /// </summary>
        bool refradIsOn = false;
        public RefRad()
        {
            version = "1.0";
            name = "SeibersdorfLaboratories_RefRad";
            resourceManager = Loader.getLanguageResource();
        }

        public override string GetDescription()
        {
            // Declares a CustomCommand parameter and a FrequencyMode choice of Single or List,
            // with Single as the default, and reports the interface as None.
            return @"<Devicedescription>
                                      <Parameters>                                        
                                        <CustomCommand>
                                          <Value></Value>
                                        </CustomCommand>
                                        <FrequencyMode>
                                          <Values>
                                            <Val>Single</Val>
                                            <Val>List</Val>
                                          </Values>
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Seibersdorf Laboratories</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Value>RefRad</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>1MHz</Min>
                                          <Max>1GHz</Max>
                                          <Value>1MHz - 1GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>Transmitter</Value>
                                        </Type>
                                    <Interface editable='false'>  
                                        <Value>None</Value>
                                    </Interface>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            Daltalix.Common.Messages.Info(LocalizeString("RefRadOn"));
        }

        public override void Interrupt()
        {
            
        }

        /// <summary>
        /// The off prompt is skipped if StartMeasurement never set the on flag, for example when
        /// every command carried an "RF" parameter.
        /// </summary>
        public override void Deinit()
        {
            if (refradIsOn)
            {
                Daltalix.Common.Messages.Info(LocalizeString("RefRadOff"));
                refradIsOn = false;
              
            }


        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            if (commands == null)
            {
                return;
            }          

            // Commands that carry an "RF" parameter never trigger the on prompt; any other command
            // triggers it once, until Deinit clears the flag.
            if (!refradIsOn && commands.GetParameter("RF") == null)
            {
                Daltalix.Common.Messages.Info(LocalizeString("RefRadOn"));
                refradIsOn = true;
            }


            // This branch always returns, so a command carrying both markers is handled only as
            // single-frequency.
            if (commands.GetParameter("SingleFrequency") != null)
            {

                if (commands.GetParameter("Start") != null)
                {
                    var startFrequency = Utils.ReadParameterValue(commands, "Start", 0, false);
                    // Double.Parse throws FormatException on text that is not a number, and the
                    // exception leaves this method.
                    frequency = Double.Parse(startFrequency);
                    // The bands are [10, 1000), [1000, 200000) and 200000 upward. For example,
                    // 1500 selects the "1MHz" prompt, and 5 matches no band and shows nothing.
                    if (frequency >= 10 && frequency < 1000 && !check1)
                    {
                      

                        Daltalix.Common.Messages.Info(String.Format(LocalizeString("RefRadSpectrum"), "1kHz"));
                        check1 = true;
                    }
                    if (frequency >= 1000 && frequency < 200000 && !check2)
                    {
                        
                        Daltalix.Common.Messages.Info(String.Format(LocalizeString("RefRadSpectrum"), "1MHz"));
                        check2 = true;
                    }
                    // For example, 250000 shows the "5MHz" prompt once; any later value of 200000
                    // or more shows nothing.
                    if (frequency >= 200000 && !check3)
                    {
                        
                        Daltalix.Common.Messages.Info(String.Format(LocalizeString("RefRadSpectrum"), "5MHz"));
                        check3 = true;
                        return;
                    }
                    return;
                }


              
                return;
            }

            // Uses the same bands and flags as the single branch, so a band already prompted in
            // either mode stays silent here.
            if (commands.GetParameter("ListFrequency") != null)
            {

                if (commands.GetParameter("Start") != null)
                {
                    var startFrequency = Utils.ReadParameterValue(commands, "Start", 0, false);
                    frequency = Double.Parse(startFrequency);
                    if (frequency >= 10 && frequency < 1000 && !check1)
                    {


                        Daltalix.Common.Messages.Info(String.Format(LocalizeString("RefRadSpectrum"), "1kHz"));
                        check1 = true;
                    }
                    if (frequency >= 1000 && frequency < 200000 && !check2)
                    {

                        Daltalix.Common.Messages.Info(String.Format(LocalizeString("RefRadSpectrum"), "1MHz"));
                        check2 = true;
                    }
                    if (frequency >= 200000 && !check3)
                    {

                        Daltalix.Common.Messages.Info(String.Format(LocalizeString("RefRadSpectrum"), "5MHz"));
                        check3 = true;
                        
                    }
                    
                }

            }
        }


        /// <summary>
        /// ResourceManager.GetString returns null for a missing key, so the key itself is shown
        /// instead of an empty message.
        /// </summary>
        private string LocalizeString(string str)
        {
            string resValue = resourceManager.GetString(str);
            if (resValue == null)
            {
                resValue = str;
            }
            return resValue;
        }
    }
}
