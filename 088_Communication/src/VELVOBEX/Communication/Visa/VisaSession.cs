/*
 * Wraps a VISA session handle whose native calls all report an integer status that HandleStatus
 * turns into IOException, except for zero and a few success codes. Init opens the default resource
 * manager into SessionHandle, which Timeout, FindInstrument and Deinit then use, so Init must run
 * before them. The static helpers build and split VISA resource strings so that an interface and
 * address written by CreateConnectionString come back unchanged from ParseConnectionString.
 */
using System;
using System.IO;
using static Daltalix.Hardware.Communication.Comunication;

namespace Elvadex.Hardware.Visa
{
    public abstract class VisaSession
    {
        private const int VI_ATTR_TMO_VALUE = 1073676314;
        private const int VI_SUCCESS_TERM_CHAR = 1073676293;
        private const int VI_SUCCESS_MAX_CNT = 1073676294;
        private const int VI_SUCCESS_NESTED_SHARED = 1073676441;
        private const int VI_SUCCESS_NESTED_EXCLUSIVE = 1073676442;
        private const int VI_ERROR_RSRC_LOCKED = -1073807345;
        private const int VI_ERROR_RSRC_NFOUND = -1073807343;

        /// <summary>
        /// Holds the last timeout that the native call accepted.
        /// </summary>
        private int timeout;

        protected uint SessionHandle;
        protected string _connectionString;

        protected bool _debug;

        public int Timeout
        {
            get { return this.timeout; }
            set
            {
                // The attribute is set before the field is stored, so a rejected value throws here
                // and leaves the previous timeout in place.
                this.HandleStatus(Visa32.ViNativeMethods.SetAttribute(this.SessionHandle, VI_ATTR_TMO_VALUE,
                    value));
                this.timeout = value;
            }
        }

        protected void Init()
        {
            // Only opens when no handle is held, so repeated calls reuse the existing session.
            if (this.SessionHandle == 0)
            {
                this.HandleStatus(Visa32.ViNativeMethods.OpenDefaultRM(out this.SessionHandle));

                if (this._debug)
                    Console.WriteLine("Session opened: " + SessionHandle);
            }
        }

        protected void Deinit()
        {
            if (this._debug)
                Console.WriteLine("Session " + SessionHandle + " closed");
            Visa32.ViNativeMethods.Close(this.SessionHandle);
            this.SessionHandle = 0;
        }

        /// <summary>
        /// TrimEnd with a single default char strips the trailing zero bytes of a fixed native
        /// buffer, so a 256-byte buffer holding "ASRL1::INSTR" yields just those characters.
        /// </summary>
        protected static string ToAsciiString(byte[] bytes)
        {
            return System.Text.Encoding.ASCII.GetString(bytes).TrimEnd(new char[1]);
        }

        protected void HandleStatus(int statusCode)
        {
            if (statusCode != 0)
            {
                // These four codes are positive completion statuses rather than errors, so they
                // are let through like zero.
                if (statusCode == VI_SUCCESS_NESTED_EXCLUSIVE ||
                    statusCode == VI_SUCCESS_NESTED_SHARED ||
                    statusCode == VI_SUCCESS_TERM_CHAR ||
                    statusCode == VI_SUCCESS_MAX_CNT)
                    return;
                if (statusCode == VI_ERROR_RSRC_LOCKED)
                    throw new IOException("Resource: " + _connectionString + " is locked by another process.");

                string statusString;
                var description = new byte[256];
                // A zero return means the description was written into the buffer; otherwise the
                // message falls back to the raw code.
                if (Visa32.ViNativeMethods.StatusDesc(this.SessionHandle, statusCode, description) == 0)
                    statusString = ToAsciiString(description);
                else
                    statusString = "UNKNOWM ERROR CODE " + statusCode;

                throw new IOException("Operation finished with error " + statusCode + ": " + statusString);
            }
        }

        public static string CreateConnectionString(Interfaces iface, string address,
            string serverAddress = null)
        {
            string result;

            // Serial resources take the address directly after the interface name and ignore the
            // server, e.g. ASRL with "1" gives "ASRL1::INSTR".
            if (iface == Interfaces.ASRL)
            {
                result = $"{iface}{address}::INSTR";
            }
            else
            {
                string interfacePart;

                if (serverAddress != null)
                {
                    if (!serverAddress.EndsWith("/"))
                        serverAddress = serverAddress + "/";
                }
                else
                {
                    serverAddress = "";
                }

                if (iface == Interfaces.TCPIP)
                {
                    // A port in the address selects a raw socket resource: "host:5025" becomes
                    // "TCPIP::host::5025::SOCKET", and without a colon it is "TCPIP::host::INSTR".
                    if (address.Contains(":"))
                    {
                        interfacePart = address.Replace(":", "::");
                        result = $"{serverAddress}{iface}::{interfacePart}::SOCKET";
                    }
                    else
                        result = $"{serverAddress}{iface}::{address}::INSTR";
                }
                else
                    result = $"{serverAddress}{iface}::{address}::INSTR";
            }

            return result;
        }

        public static void ParseConnectionString(string connectionString, out Interfaces intf,
            out string address, out string server)
        {
            string part;
            int i;
            server = null;
            if (connectionString.StartsWith("visa://"))
            {
                i = connectionString.LastIndexOf("/") + 1;
                server = connectionString.Substring(0, i);
                connectionString = connectionString.Substring(i);
            }

            // Interfaces are matched by name prefix, with TCPIP tested first.
            if (connectionString.StartsWith(Interfaces.TCPIP.ToString()))
            {
                intf = Interfaces.TCPIP;
            }
            else if (connectionString.StartsWith(Interfaces.GPIB.ToString()))
            {
                i = connectionString.IndexOf("::");
                if (i == -1)
                {
                    intf = Interfaces.GPIB;
                }
                else
                {
                    part = connectionString.Substring(0, i);
                    // A numbered board such as "GPIB0" must match an Interfaces member name
                    // exactly, or Enum.Parse throws ArgumentException.
                    intf = (Interfaces) Enum.Parse(typeof(Interfaces), part);
                }
            }
            else if (connectionString.StartsWith(Interfaces.USB.ToString()))
            {
                intf = Interfaces.USB;
            }
            else if (connectionString.StartsWith(Interfaces.ASRL.ToString()))
            {
                intf = Interfaces.ASRL;
            }
            else
                throw new ArgumentException("Unknown _interface " + connectionString);

            address = ParseAddress(connectionString);
        }

        protected static string ParseAddress(string connectionString)
        {
            string part;
            int i;
            if (connectionString.StartsWith("visa://"))
                connectionString = connectionString.Substring(connectionString.LastIndexOf("/") + 1);

            i = connectionString.IndexOf("::");

            if (i == -1)
                throw new ArgumentException("Address not found " + connectionString);

            // The serial number sits between the interface name and the first "::", so
            // "ASRL1::INSTR" yields "1".
            if (connectionString.StartsWith(Interfaces.ASRL.ToString()))
                return connectionString.Substring(
                    Interfaces.ASRL.ToString().Length,
                    i - Interfaces.ASRL.ToString().Length);

            i += 2;
            var end = connectionString.LastIndexOf("::");

            // Takes the text between the first and last "::"; "TCPIP::host::5025::SOCKET" yields
            // "host::5025", turned back into "host:5025" below. With only one "::" the length goes
            // negative and Substring throws ArgumentOutOfRangeException.
            part = connectionString.Substring(i, end - i);
            if (connectionString.EndsWith("SOCKET"))
                part = part.Replace("::", ":");

            return part;
        }

        protected string FindInstrument(Interfaces iface, string address, string serverAddress)
        {
            this.Init();

            // Builds a search pattern such as "TCPIP?*INSTR"; serial and USB searches omit the
            // INSTR suffix.
            string connections = iface + "?*";

            if (iface != Interfaces.ASRL && iface != Interfaces.USB)
                connections = connections + "INSTR";

            var buffer = new byte[256];
            uint fl;
            int count;

            var status = Visa32.ViNativeMethods.FindRsrc(SessionHandle, connections, out fl, out count, buffer);
            // Not finding any resource is not an error here; the method then falls through to
            // return null.
            if (status != VI_ERROR_RSRC_NFOUND)
                HandleStatus(status);

            // Candidates are compared with an exact, case-sensitive string match against the
            // canonical form this class builds.
            var expected = CreateConnectionString(iface, address, serverAddress);
            for (var i = 0; i < count; i++)
            {
                var found = ToAsciiString(buffer);
                if (found == expected)
                    return found;
                // The next resource is fetched only while more remain, into a fresh buffer so no
                // bytes from a longer previous name are left behind.
                if (i + 1 != count)
                {
                    buffer = new byte[256];
                    HandleStatus(Visa32.ViNativeMethods.FindNext(fl, buffer));
                }
            }

            return null;
        }
    }
}
