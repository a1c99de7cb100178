/*
 * A driver for a transmitter that has no communication interface, so it only tells the user,
 * through localized info messages, when the unit should be on or off. The refradIsOn flag links
 * the two steps: StartMeasurement sets it and shows the "on" message, and Deinit clears it and
 * shows the "off" message. GetDescription returns a fixed XML description, and InitDevice and
 * Interrupt do nothing.
 */
using System;

using Daltalix.Measurement.Settings;

using Daltalix.Common;

using Daltalix.Hardware.Common;
namespace Daltalix.Hardware.Drivers.Transmitter.RefRad3000
{
    [Driver]
    public class RefRad3000 : DeviceDriver
    {
        private System.Resources.ResourceManager resourceManager;
        /// <summary>
        /// Makes each message appear once per cycle: StartMeasurement sets it and Deinit clears it.
        /// </summary>
        private bool refradIsOn;
        public RefRad3000()
            : base()
        {
            version = "1.0";
            name = "SeibersdorfLaboratories_RefRad3000";
            // LocalizeString reads its message text from this resource manager.
            resourceManager = Daltalix.Common.Loader.getLanguageResource();
        }

        public override string GetDescription()
        {
            // The user can edit two parameters here: a free CustomCommand and FrequencyMode, which
            // must be Single or List and defaults to Single. The device info cannot be edited and
            // declares the Interface as None.
            string s = @"<Devicedescription>
                                      <Parameters>                                        
                                        <CustomCommand editable='true'>
                                          <Value></Value>
                                        </CustomCommand>
                                        <FrequencyMode editable='true'>
                                          <Values customval='false'>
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
                                          <Value>RefRad3000</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>1MHz</Min>
                                          <Max>3GHz</Max>
                                          <Value>1MHz - 3GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>Transmitter</Value>
                                        </Type>
                                    <Interface editable='false'>  
                                        <Value>None</Value>
                                    </Interface>
                                      </DeviceInfo>
                                    </Devicedescription>";
            return s;
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // No interface
        }

        public override void Interrupt()
        {
            // No interface
        }

        public override void Deinit()
        {

            // The "off" message shows only if an "on" message was shown earlier, so calling Deinit
            // twice, or without any measurement, shows nothing.
            if (refradIsOn)
            {
                Messages.Info(LocalizeString("RefRadOff"));
                refradIsOn = false;
            }
        }
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            if (commands == null)
                return;

            // The "on" message shows only while the flag is clear and the commands have no "RF"
            // parameter. Commands that include "RF" leave the flag unchanged.
            if (!refradIsOn && commands.GetParameter("RF") == null)
            {
                Messages.Info(LocalizeString("RefRadOn"));
                refradIsOn = true;
            }
            if (commands.GetParameter("SingleFrequency") != null)
            {
            }
            else if (commands.GetParameter("ListFrequency") != null)
            {
            }
        }
        private string LocalizeString(string str)
        {
            // If the key is missing, the key itself is shown: for example "RefRadOn" appears as
            // that literal text.
            string s = resourceManager.GetString(str);
            if (s == null)
                s = str;
            return s;
        }
    }
}
