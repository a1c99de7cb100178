/*
 * Wraps a VISA message-based session so callers can find instruments, open and close a connection,
 * exchange text or bytes, and react to service requests. SearchForResources turns VISA resource
 * strings into DeviceResource entries, and OpenConnection picks one of them by session name. Reads
 * and writes lock m_synch. Once SRQ is enabled, a waiting Write resets m_SRQ, sends, and then
 * blocks until ServiceRequest sets it. The handler masks the status byte with SRQfilter and calls
 * private query methods that raise exceptions for device problems; these are stored in m_SRQError
 * for WaitForSRQ to rethrow.
 */
using System;
using Daltalix.Hardware.Communication;

namespace VisaInstrumentDriver
{
	internal partial class VisaCommunication : ICommunication
	{
		private readonly object m_synch;
		private bool deviceOpen;
		private NationalInstruments.VisaNS.MessageBasedSession session;
		private string lastCommand;
		/// <summary>
		/// Auto-reset, so each Set releases one blocked Write and the signal is consumed.
		/// </summary>
		private System.Threading.AutoResetEvent m_SRQ;
		private bool srqEnabled;
		/// <summary>
		/// Cleared at the start of every service request, so it only holds the error from the
		/// latest one.
		/// </summary>
		private Exception m_SRQError;
		private int srqTimeout;
		/// <summary>
		/// ANDed with the status byte in ServiceRequest. The default 0xBC keeps bits 2, 3, 4, 5 and
		/// 7, which are exactly the bits the handler dispatches on.
		/// </summary>
		private int SRQfilter;
		protected bool terminationCharacterEnabled;
		protected byte terminationCharacter;

		public bool TerminationCharacterEnabled
		{
			get { return terminationCharacterEnabled; }
			set { terminationCharacterEnabled = value; }
		}

        public byte TerminationCharacter
        {
            get { return terminationCharacter; }
            set { terminationCharacter = value; }
        }

        public ResourcesPool SearchForResources(string filter)
        {
            var resources = new ResourcesPool();

            NationalInstruments.VisaNS.ResourceManager rm = 
                (NationalInstruments.VisaNS.ResourceManager)NationalInstruments.VisaNS.ResourceManager.GetLocalManager();

            string[] allResources;
            // A failing search gives an empty pool, but a search that returns nothing throws.
            try
            {
                allResources = rm.FindResources(filter);
            }
            catch
            {
                return resources;
            }

            if (allResources == null || allResources.Length == 0)
                throw new Exception("No VISA resource found on your system!");

            foreach (var resource in allResources)
            {
                var testResource = new DeviceResource();

                NationalInstruments.VisaNS.HardwareInterfaceType type;
                short index;
                string rawResource;

                Console.WriteLine("VISAWorker: " + resource);
                rm.ParseResource(resource, out type, out index, out rawResource);

                testResource.InterfaceNumber = index;
                testResource.InterfaceType = Enum.GetName(typeof(NationalInstruments.VisaNS.HardwareInterfaceType), type);
                testResource.SessionType = rawResource;

                // The device address is the text between the first and second "::". For
                // "GPIB0::22::INSTR", the first "::" is at 5 and the next is at 9, so Substring(7,
                // 2) gives "22".
                var SessionTypeIndex = resource.IndexOf("::");
                if (SessionTypeIndex > -1)
                {
                    var endResourceIndex = resource.IndexOf("::", SessionTypeIndex + 1);
                    if (endResourceIndex > -1)
                        testResource.DeviceAddress = resource.Substring(SessionTypeIndex + "::".Length, endResourceIndex - (SessionTypeIndex + "::".Length));
                }

                resources.Add(testResource);
            }

            return resources;
        }

		public bool OpenConnection(string session, string resource)
        {
            // The resource prefix plus "?*INSTR" forms the VISA search pattern, and session
            // selects one match from the pool.
            var availableResources = SearchForResources(resource + "?*INSTR");
            return OpenConnection(availableResources.GetResource(session));
        }

        public object getSession()
        {
            return this.session;
        }

        public string Write(string data)
        {
            // Public writes wait for a service request when SRQ is enabled, and they record the
            // command for error messages.
            return this.Write(data, true);
		}

		public byte[] Read(int numOfBytesToRead)
		{
			lock (this.m_synch)
			{
				return session.ReadByteArray(numOfBytesToRead);
			}
		}

		public string ReadString(bool endWithCRLF = false)
		{
			lock (this.m_synch)
			{
				string result;

				// The CRLF path reads raw bytes and decodes them as ASCII with trailing NULs
				// removed; otherwise the session's own string read is used.
				if (endWithCRLF)
					result = StripNulls(session.ReadByteArray());
				else
					result = session.ReadString();
				
				return result;
			}
		}

		private static string StripNulls(byte[] data)
		{
			// new char[1] holds a single '\0', so TrimEnd strips trailing NUL characters only.
			return System.Text.Encoding.ASCII.GetString(data).TrimEnd(new char[1]);
		}

		public int ReadInt()
		{
			return int.Parse(ReadString().Trim());
		}

        public void EnableSRQ()
        {
            // SRE 0xBC matches the default filter; ESE 0xFD enables every event bit except bit 1.
            this.EnableSRQ(0xBC, 0x00FD);
        }

		public void EnableSRQ(int SRE, int ESE)
		{
			// These writes pass wait=false so they never block on SRQ. The srqEnabled check keeps
			// the handler from being attached twice.
			this.Write("*CLS", false);
			this.Write("*SRE " + SRE, false);
			this.Write("*ESE " + ESE, false);
			if (!srqEnabled)
			{
				session.ServiceRequest += ServiceRequest;
				session.EnableEvent(NationalInstruments.VisaNS.MessageBasedSessionEventType.ServiceRequest, NationalInstruments.VisaNS.EventMechanism.Handler);
			}
			srqEnabled = true;
		}

		public int ReadSTB()
		{
			return (int)session.ReadStatusByte();
		}

		public void WaitForSRQ()
		{
			// Does not block; it only rethrows an error captured by the last service request.
			if (m_SRQError != null)
				throw m_SRQError;
		}

		public void SetSRQTimeout(int timeout)
		{
			srqTimeout = timeout;
		}

        public bool CloseConnection()
        {
            // Returns false when there is no session or it is already closed.
            if (session != null && deviceOpen)
            {
                session.Dispose();
                deviceOpen = false;
                return true;
            }
            return false;
        }

		public void SetSTBFilter(int filter)
		{
            SRQfilter = filter;
		}

        public int GetSTBFilter()
        {
            return SRQfilter;
        }

		void ServiceRequest(object sender, NationalInstruments.VisaNS.MessageBasedSessionEventArgs e)
		{
			m_SRQError = null;

			// Non-GPIB sessions skip status handling and just release the waiting writer.
			if (!(sender is NationalInstruments.VisaNS.GpibSession))
			{
				m_SRQ.Set();
				return;
			}

			try
			{
				// Example: an STB of 0x24 masked with 0xBC stays 0x24, so DeviceError runs and
				// then Event. An exception from one call skips the later ones.
				int STB = this.ReadSTB() & SRQfilter;
				if ((STB & (1 << 2)) > 0)
					this.DeviceError();
				if ((STB & (1 << 3)) > 0)
					this.QuestionableStatus();
				if ((STB & (1 << 4)) > 0)
					this.DeviceInfo();
				if ((STB & (1 << 5)) > 0)
					this.Event();
				if ((STB & (1 << 7)) > 0)
					this.OperationalStatus();
			}
			catch (Exception ex)
			{
				//unexpected exception, so save it
				m_SRQError = ex;
			}

            // Reached after captured errors too, so the blocked writer is always released.
            m_SRQ.Set();
		}

        private string Write(string data, bool wait)
        {
            bool waitForSrq;
            lock (this.m_synch)
            {
                if (!deviceOpen)
                    return data;
                // Internal queries pass wait=false, so the handler's own writes neither block on
                // m_SRQ nor replace lastCommand. The lock is released before WaitOne so the
                // handler can use the session.
                waitForSrq = srqEnabled && wait;
                if (waitForSrq)
                    m_SRQ.Reset();
                session.Write(data);
                if (wait)
                    lastCommand = data;
            }
            if (waitForSrq)
                m_SRQ.WaitOne();
            return data;

        }

		private void DeviceError()
		{
			string s;

			this.Write("SYSTEM:ERROR?", false);

			//read buffer
			
			s = ReadString();
			
			// A reply beginning "0," means an empty error queue.
			if (s.StartsWith("0,"))
				return;

			this.Write("*CLS", false);
			throw new DeviceErrorException(s + lastCommand);
		}

		private void DeviceInfo()
		{
			string devInfo = null;

			// Any reply that can be read is raised as a DeviceInfoException, and read failures are
			// swallowed.
			this.Write("*CLS", false);

			try
			{
				devInfo = ReadString();
			}
			catch { }
			if (devInfo != null)
			{
				throw new DeviceInfoException(devInfo + lastCommand);
			}
		}

		private void Event()
		{
			int eventSTB;

			this.Write("*ESR?", false);
			eventSTB = ReadInt();
			// 60 covers bits 2–5. A register of 0x01 returns here; 0x11 has bit 4 set and goes on
			// to DeviceError.
			if ((eventSTB & (1 << 0)) > 0 && (eventSTB & 60) == 0)
				return;

			if ((eventSTB & (1 << 2)) > 0)
				this.DeviceError();
			if ((eventSTB & (1 << 3)) > 0)
				this.DeviceError();
			if ((eventSTB & (1 << 4)) > 0)
				this.DeviceError();
			if ((eventSTB & (1 << 5)) > 0)
				this.DeviceError();
			if ((eventSTB & (1 << 6)) > 0)
				Console.Out.WriteLine("User request");
			if ((eventSTB & (1 << 7)) > 0)
				Console.Out.WriteLine("Power On");
		}

		private void OperationalStatus()
		{
			int OperationalSTB;

			this.Write("STATus:OPERation:EVENt?", false);

			OperationalSTB = ReadInt();

			// The else-if chain reports only the lowest matching bit.
			if ((OperationalSTB & (1 << 0)) > 0)
			{
			    Console.Out.WriteLine("Calibrating");
			}
            else if ((OperationalSTB & (1 << 1)) > 0)
            {
                Console.Out.WriteLine("Settling");
            }
            else if ((OperationalSTB & (1 << 3)) > 0)
			{
				Console.Out.WriteLine("Sweeping");
			}
			else if ((OperationalSTB & (1 << 5)) > 0)
			{
                Console.Out.WriteLine("Wait for trigger");
			}
		}

		private void QuestionableStatus()
		{
			int StatusSTB;

			this.Write("STATus:QUEStionable:EVENt?", false);

			StatusSTB = ReadInt();
			// When bit 8 is set, the whole register is ignored.
			if ((StatusSTB & (1 << 8)) > 0)
				return;

			this.Write("*CLS", false);
			throw new DeviceErrorException("Status questionable (register value: " + StatusSTB + ")");
		}

		public VisaCommunication()
		{
			m_synch = new object();
			lastCommand = string.Empty;
			srqTimeout = 10;
			m_SRQ = new System.Threading.AutoResetEvent(false);
            SRQfilter = 0xBC;
			// 13 is carriage return.
			terminationCharacter = 13;
		}
	}
}
