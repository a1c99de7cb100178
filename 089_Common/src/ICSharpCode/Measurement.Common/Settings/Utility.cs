using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using System.Globalization;

using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Settings
{
	public static class Utility
	{
		/// <summary>
		/// Округление до трех знаков после запятой.
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static double RoundNicely(double val)
		{
			return RoundNicely(val, 3);
		}

		/// <summary>
		/// Округление.
		/// </summary>
		/// <param name="val"></param>
		/// <param name="decimalPlaces"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static double RoundNicely(double val, int decimalPlaces)
		{
			return Math.Round(val, decimalPlaces);
		}

		/// <summary>
		/// Возвращает строковое представление числа с заданным числом десятичных знаков после запятой
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string FormatNumber(double val, int decimalPlaces)
		{
			string val_string = default(string);
			int point_index = default(int);
			double temp_val = default(double);
			
			// Math.Round defaults to rounding half to even, so 2.5 at 0 places gives 2. It throws
			// if decimalPlaces is outside 0..15.
			temp_val = Math.Round(val, decimalPlaces);
			val_string = temp_val.ToString(CultureInfo.InvariantCulture);
			point_index = val_string.IndexOf('.');
			// No point is added to NaN, infinities or exponent forms such as "1E-05", so those
			// come back unpadded.
			if(point_index == -1 && decimalPlaces > 0 && !double.IsNaN(temp_val) && !double.IsInfinity(temp_val) && val_string.IndexOf('E') == -1)
			{
				val_string += ".";
				point_index = val_string.IndexOf('.');
			}
			// Pads with zeros to a fixed width: 2.5 with 3 places gives "2.500", and 3 with 2
			// places goes "3", "3.", "3.00". With 0 places "3" stays as is.
			while((val_string.Length - point_index - 1) < decimalPlaces)
			{
				// Without a point, appending zeros would change the number, so the loop stops
				// here.
				if(point_index == -1)
					break;
				
				val_string += "0";
				
				point_index = val_string.IndexOf('.');
			}
			return val_string;
		}

		

		/// <summary>
		/// Получить версию оборудования
		/// </summary>
		/// <param name="xmlMeasurementInfo"></param>
		/// <returns></returns>	
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetPluginVersion(XmlElement xmlMeasurementInfo)
		{
			var param = new SettingsGroupWrapper(xmlMeasurementInfo).GetParameter("Version");
			// A descriptor without a "Version" parameter yields an empty string.
			if (param == null) return string.Empty;
			return (string)param.Value;
		}

		/// <summary>
		/// Является ли значение параметра предопределенным в параметрах оборудования
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsPredefinedXMLParameterValue(object value)
		{
			if (value == null)
				return false;
			// Comparison is ordinal and case-sensitive, and non-string values never match.
			if ((value.Equals("ParameterFile")) ||
			    (value.Equals("Auto")) ||
			    (value.Equals("None")))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Удаление "нечисловых" значений, указанных в системном писле.
		/// Для строки, которая содержит числа, записывает в строку только числа, указанные в исходной строке.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string TrimUnit(string value)
		{
			// The decimal alternative comes first so "12.5 mV" yields "12.5" rather than "12".
			// Only the first number in the string is returned.
			string regex = "-{0,1}\\d+[.]\\d+|-{0,1}\\d+";
			
			Match m = Regex.Match(value, regex);
			if (m.Success) return m.Value;
			// A string with no digits comes back unchanged.
			return value;
		}

		/// <summary>
		/// Преобразует строковое значение в число
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static double StringToDouble(string val)
		{
			val = val.Trim();

			// Commas are turned into points first, so "1,5" parses as 1.5. A value like "1,234.5"
			// becomes "1.234.5" and throws FormatException.
			return double.Parse(NormalizeDecimalSeparator(val),
			                    System.Globalization.NumberStyles.AllowLeadingWhite |
			                    System.Globalization.NumberStyles.AllowTrailingWhite |
			                    System.Globalization.NumberStyles.AllowLeadingSign |
			                    System.Globalization.NumberStyles.AllowTrailingSign |
			                    System.Globalization.NumberStyles.AllowDecimalPoint |
			                    System.Globalization.NumberStyles.AllowThousands |
			                    System.Globalization.NumberStyles.AllowExponent,
			                    CultureInfo.InvariantCulture.NumberFormat);
		}

		/// <summary>
		/// Преобразует цисло в строку
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string DoubleToString(double val)
		{
			// The invariant culture always writes a point, which StringToDouble reads back.
			return String.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}", val);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string NormalizeDecimalSeparator(object value)
		{
			return ((string)value).Replace(",", ".");
		}

		/// <summary>
		/// Устанавливает параметры "по образцу", не добавляя отсутствующие параметры в новый описатель.
		/// </summary>
		/// <param name="targetDesc"></param>
		/// <param name="sourceDesc"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetEqual(XmlElement targetDesc, XmlElement sourceDesc)
		{
			SetEqual(targetDesc, sourceDesc, null);
		}

		/// <summary>
		/// Устанавливает параметры "по образцу", не добавляя отсутствующие параметры в новый описатель.
		/// Устанавливает только параметры, которые указаны в списке preserved (сохраненные) параметров.
		/// </summary>
		/// <param name="targetDesc"></param>
		/// <param name="sourceDesc"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetEqual(XmlElement targetDesc, XmlElement sourceDesc, List<string> preserve)
		{
			if (sourceDesc == null) return;
			// The wrapper is built on the target and pulls values from sourceDesc.
			SettingsGroupWrapper sourceGroup = new SettingsGroupWrapper(targetDesc);
			sourceGroup.SetEqual(sourceDesc, preserve);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Daltalix.Measurement.Common.TraceCopyObject createEmptyTraceCopyObject(Daltalix.Measurement.Common.TraceCopyObject trace)
		{
			Daltalix.Measurement.Common.TraceCopyObject result = null;
			// The subtype is kept, and only the axis units are copied, not the data.
			if ((trace is Daltalix.Measurement.Common.HightScanTraceCopyObject))
				result = new Daltalix.Measurement.Common.HightScanTraceCopyObject();
			else
				result = new Daltalix.Measurement.Common.TraceCopyObject();
			
			result.XDataUnit = trace.XDataUnit;
			result.YDataUnit = trace.YDataUnit;
			
			return result;
		}
	}
}
