/*
 * Wraps the native VISA library so that instruments can be found and configured. Visa32 holds the
 * P/Invoke declarations and the status, attribute and event constants. The abstract VisaSession
 * builds on them: Init opens one resource-manager handle when needed, and Deinit closes it. Every
 * native status passes through HandleStatus, which turns any nonzero code into an IOException
 * carrying the library's own description. FindInstrument lists the resources of one interface type
 * and matches each by the address that ParseAddress cuts from its name, the same parser
 * ParseInterfaceAndAddress applies to connection strings.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Daltalix.Common;

namespace Daltalix.Hardware.Communication
{
        /// <summary>
        /// Groups the native entry points with the numeric codes that are passed to them or
        /// compared against their results.
        /// </summary>
        public class Visa32
        {
                public const int VI_SUCCESS = 0;
                /// <summary>
                /// The code lies above int.MaxValue, so unchecked reinterprets its bits as a
                /// negative int that can be compared with the int status the imports return.
                /// </summary>
                public const int VI_ERROR_RSRC_NFOUND = unchecked((int)0xBFFF0011);

                #region Dll import

                /// <summary>
                /// Each import uses default marshalling, so string arguments go out as ANSI text
                /// and byte[] arguments are caller-allocated buffers that the native side fills;
                /// callers here pass 256-byte arrays.
                /// </summary>
                internal static class Visa32Dll
                {
                        /// <summary>
                        /// Writes the first matching resource name into desc, sets retcnt to the
                        /// total number of matches and returns findList for walking the rest with
                        /// viFindNext.
                        /// </summary>
                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viFindRsrc(uint sesn,
                                string expr,
                                out uint findList,
                                out int retcnt,
                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] 
                          byte[] desc
                                );
                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viFindNext(uint findList,
                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] 
                          byte[] desc);
                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viOpenDefaultRM(out uint sesn);

                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viOpen(uint sesn,
                                string desc,
                                uint mode,
                                uint timeout,
                                out uint vi);
                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viClose(uint sesn);

                        /// <summary>
                        /// cnt is the number of bytes of buf to send, and count reports how many
                        /// were actually written.
                        /// </summary>
                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viWrite(uint sesn,
                                string buf,
                                uint cnt,
                                out uint count);

                        /// <summary>
                        /// Fills at most cnt bytes of buf, and count reports how many arrived.
                        /// </summary>
                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viRead(uint sesn,
                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] 
                          byte[] buf,
                                uint cnt,
                                out uint count);

                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viStatusDesc(uint _object,
                                int status,
                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] 
                          byte[] buf);

                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viReadSTB(uint sesn,
                                out uint stb);
                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viSetAttribute(uint sesn,
                                int attr,
                                int state);
                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viParseRsrcEx(uint rmSesn,
                                string rsrcName,
                                out short intfType,
                                out short intfNum,
                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] 
                          byte[] rsrcClass,
                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] 
                          byte[] expandedUnaliasedName,
                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] 
                          byte[] aliasIfExists);

                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viEnableEvent(uint vi,
                                int eventType,
                                ushort mechanism,
                                uint context);
                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viWaitOnEvent(uint vi,
                                int inEventType,
                                uint timeout,
                                out uint outEventType,
                                out uint outContext);
                        [System.Runtime.InteropServices.DllImport("visa32.dll")]
                        public static extern int viDisableEvent(uint vi,
                                int eventType,
                                ushort mechanism);
                }

                #endregion

                #region Constants

                /// <summary>
                /// Attribute identifiers that the setters in VisaSession pass to viSetAttribute.
                /// </summary>
                public const int VI_ATTR_TERMCHAR = 0x3FFF0018;
                public const int VI_ATTR_TERMCHAR_EN = 0x3FFF0038;
                public const int VI_ATTR_TMO_VALUE = 0x3FFF001A;

                /// <summary>
                /// Codes for the event functions viEnableEvent, viWaitOnEvent and viDisableEvent.
                /// </summary>
                public const int VI_EVENT_SERVICE_REQ = 0x3FFF200B;
                public const int VI_QUEUE = 1;

                public const int VI_ALL_ENABLED_EVENTS = 0x3FFF7FFF;
                public const int VI_ALL_MECH = 0xFFFF;

                #endregion
        }

        /// <summary>
        /// Subclasses share SessionHandle, where zero means no resource-manager session is open;
        /// Init and Deinit both rely on that sentinel.
        /// </summary>
        public abstract class VisaSession
        {

                protected uint SessionHandle;

                /// <summary>
                /// Opens the default resource manager only while the handle is zero, so repeated
                /// calls, such as one per FindInstrument, reuse one session.
                /// </summary>
                protected void Init()
                {
                        if (SessionHandle == 0)
                                HandleStatus(Visa32.Visa32Dll.viOpenDefaultRM(out SessionHandle));
                }
                /// <summary>
                /// Resetting the handle to zero lets a later Init open a fresh session instead of
                /// reusing a closed one.
                /// </summary>
                protected void Deinit()
                {
                        Visa32.Visa32Dll.viClose(SessionHandle);
                        SessionHandle = 0;
                }
                protected static string ToAsciiString(byte[] bytes)
                {
                        // The native calls leave the bytes after the text as NULs, so trimming
                        // trailing NUL characters leaves just the name: a 256-byte buffer holding
                        // GPIB0::12::INSTR becomes a 16-character string.
                        return System.Text.Encoding.ASCII.GetString(bytes).TrimEnd(new char[1]);
                }

                private int timeout;
                /// <summary>
                /// The getter returns the last value set, not a value read back from the library.
                /// </summary>
                public int Timeout
                {
                        get { return timeout; }
                        set
                        {
                                // The native call runs first, so if it fails HandleStatus throws
                                // and the cached field keeps its previous value; the two
                                // properties below follow the same order.
                                HandleStatus(Visa32.Visa32Dll.viSetAttribute(SessionHandle, Visa32.VI_ATTR_TMO_VALUE, value));
                                timeout = value;
                        }
                }

                /// <summary>
                /// Reported by the getter until a value is set; nothing sends this default to the
                /// library before the setter runs.
                /// </summary>
                private byte terminationCharacter = 0x0d;
                public byte TerminationCharacter
                {
                        get { return terminationCharacter; }
                        set
                        {
                                HandleStatus(Visa32.Visa32Dll.viSetAttribute(SessionHandle, Visa32.VI_ATTR_TERMCHAR, value));
                                terminationCharacter = value;
                        }
                }

                private bool terminationCharacterEnabled;
                public bool TerminationCharacterEnabled
                {
                        get { return terminationCharacterEnabled; }
                        set
                        {
                                // The native attribute takes an integer, so the flag is sent as 1
                                // or 0.
                                HandleStatus(Visa32.Visa32Dll.viSetAttribute(SessionHandle, Visa32.VI_ATTR_TERMCHAR_EN, value ? 1 : 0));
                                terminationCharacterEnabled = value;
                        }
                }

                /// <summary>
                /// Treats any nonzero status as a failure. The library is asked to describe the
                /// code into a 256-byte buffer, and if that lookup also fails, the message keeps
                /// only the numeric code.
                /// </summary>
                protected void HandleStatus(int statusCode)
                {
                        if (statusCode != 0)
                        {
                                string s = "UNKNOWM ERROR CODE " + statusCode;
                                byte[] buffer = new byte[256];
                                if (Visa32.Visa32Dll.viStatusDesc(SessionHandle, statusCode, buffer) == 0)
                                        s = ToAsciiString(buffer);
                                throw new IOException("Operation finished with error " + statusCode + ": " + s);
                        }
                }

                /// <summary>
                /// Picks the interface from the connection string's prefix, then takes the address
                /// between the first two double colons, so GPIB0::12::INSTR gives GPIB and 12. A
                /// string with none of the three prefixes throws ArgumentException before any
                /// address is parsed.
                /// </summary>
                public static void ParseInterfaceAndAddress(string connectionString, out Comunication.Interfaces intf, out string address)
                {
                        if (connectionString.StartsWith(Comunication.Interfaces.TCPIP.ToString()))
                        {
                                intf = Comunication.Interfaces.TCPIP;
                        }
                        else if (connectionString.StartsWith(Comunication.Interfaces.GPIB.ToString()))
                        {
                                intf = Comunication.Interfaces.GPIB;
                        }
                        else if (connectionString.StartsWith(Comunication.Interfaces.USB.ToString()))
                        {
                                intf = Comunication.Interfaces.USB;
                        }
                        else
                        {
                                throw new ArgumentException("Unknown _interface " + connectionString);
                        }

                        address = ParseAddress(connectionString);
                }

                /// <summary>
                /// Returns the text between the first and second double colon. For GPIB0::12::INSTR
                /// the first :: is at index 5, the address starts at 7, and the next :: is at 9, so
                /// a two-character substring gives 12. If either separator is missing,
                /// ArgumentException is thrown.
                /// </summary>
                protected static string ParseAddress(string connectionString)
                {
                        int index = connectionString.IndexOf("::");
                        if (index == -1)
                                throw new ArgumentException("Address not found " + connectionString);
                        // Moves past both colons so that the second search starts after the first
                        // separator and the result excludes it.
                        index += 2;
                        int end = connectionString.IndexOf("::", index);
                        if (end == -1)
                                throw new ArgumentException("Address not found " + connectionString);
                        return connectionString.Substring(index, end - index);
                }

                /// <summary>
                /// Returns the full resource name whose address part equals address, or null when
                /// the library finds no resource of that interface or none of them matches.
                /// </summary>
                protected string FindInstrument(Comunication.Interfaces iface, string address)
                {
                        Init();
                        // The enum name forms a search pattern such as USB?*; for GPIB the pattern
                        // becomes GPIB?*INSTR, which only matches names ending in INSTR.
                        string expr = iface + "?*";
                        if (iface == Comunication.Interfaces.GPIB)
                                expr += "INSTR";
                        byte[] desc = new byte[256];
                        uint findList;
                        int retcnt;

                        int status = Visa32.Visa32Dll.viFindRsrc(SessionHandle, expr, out findList, out retcnt, desc);
                        // Finding no resource is an expected outcome, so null is returned here
                        // before HandleStatus can turn it into an exception.
                        if (status == Visa32.VI_ERROR_RSRC_NFOUND)
                                return null;
                        HandleStatus(status);
                        // desc already holds the first match. Each pass compares it and, only
                        // while more matches remain, has viFindNext overwrite the same buffer with
                        // the next name, so no call is made past the last one.
                        for (int i = 0; i < retcnt; i++)
                        {
                                string instrdesc = ToAsciiString(desc);
                                // ParseAddress throws if a listed name lacks two double-colon
                                // separators, which ends the whole search with an exception.
                                if (ParseAddress(instrdesc) == address)
                                        return instrdesc;
                                if (i + 1 != retcnt)
                                        HandleStatus(Visa32.Visa32Dll.viFindNext(findList, desc));
                        }
                        return null;
                }
        }
}
