/*
 * Holds the shared string constants for measurement settings and one classifier for position IDs.
 * Most values are named as element, attribute or value names for settings, device info,
 * measurement types and measurement info. GetNSAPositionType matches a position ID against the six
 * short prefixes (Hl, Hu, Vl, Vu, Vm, Hm) through StartsWithPrefix. It returns the matched prefix,
 * or an empty string. The class keeps no state, so its members can be called in any order from any
 * thread.
 */
using System;
using System.Collections.Generic;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// Every member here is either a const string or a static method. A const value is copied into
    /// each assembly that uses it at compile time, so changing a value only takes effect in callers
    /// after they are recompiled.
    /// </summary>
    public static class Constants
    {
        #region Constance

        /// <summary>
        /// None of these values is checked at run time, so any text that is compared against them
        /// must match them exactly, including case.
        /// </summary>
        public const string ADDRESS_XMLELEMENT = "IEC";
        public const string COM_XMLELEMENT = "COM";
        public const string SLOT_XMLELEMENT = "Slot";
        public const string DEVICEID_XMLELEMENT = "DeviceID";
        public const string DEVICETYPE_XMLELEMENT = "Devicetype";
        public const string DEVICEADDRESS_XMLELEMENT = "Deviceaddress";
        /// <summary>
        /// AUTO, YES and NO are values rather than names, so they are compared with content and not
        /// with tags.
        /// </summary>
        public const string AUTO_XMLVALUE = "Auto";
        public const string YES_XMLVALUE = "Yes";
        public const string NO_XMLVALUE = "No";

        public const string AVERAGE_XMLELEMENT = "Average";
        public const string CHANNELS_XMLELEMENT = "Channel";
        public const string CHS_NOSUPPORT_XMLELEMENT = "DiscreteScanOnly";
        public const string COMMANDSEQUENCE_XMLELEMENT = "CommandSequence";
        public const string CONTINUOUS_XMLELEMENT = "Continuous";

        //General
        public const string CRITICAL_XMLATTRIBUTE = "critical";
        /// <summary>
        /// Attribute names here start with a lowercase letter, while element names start with a
        /// capital. For example, "critical" and "Critical" are different strings in a
        /// case-sensitive comparison.
        /// </summary>
        public const string USERDEFINED_XMLATTRIBUTE = "userDefined";
        public const string CUSTOMVAL_XMLATTRIBUTE = "customval";

        //Setting Data
        public const string DATA_XMLELEMENT = "Data";
        public const string DATAPOINT_XMLELEMENT = "DataPoint";
        public const string DELAY_XMLELEMENT = "Delay";
        public const string DETECTOR_XMLELEMENT = "Detector";
        public const string DEVIATION_XMLELEMENT = "Deviation";

        //Setting DeviceInfo
        public const string CALIBRATE_XMLELEMENT = "Calibrate";
        /// <summary>
        /// DEVICE_CALIBRATED and DEVICE_CALIBRATING have no XMLELEMENT suffix, and they differ from
        /// CALIBRATE_XMLELEMENT ("Calibrate") only in their endings.
        /// </summary>
        public const string DEVICE_CALIBRATED = "Calibrated";
        public const string DEVICE_CALIBRATING = "Calibrating";
        public const string DEVICE_DESCRIPTION_XMLELEMENT = "DeviceDescription";
        public const string DEVICE_INTERFACE_XMLELEMENT = "Interface";
        public const string DEVICE_MANUFACTURER_XMLELEMENT = "Manufacturer";
        public const string DEVICE_MAST = "Mast";
        public const string DEVICE_MODEL_XMLELEMENT = "Model";
        public const string DEVICE_SMOOTHING_XMLELEMENT = "Smoothing";
        /// <summary>
        /// The DEVICE_ kind names from NetworkAnalyzer to Turntable carry no suffix, unlike the
        /// element names mixed in among them.
        /// </summary>
        public const string DEVICE_NETWORKANALYZER = "NetworkAnalyzer";
        public const string DEVICE_SPECTRUMANALYZER = "SpectrumAnalyzer";
        public const string DEVICE_IMPEDANCEANALYZER = "ImpedanceAnalyzer";
        public const string DEVICE_POWER_METER = "PowerMeter";
        public const string DEVICE_POWERRANGE_XMLELEMENT = "PowerRange";
        public const string DEVICE_RECEIVER = "Receiver";
        public const string DEVICE_SENSORTYPE_XMLELEMENT = "Sensor";
        public const string DEVICE_POSITIONER = "Positioner";
        public const string DEVICE_TRANSMITTER = "Transmitter";
        public const string DEVICE_TURNTABLE = "Turntable";
        /// <summary>
        /// DEVICE_TYPE_XMLELEMENT and TYPE_XMLELEMENT both hold "Type". Likewise,
        /// DEVICE_MODEL_XMLELEMENT and MODEL_XMLELEMENT both hold "Model", so either constant
        /// matches the same text.
        /// </summary>
        public const string DEVICE_TYPE_XMLELEMENT = "Type";
        public const string DEVICE_XMLELEMENT = "Device";
        public const string DEVICEINFO_XMLELEMENT = "DeviceInfo";

        public const string DIGITS_XMLELEMENT = "Digits";
        public const string DISCRETE_XMLELEMENT = "Discrete";
        public const string DISTANCE = "Distance";
        public const string HEIGHT = "Height";
        /// <summary>
        /// POLARIZATION has the same value as POLARIZATION_XMLELEMENT further down.
        /// </summary>
        public const string POLARIZATION = "Polarization";
        public const string HORIZONTAL = "Horizontal";
        public const string VERTICAL = "Vertical";

        //combobox-contents
        public const string RECEIVE_ANTENNA_HEIGHT = "ReceiveAntennaHeight";
        public const string TRANSMITT_ANTENNA_HEIGHT = "TransmittAntennaHeight";
        /// <summary>
        /// DRIVER_NONE is "[None]" with brackets, which is not equal to NONE ("None"). Swapping one
        /// for the other changes the outcome of any comparison.
        /// </summary>
        public const string DRIVER_DUMMY = "Demo";
        public const string DRIVER_NONE = "[None]";
        public const string DRIVER_MANUAL = "Manual";
        public const string EDITABLE_XMLATTRIBUTE = "editable";
        public const string EXCEPTION_XMLELEMENT = "Exception";
        public const string EXCEPTIONSTACK_XMLELEMENT = "ExceptionStack";

        //measurement
        public const string FORCE_INITIALISATION = "ForceInit";


        public const string FREQUENCY_RANGE = "FrequencyRange";
        public const string FREQUENCYMODE_XMLELEMENT = "FrequencyMode";
        public const string FREQUENCYSTEP = "FrequencyStep";
        /// <summary>
        /// HEIGHTSCAN and HEIGHTSCAN_XMLELEMENT hold the same text, "HeightScan".
        /// </summary>
        public const string HEIGHTSCAN = "HeightScan";

        public const string HEIGHTSCAN_XMLELEMENT = "HeightScan";

        //-DO-
        public const string POSITIONID_XMLELEMENT = "PositionID";
        public const string HEIGHTSCANTYPE_XMLELEMENT = "HeightScanType";
        public const string HIDDEN_XMLATTRIBUTE = "hidden";
        /// <summary>
        /// The two-letter H and V forms are the prefixes that GetNSAPositionType tests, and the
        /// string it returns is one of them. The longer TXHeight... forms start with "T", so
        /// passing one of those to GetNSAPositionType gives an empty string.
        /// </summary>
        public const string HORIZONTAL_LOWER = "Hl";
        public const string HORIZONTAL_LOWER1 = "TXHeightHorizontalLower";
        public const string HORIZONTAL_MIDDLE = "Hm";
        public const string HORIZONTAL_UPPER = "Hu";
        public const string HORIZONTAL_UPPER1 = "TXHeightHorizontalUpper";
        public const string INPUT_XMLELEMENT = "Input";
        public const string INPUTCOUPLING_XMLELEMENT = "InputCoupling";
        public const string INPUTATTENUATOR_XMLELEMENT = "InputAttenuator";
        public const string COUPLING_XMLELEMENT = "Coupling";
        public const string LIMIT_LOWER = "LowerLimit";
        public const string LIMIT_UPPER = "UpperLimit";
        public const string LISTFREQUENCY_XMLELEMENT = "ListFrequency";
        public const string LISTVAL_XMLELEMENT = "List";
        public const string LOCKED_XMLATTRIBUTE = "locked";
        public const string LOWERHEIGHT_XMLELEMENT = "LowerHeight";
        public const string DEVICEisMOVING_XMLELEMENT = "Moving";
        public const string MAX_XMLELEMENT = "Max";
        public const string MEANVALUE_XMLELEMENT = "MeanValue";
        public const string RANDOMVALUES_XMLELEMENT = "RandomData";

        public const string MEASUREMENT_CERTIFIER = "Certifier";
        public const string MEASUREMENT_DATE = "Date";
        public const string MEASUREMENT_DESCRIPTION_XMLELEMENT = "MeasurementDescription";
        public const string MEASUREMENT_DISTANCE = "MeasurementDistance";
        public const string MEASUREMENT_FILENAME_XMLELEMENT = "File";
        public const string MEASUREMENT_INFO = "MeasurementInfo";
        public const string MEASUREMENT_INSTITUTE = "Institute";
        /// <summary>
        /// The values for the receive and transmit antenna include a hyphen and a trailing period,
        /// and these are part of the text to match.
        /// </summary>
        public const string MEASUREMENT_RANTENNA = "R-Ant.";
        public const string MEASUREMENT_REMARKS = "Remarks";
        public const string MEASUREMENT_METHOD = "Method";
        public const string MEASUREMENT_VERSION = "Version";
        public const string MEASUREMENT_MODULE = "Module";
        public const string MEASUREMENT_SITE = "Site";
        public const string MEASUREMENT_TANTENNA = "T-Ant.";
        public const string MEASUREMENT_TITLE = "Title";
        public const string MEASUREMENTCOMPLETED_XMLELEMENT = "MeasurementCompleted";
        public const string MEASUREMENTSTATUS_XMLELEMENT = "MeasurementStatus";
        public const string MIN_XMLELEMENT = "Min";
        public const string MOVEMENT_PRECISION_XMLELEMENT = "MovementPrecision";
        public const string MOVEMENT_XMLELEMENT = "Movement";

        //
        // MSMNT Types
        // 
        public const string MSMNT_CABLELOSS = "CableLoss";
        /// <summary>
        /// The MSMNT_ values name measurement types. Their identifiers mix upper-case and
        /// Pascal-case spellings, but each value is the exact string to compare against.
        /// </summary>
        public const string MSMNT_ExperimentalMeasurement = "ExperimentalMeasurement";

        public const string MSMNT_AntennaCalibrationANSIC635 = "AntennaCalibrationANSIC635";
        public const string MSMNT_AntennaCalibrationSSM    = "AntennaCalibrationSSM";
        public const string MSMNT_AntennaCalibrationFreespace = "AntennaCalibrationFreespace";
        public const string MSMNT_AntennaPairCalibration = "AntennaPairCalibration";
        public const string MSMNT_AntennaCalibrationSAM = "AntennaCalibrationSAM";

        public const string MSMNT_DUALANTENNAFACTOR = "DualAntennaFactor";
        public const string MSMNT_GSCFACTOR = "GeometrySpecificCorrectionFactor";
        public const string MSMNT_NSA = "NSA";
        public const string MSMNT_NSA_FAR = "NSA_FAR";
        public const string MSMNT_NSA_SAC = "NSA_SAC";
        public const string MSMNT_PROTECTIVEATTENUATOR = "ProtectiveAttenuator";
        public const string MSMNT_RECEIVEANTENNAFACTOR = "ReceiveAntennaFactor";
        public const string MSMNT_REFERENCEANTENNAFACTOR = "ReferenceAntennaFactor";
        public const string MSMNT_SITEREFERENCE_FREESPACEFACTOR = "SiteReferenceFreeSpaceFactor";
        public const string MSMNT_SITEREFERENCEFACTOR = "SiteReferenceFactor";
        public const string MSMNT_SiteVSWR = "SiteVSWR";
        public const string MSMNT_SystemCheck = "SystemCheck";
        public const string MSMNT_TRANSMITANTENNAFACTOR = "TransmitAntennaFactor";

        /// <summary>
        /// The APC_ values keep their underscore, unlike most of the other measurement-type values.
        /// </summary>
        public const string APC_Groundplane = "APC_Groundplane";
        public const string APC_Freespace = "APC_Freespace";

        public const string MSMNTID_XMLELEMENT = "MsmntID";
        public const string NONE = "None";
        public const string NOWAIT_XMLELEMENT = "NoWait";
        public const string PARAMETERFILE_XMLVALUE = "ParameterFile";
        public const string PARAMETERS_XMLELEMENT = "Parameters";

        public const string POINTS_XMLELEMENT = "Points";

        /// <summary>
        /// Finds which of the six short position prefixes begins posid, checking them in the order
        /// Hl, Hu, Vl, Vu, Vm, Hm. The first match is returned, and the default branch gives
        /// string.Empty. No prefix is a prefix of another, so the order does not change the result.
        /// For example, "Vm3" skips the first four tests and returns "Vm", while "hl1" returns
        /// empty because the comparison is case-sensitive. NoInlining keeps this method as its own
        /// call frame.
        /// </summary>
        [ System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining ) ]
        public static string GetNSAPositionType( string posid )
        {
            // Every branch assigns res before the single return below, so it is always definitely
            // assigned.
            string res;

            // The switch uses type patterns with discards, and a type pattern never matches null.
            // A null posid therefore falls to the default branch and returns string.Empty, without
            // reaching StartsWithPrefix.
            switch( posid )
            {
                // Each case guard calls StartsWithPrefix with a const string, so the prefix
                // argument is never null and never of another type.
                case string _ when StartsWithPrefix( posid, HORIZONTAL_LOWER ):
                    res = HORIZONTAL_LOWER;
                    break;
                case string _ when StartsWithPrefix( posid, HORIZONTAL_UPPER ):
                    res = HORIZONTAL_UPPER;
                    break;
                // VERTICAL_LOWER, VERTICAL_UPPER and VERTICAL_MIDDLE are declared lower in the
                // class. Const fields can be used before their declaration, so the order of
                // declaration does not matter here.
                case string _ when StartsWithPrefix( posid, VERTICAL_LOWER ):
                    res = VERTICAL_LOWER;
                    break;
                case string _ when StartsWithPrefix( posid, VERTICAL_UPPER ):
                    res = VERTICAL_UPPER;
                    break;
                case string _ when StartsWithPrefix( posid, VERTICAL_MIDDLE ):
                    res = VERTICAL_MIDDLE;
                    break;
                case string _ when StartsWithPrefix( posid, HORIZONTAL_MIDDLE ):
                    res = HORIZONTAL_MIDDLE;
                    break;
                // An empty posid, or one such as "TXHeightVerticalLower" or "dir" that begins with
                // none of the six prefixes, ends here.
                default:
                    res = string.Empty;
                    break;
            }

            // Callers can tell "no match" apart from a match by testing for an empty string, since
            // every prefix that can be returned is two characters long.
            return res;
        }

        /// <summary>
        /// PosID_Direct is the lowercase "dir", while Reference and Measurement are capitalised.
        /// None of the three begins with a prefix tested in GetNSAPositionType, so all three
        /// classify as empty.
        /// </summary>
        public const string PosID_Direct = "dir";
        public const string PosID_Reference = "Reference";
        public const string PosID_Measurement = "Measurement";

        //.. NSA
        public const string POWERLEVEL_XMLELEMENT = "PowerLevel";
        public const string PREAMPLIFIER_XMLELEMENT = "Preamplifier";
        public const string PREAMPLIFIERRANGE_XMLELEMENT = "PreamplifierRange";
        public const string RBW_XMLELEMENT = "Rbw";
        /// <summary>
        /// "RBW-Filter" has upper-case letters and a hyphen, while RBW_XMLELEMENT is "Rbw", so the
        /// two never match each other.
        /// </summary>
        public const string RBWFILTER_XMLELEMENT = "RBW-Filter";
        public const string RECEIVE_ANTENNA = "ReceiveAntenna";

        public const string REFERENCE_LEVEL_XMLELEMENT = "ReferenceLevel";
        public const string RESOLUTION_XMLELEMENT = "Resolution";
        public const string REFERENCEOSCILATOR_LEVEL_XMLELEMENT = "ReferenceOscilator";

        //..NSA_FAR
        public const string RF_XMLELEMENT = "RF";
        /// <summary>
        /// AVG_XMLELEMENT holds "Averaging", which differs from AVERAGE_XMLELEMENT ("Average").
        /// </summary>
        public const string AVG_XMLELEMENT = "Averaging";

        //-DO-
        public const string RXHEIGHT_LOWER = "RXHeightLower";
        public const string RXHEIGHT_UPPER = "RXHeightUpper";
        public const string SINGLEFREQUENCY_XMLELEMENT = "SingleFrequency";
        public const string SINGLEVAL_XMLELEMENT = "Single";
        public const string SPAN_XMLELEMENT = "Span";

        //S-Parameter
        public const string SPARAMETER_XMLELEMENT = "S-Parameter";
        public const string SPARAMETER_S11 = "S11";
        public const string SPARAMETER_S21 = "S21";
        public const string SPARAMETER_S12 = "S12";
        public const string SPARAMETER_S22 = "S22";

        public const string SPEED_XMLELEMENT = "Speed";
        /// <summary>
        /// STARTFREQ and STOPFREQ are just "Start" and "Stop", with no frequency word in the text.
        /// </summary>
        public const string STARTFREQ = "Start";
        public const string STOPFREQ = "Stop";
        public const string SUSPENDCOMMAND_XMLELEMENT = "SuspendCommand";
        public const string SWEEPTIME_XMLELEMENT = "SweepTime";
        public const string DWELLTIME_XMLELEMENT = "DwellTime";
        public const string THEO = "Theoretical";
        public const string TRACKINGGENERATOR_LEVEL_XMLELEMENT = "TrackingGeneratorLevel";

        //.. NSA_SAC
        public const string TRACKINGGENERATOR_XMLELEMENT = "TrackingGenerator";
        public const string TRACKINGGENERATOR_ATTENUATION_XMLELEMENT = "TGAttenuation";

        //..SiteReferenceFactor
        public const string FREQUENCYCORRECTIONFACTOR = "FreqencyErrorCor";
        public const string TRANSMIT_ANTENNA = "TransmitAntenna";

        //XML Attribute & Elements
        public const string TYPE_XMLATTRIBUTE = "type";

        /// <summary>
        /// UNIT_CM and UNIT_MHZ are unit values, while UNIT_XMLATTRIBUTE ("unit") and
        /// UNIT_XMLELEMENT ("Unit") differ only in case.
        /// </summary>
        public const string UNIT_CM = "cm";
        public const string UNIT_MHZ = "MHz";
        public const string UNIT_XMLATTRIBUTE = "unit";

        public const string MULTILINE_XMLATTRIBUTE = "multiline";

        //-DO-
        public const string UNIT_XMLELEMENT = "Unit";
        public const string UNITCHANGEABLE_XMLATTRIBUTE = "unitchangeable";
        public const string UPPERHEIGHT_XMLELEMENT = "UpperHeight";
        public const string USERMESSAGE_XMLELEMENT = "MessageForUser";
        public const string VAL_XMLELEMENT = "Val";
        public const string VALUE_XMLELEMENT = "Value";
        public const string VALUES_XMLELEMENT = "Values";

        public const string VBW_XMLELEMENT = "Vbw";
        /// <summary>
        /// Along with Vu and Vm, these complete the six prefixes tested in GetNSAPositionType.
        /// VERTICAL_LOWER1 and VERTICAL_UPPER1 hold full names that GetNSAPositionType does not
        /// recognise.
        /// </summary>
        public const string VERTICAL_LOWER = "Vl";
        public const string VERTICAL_LOWER1 = "TXHeightVerticalLower";
        public const string VERTICAL_MIDDLE = "Vm";
        public const string VERTICAL_UPPER = "Vu";
        public const string VERTICAL_UPPER1 = "TXHeightVerticalUpper";
        public const string X_XMLELEMENT = "X";
        public const string Y_XMLELEMENT = "Y";

        //
        //measurement info
        //
        public const string TYPE_XMLELEMENT = "Type";
        public const string MODEL_XMLELEMENT = "Model";

        public const string IMPEDANCE_XMLELEMENT = "Impedance";
        public const string POLARIZATION_XMLELEMENT = "Polarization";
        public const string SN_XMLELEMENT = "SN";
        public const string PROCEDURE_XMLELEMENT = "Procedure";
        public const string TESTSITE_XMLELEMENT = "TestSite";


        /// <summary>
        /// "Z-Parameter" and "Z-Method" have hyphens, in the same form as "S-Parameter".
        /// </summary>
        public const string ZPARAMETER_XMLELEMENT = "Z-Parameter";
        public const string ZMETHOD_XMLELEMENT = "Z-Method";

        #endregion

        #region Methods

        /// <summary>
        /// Casts both arguments to string before calling string.StartsWith. A non-string argument
        /// throws InvalidCastException, and a null value throws NullReferenceException. The
        /// single-argument StartsWith overload compares using the current culture and is
        /// case-sensitive. Because the method is internal, only code in the same assembly can call
        /// it.
        /// </summary>
        [ System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining ) ]
        internal static bool StartsWithPrefix( object value, object prefix ) => ( ( string ) value ).StartsWith( ( string ) prefix );

        #endregion

    }
}
