/*
 * Resolves one transmit antenna position from an XML settings group into a height in basic units,
 * a polarisation code and a short position type. The constructor does all the work once: it
 * upper-cases the position name, matches its prefix against VL, VU, HL and HU, and reads the
 * parameter of that name. The properties then only expose the stored results.
 */
using System;
using System.Xml;
using Daltalix.Common;

namespace Daltalix.Measurement.Settings
{
    public class TransmittAntennaPositionWrapper
    {        
        private double height;        
        private string positionType;
        /// <summary>
        /// Defaults to 1, which is also what a name with no matching prefix leaves; the constructor
        /// sets 2 for the V prefixes and 1 for the H prefixes.
        /// </summary>
        private byte polarisation = 1;

        public TransmittAntennaPositionWrapper(XmlElement transmitAntenna, string position_name)
        {
            UnitConversion unitConversion;
            SettingsGroupWrapper wrapper;
            if (transmitAntenna == null || position_name == null)
            {
                string errMsg = "Transmitt antenna data are not set in the constructor";
                Exception exc = new Exception(errMsg);
                Log.Error(errMsg, exc);
                throw exc;
            }
            unitConversion = new UnitConversion();
            wrapper = new SettingsGroupWrapper(transmitAntenna);
            SettingsParameterWrapper settingsParameter;
            // Upper-casing makes the prefix test case-insensitive. For example, "vu_2" becomes
            // "VU_2", starts with "VU", reads the "Vu" parameter and sets polarisation 2.
            position_name = position_name.ToUpper();

            // Prefixes are tested in order and the first match wins, so only one parameter is ever
            // read.
            if (position_name.StartsWith("VL"))
            {
                polarisation = 2;
                settingsParameter = (SettingsParameterWrapper) wrapper.GetParameter("Vl");
                height = unitConversion.ConvertToBasicUnit(settingsParameter.Value, settingsParameter.Unit);
                positionType = "Vl";
            }
            else if(position_name.StartsWith("VU"))
            {
                polarisation = 2;
                settingsParameter = (SettingsParameterWrapper) wrapper.GetParameter("Vu");
                height = unitConversion.ConvertToBasicUnit(settingsParameter.Value, settingsParameter.Unit);
                positionType = "Vu";
            }
            else if (position_name.StartsWith("HL"))
            {
                polarisation = 1;
                settingsParameter = (SettingsParameterWrapper) wrapper.GetParameter("Hl");
                height = unitConversion.ConvertToBasicUnit(settingsParameter.Value, settingsParameter.Unit);
                positionType = "Hl";
            }
            else if (position_name.StartsWith("HU"))
            {
                polarisation = 1;
                settingsParameter = (SettingsParameterWrapper) wrapper.GetParameter("Hu");
                height = unitConversion.ConvertToBasicUnit(settingsParameter.Value, settingsParameter.Unit);
                positionType = "Hu";
            }
        }

        /// <summary>
        /// If no prefix matched, Height stays 0 and PositionType stays null.
        /// </summary>
        public double Height
        {
            get { return height; }
        }

        public byte Polarisation
        {
            get { return polarisation; }
        }

        public string PositionType
        {
            get { return positionType; }
        }
    }
}
