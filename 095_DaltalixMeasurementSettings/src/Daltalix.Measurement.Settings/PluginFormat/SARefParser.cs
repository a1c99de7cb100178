/*
 * Works like AFParser, except that the first data line becomes a header with an AF column in dB.
 * It is passed on with direct set to true, so AFParser's dB/m header is not applied.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Settings
{
    public class SARefParser : AFParser
    {
        /// <summary>
        /// Hides AFParser.FILE_HEADER; code in AFParser still uses its own constant.
        /// </summary>
        public const String FILE_HEADER = "f[MHz] \tAF[dB]";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override System.Collections.Generic.List<String[]> ParseMeasurementData(String input)
        {
            var fileHeaderCandidate = input;
            var posOfData = input.IndexOf(Environment.NewLine);
            if (posOfData > -1)
                fileHeaderCandidate = FILE_HEADER + input.Substring(posOfData);
            return this.ParseMeasurementData(fileHeaderCandidate, true);
        }
    }
}
