/*
 * A manual positioner driver for site VSWR that moves nothing itself: when a measurement starts,
 * it reads the position ID from the commands, stores its numeric form as the last position and
 * shows the operator a localized prompt naming where to place the antenna. The three-character ID
 * is turned into position, polarisation and distance text using the language resources loaded in
 * the constructor. Initialization, interrupt and deinit do nothing, and the device description
 * declares no parameters and no interface.
 */
using System;
using System.Resources;
using System.Text;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Positioner.SVSWRPositionerManual
{
    [DriverAttribute]
    public class SVSWRPositionerManual : PositionerDriver
    {
        /// <summary>
        /// Loaded once in the constructor; every prompt and label lookup goes through it.
        /// </summary>
        private readonly ResourceManager resourceManager;
        /// <summary>
        /// Written only in StartMeasurement, so it stays 0 until the first usable ID and keeps its
        /// old value across starts whose ID is "!N/A!".
        /// </summary>
        private int lastPosition;

        public SVSWRPositionerManual()
        {
            version = "1.0";
            name = "Manual Site VSWR";
            resourceManager = Loader.getLanguageResource();
        }

        public override string GetDescription()
        {
            // The empty Parameters element leaves the user nothing to configure, and Interface is
            // None because no connection is opened.
            return @"<Devicedescription>
                               <Parameters>                                                                                                                                    
                                </Parameters>
                                <DeviceInfo>                                      
                                    <Manufacturer editable='false'>
                                        <Value>Northwind Instruments</Value>
                                    </Manufacturer>
                                    <Model editable='false'>
                                        <Value>Manual Site VSWR</Value>
                                    </Model>                                                                                                                               
                                    <Type editable='false'>
                                        <Value>Positioner</Value>
                                    </Type>
                                    <Interface editable='false'>  
                                        <Value>None</Value>
                                    </Interface>
                                </DeviceInfo>                                        
                          </Devicedescription>";
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // A null command set ends the start with no prompt and lastPosition unchanged.
            if (commands == null)
                return;

            string positionId = Utils.ReadParameterValue(commands, "PositionID");

            // "!N/A!" marks a step with no position, so both the stored number and the prompt are
            // skipped.
            if (!positionId.Equals("!N/A!"))
            {
                this.lastPosition = PositionIdToNumber(positionId);
                // The prompt is the "msgPleaseSetAntennaTo" resource, a space, then the translated
                // ID.
                Messages.Info(resourceManager.GetString("msgPleaseSetAntennaTo") + " " + TranslatePositionID(positionId));
            }

        }

        /// <summary>
        /// Character 0 is the position letter, 1 the polarisation letter, 2 the distance digit;
        /// "CH1" gives the Center and Horizontal resources followed by "40 cm". A null ID or any
        /// length other than 3 returns an empty string.
        /// </summary>
        private string TranslatePositionID(string positionID)
        {
            StringBuilder strBuilder = new StringBuilder(string.Empty);

            if ((!(positionID == null)) && (positionID.Length == 3))
            {
                string positionChar = positionID[0].ToString();
                string distanceChar = positionID[2].ToString();
                // Polarisation comes from index 1 even though it is read after the distance
                // character.
                string polarChar = positionID[1].ToString();

                // Position
                if (positionChar == "C")
                    strBuilder.Append(resourceManager.GetString("Center"));
                else if (positionChar == "F")
                    strBuilder.Append(resourceManager.GetString("Front"));
                else if (positionChar == "L")
                    strBuilder.Append(resourceManager.GetString("Left"));
                else if (positionChar == "R")
                    strBuilder.Append(resourceManager.GetString("Right"));
                else if (positionChar == "T")
                    strBuilder.Append(resourceManager.GetString("Top"));

                // The separators are appended unconditionally, so an unknown letter leaves an
                // empty slot, e.g. "XV3" starts with a space.
                strBuilder.Append(" ");

                // Polarisation
                if (polarChar == "H")
                    strBuilder.Append(resourceManager.GetString("Horizontal"));
                else if (polarChar == "V")
                    strBuilder.Append(resourceManager.GetString("Vertical"));

                strBuilder.Append(" ");

                // Distance
                if (distanceChar == "1")
                    strBuilder.Append("40 cm");
                else if (distanceChar == "2")
                    strBuilder.Append("30 cm");
                else if (distanceChar == "3")
                    strBuilder.Append("18 cm");
                else if (distanceChar == "4")
                    strBuilder.Append("10 cm");
                else if (distanceChar == "5")
                    strBuilder.Append("2 cm");
                else if (distanceChar == "6")
                    strBuilder.Append("0 cm");
            }

            return strBuilder.ToString();
        }

        public override void Interrupt()
        {
        }

        public override void Deinit()
        {
        }

        protected override int getLastPosition()
        {
            // Reports the number stored by the latest start with a usable ID.
            return this.lastPosition;
        }
    }
}
