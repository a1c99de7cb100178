/*
 * Holds fixed report cell positions as shared static fields. Each position is a CellCoordinates
 * built from a number and a column letter, and a few bare column letters follow at the end.
 * Nothing here computes anything: each field is assigned once when the class is first used and is
 * never reassigned afterwards.
 */
using System;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Specific.AntennaCalibration;

namespace Daltalix.Measurement.Specific.AntennaCalibration.report
{
    public static class FieldPositions
    {
        /// <summary>
        /// The number-2 entries use the letters A through F. GainNo takes F while VSWRNo, BalunNo
        /// and EvalNo fill C to E, so the order of the fields does not follow the letter order.
        /// </summary>
        public static readonly CellCoordinates Method = new CellCoordinates(2, "A");
        public static readonly CellCoordinates AFNo = new CellCoordinates(2, "B");
        public static readonly CellCoordinates GainNo = new CellCoordinates(2, "F");
        public static readonly CellCoordinates VSWRNo = new CellCoordinates(2, "C");
        public static readonly CellCoordinates BalunNo = new CellCoordinates(2, "D");
        public static readonly CellCoordinates EvalNo = new CellCoordinates(2, "E");

        /// <summary>
        /// Number 5 holds the general report fields, spread over letters A to P with gaps.
        /// AntennaType, AntennaModel, AntennaSerialNumber and CustomerAddress further down also use
        /// number 5.
        /// </summary>
        public static readonly CellCoordinates Site = new CellCoordinates(5, "A");
        public static readonly CellCoordinates OrderNo = new CellCoordinates(5, "B");
        public static readonly CellCoordinates Report = new CellCoordinates(5, "C");
        public static readonly CellCoordinates DateCalibration = new CellCoordinates(5, "N");
        public static readonly CellCoordinates DateReport = new CellCoordinates(5, "O");
        public static readonly CellCoordinates Engineer = new CellCoordinates(5, "P");
        /// <summary>
        /// Each method's engineer uses letter M at numbers 11, 12 and 13. These are the same
        /// numbers as the AF, VSWR and Balun groups below.
        /// </summary>
        public static readonly CellCoordinates EngineerAF = new CellCoordinates(11, "M");
        public static readonly CellCoordinates EngineerVSWR = new CellCoordinates(12, "M");
        public static readonly CellCoordinates EngineerBalun = new CellCoordinates(13, "M");
        public static readonly CellCoordinates AntennaImpedance = new CellCoordinates(5, "E");

        /// <summary>
        /// The climate values share letter N at numbers 10 to 13, with the site pair first and then
        /// the control pair.
        /// </summary>
        public static readonly CellCoordinates SiteTemperature = new CellCoordinates(10, "N");
        public static readonly CellCoordinates SiteHumidity = new CellCoordinates(11, "N");
        public static readonly CellCoordinates ControlTemperature = new CellCoordinates(12, "N");
        public static readonly CellCoordinates ControlHumidity = new CellCoordinates(13, "N");

        public static readonly CellCoordinates AntennaType = new CellCoordinates(5, "D");
        public static readonly CellCoordinates AntennaModel = new CellCoordinates(5, "I");
        public static readonly CellCoordinates AntennaSerialNumber = new CellCoordinates(5, "K");

        /// <summary>
        /// The AF, VSWR and Balun groups each use B, C and D for distance, polarization and height.
        /// Each group has its own number: 11 for AF, 12 for VSWR and 13 for Balun.
        /// </summary>
        public static readonly CellCoordinates AFDistance = new CellCoordinates(11, "B");
        public static readonly CellCoordinates AFPolarization = new CellCoordinates(11, "C");
        public static readonly CellCoordinates AFHeight = new CellCoordinates(11, "D");

        public static readonly CellCoordinates VSWRDistance = new CellCoordinates(12, "B");
        public static readonly CellCoordinates VSWRPolarization = new CellCoordinates(12, "C");
        public static readonly CellCoordinates VSWRHeight = new CellCoordinates(12, "D");

        public static readonly CellCoordinates BalunDistance = new CellCoordinates(13, "B");
        public static readonly CellCoordinates BalunPolarization = new CellCoordinates(13, "C");
        public static readonly CellCoordinates BalunHeight = new CellCoordinates(13, "D");

        public static readonly CellCoordinates Transmiter = new CellCoordinates(11, "I");
        public static readonly CellCoordinates Receiver = new CellCoordinates(11, "I");
        public static readonly CellCoordinates Mast = new CellCoordinates(12, "I");
        public static readonly CellCoordinates AuxiliaryAntenna1 = new CellCoordinates(13, "I");
        public static readonly CellCoordinates AuxiliaryAntenna1SN = new CellCoordinates(13, "J");
        public static readonly CellCoordinates AuxiliaryAntenna2 = new CellCoordinates(14, "I");
        public static readonly CellCoordinates AuxiliaryAntenna2SN = new CellCoordinates(14, "J");
        public static readonly CellCoordinates AuxiliaryAntennaBalun = new CellCoordinates(15, "I");
        public static readonly CellCoordinates TransmitCable = new CellCoordinates(15, "I");
        public static readonly CellCoordinates ReceiveCable = new CellCoordinates(16, "I");
        public static readonly CellCoordinates TransmitAttenuator = new CellCoordinates(17, "I");
        public static readonly CellCoordinates ReceiveAttenuator = new CellCoordinates(18, "I");
        public static readonly CellCoordinates DaltalixSW = new CellCoordinates(19, "I");

        public static readonly CellCoordinates CustomerAddress = new CellCoordinates(5, "M");

        /// <summary>
        /// Unlike the fields above, these hold only a letter and no number. DistanceCol,
        /// PolarizationCol and HeightCol match the B, C and D used by the per-method groups, and
        /// MeasurementCol matches the A used by Method and Site.
        /// </summary>
        public static readonly String MeasurementCol = "A";
        public static readonly String DistanceCol = "B";
        public static readonly String PolarizationCol = "C";
        public static readonly String HeightCol = "D";
        public static readonly String FigureCol = "E";
    }
}
