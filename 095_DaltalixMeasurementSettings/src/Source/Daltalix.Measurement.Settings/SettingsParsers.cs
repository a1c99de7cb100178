/*
 * Turns a measurement-description settings group into the settings groups for frequency range,
 * measurement distance, transmit antenna heights and receive antenna height scan. Each public
 * method wraps the incoming XmlElement, reads one or more text parameters, turns each run of
 * spaces, tabs and apostrophes into one space, splits "A to B" ranges where needed, checks the
 * unit through UnitConversion, and fills a fresh group from SettingsFactory whose wrapped element
 * it returns. Any failure throws a plain Exception whose text joins localized strings with an
 * expected-syntax example. The only state is the resource manager, so the methods can be called in
 * any order on one instance.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using Daltalix.Common;

namespace Daltalix.Measurement.Settings
{
	public class SettingsParsers
	{
		/// <summary>
		/// Source of every localized error text; each throw in this class reads from it.
		/// </summary>
		private System.Resources.ResourceManager languageResources;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public SettingsParsers()
		{
			languageResources = (System.Resources.ResourceManager)Daltalix.Common.Loader.getLanguageResource();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public XmlElement ParseFrequencyRangeFromMeasurementDescription(XmlElement settings)
		{
			SettingsGroupWrapper source = new SettingsGroupWrapper(settings);
			// Shown only inside error messages as the expected input form.
			string syntax = "Frequency range: 30 MHz to 300 MHz";
			SettingsParameterWrapper rangeParameter = source.GetParameter("FrequencyRange");
			string rangeText = null;
			if (rangeParameter != null)
				rangeText = rangeParameter.Value.ToString();
			// A missing FrequencyRange parameter ends the import here, before any output group is
			// created.
			if (rangeText == null)
				throw new Exception(languageResources.GetString("errFRImport") + "\n" + languageResources.GetString("SyntaxExpected") + ":  \n" + syntax);

			// The character class matches space, tab and apostrophe, so "30\t MHz" becomes "30
			// MHz".
			Regex whitespace = new Regex("[' '\t]+", RegexOptions.IgnoreCase);
			if (whitespace.IsMatch(rangeText))
				rangeText = whitespace.Replace(rangeText, " ");

			// Exactly one "to" must appear; "30 MHz to 300 MHz" gives "30 MHz " and " 300 MHz",
			// while zero or several occurrences give a part count other than two and throw.
			string[] parts = rangeText.Split(new string[] { "to" }, StringSplitOptions.None);
			if (parts.Length != 2)
				throw new Exception(languageResources.GetString("errFRImport") + "\n" + languageResources.GetString("SyntaxExpected") + ":  \n" + syntax);

			SettingsGroupWrapper result = new SettingsGroupWrapper(new SettingsFactory().getFrequencyRangeSettings());

			SettingsParameterWrapper start = result.GetParameter("Start");
			string startValue = parts[0].Trim();
			// The unit comes from the trimmed part, which itself is stored unchanged as Value, so
			// Value keeps the unit text alongside the separate Unit.
			string startUnit = UnitConversion.GetUnit(startValue);
			if (!UnitConversion.IsHzUnit(startUnit))
				throw new Exception(languageResources.GetString("errFRImport") + "\n" + languageResources.GetString("errInvalidUnit") + ": " + startUnit + "\n" + languageResources.GetString("SyntaxExpected") + ":  \n" + syntax);
			start.Value = startValue;
			start.Unit = startUnit;

			SettingsParameterWrapper stop = result.GetParameter("Stop");
			string stopValue = parts[1].Trim();
			string stopUnit = UnitConversion.GetUnit(stopValue);
			if (!UnitConversion.IsHzUnit(stopUnit))
				throw new Exception(languageResources.GetString("errFRImport") + "\n" + languageResources.GetString("errInvalidUnit") + ": " + stopUnit + "\n" + languageResources.GetString("SyntaxExpected") + ":  \n" + syntax);
			stop.Value = stopValue;
			stop.Unit = stopUnit;

			// Both parameters get the parsed range as their bounds, so for "30 MHz to 300 MHz"
			// Start and Stop each get Min "30 MHz" and Max "300 MHz".
			start.Min = startValue;
			start.Max = stopValue;
			stop.Min = startValue;
			stop.Max = stopValue;

			return result.WrappedElement;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public XmlElement ParseDistanceFromMeasurementDescription(XmlElement settings)
		{
			SettingsGroupWrapper source = new SettingsGroupWrapper(settings);
			string syntax = "Measurement distance: 1000 cm";
			SettingsParameterWrapper distanceParameter = source.GetParameter("MeasurementDistance");
			string distanceText = null;
			if (distanceParameter != null)
				distanceText = distanceParameter.Value.ToString();
			if (distanceText == null)
				throw new Exception(languageResources.GetString("errMeasurementDistanceImport") + "\n" + languageResources.GetString("SyntaxExpected") + ":  \n" + syntax);

			Regex whitespace = new Regex("[' '\t]+", RegexOptions.IgnoreCase);
			if (whitespace.IsMatch(distanceText))
				distanceText = whitespace.Replace(distanceText, " ");
			// No split happens here, so the whole text is trimmed at once before the unit check.
			distanceText = distanceText.Trim();

			string unit = UnitConversion.GetUnit(distanceText);
			// Distance must carry a metric unit, unlike the frequency range, which needs a Hz
			// unit.
			if (!UnitConversion.IsMetricUnit(unit))
				throw new Exception(languageResources.GetString("errMeasurementDistanceImport") + "\n" + languageResources.GetString("errInvalidUnit") + ": " + unit + "\n" + languageResources.GetString("SyntaxExpected") + ":  \n" + syntax);

			// Only Unit and Value are set; the other fields keep the factory defaults.
			SettingsGroupWrapper result = new SettingsGroupWrapper(new SettingsFactory().getMeasurementDistanceSettings());
			SettingsParameterWrapper distance = result.GetParameter("Distance");
			distance.Unit = unit;
			distance.Value = distanceText;
			return result.WrappedElement;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public XmlElement ParseTransmitAntennaFromMeasurementDescription(XmlElement settings)
		{
			SettingsGroupWrapper source = new SettingsGroupWrapper(settings);
			string syntax = "Hl: 100 cm\nHu: 200 cm\nVl: 100 cm\nVu: 150 cm\n";

			// Output parameter names, also accepted as input names when the source already uses
			// them.
			string[] targetNames = new string[4];
			targetNames[0] = "Hl";
			targetNames[1] = "Hu";
			targetNames[2] = "Vl";
			targetNames[3] = "Vu";

			// Long input names, index-aligned with targetNames so entry i maps to output i.
			string[] sourceNames = new string[4];
			sourceNames[0] = "TXHeightHorizontalLower";
			sourceNames[1] = "TXHeightHorizontalUpper";
			sourceNames[2] = "TXHeightVerticalLower";
			sourceNames[3] = "TXHeightVerticalUpper";

			// The naming scheme is chosen by the first name alone; the other three are then read
			// under the same scheme without their own presence check.
			if (source.GetParameter(targetNames[0]) != null)
			{
				// Aliasing makes the loop read the short names from the source.
				sourceNames = targetNames;
			}
			else if (source.GetParameter(sourceNames[0]) != null)
			{
				// Error text is switched so the example matches the naming scheme found.
				syntax = "TXHeightHorizontalLower: 100 cm\nTXHeightHorizontalUpper: 200 cm\nTXHeightVerticalLower: 100 cm\nTXHeightVerticalUpper: 150 cm\n";
			}
			else
			{
				throw new Exception(languageResources.GetString("errTransmitAntennaImport") + "\n" + languageResources.GetString("SyntaxExpected") + ":  \n" + syntax);
			}

			SettingsGroupWrapper result = new SettingsGroupWrapper(new SettingsFactory().getTransmittAntennaSettings());
			// Each height is normalized, trimmed and checked for a metric unit on its own, and the
			// first bad unit throws before the later heights are set.
			for (int i = 0; i < targetNames.Length; i++)
			{
				string heightText = source.GetParameter(sourceNames[i]).Value.ToString();
				Regex whitespace = new Regex("[' '\t]+", RegexOptions.IgnoreCase);
				if (whitespace.IsMatch(heightText))
					heightText = whitespace.Replace(heightText, " ");
				heightText = heightText.Trim();

				string unit = UnitConversion.GetUnit(heightText);
				if (!UnitConversion.IsMetricUnit(unit))
					throw new Exception(languageResources.GetString("errTransmitAntennaImport") + "\n" + languageResources.GetString("errInvalidUnit") + ": " + unit + "\n" + languageResources.GetString("SyntaxExpected") + ": \n" + syntax);

				SettingsParameterWrapper height = result.GetParameter(targetNames[i]);
				height.Unit = unit;
				height.Value = heightText;
			}
			return result.WrappedElement;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public XmlElement ParseReceiveAntennaFromMeasurementDescription(XmlElement settings)
		{
			SettingsGroupWrapper source = new SettingsGroupWrapper(settings);
			string syntax = "Heightscan: 100\tcm \tto \t400\tcm";
			// A single HeightScan range is preferred; separate lower and upper heights are used
			// only when HeightScan is absent.
			SettingsParameterWrapper heightScan = source.GetParameter("HeightScan");
			string scanText = null;
			if (heightScan != null)
			{
				scanText = heightScan.Value.ToString();
			}
			else
			{
				SettingsParameterWrapper upper = source.GetParameter("RXHeightUpper");
				SettingsParameterWrapper lower = source.GetParameter("RXHeightLower");
				// Both bounds must exist; if either is missing scanText stays null and the error
				// below is raised.
				if (upper != null && lower != null)
				{
					string lowerName = languageResources.GetString("RXHeightLower");
					string upperName = languageResources.GetString("RXHeightUpper");
					syntax = lowerName + ": 100 cm\n" + upperName + ": 400 cm";
					// Builds range text so both input forms share one parse path, e.g. "100 cm"
					// and "400 cm" become "100 cm  to  400 cm", later collapsed to single spaces.
					scanText = string.Concat(lower.Value, "  to  ", upper.Value);
				}
			}

			if (scanText == null)
				throw new Exception(languageResources.GetString("errReceiveAntennaImport") + "\n" + languageResources.GetString("SyntaxExpected") + ":  \n" + syntax);

			Regex whitespace = new Regex("[' '\t]+", RegexOptions.IgnoreCase);
			if (whitespace.IsMatch(scanText))
				scanText = whitespace.Replace(scanText, " ");

			// Same one-"to" rule as the frequency range, giving "100 cm " and " 400 cm" before
			// trimming.
			string[] parts = scanText.Split(new string[] { "to" }, StringSplitOptions.None);
			if (parts.Length != 2)
				throw new Exception(languageResources.GetString("errReceiveAntennaImport") + "\n" + languageResources.GetString("SyntaxExpected") + ":  \n" + syntax);

			SettingsGroupWrapper result = new SettingsGroupWrapper(new SettingsFactory().getReceiveAntennaSettings());

			SettingsParameterWrapper start = result.GetParameter("Start");
			string startValue = parts[0].Trim();
			string startUnit = UnitConversion.GetUnit(startValue);
			// Both ends are validated before anything is written, so a bad stop unit leaves the
			// result group untouched.
			if (!UnitConversion.IsMetricUnit(startUnit))
				throw new Exception(languageResources.GetString("errReceiveAntennaImport") + "\n" + languageResources.GetString("errInvalidUnit") + ": " + startUnit + "\n" + languageResources.GetString("SyntaxExpected") + ":  \n" + syntax);

			SettingsParameterWrapper stop = result.GetParameter("Stop");
			string stopValue = parts[1].Trim();
			string stopUnit = UnitConversion.GetUnit(stopValue);
			if (!UnitConversion.IsMetricUnit(stopUnit))
				throw new Exception(languageResources.GetString("errReceiveAntennaImport") + "\n" + languageResources.GetString("errInvalidUnit") + ": " + stopUnit + "\n" + languageResources.GetString("SyntaxExpected") + ":  \n" + syntax);

			// As with the frequency range, the parsed start and stop become Min and Max of both
			// parameters.
			start.Unit = startUnit;
			start.Value = startValue;
			start.Min = startValue;
			start.Max = stopValue;

			stop.Unit = stopUnit;
			stop.Value = stopValue;
			stop.Min = startValue;
			stop.Max = stopValue;

			return result.WrappedElement;
		}
	}
}
