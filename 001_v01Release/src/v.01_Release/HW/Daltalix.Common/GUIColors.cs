/*
 * Holds table colors shared across the application in static fields. The static constructor seeds
 * them, and the static properties can change them, so a change is seen by every later reader.
 */
using System.Drawing;

namespace Daltalix.Common
{
	public static class GUIColors
	{
		private static Color tableTitleCellColor;
		private static Color tableTitleCellFontColor;

		private static Color tableHeaderColor;
		private static Color tableHeaderFontColor;

		private static Color tableNameCellColor;
		
		static GUIColors()
		{
			// These are the defaults: light blue headers, grey title cells, black text and
			// AliceBlue name cells.
			tableHeaderColor = Color.FromArgb(192,210,240);
			tableHeaderFontColor = Color.Black;
			tableTitleCellColor = Color.FromArgb(192,192,192);
			tableTitleCellFontColor = Color.Black;
			// This goes through the property setter rather than the field, which has the same
			// effect.
			TableNameCellColor = Color.AliceBlue;
			
		}

		public static Color TableTitleCellColor
		{
			get
			{
				return tableTitleCellColor; 
			}
			set
			{
				tableTitleCellColor = value;
			}
		}

		public static Color TableTitleCellFontColor
		{
			get
			{
				return tableTitleCellFontColor; 
			}
			set
			{
				tableTitleCellFontColor = value;
			}
		}

		public static Color TableHeaderColor
		{
			get
			{
				return tableHeaderColor;
			}
			set
			{
				tableHeaderColor = value;
			}
		}

		public static Color TableHeaderFontColor
		{
			get
			{
				return tableHeaderFontColor;
			}
			set
			{
				tableHeaderFontColor = value;
			}
		}

		public static Color TableNameCellColor
		{
			get
			{
				return tableNameCellColor;
			}
			set
			{
				tableNameCellColor = value;
			}
		}
	}
}
