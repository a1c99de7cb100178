// Stand-in for the NI-VISA .NET API (NationalInstruments.VisaNS) over simulated instruments: the resource manager.
//
// The instruments come from a plain text file: the one named by the environment variable DALTALIX_INSTRUMENTS,
// else instruments.txt beside the exe (AppDomain base directory). It is read again when its path, time or size
// changes (the instruments then start afresh). No file means no instruments. Format, one item a line:
//
//   # comment (a line starting with #); blank lines are skipped
//   [GPIB0::20::INSTR]                       a resource: GPIBb::primary[::secondary][::INSTR],
//                                            TCPIPb::host[::lan][::INSTR], TCPIPb::host::port::SOCKET,
//                                            ASRLn[::INSTR], USBb::manf::model::serial[::intf][::INSTR]
//   *IDN? = Rohde&Schwarz,ESCI,100001,3.93   query = answer (the answer is sent followed by "\n")
//   TRAC? TRACE1 = float32: -50.5,-49.25,-48 answer sent as an IEEE 488.2 definite-length block:
//                                            "#6" + 6-digit byte count + little-endian float32s + "\n"
//   LD {} = OK                               {} stands for any text: every command of that form gets this answer
//   CP = 0                                   a command without '?' is a query when the file names it
//   status = 1                               status-byte bits the instrument always shows (drivers that wait
//                                            for a bit of their own, e.g. HP "OPC;" or a "scan ready" bit)
//   alias CP = LD {} CM NP GO                a write of that form sets what the query CP answers (the text
//                                            in place of {}); without {} the target is a header: the text
//                                            after it is taken ("alias CP? = TG" = "alias CP? = TG {}")
//
// Matching is case-insensitive, a leading ':' and runs of blanks do not count. A write is split at ';' and
// newlines; each part is handled alone (no SCPI path inheritance). A part that is no query is remembered:
// "FREQ 100MHZ" makes "FREQ?" answer "100MHZ". A query answers, in this order: *ESR? / *STB? from the status
// registers, what an alias or a setting remembered, what the file says, "1" for *OPC?. Otherwise nothing is
// sent and the next read throws VisaException(ErrorTimeout), at once, as a device that does not answer.
// A mast therefore "moves" at once to the height written: give its position query an alias to the move
// command and an answer line for the start height (see SimulatedInstrument.cs for the status model).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace NationalInstruments.VisaNS
{
    public sealed class ResourceManager
    {
        private static readonly ResourceManager local = new ResourceManager();
        private readonly object sync = new object();
        private string loadedPath;
        private DateTime loadedTime;
        private long loadedLength = -1;
        private List<SimulatedInstrument> instruments = new List<SimulatedInstrument>();

        private ResourceManager() { }

        public static ResourceManager GetLocalManager()
        {
            return local;
        }

        /// <summary>Resource names of the instruments file that match a VISA expression (e.g. "GPIB?*INSTR").</summary>
        public string[] FindResources(string expression)
        {
            Regex regex = VisaExpressionToRegex(expression);
            List<string> found = new List<string>();
            foreach (SimulatedInstrument instrument in Instruments())
            {
                if (regex.IsMatch(instrument.Name)) found.Add(instrument.Name);
            }
            if (found.Count == 0)
                throw new VisaException(VisaStatusCode.ErrorResourceNotFound, "No resource matches " + expression + ".");
            return found.ToArray();
        }

        public void ParseResource(string resourceName, out HardwareInterfaceType interfaceType,
                                  out short interfaceNumber, out string resourceClass)
        {
            string canonical;
            if (!ResourceName.TryParse(resourceName, out interfaceType, out interfaceNumber, out resourceClass, out canonical))
                throw new VisaException(VisaStatusCode.ErrorInvalidResourceName, "Invalid resource name " + resourceName + ".");
        }

        public Session Open(string resourceName)
        {
            HardwareInterfaceType type;
            short number;
            string resourceClass, canonical;
            if (!ResourceName.TryParse(resourceName, out type, out number, out resourceClass, out canonical))
                throw new VisaException(VisaStatusCode.ErrorInvalidResourceName, "Invalid resource name " + resourceName + ".");

            foreach (SimulatedInstrument instrument in Instruments())
            {
                if (string.Equals(instrument.Name, canonical, StringComparison.OrdinalIgnoreCase))
                {
                    if (type == HardwareInterfaceType.Gpib) return new GpibSession(instrument);
                    if (type == HardwareInterfaceType.Serial) return new SerialSession(instrument);
                    return new MessageBasedSession(instrument);
                }
            }
            throw new VisaException(VisaStatusCode.ErrorResourceNotFound, "No instrument " + resourceName + " in " + InstrumentsPath() + ".");
        }

        private static string InstrumentsPath()
        {
            string path = Environment.GetEnvironmentVariable("DALTALIX_INSTRUMENTS");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "instruments.txt");
            return Path.GetFullPath(path);
        }

        private List<SimulatedInstrument> Instruments()
        {
            lock (sync)
            {
                string path = InstrumentsPath();
                FileInfo info = new FileInfo(path);
                DateTime time = info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue;
                long length = info.Exists ? info.Length : -1;
                if (path != loadedPath || time != loadedTime || length != loadedLength)
                {
                    instruments = info.Exists ? Load(path) : new List<SimulatedInstrument>();
                    loadedPath = path;
                    loadedTime = time;
                    loadedLength = length;
                }
                return instruments;
            }
        }

        private static List<SimulatedInstrument> Load(string path)
        {
            List<SimulatedInstrument> list = new List<SimulatedInstrument>();
            SimulatedInstrument current = null;
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                string where = path + ":" + (i + 1) + ": ";
                if (line.Length == 0 || line.StartsWith("#")) continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    HardwareInterfaceType type;
                    short number;
                    string resourceClass, canonical;
                    if (!ResourceName.TryParse(line.Substring(1, line.Length - 2), out type, out number, out resourceClass, out canonical))
                        throw new FormatException(where + "not a VISA resource name: " + line);
                    if (list.Exists(x => string.Equals(x.Name, canonical, StringComparison.OrdinalIgnoreCase)))
                        throw new FormatException(where + "resource named twice: " + line);
                    current = new SimulatedInstrument(canonical);
                    list.Add(current);
                    continue;
                }

                int eq = line.IndexOf('=');
                if (current == null || eq < 0)
                    throw new FormatException(where + (current == null ? "expected [resource name] first: " : "expected 'query = answer': ") + line);
                string left = line.Substring(0, eq).Trim();
                string right = line.Substring(eq + 1).Trim();

                if (left.StartsWith("alias ", StringComparison.OrdinalIgnoreCase))
                    current.AddAlias(left.Substring(6).Trim(), right);
                else
                {
                    try { current.AddAnswer(left, right); }
                    catch (FormatException e) { throw new FormatException(where + e.Message); }
                }
            }
            return list;
        }

        // VISA expressions: '?' any one character, '*' / '+' repeat the one before, [..], [^..], (..), | as in
        // regular expressions; everything else literal; case-insensitive.
        private static Regex VisaExpressionToRegex(string expression)
        {
            StringBuilder sb = new StringBuilder("^(?:");
            for (int i = 0; i < expression.Length; i++)
            {
                char c = expression[i];
                if (c == '?') sb.Append('.');
                else if ("*+[]^|()".IndexOf(c) >= 0) sb.Append(c);
                else if (c == '\\' && i + 1 < expression.Length) sb.Append(Regex.Escape(expression[++i].ToString()));
                else sb.Append(Regex.Escape(c.ToString()));
            }
            sb.Append(")$");
            return new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }

    /// <summary>Parses a VISA resource name and gives its canonical form (as FindResources returns it).</summary>
    internal static class ResourceName
    {
        private static readonly Regex head = new Regex(@"^(GPIB|TCPIP|ASRL|USB)(\d*)$", RegexOptions.IgnoreCase);
        private static readonly Regex number = new Regex(@"^\d+$");

        internal static bool TryParse(string name, out HardwareInterfaceType type, out short board,
                                      out string resourceClass, out string canonical)
        {
            type = 0; board = 0; resourceClass = null; canonical = null;
            if (name == null) return false;
            List<string> parts = new List<string>(name.Trim().Split(new[] { "::" }, StringSplitOptions.None));
            Match m = head.Match(parts[0]);
            if (!m.Success || (m.Groups[2].Length > 0 && !short.TryParse(m.Groups[2].Value, out board))) return false;
            parts.RemoveAt(0);

            resourceClass = "INSTR";
            string last = parts.Count > 0 ? parts[parts.Count - 1].ToUpperInvariant() : null;
            if (last == "INSTR" || last == "SOCKET")
            {
                resourceClass = last;
                parts.RemoveAt(parts.Count - 1);
            }
            if (parts.Exists(p => p.Length == 0)) return false;

            string prefix = m.Groups[1].Value.ToUpperInvariant();
            switch (prefix)
            {
                case "GPIB":
                    type = HardwareInterfaceType.Gpib;
                    if (resourceClass != "INSTR" || parts.Count < 1 || parts.Count > 2 || !parts.TrueForAll(p => number.IsMatch(p))) return false;
                    break;
                case "ASRL":
                    type = HardwareInterfaceType.Serial;
                    if (resourceClass != "INSTR" || parts.Count != 0 || m.Groups[2].Length == 0) return false;
                    break;
                case "USB":
                    type = HardwareInterfaceType.Usb;
                    if (resourceClass != "INSTR" || parts.Count < 3 || parts.Count > 4) return false;
                    break;
                default:
                    type = HardwareInterfaceType.Tcpip;
                    if (resourceClass == "SOCKET" && (parts.Count != 2 || !number.IsMatch(parts[1]))) return false;
                    if (resourceClass == "INSTR" && (parts.Count < 1 || parts.Count > 2)) return false;
                    if (resourceClass == "INSTR" && parts.Count == 2 && parts[1].Equals("inst0", StringComparison.OrdinalIgnoreCase))
                        parts.RemoveAt(1); // the default LAN device name
                    break;
            }
            parts.Insert(0, prefix + board);
            parts.Add(resourceClass);
            canonical = string.Join("::", parts.ToArray());
            return true;
        }
    }
}
