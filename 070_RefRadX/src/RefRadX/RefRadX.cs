/*
 * Acts as a transmitter driver that opens no device connection: it returns a fixed XML device
 * description and, in place of switching a source, posts localized info messages under the keys
 * RefRadOn and RefRadOff. The refradIsOn flag links StartMeasurement and Deinit, so the on message
 * appears once until Deinit posts the off message and clears it. InitDevice and Interrupt do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text;

using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Common;

namespace Daltalix.Hardware.Drivers.Transmitter.RefRadX
{
    [Driver]
    public class RefRadX : DeviceDriver
    {
        /// <summary>
        /// Loaded once in the constructor and read only through LocalizeString.
        /// </summary>
        private ResourceManager resourceManager;
        /// <summary>
        /// Set by StartMeasurement with the on message and cleared by Deinit with the off message,
        /// so repeated measurements do not repeat the on message.
        /// </summary>
        private bool refradIsOn;

        public RefRadX()
        {

            version = "1.0";
            name = "SeibersdorfLaboratories_RefRadX";
            resourceManager = Loader.getLanguageResource();
        }

        public override string GetDescription()
        {
            // Exposes two editable parameters, a free custom command and a frequency mode limited
            // to Single or List with Single as default, plus read-only device info whose interface
            // value None fits a driver that talks to no port.
            string Devicescript = @"<Devicedescription>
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
                                          <Value>RefRadX</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>10kHz</Min>
                                          <Max>3GHz</Max>
                                          <Value>10kHz - 3GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>Transmitter</Value>
                                        </Type>
                                    <Interface editable='false'>  
                                        <Value>None</Value>
                                    </Interface>
                                      </DeviceInfo>
                                    </Devicedescription>";

            return Devicescript;
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
        }


        public override void Interrupt() 
        {
        }

        public override void Deinit()
        {
            // Without this guard Deinit would post the off message even when no on message was
            // ever posted.
            if (refradIsOn)
            {
                Daltalix.Common.Messages.Info(LocalizeString("RefRadOff"));
                refradIsOn = false;
            }
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // A null command set leaves the flag and messages untouched.
            if (commands == null)
                return;

            // The on message is posted only while the flag is false and the command set has no
            // "RF" parameter; a set carrying "RF" leaves the state as it is.
            if (!refradIsOn && (commands.GetParameter("RF")==null))
            {
                Daltalix.Common.Messages.Info(LocalizeString("RefRadOn"));
                refradIsOn = true;   
            }

            if (commands.GetParameter("SingleFrequency") == null)
            {
                commands.GetParameter("ListFrequency");
            }
        }
       
        /// <summary>
        /// Falls back to the key itself when the resources lack it, so a missing "RefRadOff" entry
        /// still shows the text "RefRadOff".
        /// </summary>
        private string LocalizeString(string str)
        {
            string retStr;
            retStr = resourceManager.GetString(str);
            if (retStr == null)
                retStr = str;
            return retStr;
        }

    }
}
