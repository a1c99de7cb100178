// Stand-in for the NI-VISA .NET API (NationalInstruments.VisaNS) over simulated instruments: one simulated instrument.
//
// It keeps what the instruments file says (answers, aliases), what writes set, an output buffer and the IEEE 488.2
// status registers: *CLS clears ESR; *OPC sets ESR bit 0 (every operation completes at once); *ESR? answers and
// clears ESR; *ESE n / *SRE n are remembered settings; the status byte is MAV (16, unread output), ESB (32,
// ESR & ESE) and MSS (64, STB & SRE). A new write discards unread output, as an interrupted query does.
// A response is the answers of the queries of one write joined by ';' and ended by "\n" (with END after it);
// a read ends at END, at the count, or after the termination character when that is enabled.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace NationalInstruments.VisaNS
{
    internal sealed class SimulatedInstrument
    {
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        internal readonly string Name;
        private readonly Dictionary<string, byte[]> answers = new Dictionary<string, byte[]>();
        private readonly List<KeyValuePair<Regex, byte[]>> patternAnswers = new List<KeyValuePair<Regex, byte[]>>();
        private readonly List<KeyValuePair<Regex, string>> aliases = new List<KeyValuePair<Regex, string>>();
        private readonly Dictionary<string, string> memory = new Dictionary<string, string>();
        private byte[] output = new byte[0];
        private int outputPosition;
        private int esr;

        internal SimulatedInstrument(string name)
        {
            Name = name;
        }

        internal void AddAnswer(string query, string answer)
        {
            byte[] bytes = answer.StartsWith("float32:", StringComparison.OrdinalIgnoreCase)
                ? Float32Block(answer.Substring("float32:".Length))
                : Latin1.GetBytes(answer);
            if (query.Contains("{}"))
                patternAnswers.Add(new KeyValuePair<Regex, byte[]>(Template(query), bytes));
            else
                answers[Key(query)] = bytes;
        }

        internal void AddAlias(string query, string target)
        {
            if (!target.Contains("{}")) target = target.TrimEnd('?') + " {}";
            aliases.Add(new KeyValuePair<Regex, string>(Template(target), Key(query)));
        }

        /// <summary>Takes one program message; true when it made the device request service (MSS rose).</summary>
        internal bool Write(string message)
        {
            lock (this)
            {
                bool requesting = (StatusByte() & 64) != 0;
                output = new byte[0];
                outputPosition = 0;

                List<byte[]> responses = new List<byte[]>();
                foreach (string part in SplitMessage(message))
                {
                    byte[] response = Execute(part);
                    if (response != null) responses.Add(response);
                }
                if (responses.Count > 0)
                {
                    MemoryStream stream = new MemoryStream();
                    for (int i = 0; i < responses.Count; i++)
                    {
                        if (i > 0) stream.WriteByte((byte)';');
                        stream.Write(responses[i], 0, responses[i].Length);
                    }
                    stream.WriteByte((byte)'\n');
                    output = stream.ToArray();
                }
                return !requesting && (StatusByte() & 64) != 0;
            }
        }

        /// <summary>Reads up to count bytes (all if count is negative) of the pending response.</summary>
        internal byte[] Read(int count, bool terminationEnabled, byte terminationCharacter)
        {
            lock (this)
            {
                if (outputPosition >= output.Length)
                    throw new VisaException(VisaStatusCode.ErrorTimeout, Name + " sent no answer.");
                MemoryStream stream = new MemoryStream();
                while (outputPosition < output.Length && (count < 0 || stream.Length < count))
                {
                    byte b = output[outputPosition++];
                    stream.WriteByte(b);
                    if (terminationEnabled && b == terminationCharacter) break;
                }
                return stream.ToArray();
            }
        }

        internal short StatusByte()
        {
            lock (this)
            {
                int stb = 0;
                byte[] held;
                if (answers.TryGetValue("STATUS", out held)) stb |= int.Parse(Latin1.GetString(held).Trim(), System.Globalization.CultureInfo.InvariantCulture);
                if (outputPosition < output.Length) stb |= 16;
                if ((esr & Register("*ESE")) != 0) stb |= 32;
                if ((stb & Register("*SRE") & ~64) != 0) stb |= 64;
                return (short)stb;
            }
        }

        private byte[] Execute(string part)
        {
            string text = Clean(part);
            if (text.Length == 0) return null;
            string key = text.ToUpperInvariant();
            int blank = text.IndexOf(' ');
            string header = blank < 0 ? key : key.Substring(0, blank);
            string arguments = blank < 0 ? "" : text.Substring(blank + 1);

            bool namedQuery = answers.ContainsKey(key) || patternAnswers.Exists(p => p.Key.IsMatch(text));
            foreach (KeyValuePair<Regex, string> alias in aliases)
            {
                Match m = alias.Key.Match(text);
                if (m.Success) memory[alias.Value] = m.Groups[1].Value.Trim();
                if (alias.Value == key) namedQuery = true;
            }

            if (!header.EndsWith("?") && !namedQuery)
            {
                if (header == "*CLS") esr = 0;
                else if (header == "*OPC") esr |= 1;
                if (arguments.Length > 0) memory[header] = arguments;
                return null;
            }

            string value;
            if (key == "*ESR?")
            {
                value = esr.ToString(CultureInfo.InvariantCulture);
                esr = 0;
                return Latin1.GetBytes(value);
            }
            if (key == "*STB?") return Latin1.GetBytes(StatusByte().ToString(CultureInfo.InvariantCulture));
            if (memory.TryGetValue(key, out value)) return Latin1.GetBytes(value);
            if (arguments.Length == 0 && memory.TryGetValue(header.TrimEnd('?'), out value)) return Latin1.GetBytes(value);
            byte[] answer;
            if (answers.TryGetValue(key, out answer)) return answer;
            foreach (KeyValuePair<Regex, byte[]> pattern in patternAnswers)
            {
                if (pattern.Key.IsMatch(text)) return pattern.Value;
            }
            if (key == "*OPC?") return Latin1.GetBytes("1");
            return null;
        }

        private int Register(string name)
        {
            string value;
            int result;
            return memory.TryGetValue(name, out value) && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        private static IEnumerable<string> SplitMessage(string message)
        {
            StringBuilder part = new StringBuilder();
            bool quoted = false;
            foreach (char c in message ?? "")
            {
                if (c == '"') quoted = !quoted;
                if (!quoted && (c == ';' || c == '\n'))
                {
                    yield return part.ToString();
                    part.Length = 0;
                }
                else part.Append(c);
            }
            yield return part.ToString();
        }

        // Trims blanks, CR/LF and NULs, drops a leading ':' and turns runs of blanks into one.
        private static string Clean(string text)
        {
            text = Regex.Replace(text.Trim(' ', '\t', '\r', '\n', '\0'), @"\s+", " ");
            return text.StartsWith(":") ? text.Substring(1).TrimStart() : text;
        }

        private static string Key(string text)
        {
            return Clean(text).ToUpperInvariant();
        }

        // A command template: {} stands for any text (captured), blanks match any blanks or none.
        private static Regex Template(string template)
        {
            string[] pieces = Clean(template).Split(new[] { "{}" }, StringSplitOptions.None);
            StringBuilder sb = new StringBuilder("^");
            for (int i = 0; i < pieces.Length; i++)
            {
                if (i > 0) sb.Append("(.+?)");
                string[] words = pieces[i].Split(' ');
                for (int w = 0; w < words.Length; w++)
                {
                    if (w > 0) sb.Append(@"\s*");
                    sb.Append(Regex.Escape(words[w]));
                }
            }
            sb.Append("$");
            return new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        // IEEE 488.2 definite-length block of little-endian float32 values: #6nnnnnn<data>.
        private static byte[] Float32Block(string values)
        {
            MemoryStream data = new MemoryStream();
            foreach (string item in values.Split(','))
            {
                if (item.Trim().Length == 0) continue;
                float f;
                if (!float.TryParse(item.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                    throw new FormatException("not a float32 value: " + item.Trim());
                byte[] bytes = BitConverter.GetBytes(f);
                if (!BitConverter.IsLittleEndian) Array.Reverse(bytes);
                data.Write(bytes, 0, 4);
            }
            string length = data.Length.ToString("D6", CultureInfo.InvariantCulture);
            byte[] header = Latin1.GetBytes("#" + length.Length + length);
            byte[] block = new byte[header.Length + data.Length];
            header.CopyTo(block, 0);
            data.ToArray().CopyTo(block, header.Length);
            return block;
        }
    }
}
