/*
 * Holds the string keys the NSA/SAC plugin compares against: the names of the supported
 * site-validation standards, XML element names and 21 antenna position IDs. The static constructor
 * fills NewPosToOldPos once, before the class is first used. It maps each of the 20 non-direct IDs
 * to a numeric index from 1 to 20. getPositionIDs hands out all 21 IDs, in a fixed order, as a new
 * list.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    public static class Constants
    {
        #region XML element identifiers
        /// <summary>
        /// pMeasurementSettings.UpdateUI compares the chosen standard with these exact strings to
        /// decide which factor files to show, so changing one changes which stored settings match.
        /// </summary>
        public const string ANSIC634_SCAN = "ANSI C63.4 (swept frequency)";
        public const string ANSIC635_SCAN = "ANSI C63.5 (GSCF)";
        public const string CISPR_SCAN = "CISPR 16-1-4 (clause 5.7.1)";
        public const string EN_SCAN = "EN 50147-2";
        public const string SITEREFERENCE_SCAN = "Site Reference Method";
        public const string ARC_SCAN = "ARC Dual Antenna Factor Method";

        /// <summary>
        /// These alternate spellings are still matched alongside the current ones for the four
        /// standards that have them; ARC and Site Reference have no such variant.
        /// </summary>
        public const string ANSIC634_SCAN_old = "ANSI C63.4-2003 (swept frequency)";
        public const string ANSIC635_SCAN_old = "ANSI C63.5-2005 (GSCF)";
        public const string CISPR_SCAN_old = "CISPR 16-1-4 ed.2-2007 (clause 5.7.1)";
        public const string EN_SCAN_old = "EN 50147-2, 1996";

        /// <summary>
        /// Name of the parameter in the ScanNorm group whose value holds the chosen standard
        /// string.
        /// </summary>
        public const string SCANNORM_XMLELEMENT = "Standard";

        public const string THEORY = "Theory";

        public const string THEORY_ACTUALHEIGHTS = "ActualHeights";
        public const string THEORY_STANDARD = "Standard";
        #endregion

        /// <summary>
        /// The direct position has no entry in NewPosToOldPos, so indexing that map with it throws
        /// KeyNotFoundException; it is used only in getPositionIDs.
        /// </summary>
        public const string PosID_Direct = "dir";

        /// <summary>
        /// Each ID is polarization (H or V), then l or u for lower or upper, then location: b back,
        /// c center, f front, l left, r right.
        /// </summary>
        public const string PosID_BackHorizontalLower = "Hlb";
        public const string PosID_CenterHorizontalLower = "Hlc";
        public const string PosID_FrontHorizontalLower = "Hlf";
        public const string PosID_LeftHorizontalLower = "Hll";
        public const string PosID_RightHorizontalLower = "Hlr";

        public const string PosID_BackHorizontalUpper = "Hub";
        public const string PosID_CenterHorizontalUpper = "Huc";
        public const string PosID_FrontHorizontalUpper = "Huf";
        public const string PosID_LeftHorizontalUpper = "Hul";
        public const string PosID_RightHorizontalUpper = "Hur";

        public const string PosID_BackVerticalLower = "Vlb";
        public const string PosID_CenterVerticalLower = "Vlc";
        public const string PosID_FrontVerticalLower = "Vlf";
        public const string PosID_LeftVerticalLower = "Vll";
        public const string PosID_RightVerticalLower = "Vlr";

        public const string PosID_BackVerticalUpper = "Vub";
        public const string PosID_CenterVerticalUpper = "Vuc";
        public const string PosID_FrontVerticalUpper = "Vuf";
        public const string PosID_LeftVerticalUpper = "Vul";
        public const string PosID_RightVerticalUpper = "Vur";
        /// <summary>
        /// Public and mutable; the static constructor fills it with 20 entries keyed by the
        /// position IDs above.
        /// </summary>
        public static Dictionary<string, int> NewPosToOldPos;
        [MethodImpl(MethodImplOptions.NoInlining)]
        static Constants()
        {
            // Within each group of five the indexes run front, right, back, left, center, and the
            // groups are horizontal-lower 1-5, horizontal-upper 6-10, vertical-lower 11-15,
            // vertical-upper 16-20. For example Hub is 5 + 3 = 8 and Vuc is 15 + 5 = 20. Add
            // throws on a repeated key, so each ID may appear only once.
            NewPosToOldPos = new Dictionary<string, int>();
            NewPosToOldPos.Add(PosID_BackHorizontalLower, 3);
            NewPosToOldPos.Add(PosID_CenterHorizontalLower, 5);
            NewPosToOldPos.Add(PosID_FrontHorizontalLower, 1);
            NewPosToOldPos.Add(PosID_LeftHorizontalLower, 4);
            NewPosToOldPos.Add(PosID_RightHorizontalLower, 2);
            NewPosToOldPos.Add(PosID_BackHorizontalUpper, 8);
            NewPosToOldPos.Add(PosID_CenterHorizontalUpper, 10);
            NewPosToOldPos.Add(PosID_FrontHorizontalUpper, 6);
            NewPosToOldPos.Add(PosID_LeftHorizontalUpper, 9);
            NewPosToOldPos.Add(PosID_RightHorizontalUpper, 7);
            NewPosToOldPos.Add(PosID_BackVerticalLower, 13);
            NewPosToOldPos.Add(PosID_CenterVerticalLower, 15);
            NewPosToOldPos.Add(PosID_FrontVerticalLower, 11);
            NewPosToOldPos.Add(PosID_LeftVerticalLower, 14);
            NewPosToOldPos.Add(PosID_RightVerticalLower, 12);
            NewPosToOldPos.Add(PosID_BackVerticalUpper, 18);
            NewPosToOldPos.Add(PosID_CenterVerticalUpper, 20);
            NewPosToOldPos.Add(PosID_FrontVerticalUpper, 16);
            NewPosToOldPos.Add(PosID_LeftVerticalUpper, 19);
            NewPosToOldPos.Add(PosID_RightVerticalUpper, 17);
        }

        /// <summary>
        /// Builds a fresh list on every call, so callers may edit it without affecting others. The
        /// order is dir first, then for each location (center, front, right, left, back) the four
        /// entries HL, HU, VL, VU. This is not the NewPosToOldPos numbering, where front comes
        /// first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> getPositionIDs()
        {
            List<string> ids = new List<string>();
            ids.Add(PosID_Direct);
            ids.Add(PosID_CenterHorizontalLower);
            ids.Add(PosID_CenterHorizontalUpper);
            ids.Add(PosID_CenterVerticalLower);
            ids.Add(PosID_CenterVerticalUpper);
            ids.Add(PosID_FrontHorizontalLower);
            ids.Add(PosID_FrontHorizontalUpper);
            ids.Add(PosID_FrontVerticalLower);
            ids.Add(PosID_FrontVerticalUpper);
            ids.Add(PosID_RightHorizontalLower);
            ids.Add(PosID_RightHorizontalUpper);
            ids.Add(PosID_RightVerticalLower);
            ids.Add(PosID_RightVerticalUpper);
            ids.Add(PosID_LeftHorizontalLower);
            ids.Add(PosID_LeftHorizontalUpper);
            ids.Add(PosID_LeftVerticalLower);
            ids.Add(PosID_LeftVerticalUpper);
            ids.Add(PosID_BackHorizontalLower);
            ids.Add(PosID_BackHorizontalUpper);
            ids.Add(PosID_BackVerticalLower);
            ids.Add(PosID_BackVerticalUpper);
            return ids;
        }
    }
}
