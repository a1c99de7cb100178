/*
 * Wraps one NI-VISA message-based session so callers can open an instrument from a loose address
 * string, write SCPI commands, read replies and turn the instrument's status registers into
 * exceptions. Each of the three OpenConnection overloads normalizes its input and passes it on,
 * until the DeviceResource overload opens the session and sets _srqHandlerInstalled. That flag
 * acts as the connection state: ExecuteCommand writes only while it is set, WaitForSRQ stops
 * polling when it clears, and CloseConnection clears it. After EnableSRQ programs the enable
 * registers, WaitForSRQ polls the status byte and sends each set bit to a private reader. Those
 * readers query the matching register and throw DeviceErrorException or DeviceInfoException,
 * appending the last user command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Linq;
using System.Threading;
using NationalInstruments.VisaNS;
using Daltalix.Common;
using Daltalix.Hardware.Communication;

namespace FallbackDrivers
{
    internal class VisaCommunication : ICommunication
    {
        /// <summary>
        /// Shared by ExecuteCommand, Read and ReadString, so a single write or read is never
        /// interleaved with another thread's; a write followed by its read is not locked as one
        /// unit.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// Set by a successful OpenConnection and cleared by CloseConnection; it is the flag the
        /// class checks for an open connection, not whether _session is null.
        /// </summary>
        private bool _srqHandlerInstalled = false;
        private Session _session = null;
        /// <summary>
        /// Last command sent through Write, appended to device exception messages so the failing
        /// command appears in them.
        /// </summary>
        private string _lastRecord = string.Empty;
        private int _srqTimeoutSec = 10;
        /// <summary>
        /// Status-byte mask used by WaitForSRQ; 188 = 4+8+16+32+128, exactly the bits WaitForSRQ
        /// dispatches on, and the same value EnableSRQ writes to *SRE.
        /// </summary>
        private int _stbFilter = 188;
        protected bool TerminationCharEnabled = false;
        protected byte TerminationCharValue = 13;
        private bool _loggingEnabled = false;

        public bool IsLoggingEnabled()
        {
            return _loggingEnabled;
        }

        public void SetLoggingEnabled(bool enabled)
        {
            _loggingEnabled = enabled;
        }

        public bool TerminationCharacterEnabled
        {
            get
            {
                return TerminationCharEnabled;
            }
            set
            {
                // The stored value is also copied into every later session by OpenConnection, so
                // setting it before connecting still takes effect.
                TerminationCharEnabled = value;
                //set terminationCharacterEnabled only if connection is already established
                if (_session != null)
                {
                    ((MessageBasedSession)_session).TerminationCharacterEnabled = value;
                }
            }
        }

        public byte TerminationCharacter
        {
            get
            {
                return TerminationCharValue;
            }
            set
            {
                TerminationCharValue = value;
                //set terminationCharacter only if connection is already established
                if (_session != null)
                {
                    ((MessageBasedSession)_session).TerminationCharacter = value;
                }
            }
        }
        
        public int Timeout
        {
            get
            {
                // Returns -1 when no session exists yet instead of throwing, unlike the setter.
                return (_session != null) ? ((Session)_session).Timeout : -1;
            }
            set
            {
                if(_session == null) throw new InvalidOperationException("Session not initialized.");

                ((Session)_session).Timeout = value;
            }
        }

        //-----------------------------------------------------
        // Utils
        //-----------------------------------------------------

        public ResourcesPool SearchForResources(string rscType)
        {
            ResourcesPool resources = new ResourcesPool();

            // Searches with a VISA pattern such as "GPIB?*INSTR", the pattern OpenConnection
            // passes for numeric GPIB addresses.
            ResourceManager rscMan = ResourceManager.GetLocalManager();
            string[] rsc;
            try
            {
                rsc = rscMan.FindResources(rscType);
            }
            catch
            {
                // A failed search yields an empty pool, while a search that returns null or no
                // names throws below, so callers see two different outcomes for "nothing found".
                return resources;
            }

            if (rsc == null || rsc.Length == 0)
                throw new Exception("No VISA resource found on your system!");

            for (int i = 0; i < rsc.Length; ++i)
            {
                string curRsc = rsc[i];

                resources.Add(NewDeviceResource(curRsc));
            }

            return resources;
        }

        //-----------------------------------------------------
        // Connection fuctions
        //-----------------------------------------------------

        private static DeviceResource NewDeviceResource(string resourceName)
        {
            HardwareInterfaceType hwType;
            short hwBoard;
            string sessionType;
            
            ResourceManager rscMan = ResourceManager.GetLocalManager();
            rscMan.ParseResource(resourceName, out hwType, out hwBoard, out sessionType);
            // Splits the resource name at its "::" separators; the interface type, board number
            // and session type come from the VISA parser and only the address is cut by hand.
            int firstColonIndx = resourceName.IndexOf("::");

            DeviceResource devRsc = new DeviceResource();
            devRsc.InterfaceType = Enum.GetName(typeof(HardwareInterfaceType), hwType);
            devRsc.InterfaceNumber = hwBoard;
            devRsc.SessionType = sessionType;

            int lastColonIndx;
            // Socket names keep the port in the address: "TCPIP0::host::5025::SOCKET" gives
            // "host::5025", while "GPIB0::7::INSTR" stops at the second separator and gives "7".
            if (resourceName.EndsWith("SOCKET"))
                lastColonIndx = resourceName.LastIndexOf("::");
            else lastColonIndx = resourceName.IndexOf("::", firstColonIndx + "::".Length);

            if (firstColonIndx > -1 && lastColonIndx > -1)
                devRsc.DeviceAddress = resourceName.Substring(firstColonIndx + "::".Length, lastColonIndx - firstColonIndx - "::".Length);

            return devRsc;
        }

        public bool OpenConnection(string address, string type)
        {
            ResourcesPool resources;
            double devNumPar;

            // Builds a full VISA name from the short form: "host:5025" becomes
            // "TCPIP::host::5025::SOCKET", "host" becomes "TCPIP::host::INSTR", and an address
            // already starting with TCPIP is passed through.
            if (type == "TCPIP")
            {
                if (address.ToUpper().StartsWith("TCPIP"))
                    return OpenConnection(address);
                else if (address.Contains(":"))
                    return OpenConnection(type + "::" + address.Replace(":", "::") + "::SOCKET");
                else
                    return OpenConnection(type + "::" + address + "::INSTR");
            }
            else if (type == "Serial")
            {
                //Serial port doesn't use search for devices logic, so we open it here
                return OpenConnection("ASRL" + address + "::INSTR");
            }
            else if (type == "GPIB")
            {
                // A numeric GPIB address such as "7" is looked up in the discovered GPIB
                // instruments; any other GPIB text is treated as a resource name by the string
                // overload.
                if (double.TryParse(address, out devNumPar))
                {
                    resources = SearchForResources(type + "?*INSTR");
                    return OpenConnection(resources.GetResource(address));
                }

                return OpenConnection(address);
            }
            else
            {
                throw new ArgumentException("Unsupported interface type " + type);
            }
        }

        public bool OpenConnection(string resourceAddress)
        {
            string resourceName;

            if (resourceAddress.ToUpper().StartsWith("ASRL"))
                resourceName = resourceAddress;
            else if (resourceAddress.ToUpper().StartsWith("TCPIP"))
            {
                // The address is uppercased before rebuilding, so "TCPIP::host:5025" becomes
                // "TCPIP::HOST::5025::SOCKET". Replacing "::" with ":" and then ":" with "::"
                // turns either separator style into "::".
                string address = resourceAddress.Replace("TCPIP::", "").ToUpper();
                if (address.EndsWith("::INSTR") || address.EndsWith("::SOCKET")) resourceName = resourceAddress; else
                resourceName = "TCPIP::" + (address.Contains(":") ? address.Replace("::", ":").Replace(":", "::") + "::SOCKET" : address + "::INSTR");
            }
            else if (resourceAddress.ToUpper().StartsWith("GPIB"))
                resourceName = resourceAddress;
            
            else if (resourceAddress.Contains(":"))
            {
                // A bare "host:5025" or "host::5025" becomes "TCPIP::host::5025::SOCKET"; anything
                // without a colon, such as "7", becomes "GPIB::7::INSTR" below.
                string address = resourceAddress.Replace("::", ":").Replace(":", "::");

                resourceName = "TCPIP::" + address + "::SOCKET";
            }
            else
                resourceName = "GPIB::" + resourceAddress + "::INSTR";

            DeviceResource devRsc = new DeviceResource();
            // Only DeviceAddress is filled, so the DeviceResource overload uses it as the whole
            // resource name through its null InterfaceType branch.
            devRsc.DeviceAddress = resourceName;

            return OpenConnection(devRsc);
        }

        //connection used in old form of getting resources from keysight
        public bool OpenConnection(DeviceResource devRsc)
        {
            string resourceName;

            if (devRsc.InterfaceType == null) resourceName = devRsc.DeviceAddress; // a whole resource name
            else if (devRsc.InterfaceType == (NationalInstruments.VisaNS.HardwareInterfaceType.Tcpip).ToString())
            {
                // Joins the parts as type, board number, address and session type, e.g. board 0,
                // address "7" and "INSTR" give a name ending in "0::7::INSTR".
                resourceName = devRsc.InterfaceType + ((int)devRsc.InterfaceNumber).ToString() +
                    "::" + devRsc.DeviceAddress + "::" + devRsc.SessionType;
            }
            else
            {
                resourceName = devRsc.InterfaceType + ((int)devRsc.InterfaceNumber).ToString() +
                    "::" + devRsc.DeviceAddress + "::" + devRsc.SessionType;
            }

            try
            {
                ResourceManager rscMgr = ResourceManager.GetLocalManager();
                // The session is cast to MessageBasedSession; the stored termination settings are
                // then applied because the property setters skip the session while it is null.
                _session = (Session)rscMgr.Open(resourceName);

                ((MessageBasedSession)_session).TerminationCharacterEnabled = TerminationCharacterEnabled;
                ((MessageBasedSession)_session).TerminationCharacter = TerminationCharacter;
                ((Session)_session).SynchronizeCallbacks = true;
                // Marking the connection open here is what lets ExecuteCommand start writing.
                _srqHandlerInstalled = true;

                return true;
            }
            catch (Exception ex)
            {
                string errMsg = ex.Message;
                // Any failure to open or configure the session is reported only as false; the
                // exception text is not passed on.
                return false;
            }
        }

        public Session GetTypedSession()
        {
            return _session;
        }

        public object getSession()
        {
            return _session;
        }

        public string Write(string command)
        {
            // Write is the only path that records the command in _lastRecord; the internal status
            // queries pass false.
            return ExecuteCommand(command, true);
        }

        public byte[] Read(int bytes)
        {
            lock (locker)
            {
                byte[] result = ((MessageBasedSession)_session).ReadByteArray(bytes);
                return result;
            }
        }

        public string ReadString(bool read_all = false)
        {
            lock (locker)
            {
                string buff;

                if (read_all)
                {
                    // Reads without a byte count, decodes as ASCII and strips trailing NUL bytes.
                    buff = ByteArrayToString(((MessageBasedSession)_session).ReadByteArray());
                }
                else
                {
                    buff = ((MessageBasedSession)_session).ReadString();
                }

                return (buff);
            }
        }

        private static string ByteArrayToString(byte[] ba)
        {
            return (Encoding.ASCII.GetString(ba).TrimEnd('\0'));
        }

        public int ReadInt()
        {
            // Throws a FormatException from int.Parse if the reply, once trimmed, is not a plain
            // integer.
            return int.Parse(ReadString().Trim());
        }

        public void EnableSRQ()
        {
            //*CLS - Clear Status Command clears the status data structures, including the device's error queue, standard event status
            //register, status byte register, and any other registers that are summarized in the status byte register. If *CLS immediately follows a program message terminator (<NL>), then the output queue and
            //the MAV bit are cleared along with the ESR. (IEEE 488.2, 10.3)

            //*SRE - .Programs and queries the bits in the Service Request Enable register. This register determines which bits from the
            //STB are summed into the MSS bit and the RQS bit. Clears the data structures referenced by the IEEE 488.2-1987 Status
            //Byte and the Standard Event registers. (IEEE 488.2, 10.35)
            int sre = 188;

            //*ESE - Programs and queries the bits in the enable register for the Standard Event Status group. The programming
            //determines which events of the Standard Event Status event register (see *ESR?) summarized in the ESB bit of the Status
            //Byte. The query reads the enable register. (IEEE 488.2, 10.10)
            int ese = 253;

            EnableSRQ(sre, ese);
        }

        public void EnableSRQ(int sre, int ese)
        {
            // *CLS goes first so stale events do not raise a request as soon as the enables are
            // set.
            ExecuteCommand("*CLS", false);
            ExecuteCommand("*SRE " + sre, false);
            ExecuteCommand("*ESE " + ese, false);
        }

        public int ReadSTB()
        {
            return (int)((MessageBasedSession)_session).ReadStatusByte();
        }

        public void WaitForSRQ()
        {
            System.DateTime timeout = new DateTime();
            int reg;

            reg = ReadSTB();
            // The timeout is measured from the first status read and compared after each 10 ms
            // sleep, so the wait can run slightly past _srqTimeoutSec.
            timeout = System.DateTime.Now.AddSeconds(_srqTimeoutSec);

            while ((reg & _stbFilter) <= 0)
            {
                reg = ReadSTB();
                Thread.Sleep(10);

                // If another thread closes the connection while this loop is polling, the wait
                // ends quietly without checking any register.
                if (!_srqHandlerInstalled) return;

                if (timeout.CompareTo(System.DateTime.Now) < 0) throw new DeviceErrorException("Device response timeout");
            }

            // Bits are handled in ascending order, and most handlers can throw, so a later bit is
            // skipped once an earlier one throws. For example, status 48 masked with 188 gives 48,
            // so ReadAvailableMessage runs first and ReadEventStatus is reached only if no message
            // could be read.
            reg &= _stbFilter;

            if ((reg & 4) > 0) // Check for Error Queue
                ReadError();

            if ((reg & 8) > 0) // Check for Questionable Data/Signal Status register
                ReadQuestionableStatus();

            if ((reg & 16) > 0) // Check the Message Available Bit
                ReadAvailableMessage();

            if ((reg & 32) > 0) // Check for Standard Event Register
                ReadEventStatus();

            if ((reg & 128) > 0) // Check for Operation Status Register
                ReadOperationStatus();
        }

        public void SetSRQTimeout(int timeout)
        {
            _srqTimeoutSec = timeout;
        }

		public bool CloseConnection()
        {
            // Returns false when never opened or already closed. _session keeps the disposed
            // object; only the cleared flag stops later writes.
            if (!_srqHandlerInstalled || _session == null) return false;

            ((Session)_session).Dispose();
            _srqHandlerInstalled = false;
            return true;
        }

        public void SetSTBFilter(int filter)
        {
            _stbFilter = filter;
        }

        public int GetSTBFilter()
        {
            return _stbFilter;
        }

        //-----------------------------------------------------
        // Private Functions
        //-----------------------------------------------------
        private string ExecuteCommand(string command, bool loging)
        {
            lock (locker)
            {
                // When not connected, the command is silently dropped, yet it is still returned as
                // if sent.
                if (_srqHandlerInstalled)
                {
                    ((MessageBasedSession)_session).Write(command);

                    if (IsLoggingEnabled()) Log.GPIBCommand(HardwareWorker.GetCaller() + " -> " + command);

                    if (loging) _lastRecord = command;
                }
            }
            return command;
        }

        private void ReadError()
        {
            string err;

            ExecuteCommand("SYSTEM:ERROR?", false);
            err = ReadString();

            // A reply starting with "0," or containing "No error" means the queue is empty; any
            // other reply is thrown with the last user command appended directly to it.
            if (err.Contains("No error") || err.StartsWith("0,")) return;

            //Clear error queue so no redundant messages will appear
            ExecuteCommand("*CLS", false);
            throw new DeviceErrorException(err + _lastRecord);
        }

        private void ReadQuestionableStatus()
        {
            int reg = 0;
            ExecuteCommand("STATus:QUEStionable:EVENt?", false);
            reg = ReadInt();

            // Bit 256 makes the whole register ignored, so 260 returns quietly while 4 clears the
            // status and throws.
            if ((reg & 256) > 0) return;

            if (reg != 0)
            {
                ExecuteCommand("*CLS", false); //Clear register
                throw new DeviceErrorException("Status questionable (register value: " + reg + ")");
            }
        }

        private void ReadAvailableMessage()
        {
            string result = null;

            // The status is cleared before reading the pending message.
            ExecuteCommand("*CLS", false);

            try
            {
                // A failed read is swallowed and nothing is thrown, but any string that is read,
                // even an empty one, is raised as DeviceInfoException.
                result = ReadString();
            }
            catch
            {
            }

            if (result != null)
            {
                throw new DeviceInfoException(result + _lastRecord);
            }
        }

        private void ReadEventStatus()
        {
            ExecuteCommand("*ESR?", false);
            int reg = ReadInt();

            // 60 = 4+8+16+32, the four error bits. So 1 or 65 returns here, and in the case of 65
            // the user-request bit is never printed. A value of 0 falls through, is logged and
            // matches no branch.
            if ((reg & 1) > 0 && (reg & 60) == 0) return; //All is ok

            Log.Error("ReadEventStatus: " + reg);

            //Query error
            if ((reg & 4) > 0)
            {
                // Each error bit asks the error queue. ReadError throws on the first real error,
                // so later bits are checked only when the queue reports no error.
                ReadError();
            }

            //Device dependent error
            if ((reg & 8) > 0)
            {
                ReadError();
            }

            //Execution error 
            if ((reg & 16) > 0)
            {
                ReadError();
            }

            //Command error
            if ((reg & 32) > 0)
            {
                ReadError();
            }

            //User request
            if ((reg & 64) > 0)
            {
                Console.Out.WriteLine("User request");
            }

            //Power on
            if ((reg & 128) > 0)
            {
                Console.Out.WriteLine("Power On");
            }
        }

        private void ReadOperationStatus()
        {
            int reg;
            ExecuteCommand("STATus:OPERation:EVENt?", false);
            reg = ReadInt();

            // Only the first set bit in the order 1, 2, 8, 32 is printed; 10 prints "Settling" and
            // never "Sweeping".
            if ((reg & 1) > 0)
            {
                Console.Out.WriteLine("Calibrating");
                return;
            }
            if ((reg & 2) > 0)
            {
                Console.Out.WriteLine("Settling");
                return;
            }
            if ((reg & 8) > 0)
            {
                Console.Out.WriteLine("Sweeping");
                return;
            }
            if ((reg & 32) > 0)
            {
                Console.Out.WriteLine("Wait for trigger");
                return;
            }
        }
    }
}
