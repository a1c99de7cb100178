/*
 * Adapts files of this format before passing them to the base MeasurementParser. The description
 * is normalised line by line, and the first line of the data is replaced with one of two fixed
 * tab-separated column headers.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Daltalix.Measurement.Common;
using System.Text.RegularExpressions;

namespace Daltalix.Measurement.Settings
{
    public class PAParser : MeasurementParser
    {
        public const string FILE_HEADER = "f[MHz]\tCL[dB]";

        override public XmlElement ParseMeasurementDescription(string input)
        {
            var descriptionText = String.Empty;
            // With Multiline, '.+$' matches each run of non-newline characters, so blank lines
            // give no match. A '\r' from Windows line ends stays inside the match.
            var re = new Regex(@".+$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (re.IsMatch(input))
            {
                foreach (Match m in re.Matches(input))
                {
                    var line = m.Captures[0].Value.TrimStart();
                    line = ReplaceDelimiter(line, '\u2764');
                    descriptionText = descriptionText + line;
                    // Whitespace-only lines trim to empty and get no newline, so they drop out of
                    // the text.
                    if (line != String.Empty)
                        descriptionText = descriptionText + "\n";
                }
            }
            return base.ParseMeasurementDescription(descriptionText);
        }

        public override List<string[]> ParseMeasurementData(string input)
        {
            const string FILE_HEADER_DEMO_PRE = "f[MHz]\tM1[dBm]\tM2[dBm]\tCL[dB]";
            var newInput = input;
            int index = input.IndexOf(Environment.NewLine);
            if (index > -1)
            {
                // If the first line contains M1, the four-column header replaces it; any other
                // first line becomes FILE_HEADER. Input without Environment.NewLine passes through
                // unchanged.
                if (input.Substring(0, index).IndexOf("M1") > -1)
                    newInput = FILE_HEADER_DEMO_PRE + input.Substring(index);
                else
                    newInput = FILE_HEADER + input.Substring(index);
            }            
            return base.ParseMeasurementData(newInput);
        }
    }
}
