/*
 * Adapts the raw text of a measurement file for the base MeasurementParser. In description lines,
 * the first colon becomes the key/value delimiter, and paired Vl/Vu and Hl/Hu entries are split
 * onto separate lines. The first line of the data block is swapped for a fixed column header. Both
 * public methods then pass the rewritten text to the base implementation.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace Daltalix.Measurement.Settings
{
    public class DAFParser : MeasurementParser
    {
        #region Settings
        /// <summary>
        /// Replaces the first line of the data block; the base parser splits it on space runs into
        /// five column names, so every data row must then have exactly five values.
        /// </summary>
        public const string FILE_HEADER = "f[MHz]   Hl[dB/m²]  Hu[dB/m²]  Vl[dB/m²]  Vu[dB/m²]";
        #endregion

        #region Methods
        public override XmlElement ParseMeasurementDescription(string input)
        {
            string result = "";
            Regex regEx = new Regex(@".+$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (regEx.IsMatch(input))
            {
                foreach (Match match in regEx.Matches(input))
                {
                    string row = match.Value.TrimStart(new char[] { });
                    int idx = 0;
                    row = ReplaceDelimiter(row, KEY_VALUE_DELIMITER);
                    if (row.StartsWith("Vl" + KEY_VALUE_DELIMITER))
                    {
                        if ((idx = row.IndexOf("Vu:")) > -1)
                        {
                            object desc1 = row.Substring(0, idx);
                            string val1 = "" + row.Substring(idx);
                            row = desc1 + Environment.NewLine + ReplaceDelimiter(val1, KEY_VALUE_DELIMITER);
                        }
                    }
                    else if (row.StartsWith("Hl" + KEY_VALUE_DELIMITER))
                    {
                        if ((idx = row.IndexOf("Hu:")) > -1)
                        {
                            object desc1 = row.Substring(0, idx);
                            string val1 = "" + row.Substring(idx);
                            row = desc1 + Environment.NewLine + ReplaceDelimiter(val1, KEY_VALUE_DELIMITER);
                        }
                    }
                    else if (row.StartsWith("Heightscan from"))
                    {
                        row = row.Replace(" from", "" + KEY_VALUE_DELIMITER);
                    }
                    if (row != "")
                    {
                        result += row;
                        result += "\n";
                    }
                }
            }
            return base.ParseMeasurementDescription(result);
        }

        public override List<string[]> ParseMeasurementData(string input)
        {
            return ParseMeasurementData(input, false);
        }

        protected List<string[]> ParseMeasurementData(string input, bool direct)
        {
            string text = input;
            if (!direct)
            {
                // Keeps everything from the first newline onward; if there is no newline, the
                // input passes through unchanged and its own first line serves as the header.
                int idx = input.IndexOf(Environment.NewLine);
                if (idx > -1)
                {
                    text = FILE_HEADER + input.Substring(idx);
                }
            }
            return base.ParseMeasurementData(text);
        }
        #endregion
    }
}
