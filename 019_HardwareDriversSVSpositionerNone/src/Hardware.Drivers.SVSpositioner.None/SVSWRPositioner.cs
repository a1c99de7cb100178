/*
 * Acts as a positioner driver that moves no hardware: init, interrupt and deinit do nothing.
 * Starting a measurement only records the requested position ID, converted to a number, so that
 * getLastPosition can report it back. The description XML offers no parameters and only read-only
 * device info.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Positioner.SVSWRPositionerNone
{
    [DriverAttribute]
    public class SVSWRPositionerNone : PositionerDriver
    {
        /// <summary>
        /// Holds the number from the most recent usable PositionID. As an int field it is 0 until
        /// StartMeasurement stores a value.
        /// </summary>
        int lastPosition;
        
        public SVSWRPositionerNone() : base()
        {
            version = "1.0";
            name = "[None]";
        }

        public override string GetDescription()
        {
            // The Parameters element is left empty, so this device exposes nothing to configure,
            // and every DeviceInfo entry is marked editable='false'.
            return "<Devicedescription>\r\n" +
                                @"                               <Parameters>                                                                                                                                    
                                </Parameters>
                                <DeviceInfo>                                      
                                    <Manufacturer editable='false'>
                                        <Value>" + "Sample Instruments Ltd" + @"</Value>
                                    </Manufacturer>
                                    <Model editable='false'>
                                        <Value>" + "[None]" + @"</Value>
                                    </Model>                                                                                                                               
                                    <Type editable='false'>
                                        <Value>" + "Positioner" + @"</Value>
                                    </Type>
                                    <Interface editable='false'>  
                                        <Value>" + "None" + @"</Value>
                                    </Interface>
                                </DeviceInfo>                                        
                          </Devicedescription>";
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
        }
        
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // With no commands there is nothing to read, and lastPosition keeps its previous
            // value.
            if(null == commands)
                return;
         
            string PositionID = Utils.ReadParameterValue(commands, "PositionID");
            // An ID equal to "!N/A!" leaves lastPosition unchanged, so the earlier position is
            // still the one reported.
            if (false == PositionID.Equals("!N/A!"))
            {
                lastPosition = PositionIdToNumber(PositionID);
            }
        }

        public override void Interrupt()
        {
        }

        public override void Deinit()
        {
        }

        /// <summary>
        /// Returns the stored number without querying any device, so it reflects only what
        /// StartMeasurement last recorded.
        /// </summary>
        protected override int getLastPosition()
        {
            return lastPosition;
        }
    }
}
