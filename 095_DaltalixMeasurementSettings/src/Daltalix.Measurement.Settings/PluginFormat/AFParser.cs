/*
 * Prepares antenna-factor text before handing it to the MeasurementParser base class. For the
 * description, each line is rebuilt with its leading whitespace trimmed and passed through
 * ReplaceDelimiter with '❤'. For the data, the first line is replaced with a fixed column header
 * unless the caller asks for direct parsing. Subclasses build their own header and then call the
 * direct overload.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Settings
{
    public class AFParser : MeasurementParser
    {
        public const String FACTOR_COL_NAME = "AF";

        public const String FILE_HEADER = "f[MHz] \tAF[dB/m]";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XmlElement ParseMeasurementDescription(String input)
        {
            var contents = "";
            // In multiline mode, ".+$" matches each non-empty line, so blank lines produce no
            // match and are dropped.
            var commentRegex = new Regex(".+$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (commentRegex.IsMatch(input))
            {
                var commentMatches = commentRegex.Matches(input);
                foreach (Match match in commentMatches)
                {
                    var val = match.Value.TrimStart();
                    val = ReplaceDelimiter(val, '❤');
                    contents += val;
                    // A line left empty by ReplaceDelimiter adds no newline, so it leaves no gap.
                    if ("" != val)
                        contents += "\n";
                }
            }
            return base.ParseMeasurementDescription(contents);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<String[]> ParseMeasurementData(String input)
        {
            return this.ParseMeasurementData(input, false);
        }

        /// <summary>
        /// When direct is true, the input is passed on unchanged, so a header set by a subclass is
        /// kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected List<String[]> ParseMeasurementData(String input, bool direct)
        {
            var fileHeaderCandidate = input;
            if (!direct)
            {
                // Everything from the first Environment.NewLine onward is kept; for example,
                // "x\r\n1\t2" becomes FILE_HEADER + "\r\n1\t2". Input with no newline passes
                // through untouched.
                var posOfData = input.IndexOf(Environment.NewLine);
                if (posOfData > -1)
                    fileHeaderCandidate = FILE_HEADER + input.Substring(posOfData);
            }
            return base.ParseMeasurementData(fileHeaderCandidate);
        }
    }
}
