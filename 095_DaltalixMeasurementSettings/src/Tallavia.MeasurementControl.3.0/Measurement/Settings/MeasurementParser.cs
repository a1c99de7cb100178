/*
 * Turns measurement text into structured form: description text becomes an XmlElement of key/value
 * parameters, and tabular data becomes a list of string arrays whose first entry is the header.
 * Subclasses mark each key/value split with KEY_VALUE_DELIMITER, via ReplaceDelimiter, before
 * calling these base methods. The language resource loaded at construction supplies the error text
 * when a data row's column count differs from the header's.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Resources;

namespace Daltalix.Measurement.Settings
{
    public class MeasurementParser
    {
        #region Settings        
        /// <summary>
        /// Separator between key and value that subclasses insert; description lines without it are
        /// skipped, and any text after a second occurrence is dropped.
        /// </summary>
        protected const char KEY_VALUE_DELIMITER = '❤';
        private ResourceManager mLangResourceMgr;
        #endregion

        #region Construction
        public MeasurementParser()
        {
            mLangResourceMgr = Daltalix.Common.Loader.getLanguageResource();
        }
        #endregion

        #region Methods
        /// <summary>
        /// converts measurement description into <see cref="XmlElement"/>
        /// </summary>
        /// <param name="input">measurement description</param>
        /// <returns></returns>
        public virtual XmlElement ParseMeasurementDescription(string input)
        {
            string text = input;
            char[] PARAM_DELIMITER = new char[] { KEY_VALUE_DELIMITER };
            Regex regEx;
            //remove heading and trailing spaces
            regEx = new Regex(@"^\s+|\s+$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (regEx.IsMatch(input))
            {
                text = regEx.Replace(input, "");
            }
            text = text.Replace("\t", " ");
            regEx = new Regex(@".+$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            SettingsGroupWrapper swrap = new SettingsGroupWrapper("MeasurementDescription", new XmlDocument());
            if (regEx.IsMatch(text))
            {
                foreach (Match match in regEx.Matches(text))
                {
                    string[] mk = match.Value.Split(PARAM_DELIMITER);
                    if (mk.Length <= 1)
                    {
                        continue;
                    }
                    int idx = 0;
                    string tval = mk[0].Trim();
                    char delimiter;
                    // Builds the parameter name by removing each space and upper-casing the
                    // character after it, e.g. "Heightscan step" becomes "HeightscanStep"; Replace
                    // changes every occurrence of that same space-and-character pair at once.
                    for (idx = 0; (idx = tval.IndexOf(" ", idx + 1)) > -1; )
                    {
                        delimiter = tval[idx + 1];
                        tval = tval.Replace(" " + delimiter, delimiter.ToString().ToUpper());
                    }
                    swrap.AddParameter(tval, mk[1].Trim());
                }
            }
            return swrap.WrappedElement;
        }
        /// <summary>
        /// converts measurement data into array of <see cref="double"/>
        /// </summary>
        /// <param name="input">measurement data</param>
        /// <returns>data containing array[row][column]</returns>
        public virtual List<string[]> ParseMeasurementData(string input)
        {
            List<string[]> sres = new List<string[]>();
            string strDta = "";
            // Turns each run of spaces, tabs, semicolons or apostrophes, and any whitespace at
            // line starts and ends, into one ';', e.g. "f[MHz]   Hl[dB/m²]" becomes
            // "f[MHz];Hl[dB/m²]"; the next regex strips the ';' left at line edges.
            Regex regEx = new Regex(@"^\s+|[' ';\t]+|\s+$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            //first step remove all unnecessary delimiter and spacess
            if (regEx.IsMatch(input))
            {
                strDta = regEx.Replace(input, ";");
            }
            regEx = new Regex(@"^;+|;+$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (regEx.IsMatch(strDta))
            {
                strDta = regEx.Replace(strDta, "");
            }
            char[] CDELIMITER = ";".ToCharArray();
            // The first line is taken as the column header, so the text needs at least one '\n';
            // without one, IndexOf returns -1 and Substring throws.
            string strHeader = strDta.Substring(0, strDta.IndexOf("\n"));
            strDta = strDta.Remove(0, strDta.IndexOf("\n") + 1);
            string[] hdr = strHeader.Split(CDELIMITER);
            sres.Add(hdr);
            // The header was split off before this step, so only data rows lose every character
            // other than digits, ';', '.', ',', '-' and line breaks.
            regEx = new Regex(@"[^\d;.\,\-\n\r]");
            if (regEx.IsMatch(strDta))
            {
                strDta = regEx.Replace(strDta, "");
            }
            regEx = new Regex(@".+$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (regEx.IsMatch(strDta))
            {
                foreach (Match match in regEx.Matches(strDta))
                {
                    string[] ss = match.Value.Split(CDELIMITER);
                    // Every data row must have as many fields as the header; rows left empty after
                    // cleanup are not matched by '.+' and so are never checked.
                    if (ss.Length != hdr.Length)
                    {
                        throw new Exception(mLangResourceMgr.GetString("errHeaderDoesntMuchTheDataColumns"));
                    }
                    sres.Add(ss);
                }
            }
            return sres;
        }

        protected string ReplaceDelimiter(string row, char delimiter)
        {
            int idx;
            if ((idx = row.IndexOf(":")) > -1)
            {
                // Only the first ':' is replaced, so later colons stay for the caller to handle; a
                // row without ':' is returned unchanged.
                row = row.Substring(0, idx) + delimiter + row.Substring(idx + 1, row.Length - idx - 1);
            }
            return row;
        }
        #endregion
    }
}
