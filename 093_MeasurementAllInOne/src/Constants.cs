/*
 * Defines the fixed string position IDs for a measurement layout, the scan-standard names and a
 * few labels, all as constants, plus two derived lookups. The static constructor fills
 * NewPosToOldPos, which maps 30 of these IDs to numbers 1 to 30. getPositionIDs gives all 31 IDs
 * in display order. MeasurementLayoutImages walks that list to load one left and one right image
 * per ID, so every ID listed there needs matching embedded resources.
 */
using Daltalix.Measurement.Settings;
using System.Collections.Generic;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
	public static class Constants
	{
		/// <summary>
		/// Filled once by the static constructor. Lookups use the default case-sensitive string
		/// comparer, so a key must match the constant's exact casing. Dictionary.Add throws on a
		/// repeated key, so every constant added must be distinct.
		/// </summary>
		public static Dictionary<string, int> NewPosToOldPos;

		static Constants()
		{
			// Maps the string positionIDs to the old numeric positionIDs.

			NewPosToOldPos = new Dictionary<string, int>();
			// Numbers follow a fixed pattern. Each block of five runs Front, Right, Back, Left,
			// Center, as +1 to +5. The blocks go Horizontal Lower, Middle, Upper, then Vertical
			// Lower, Middle, Upper, with offsets 0, 5, 10, 15, 20, 25. For example,
			// VerticalMiddleLeft is 20 + 4 = 24.
			NewPosToOldPos.Add(PosID_HorizontalLowerFront, 1);
			NewPosToOldPos.Add(PosID_HorizontalLowerRight, 2);
			NewPosToOldPos.Add(PosID_HorizontalLowerBack, 3);
			NewPosToOldPos.Add(PosID_HorizontalLowerLeft, 4);
			NewPosToOldPos.Add(PosID_HorizontalLowerCenter, 5);

			NewPosToOldPos.Add(PosID_HorizontalMiddleFront, 6);
			NewPosToOldPos.Add(PosID_HorizontalMiddleRight, 7);
			NewPosToOldPos.Add(PosID_HorizontalMiddleBack, 8);
			NewPosToOldPos.Add(PosID_HorizontalMiddleLeft, 9);
			NewPosToOldPos.Add(PosID_HorizontalMiddleCenter, 10);
			
			NewPosToOldPos.Add(PosID_HorizontalUpperFront, 11);
			NewPosToOldPos.Add(PosID_HorizontalUpperRight, 12);
			NewPosToOldPos.Add(PosID_HorizontalUpperBack, 13);
			NewPosToOldPos.Add(PosID_HorizontalUpperLeft, 14);
			NewPosToOldPos.Add(PosID_HorizontalUpperCenter, 15);

			NewPosToOldPos.Add(PosID_VerticalLowerFront, 16);
			NewPosToOldPos.Add(PosID_VerticalLowerRight, 17);
			NewPosToOldPos.Add(PosID_VerticalLowerBack, 18);
			NewPosToOldPos.Add(PosID_VerticalLowerLeft, 19);
			NewPosToOldPos.Add(PosID_VerticalLowerCenter, 20);

			NewPosToOldPos.Add(PosID_VerticalMiddleFront, 21);
			NewPosToOldPos.Add(PosID_VerticalMiddleRight, 22);
			NewPosToOldPos.Add(PosID_VerticalMiddleBack, 23);
			NewPosToOldPos.Add(PosID_VerticalMiddleLeft, 24);
			NewPosToOldPos.Add(PosID_VerticalMiddleCenter, 25);
			
			NewPosToOldPos.Add(PosID_VerticalUpperFront, 26);
			NewPosToOldPos.Add(PosID_VerticalUpperRight, 27);
			NewPosToOldPos.Add(PosID_VerticalUpperBack, 28);
			NewPosToOldPos.Add(PosID_VerticalUpperLeft, 29);
			NewPosToOldPos.Add(PosID_VerticalUpperCenter, 30);
		}

		public const string BOTTOM = "Bottom";
		public const string TOP = "Top";
		public const string MIDDLE = "Middle";

		public const string RECEIVEANTENNA_HR = "HR";

		public const string ARC_SCAN = "ARC Transmission Loss Method";
		public const string CISPR_SCAN_SAREF_old = "CISPR 16-1-4 ed.2-2007 (Site Reference)";
		public const string CISPR_SCAN_SAREF = "CISPR 16-1-4 (Site Reference)";
		public const string CISPR_SCAN_NSA_old = "CISPR 16-1-4 ed.2-2007 (NSA method)";
		public const string CISPR_SCAN_NSA = "CISPR 16-1-4 (NSA method)";

		public const string SCANNORM_XMLELEMENT = "Standard";

		#region Position IDs

		/// <summary>
		/// The direct position is listed by getPositionIDs but has no entry in NewPosToOldPos, so
		/// indexing the map with it throws KeyNotFoundException.
		/// </summary>
		public const string PosID_Direct = "dir";

		/// <summary>
		/// Each ID has three letters: H or V for the orientation word, then l, m or u for Lower,
		/// Middle or Upper, then f, r, b, l or c for Front, Right, Back, Left or Center.
		/// </summary>
		public const string PosID_HorizontalLowerFront = "Hlf";
		public const string PosID_HorizontalLowerRight = "Hlr";
		public const string PosID_HorizontalLowerBack = "Hlb";
		public const string PosID_HorizontalLowerLeft = "Hll";
		public const string PosID_HorizontalLowerCenter = "Hlc";

		public const string PosID_HorizontalMiddleFront = "Hmf";
		public const string PosID_HorizontalMiddleRight = "Hmr";
		public const string PosID_HorizontalMiddleBack = "Hmb";
		public const string PosID_HorizontalMiddleLeft = "Hml";
		public const string PosID_HorizontalMiddleCenter = "Hmc";

		public const string PosID_HorizontalUpperFront = "Huf";
		public const string PosID_HorizontalUpperRight = "Hur";
		public const string PosID_HorizontalUpperBack = "Hub";
		public const string PosID_HorizontalUpperLeft = "Hul";
		public const string PosID_HorizontalUpperCenter = "Huc";

		public const string PosID_VerticalLowerFront = "Vlf";
		public const string PosID_VerticalLowerRight = "Vlr";
		public const string PosID_VerticalLowerBack = "Vlb";
		public const string PosID_VerticalLowerLeft = "Vll";
		public const string PosID_VerticalLowerCenter = "Vlc";

		public const string PosID_VerticalMiddleFront = "Vmf";
		public const string PosID_VerticalMiddleRight = "Vmr";
		public const string PosID_VerticalMiddleBack = "Vmb";
		public const string PosID_VerticalMiddleLeft = "Vml";
		public const string PosID_VerticalMiddleCenter = "Vmc";

		public const string PosID_VerticalUpperFront = "Vuf";
		public const string PosID_VerticalUpperRight = "Vur";
		public const string PosID_VerticalUpperBack = "Vub";
		public const string PosID_VerticalUpperLeft = "Vul";
		public const string PosID_VerticalUpperCenter = "Vuc";

		// List of positionIDs in correct order
		public static List<string> getPositionIDs()
		{
			// Returns a new list on every call, so a caller can change its copy without affecting
			// others. It holds 31 IDs: direct first, then the Center triples, then Front, Right,
			// Left and Back. Within each side, Horizontal comes before Vertical, each running
			// Lower to Upper. This order differs from the numbering in NewPosToOldPos.
			return new List<string> 
			{
				PosID_Direct,

				PosID_HorizontalLowerCenter,
				PosID_HorizontalMiddleCenter,
				PosID_HorizontalUpperCenter,

				PosID_VerticalLowerCenter,
				PosID_VerticalMiddleCenter,
				PosID_VerticalUpperCenter,

				PosID_HorizontalLowerFront,
				PosID_HorizontalMiddleFront,
				PosID_HorizontalUpperFront,

				PosID_VerticalLowerFront,
				PosID_VerticalMiddleFront,
				PosID_VerticalUpperFront,

				PosID_HorizontalLowerRight,
				PosID_HorizontalMiddleRight,
				PosID_HorizontalUpperRight,

				PosID_VerticalLowerRight,
				PosID_VerticalMiddleRight,
				PosID_VerticalUpperRight,

				PosID_HorizontalLowerLeft,
				PosID_HorizontalMiddleLeft,
				PosID_HorizontalUpperLeft,

				PosID_VerticalLowerLeft,
				PosID_VerticalMiddleLeft,
				PosID_VerticalUpperLeft,

				PosID_HorizontalLowerBack,
				PosID_HorizontalMiddleBack,
				PosID_HorizontalUpperBack,

				PosID_VerticalLowerBack,
				PosID_VerticalMiddleBack,
				PosID_VerticalUpperBack
			};
		}

		#endregion
	}
}
