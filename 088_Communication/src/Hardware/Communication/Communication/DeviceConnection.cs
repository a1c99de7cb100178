/*
 * Wraps a VISA instrument session for SCPI-style text commands. Open looks up a resource string
 * from the interface and address, opens it through Visa32, and stores the device handle that reads
 * and writes check first. Commands ending in *OPC wait for completion. TCPIP sessions poll the
 * status byte until a filtered bit appears, and other interfaces wait for a queued service-request
 * event. The status byte is then decoded bit by bit into queries of the error queue and status
 * registers, which throw IOException with the device reply and the last caller command. Close
 * clears the initialized flag so that a polling loop still running stops.
 */
using System;
using System.Threading;
using System.Text;
using System.IO;
using NationalInstruments.VisaNS;

namespace Daltalix.Hardware.Communication
{
    public class DeviceConnection:VisaSession
    {
        /// <summary>
        /// VISA event type, all-enabled-events selector and queuing mechanism passed to
        /// viEnableEvent, viWaitOnEvent and viDiscardEvents.
        /// </summary>
        const int VI_EVENT_SERVICE_REQ = 0x3FFF200B;
        const int VI_ALL_ENABLED_EVENTS = 0x3FFF7FFF;
        const int VI_QUEUE = 1;

        string viSession;
        /// <summary>
        /// Device session handle from viOpen; zero means not open, which CheckVisa and Close test.
        /// </summary>
        uint hVisa = 0;
        /// <summary>
        /// Last command written by a caller, appended to error messages; internal status queries
        /// pass checkstatus false so they leave it unchanged.
        /// </summary>
        string lastCommand;
        protected string Address;
        bool IsInitialized=false;
        public bool IsSRQEnabled { get; private set; }
        protected Comunication.Interfaces Iface;
        int SRQTimeoutSec = 10;
        /// <summary>
        /// Mask applied to the status byte before polling and decoding; with 0 no bit can pass, so
        /// WaitForStatusByte ends only by timeout or Close.
        /// </summary>
        int STBStatusFilter = 0xFF;

        public void Open()
        {
            Init();
            //Open with VISA32.DLL
            if (viSession==null) viSession = FindInstrument(Iface, Address);
            if (viSession==null) throw new IOException("No instrument found at "+Iface+"  "+Address);
            HandleStatus(Visa32.viOpen(SessionHandle, viSession, 0, 0, out hVisa));
            IsInitialized = true;
        }

        public void Write(string command)
        {
            Write(command, true);
        }


        void Write(string command, bool checkstatus)
        {
            CheckVisa();
            if (checkstatus) lastCommand = command;
            // A command already ending in *OPC takes the completion path, so Write and WriteSafe
            // share the same status handling.
            if (command.EndsWith("*OPC")) SendCommand_OPC(command);
            else SendCommand(command);
        }

        void SendCommand(string command)
        {
            uint rettemp;
            HandleStatus(Visa32.viWrite(hVisa, command, (uint)command.Length, out rettemp));
        }

        /// <summary>
        /// Writes the command. If SRQ is enabled, *OPC is appended and the command completion is awaited.
        /// SRQ has to be enabled by EnableSRQ function.
        /// </summary>
        /// <param name="command"></param>
        public void WriteSafe(string command)
        {
            if (!IsSRQEnabled)
            {
                Write(command);
                return;
            }
            // Example: "INIT" becomes "INIT;*OPC", so the device sets operation complete once INIT
            // has finished.
            if (!command.EndsWith(";")) command += ";";
            command += "*OPC";
            SendCommand_OPC(command);
        }

        /// <summary>
        /// Sends a command waiting for completion and evaluates the status byte of the device.
        /// TCPIP devices are polled, other interfaces wait for a service request.
        /// </summary>
        /// <param name="command">Command to write to the device</param>
        void SendCommand_OPC(string command)
        {
            if (Iface == Comunication.Interfaces.TCPIP) SendCommand_Poll(command);
            else SendCommand_SRQ(command);
        }

        /// <summary>
        /// Sends a command and waits for the service request event of the device.
        /// </summary>
        /// <param name="command">Command to write to the device</param>
        void SendCommand_SRQ(string command)
        {
            uint eventType;
            uint eventContext;
            uint newTimeout;

            Console.WriteLine(command);
            // Clearing status first keeps an old pending request from satisfying the wait below.
            Write("*CLS", false);
            // Events are enabled before the write so that a request raised quickly is queued
            // rather than lost.
            HandleStatus(Visa32.viEnableEvent(hVisa, VI_EVENT_SERVICE_REQ, VI_QUEUE, 0u));
            SendCommand(command);
            // Seconds to milliseconds; the default 10 gives 10000.
            newTimeout = (uint)(SRQTimeoutSec * 1000);
            HandleStatus(Visa32.viWaitOnEvent(hVisa, VI_EVENT_SERVICE_REQ, newTimeout, out eventType, out eventContext));
            if (eventType != VI_EVENT_SERVICE_REQ) throw new IOException("Service request finished with error " + eventType);
            Visa32.viClose(eventContext);
            // Drops any further queued requests so that the next call waits for a fresh one.
            HandleStatus(Visa32.viDiscardEvents(hVisa, VI_ALL_ENABLED_EVENTS, VI_QUEUE));
            HandleStatusByte(ReadSTB());
        }

        /// <summary>
        /// Sends a command and polls the status byte of the device.
        /// </summary>
        /// <param name="command">Command to write to the device</param>
        void SendCommand_Poll(string command)
        {
            SendCommand(command);
            HandleStatusByte(WaitForStatusByte());
        }

        void HandleStatusByte(int stb)
        {
            // Example: stb 0x24 with filter 0xFF queries the error queue (bit 2) and then the
            // event status register (bit 5); bits 0, 1 and 6 are never decoded.
            stb &= STBStatusFilter;
            if ((stb & 4) > 0) CheckErrorQueue();
            if ((stb & 8) > 0) CheckQuestionableStatus();
            if ((stb & 16) > 0) CheckMessageAvailable();
            if ((stb & 32) > 0) CheckEventStatus();
            if ((stb & 128) > 0) CheckOperationStatus();
        }

        int WaitForStatusByte()
        {
            int stb = ReadSTB();
            DateTime deadline = DateTime.Now.AddSeconds(SRQTimeoutSec);
            // Polls every 10 ms until a filtered bit is set or the deadline passes.
            while ((stb & STBStatusFilter) <= 0)
            {
                stb = ReadSTB();
                Thread.Sleep(10);
                // A Close on another thread ends the wait with -1.
                if (!IsInitialized) return -1;
                if (deadline.CompareTo(DateTime.Now) < 0) throw new IOException("Device response timeout");
            }
            return stb;
        }


        public string ReadString()
        {
            uint retCount;
            uint msgSize;
            byte[] buf;
            StringBuilder data;

            CheckVisa();
            msgSize = 1024;
            buf = new byte[msgSize];
            HandleStatus(Visa32.viRead(hVisa, buf, msgSize, out retCount));
            data = new StringBuilder(Encoding.ASCII.GetString(buf, 0, (int)retCount));
            // A read that fills the whole buffer is taken to mean more data follows; a 2500-byte
            // reply arrives as 1024, 1024 and 452 bytes.
            while (retCount == msgSize)
            {
                HandleStatus(Visa32.viRead(hVisa, buf, msgSize, out retCount));
                data.Append(Encoding.ASCII.GetString(buf, 0, (int)retCount));
            }
            return data.ToString();
        }

        public byte[] Read(int length)
        {
            uint returnCount;
            CheckVisa();
            byte[] responseBytes = new byte[length];
            int status = Visa32.viRead(hVisa, responseBytes, (uint)length, out returnCount);
            // Only negative VISA statuses go to HandleStatus; non-negative completion codes are
            // accepted as they are.
            if (status < 0) HandleStatus(status);
            // Shorter replies are trimmed, so the array length equals the number of bytes
            // received.
            if (returnCount < (uint)length) Array.Resize(ref responseBytes, (int)returnCount);
            return responseBytes;
        }

        public int ReadInt()
        {
            // int.Parse throws FormatException if the trimmed reply is not a plain integer.
            return int.Parse(ReadString().Trim());
        }

        public string Query(string query)
        {
            CheckVisa();
            Write(query);
            return ReadString();
        }

        public int ReadSTB()
        {
            uint value;
            HandleStatus(Visa32.viReadSTB(hVisa, out value));
            return (int)value;
        }

        /// <summary>
        /// Enables the service request with the standard parameters for SCPI commands (Service Request Enable Register=0xAC, Event Status Enable Register=0xFF)
        /// </summary>
        public void EnableSRQ()
        {
            // 172 is 0xAC = 128+32+8+4, which enables requests for operation status, the event
            // status summary, questionable status and the error queue; 255 enables every event
            // status bit.
            EnableSRQ(172, 255);
        }
        public void EnableSRQ(int sre, int ese)
        {
            //Clear last message
            Write("*CLS");
            Write("*SRE " + sre);
            Write("*ESE " + ese);
            // From here on WriteSafe appends *OPC and waits for completion.
            IsSRQEnabled = true;
        }

        void CheckErrorQueue()
        {
            string result;
            Write("SYSTEM:ERROR?", false);
            result = ReadString();
            // A SCPI error queue answers with code 0 when it is empty; any other entry clears the
            // registers and is thrown.
            if (result.Contains("No error") || result.StartsWith("0,")) return;
            //Reset SystemError register after an error
            Write("*CLS", false);
            throw new IOException(result + lastCommand);
        }

        void CheckQuestionableStatus()
        {
            int reg;
            Write("STATus:QUEStionable:EVENt?", false);
            reg = ReadInt();
            if (reg != 0)
            {
                Write("*CLS", false);
                throw new IOException("Status questionable (register value: " + reg + ")");
            }
        }

        void CheckMessageAvailable()
        {
            string reg = null;

            //Reset register (Required after an error)
            Write("*CLS", false);
            try
            {
                reg = ReadString();
            }
            catch
            {
            }
            // Any text still readable after *CLS counts as an error message; a failed read leaves
            // reg null, and then nothing is thrown.
            if (reg!=null) throw new IOException(reg + lastCommand);
        }

        void CheckEventStatus()
        {
            int reg;
            Write("*ESR?", false);
            reg = ReadInt();
            // Bit 0 (operation complete) means the command ended normally, so the other bits are
            // skipped; bits 2 to 5 are the IEEE 488.2 query, device, execution and command errors,
            // each reported through the error queue.
            if ((reg & 1) > 0) return;
            if ((reg & 4) > 0) CheckErrorQueue();
            if ((reg & 8) > 0) CheckErrorQueue();
            if ((reg & 16) > 0) CheckErrorQueue();
            if ((reg & 32) > 0) CheckErrorQueue();
            if ((reg & 64) > 0) Console.WriteLine("User request");
            if ((reg & 128) > 0) Console.WriteLine("Power On");
        }

        void CheckOperationStatus()
        {
            int reg;
            Write("STATus:OPERation:EVENt?", false);
            reg = ReadInt();
            // Only the first matching bit in this order is printed, and none of them raises an
            // error.
            if ((reg & 1) > 0) Console.WriteLine("Calibrating");
            else if ((reg & 2) > 0) Console.WriteLine("Settling");
            else if ((reg & 8) > 0) Console.WriteLine("Sweeping");
            else if ((reg & 32) > 0) Console.WriteLine("Wait for trigger");
        }

        public void SetSTBFilter(int val)
        {
            STBStatusFilter = val;
        }

        public int GetSTBFilter()
        {
            return STBStatusFilter;
        }

        /// <summary>
        /// Timeout in seconds for service request evaluation.
        /// </summary>
        public void SetSRQTimeout(int sec)
        {
            SRQTimeoutSec = sec;
        }

        public void Close()
        {
            // Cleared first so that a WaitForStatusByte still running returns.
            IsInitialized = false;
            if (hVisa == 0) return;
            Visa32.viClose(hVisa);
            hVisa = 0;
            Visa32.viClose(SessionHandle);
            SessionHandle = 0;
        }

        void CheckVisa()
        {
            // Every read and write needs an open handle, so an unopened or closed connection fails
            // here before any VISA call.
            if (hVisa == 0)
                throw new IOException("Device not conneccted");
        }
    }
}
