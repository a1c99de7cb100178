using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text;
using System.Xml.Serialization;

namespace Daltalix.Common
{
	/// <summary>
	/// Helpers shared by drivers, settings, charts and reports.
	/// Numbers that travel as text (device descriptions, parameter files, instrument answers, XML) are written
	/// and read in the invariant culture with '.' as decimal separator; a ',' typed or written by a German
	/// Windows is accepted as decimal separator.
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// Deep copy through an XmlSerializer round trip of the object's runtime type
		/// (XDataSet, XDataTable, DataTable, CloneableObject subclasses ...).
		/// </summary>
		public static T DeepCloneXml<T>(T source)
		{
			if (source == null)
			{
				return default(T);
			}

			XmlSerializer serializer = new XmlSerializer(source.GetType());
			using (MemoryStream stream = new MemoryStream())
			{
				serializer.Serialize(stream, source);
				stream.Position = 0;
				return (T)serializer.Deserialize(stream);
			}
		}

		/// <summary>
		/// A key that no other caller gets (user state of an AsyncOperation)
		/// </summary>
		public static string GetUniqueKeyx()
		{
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Parses a number written in the invariant culture: surrounding white space (and the line end of an
		/// instrument answer) is ignored, ',' counts as decimal point, sign and exponent are allowed
		/// ("+1.2345E-002\n", " 12,5 ", "-80"). No unit may follow the number.
		/// </summary>
		/// <exception cref="FormatException">the text is no number</exception>
		public static double StringToDouble(string value)
		{
			double result;
			if (!StringToDouble(value, out result))
			{
				throw new FormatException("'" + value + "' is not a number");
			}
			return result;
		}

		/// <summary>
		/// Same rules as StringToDouble(string), but answers false (and NaN) instead of throwing
		/// </summary>
		public static bool StringToDouble(string value, out double result)
		{
			result = double.NaN;
			if (value == null)
			{
				return false;
			}

			string text = FixDecimalSeparatorInTheString(value.Trim().Trim('\0').Trim());
			if (text.Length == 0)
			{
				return false;
			}

			double parsed;
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
			{
				result = parsed;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Invariant text of a number, as device commands and DataTable filter expressions need it ("30.5")
		/// </summary>
		public static string DoubleToString(double value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Replaces the decimal comma by the decimal point ("1,5 GHz" -> "1.5 GHz")
		/// </summary>
		public static string FixDecimalSeparatorInTheString(string value)
		{
			if (value == null)
			{
				return null;
			}
			return value.Replace(',', '.');
		}

		/// <summary>
		/// Removes every white space character ("26.5 GHz" -> "26.5GHz")
		/// </summary>
		public static string RemoveWhiteSpaces(string value)
		{
			if (value == null)
			{
				return null;
			}

			StringBuilder result = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				if (!char.IsWhiteSpace(c))
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// Text of the language resources for a key; the key itself when the resources hold no text for it
		/// (plugin names, column names). Without a resource manager the Daltalix.Common language resources are used.
		/// </summary>
		public static string LocalizeString(string key, ResourceManager resourceManager)
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}

			try
			{
				if (resourceManager == null)
				{
					resourceManager = Loader.getLanguageResource();
				}

				string text = resourceManager.GetString(key);
				if (!string.IsNullOrEmpty(text))
				{
					return text;
				}
			}
			catch (MissingManifestResourceException e)
			{
				Log.Error("Language resources missing, key " + key, e);
			}
			return key;
		}

		/// <summary>
		/// Copies one column of a table into a column of another table, row by row (the x column first, then one
		/// column per trace: the traces of a chart share their x values). The target column is created with the
		/// type of the source column and rows are added as needed. When the target is a DataTablesView, each copied
		/// cell is linked to its source row, so that an edit in the view (DataTablesView.SetValue) reaches the
		/// measurement data.
		/// </summary>
		public static void CopyTableColData(DataTable source, string sourceColumn, DataTable target, string targetColumn)
		{
			if (source == null || target == null)
			{
				return;
			}

			int sourceIndex = source.Columns.IndexOf(sourceColumn);
			if (sourceIndex < 0)
			{
				throw new ArgumentException("Column " + sourceColumn + " not found in table " + source.TableName, "sourceColumn");
			}

			if (!target.Columns.Contains(targetColumn))
			{
				target.Columns.Add(targetColumn, source.Columns[sourceIndex].DataType);
			}
			int targetIndex = target.Columns.IndexOf(targetColumn);

			DataTablesView view = target as DataTablesView;

			for (int i = 0; i < source.Rows.Count; i++)
			{
				DataRow sourceRow = source.Rows[i];
				DataRow targetRow;
				if (i < target.Rows.Count)
				{
					targetRow = target.Rows[i];
				}
				else
				{
					targetRow = target.NewRow();
					target.Rows.Add(targetRow);
				}

				targetRow[targetIndex] = sourceRow[sourceIndex];

				if (view != null)
				{
					try
					{
						view.AddValueReference(i, targetIndex, sourceRow, sourceIndex);
					}
					catch (ArgumentException)
					{
						// this cell is already linked (same column copied twice); keep the first link
					}
				}
			}
		}

		/// <summary>
		/// Widens a y axis range by 10 % of its span on both sides, so that curves do not touch the chart frame.
		/// A range of one value gets 10 % of that value (at least 1); no data at all (max below min) gives -4 ... 4.
		/// </summary>
		public static void addAxixMargin(ref double max, ref double min)
		{
			if (double.IsNaN(max) || double.IsNaN(min) || double.IsInfinity(max) || double.IsInfinity(min) || max < min
				|| max == double.MaxValue || min == double.MinValue)
			{
				max = 4.0;
				min = -4.0;
				return;
			}

			double margin = (max - min) * 0.1;
			if (margin == 0.0)
			{
				margin = Math.Abs(max) * 0.1;
				if (margin == 0.0)
				{
					margin = 1.0;
				}
			}

			max += margin;
			min -= margin;
		}
	}
}
