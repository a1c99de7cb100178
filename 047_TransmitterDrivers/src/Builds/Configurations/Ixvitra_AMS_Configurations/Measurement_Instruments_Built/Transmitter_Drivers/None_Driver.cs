/*
 * Stands in as a transmitter driver with no hardware behind it: it reports a fixed device
 * description with no parameters and no interface, and its init, start, interrupt and deinit
 * overrides do nothing.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Drivers.Transmitter.None;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Common;
using System.ComponentModel;

namespace Daltalix.Hardware.Drivers.Transmitter.None
{
    [Driver]
    public class Driver : DeviceDriver
    {
        public Driver()
        {
            // The name "[None]" matches the Model value in the description below, so both show the
            // same label.
            version = "0.9";
            name = "[None]";
        }

        public override string GetDescription()
        {
            // The verbatim string is returned unchanged on every call; the empty Parameters
            // element leaves nothing to configure, and every DeviceInfo entry is marked
            // editable='false'.
            return @"<Devicedescription>
                               <Parameters>                                                                          
                               </Parameters>
                               <DeviceInfo>                                      
                                   <Manufacturer editable='false'>
                                       <Value>Contoso Metrology</Value>
                                   </Manufacturer>                                                                                                                                                                                                       
                                   <Model editable='false'>
                                       <Value>[None]</Value>
                                   </Model>
                                   <Type editable='false'>
                                       <Value>Transmitter</Value>
                                   </Type>
                                   <Description editable='false'>                                       
                                       <Value>Used with network analyzer</Value>
                                   </Description>
                                   <Interface editable='false'>  
                                       <Value>None</Value>
                                   </Interface>
                               </DeviceInfo>                                        
                          </Devicedescription>";
        }

        /// <summary>
        /// The parameters are ignored, since the Interface value is None and there is no connection
        /// to open.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
        }

        /// <summary>
        /// Returns at once without sending anything.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
        }

        /// <summary>
        /// The driver holds no running work or open resources, so there is nothing to interrupt
        /// here or release on Deinit.
        /// </summary>
        public override void Interrupt()
        {
        }

        public override void Deinit()
        {
        }
    }
}
