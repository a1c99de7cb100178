using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
	/// <summary>
	/// Provides dictionary of pictures representing antenna position of measurement on Edit Layout screen.
	/// </summary>
	public class MeasurementLayoutImages
	{
		private static readonly IDictionary<string, Image> Pics_Left;
		private static readonly IDictionary<string, Image> Pics_Right;

		static MeasurementLayoutImages()
		{
			var ex = Assembly.GetExecutingAssembly();
			var positionIDs = Constants.getPositionIDs();

			Pics_Left = new Dictionary<string, Image>();
			Pics_Right = new Dictionary<string, Image>();

			Image img;

			foreach (var item in positionIDs)
			{
				//import picture for left antenna position
				var id = item.ToString().ToUpper();
				// Every ID from getPositionIDs, direct included, needs both an .ant.L.png and an
				// .ant.R.png embedded under its upper-cased name. A missing resource yields a null
				// stream and the static constructor fails, leaving the class unusable.
				img = Image.FromStream(ex.GetManifestResourceStream("Daltalix.Measurement.Plugins.NSA_FAR.graphics." + id + ".ant.L.png"));				
				// Keys are upper-cased, so lookups ignore case. Two IDs differing only in case
				// would make Add throw.
				Pics_Left.Add(id, img);

				//import picture for right antenna position
				img = Image.FromStream(ex.GetManifestResourceStream("Daltalix.Measurement.Plugins.NSA_FAR.graphics." + id + ".ant.R.png"));
				Pics_Right.Add(id, img);
			}
		}

		/// <summary>
		/// Returns image representing left antenna position
		/// </summary>
		/// <param name="posID">PositionID for which image should be returned</param>
		/// <returns></returns>
		public static Image GetLeftPictureForPosition(string posID)
		{
			// An unknown ID returns null rather than throwing, but a null posID throws here.
			var pos = posID.ToUpper();

			return Pics_Left.ContainsKey(pos) ? Pics_Left[pos] : null;
		}

		/// <summary>
		/// Returns image representing right antenna position
		/// </summary>
		/// <param name="posID">PositionID for which image should be returned</param>
		/// <returns></returns>
		public static Image GetRightPictureForPosition(string posID)
		{
			var pos = posID.ToUpper();
			return Pics_Right.ContainsKey(pos) ? Pics_Right[pos] : null;
		}
	}
}
