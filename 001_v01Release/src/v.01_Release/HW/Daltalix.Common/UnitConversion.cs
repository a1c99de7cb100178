using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Daltalix.Common
{
	/// <summary>
	/// Values with units as the device descriptions and measurement settings write them ("30 MHz", "9kHz", "2 m",
	/// "100cm", "0.1ms", "-10dBm", a plain number with the unit in the element's unit attribute).
	/// Basic units, in which the program computes: frequency MHz, length (heights, distances) cm, time s,
	/// levels dBm / dB (no conversion), %.
	/// </summary>
	public class UnitConversion
	{
		public const string FREQUENCY_UNIT = "MHz";
		public const string METRIC_UNIT = "cm";
		public const string TIME_UNIT = "s";
		public const string DBM_UNIT = "dBm";
		public const string DB_UNIT = "dB";

		private enum UnitKind
		{
			Frequency,
			Metric,
			Time,
			Level,
			Percent
		}

		private class UnitInfo
		{
			public readonly string Name;
			public readonly UnitKind Kind;
			public readonly double Factor;		// value in this unit * Factor = value in the basic unit

			public UnitInfo(string name, UnitKind kind, double factor)
			{
				Name = name;
				Kind = kind;
				Factor = factor;
			}
		}

		private static readonly Dictionary<string, UnitInfo> units = new Dictionary<string, UnitInfo>();
		private static readonly Dictionary<string, UnitInfo> unitsIgnoreCase = new Dictionary<string, UnitInfo>();

		// number at the start, optional unit after it: "-1.5E+3 kHz", "30MHz", ",5 m", "100"
		private static readonly Regex valueAndUnit =
			new Regex(@"^\s*([-+]?(?:\d+(?:[.,]\d*)?|[.,]\d+)(?:[eE][-+]?\d+)?)\s*(.*?)\s*$", RegexOptions.Singleline);

		static UnitConversion()
		{
			AddUnit("Hz", UnitKind.Frequency, 1e-6);
			AddUnit("kHz", UnitKind.Frequency, 1e-3);
			AddUnit("MHz", UnitKind.Frequency, 1.0);
			AddUnit("GHz", UnitKind.Frequency, 1e3);
			AddUnit("THz", UnitKind.Frequency, 1e6);

			AddUnit("mm", UnitKind.Metric, 0.1);
			AddUnit("cm", UnitKind.Metric, 1.0);
			AddUnit("dm", UnitKind.Metric, 10.0);
			AddUnit("m", UnitKind.Metric, 100.0);
			AddUnit("km", UnitKind.Metric, 100000.0);

			AddUnit("ns", UnitKind.Time, 1e-9);
			AddUnit("us", UnitKind.Time, 1e-6);
			AddUnit("\u00b5s", UnitKind.Time, 1e-6);
			AddUnit("\u03bcs", UnitKind.Time, 1e-6);
			AddUnit("ms", UnitKind.Time, 1e-3);
			AddUnit("s", UnitKind.Time, 1.0);
			AddUnit("min", UnitKind.Time, 60.0);
			AddUnit("h", UnitKind.Time, 3600.0);

			AddUnit("dBm", UnitKind.Level, 1.0);
			AddUnit("dB", UnitKind.Level, 1.0);
			AddUnit("dBuV", UnitKind.Level, 1.0);
			AddUnit("dB\u00b5V", UnitKind.Level, 1.0);
			AddUnit("dB\u03bcV", UnitKind.Level, 1.0);
			AddUnit("dBuV/m", UnitKind.Level, 1.0);
			AddUnit("dB\u00b5V/m", UnitKind.Level, 1.0);
			AddUnit("dB\u03bcV/m", UnitKind.Level, 1.0);
			AddUnit("dB/m", UnitKind.Level, 1.0);
			AddUnit("dB/m\u00b2", UnitKind.Level, 1.0);

			AddUnit("%", UnitKind.Percent, 1.0);
		}

		private static void AddUnit(string name, UnitKind kind, double factor)
		{
			UnitInfo info = new UnitInfo(name, kind, factor);
			units.Add(name, info);
			unitsIgnoreCase[name.ToLowerInvariant()] = info;
		}

		#region Instance conversions

		/// <summary>
		/// Value in its basic unit; the unit is the one written after the number (a plain number is taken as it is)
		/// </summary>
		public double ConvertToBasicUnit(object value)
		{
			return ConvertToBasicUnit(value, null);
		}

		/// <summary>
		/// Value in its basic unit ("30 MHz" -> 30, "2 m" -> 200, "100ms" -> 0.1). A number without unit (text or
		/// number) is taken in defaultUnit, the unit attribute of its element (2 with "m" -> 200); without
		/// defaultUnit it is taken as it is.
		/// </summary>
		/// <exception cref="FormatException">no number, or an unknown unit after the number</exception>
		public double ConvertToBasicUnit(object value, string defaultUnit)
		{
			double number;
			string unit;
			ParseValue(value, out number, out unit);

			if (unit == null)
			{
				UnitInfo info = FindUnit(defaultUnit, null);
				// an unknown unit attribute: the number is already what the element means
				return info == null ? number : number * info.Factor;
			}

			UnitInfo valueUnit = FindUnit(unit, defaultUnit);
			if (valueUnit == null)
			{
				throw new FormatException("Unknown unit '" + unit + "' in '" + value + "'");
			}
			return number * valueUnit.Factor;
		}

		/// <summary>
		/// Frequency in the target unit ("26.5GHz" to "MHz" -> 26500); a plain number is in MHz
		/// </summary>
		public double ConvertFrequency(string value, string targetUnit)
		{
			return ConvertWithin(UnitKind.Frequency, FREQUENCY_UNIT, value, targetUnit);
		}

		/// <summary>
		/// Length in the target unit ("150" (cm) to "m" -> 1.5); a plain number is in cm
		/// </summary>
		public double ConvertMetric(string value, string targetUnit)
		{
			return ConvertWithin(UnitKind.Metric, METRIC_UNIT, value, targetUnit);
		}

		/// <summary>
		/// Frequency in MHz ("9kHz" -> 0.009, "3GHz" -> 3000)
		/// </summary>
		public double GetMHzValue(string value)
		{
			return ConvertFrequency(value, FREQUENCY_UNIT);
		}

		private double ConvertWithin(UnitKind kind, string basicUnit, string value, string targetUnit)
		{
			double number;
			string unit;
			ParseValue(value, out number, out unit);

			UnitInfo valueUnit = FindUnit(unit == null ? basicUnit : unit, basicUnit);
			if (valueUnit == null || valueUnit.Kind != kind)
			{
				throw new FormatException("'" + value + "' is no " + kind.ToString().ToLowerInvariant() + " value");
			}

			UnitInfo target = FindUnit(string.IsNullOrEmpty(targetUnit) ? basicUnit : targetUnit, basicUnit);
			if (target == null || target.Kind != kind)
			{
				throw new FormatException("'" + targetUnit + "' is no " + kind.ToString().ToLowerInvariant() + " unit");
			}

			return number * valueUnit.Factor / target.Factor;
		}

		#endregion

		#region Static helpers

		/// <summary>
		/// The unit written after the number ("30 MHz" -> "MHz", "10k" -> "k"); null for a plain number or a text
		/// that does not start with a number
		/// </summary>
		public static string GetUnit(string value)
		{
			if (value == null)
			{
				return null;
			}

			Match match = valueAndUnit.Match(value);
			if (!match.Success || match.Groups[2].Value.Length == 0)
			{
				return null;
			}
			return match.Groups[2].Value;
		}

		/// <summary>
		/// The number without its unit, as written ("30 MHz" -> "30", "1,5GHz" -> "1,5"); a text that does not
		/// start with a number comes back trimmed
		/// </summary>
		public static string GetValueOnly(string value)
		{
			if (value == null)
			{
				return null;
			}

			Match match = valueAndUnit.Match(value);
			if (!match.Success)
			{
				return value.Trim();
			}
			return match.Groups[1].Value;
		}

		/// <summary>
		/// Basic unit of the unit's kind: "MHz" for Hz..GHz, "cm" for mm..km, "s" for ns..h; any other unit (dBm,
		/// dB, %) is its own basic unit; null stays null
		/// </summary>
		public static string GetBasicUnit(string unit)
		{
			UnitInfo info = FindUnit(unit, null);
			if (info == null)
			{
				return unit;
			}

			switch (info.Kind)
			{
				case UnitKind.Frequency:
					return FREQUENCY_UNIT;
				case UnitKind.Metric:
					return METRIC_UNIT;
				case UnitKind.Time:
					return TIME_UNIT;
				default:
					return unit;
			}
		}

		/// <summary>
		/// Splits a column header of an imported data file: "AF[dB/m]" -> returns "dB/m" and leaves "AF";
		/// a header without [unit] gives string.Empty
		/// </summary>
		public static string GetUnitString(ref string columnHeader)
		{
			if (columnHeader == null)
			{
				return string.Empty;
			}

			int open = columnHeader.IndexOf('[');
			int close = columnHeader.LastIndexOf(']');
			if (open >= 0 && close > open)
			{
				string unit = columnHeader.Substring(open + 1, close - open - 1).Trim();
				columnHeader = columnHeader.Substring(0, open).Trim();
				return unit;
			}

			columnHeader = columnHeader.Trim();
			return string.Empty;
		}

		public static bool IsHzUnit(string unit)
		{
			return IsKind(unit, UnitKind.Frequency);
		}

		public static bool IsMetricUnit(string unit)
		{
			return IsKind(unit, UnitKind.Metric);
		}

		public static bool IsTimeUnit(string unit)
		{
			return IsKind(unit, UnitKind.Time);
		}

		public static bool IsdBmUnit(string unit)
		{
			UnitInfo info = FindUnit(unit, null);
			return info != null && info.Name == DBM_UNIT;
		}

		public static bool IsdBUnit(string unit)
		{
			UnitInfo info = FindUnit(unit, null);
			return info != null && info.Name == DB_UNIT;
		}

		/// <summary>
		/// Display form of a value: one space between number and unit ("30MHz" -> "30 MHz"); a text without unit
		/// or without number comes back unchanged
		/// </summary>
		public static string PutSpaceBetweenValueAndUnit(string value)
		{
			if (value == null)
			{
				return null;
			}

			Match match = valueAndUnit.Match(value);
			if (!match.Success || match.Groups[2].Value.Length == 0)
			{
				return value;
			}
			return match.Groups[1].Value + " " + match.Groups[2].Value;
		}

		/// <summary>
		/// DateTime/TimeSpan ticks (100 ns) in seconds
		/// </summary>
		public static double TicsToSeconds(long tics)
		{
			return (double)tics / TimeSpan.TicksPerSecond;
		}

		#endregion

		#region Parsing

		private static bool IsKind(string unit, UnitKind kind)
		{
			UnitInfo info = FindUnit(unit, null);
			return info != null && info.Kind == kind;
		}

		/// <summary>
		/// Looks a unit up: the exact spelling first, then ignoring case ("KHZ", "MS", "DBM"). A bare prefix
		/// ("k", "M", "G") is a frequency when the element's unit is a frequency: the user typed "10k" for 10 kHz.
		/// </summary>
		private static UnitInfo FindUnit(string unit, string contextUnit)
		{
			if (string.IsNullOrEmpty(unit))
			{
				return null;
			}

			unit = unit.Trim();
			UnitInfo info;

			if (unit.Length == 1 && contextUnit != null && IsKind(contextUnit, UnitKind.Frequency))
			{
				switch (unit)
				{
					case "k":
					case "K":
						return units["kHz"];
					case "m":
					case "M":
						return units["MHz"];
					case "g":
					case "G":
						return units["GHz"];
				}
			}

			if (units.TryGetValue(unit, out info))
			{
				return info;
			}
			if (unitsIgnoreCase.TryGetValue(unit.ToLowerInvariant(), out info))
			{
				return info;
			}
			return null;
		}

		/// <summary>
		/// Number and unit of a value: a number object is taken as it is (no unit); a text must start with a
		/// number, invariant or with a decimal comma, its unit (null if none) follows
		/// </summary>
		private static void ParseValue(object value, out double number, out string unit)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			unit = null;
			if (!(value is string) && !(value is bool) && value is IConvertible)
			{
				number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				return;
			}

			string text = value.ToString();
			Match match = valueAndUnit.Match(text);
			if (!match.Success)
			{
				throw new FormatException("'" + text + "' is not a number");
			}

			number = double.Parse(Utility.FixDecimalSeparatorInTheString(match.Groups[1].Value),
				NumberStyles.Float, CultureInfo.InvariantCulture);
			if (match.Groups[2].Value.Length > 0)
			{
				unit = match.Groups[2].Value;
			}
		}

		#endregion
	}
}
