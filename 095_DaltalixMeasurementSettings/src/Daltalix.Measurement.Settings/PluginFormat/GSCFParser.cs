/*
 * Replaces the first line of the data with a five-column header, frequency plus four dB values. It
 * then calls ParseMeasurementData with direct set to true, so the header is not replaced again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Settings
{
    public class GSCFParser : DAFParser
    {
        public const String FILE_HEADER = "f[MHz] \tHl[dB]\tHu[dB]\tVl[dB]\tVu[dB]";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override System.Collections.Generic.List<String[]> ParseMeasurementData(String input)
        {
            // Input with no Environment.NewLine is passed on as it is.
            var posOfData = input.IndexOf(Environment.NewLine);
            var fileHeaderCandidate = input;
            if (posOfData > -1)
                fileHeaderCandidate = FILE_HEADER + input.Substring(posOfData);
            return this.ParseMeasurementData(fileHeaderCandidate, true);
        }
    }
}
