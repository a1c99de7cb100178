using System;
using System.Collections.Generic;
using System.Collections;

using System.Text.RegularExpressions;
using System.Drawing;

namespace Daltalix.Measurement.Specific.AntennaCalibration
{
    public static class Constants
    {
        public const string AF_MEASUREMENT = "AF";
        public const string AF1_ANTENNAS = "A1-A2";
        public const string AF2_ANTENNAS = "A1-A3";
        public const string AF3_ANTENNAS = "A2-A3";
        public const string PosID_Direct_SAM = "ARef";
        public const string AF1_ANTENNAS_SAM = "A1";

        public const string BALUN_MEASUREMENT = "BALUN";
        public const string BALUN_REFERENCE = "reference";
        public const string BALUN_ROTATED = "rotated";


        // Balun antennas
        public const string BALUN1_ANTENNAS = "A1-Ax";
        public const string BALUN2_ANTENNAS = "A2-Ax";
        public const string BALUN3_ANTENNAS = "A3-Ax";

        public const string BICONICAL = "Biconical";

        public const string EVAL_MEASUREMENT = "Eval";
        public const string EVAL_POSID_PREFIX = "MeasurementEval";

        public const string DIRECT = "Direct";
        public const string GAIN_RESULT = "Gain";
        public const string PosID_Gain_Sufix = "_gain";

        public const string POLARIZATION = "Polarization";
        public const string POLARIZATION_HORIZONTAL = "Horizontal";
        public const string POLARIZATION_VERTICAL = "Vertical";

        public const string VSWR_MEASUREMENT = "VSWR";
        public const string VSWR1_ANTENNAS = "A1";
        public const string VSWR2_ANTENNAS = "A2";
        public const string VSWR3_ANTENNAS = "A3";

        public static Color afColor;
        public static Color balunColor;
        public static Color vswrColor;

        public const string CIRCULAR_ANTENNA_TYPE = "Circular";

        /// <summary>
        /// Color is a struct and cannot be const, so the colors are set here. They are public
        /// mutable fields, and any caller can reassign them.
        /// </summary>
        static Constants()
        {
            afColor = Color.YellowGreen;
            vswrColor = Color.LightCyan;
            balunColor = Color.Bisque;
        }

        public static List<string> getPositionIDs()
        {
            // A new list is built on each call, so callers may modify it. The order is the direct
            // ID, three AF pairs ("AF A1-A2"), three VSWR antennas ("VSWR A1"), then a
            // reference/rotated pair for each balun antenna ("BALUN A1-Ax reference").
            List<string> posIDs = new List<string>()
            {
                "dir",
                String.Format("{0} {1}", AF_MEASUREMENT, AF1_ANTENNAS),
                String.Format("{0} {1}", AF_MEASUREMENT, AF2_ANTENNAS),
                String.Format("{0} {1}", AF_MEASUREMENT, AF3_ANTENNAS),
                String.Format("{0} {1}", VSWR_MEASUREMENT, VSWR1_ANTENNAS),
                String.Format("{0} {1}", VSWR_MEASUREMENT, VSWR2_ANTENNAS),
                String.Format("{0} {1}", VSWR_MEASUREMENT, VSWR3_ANTENNAS),

                String.Format("{0} {1} {2}", BALUN_MEASUREMENT, BALUN1_ANTENNAS, BALUN_REFERENCE),
                String.Format("{0} {1} {2}", BALUN_MEASUREMENT, BALUN1_ANTENNAS, BALUN_ROTATED),
                String.Format("{0} {1} {2}", BALUN_MEASUREMENT, BALUN2_ANTENNAS, BALUN_REFERENCE),
                String.Format("{0} {1} {2}", BALUN_MEASUREMENT, BALUN2_ANTENNAS, BALUN_ROTATED),
                String.Format("{0} {1} {2}", BALUN_MEASUREMENT, BALUN3_ANTENNAS, BALUN_REFERENCE),
                String.Format("{0} {1} {2}", BALUN_MEASUREMENT, BALUN3_ANTENNAS, BALUN_ROTATED),
            };

            return posIDs;
        }

        /// <summary>
        /// vraci pozicni id ve kterych se ulozi vysledky meren testovane-referencni/rotovana antena.
        /// </summary>
        /// <returns>List retezcu jednotlivych id.</returns>
        public static List<string> GetBalunResultIDs()
        {
            // "_r" is appended without a space, e.g. "BALUN A1-Ax_r". These still classify as
            // BALUN, and PreprocessID leaves them unchanged because the second space-separated
            // part is "A1-Ax_r".
            List<string> ids = new List<string>()
            {

                String.Format("{0} {1}{2}", BALUN_MEASUREMENT, BALUN1_ANTENNAS, "_r"),
                String.Format("{0} {1}{2}", BALUN_MEASUREMENT, BALUN2_ANTENNAS, "_r"),
                String.Format("{0} {1}{2}", BALUN_MEASUREMENT, BALUN3_ANTENNAS, "_r"),
            };

            return ids;
        }

        /// <summary>
        /// parsuje jeden ze retezcu ze zoznamu a roztiti jej na dve casti, dane parametrem 'addBalun'.
        /// </summary>
        /// <param name="positionID">id pozicni, ktery chceme parsovat.</param>
        /// <param name="addBalun">false = vrati jenom testovanou antenu, true = vrati testovanou-referencni.</param>
        /// <returns></returns>
        public static string GetBalunAntennas(string positionID, bool addBalun)
        {
            string[] parts = { };

            if (positionID != null)
            {
                if (positionID.StartsWith(BALUN_MEASUREMENT))
                {
                    // Expects a space after the prefix. "BALUN A1-Ax rotated" gives "BALUN A1-Ax"
                    // with addBalun, else "A1-Ax". An ID that is just "BALUN" has no second part,
                    // and indexing it throws.
                    parts = positionID.Split(' ');

                    if (addBalun)
                        return string.Concat(parts[0], " ", parts[1]);
                    else
                        return parts[1];
                }
            }

            return null;
        }

        public static IList PreprocessIDs(IList posIDs)
        {
            List<string> newIDs = new List<string>();

            // Every element is cast to string, so a non-string entry throws InvalidCastException.
            foreach (string id in posIDs)
                newIDs.Add(PreprocessID(id));

            return newIDs;
        }

        /// <summary>
        /// Upravi pozicni id, aby byl urceny pro bilun, to znamena vybere pouze prvni anteny. A vyradi zbytek.
        /// </summary>
        /// <param name="id">retezec, ktery chceme parsovat.</param>
        /// <returns>retezec s prvni anteno.</returns>
        public static string PreprocessID(string id)
        {
            // Balun IDs are cut to "type antenna", so the reference and rotated IDs of one antenna
            // both become "BALUN A1-Ax"; the output can hold duplicates. Null IDs come back as
            // null.
            if (GetMeasurementTypeFromPosID(id) == MEASUREMENT_TYPE.BALUN)
                return (string)GetBalunAntennas(id, true);
            else
                return id;
        }

        /// <summary>
        /// vraci typ merena, daneho parametrem position id, ktere je vytvoreno pri mereni.
        /// </summary>
        /// <param name="positionID">id pozicni.</param>
        /// <returns>typ merenia.</returns>
        public static MEASUREMENT_TYPE GetMeasurementTypeFromPosID(string positionID)
        {
            // The checks are case-sensitive prefix tests. "dir" counts as AF, and any ID starting
            // with "Measurement" counts as EVAL. Anything unmatched is NA.
            if (positionID == null)
                return MEASUREMENT_TYPE.NA;
            else if (positionID.StartsWith("dir"))
                return MEASUREMENT_TYPE.AF;
            else if (positionID.StartsWith(BALUN_MEASUREMENT))
                return MEASUREMENT_TYPE.BALUN;
            else if (positionID.StartsWith(AF_MEASUREMENT))
                return MEASUREMENT_TYPE.AF;
            else if (positionID.StartsWith(VSWR_MEASUREMENT))
                return MEASUREMENT_TYPE.VSWR;
            else if (positionID.StartsWith("Measurement"))
                return MEASUREMENT_TYPE.EVAL;
            else
                return MEASUREMENT_TYPE.NA;
        }

        /// <summary>
        /// Oddeli z pozicniho id eval retezec.
        /// </summary>
        /// <param name="positionID">position id, ktere ma eval v sobe.</param>
        /// <returns></returns>
        public static string GetEvaluationIDFromPosID(string positionID)
        {
            // The match ignores case and takes the first hit. The digit run is greedy, so
            // "MeasurementEval12x3" gives "MeasurementEval12".
            Regex regex = new Regex(@"MeasurementEval\d+", RegexOptions.IgnoreCase);
            if (positionID != null && regex.IsMatch(positionID))
            {
                return regex.Matches(positionID)[0].Value;
            }
            else
                return null;
        }

        /// <summary>
        /// Vytvori string pro pozicni idif pro eval.
        /// </summary>
        /// <param name="evalNumber">cislo eval, napr.: Eval1</param>
        /// <param name="evalPosNumber">cislo pozice v eval, pokud hodnota je 0, misto cisla se zapise "dir". </param>
        /// <returns></returns>
        public static string CreateEvalPositionID(int evalNumber, int evalPosNumber)
        {
            // The "x" separator stops the eval digits from running into the position. Eval 3 at
            // position 0 gives "MeasurementEval3xdir", and at position 2 gives
            // "MeasurementEval3x2". Negative numbers are written as they are.
            if (evalPosNumber == 0)
                return string.Format("{0}{1}x{2}", Constants.EVAL_POSID_PREFIX, evalNumber, "dir");
            else
                return string.Format("{0}{1}x{2}", Constants.EVAL_POSID_PREFIX, evalNumber, evalPosNumber);
        }

        /// <summary>
        /// Vytvori string pro pozicni idif pro eval.
        /// </summary>
        /// <param name="evalID">eval id, napr.: MeasurementEval1</param>
        /// <param name="evalPosNumber">cislo pozice v eval, pokud hodnota je 0, misto cisla se zapise "dir". </param>
        /// <returns></returns>
        public static string CreateEvalPositionID(string evalID, int evalPosNumber)
        {
            // Same layout as the numeric overload, but evalID is used verbatim, with no prefix
            // check.
            if (evalPosNumber == 0)
                return string.Format("{0}x{1}", evalID, "dir");
            else
                return string.Format("{0}x{1}", evalID, evalPosNumber);
        }
    }
}
