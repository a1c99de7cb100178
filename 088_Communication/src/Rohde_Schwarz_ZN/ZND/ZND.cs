/*
 * Wraps a NI-VISA message-based instrument session: it finds resources, writes commands, reads
 * replies and can tie each write to the instrument's service request (SRQ). Reads and writes share
 * readMutex. With SRQ enabled, WriteWorker writes, releases the lock and waits on waitEvent until
 * session_ServiceRequest has read the status byte, queried the flagged registers through the Check
 * methods and set the event. Errors found in the handler are kept in threadEx and only surface
 * when WaitForSRQ is called. Writes do nothing while termCharEnabled is false, and EnableSRQ needs
 * an existing session.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Daltalix.Hardware.Communication
{
    internal partial class ZND : ICommunication
    {
		private readonly Object readMutex = new Object();
		private bool termCharEnabled = false;
        protected Boolean TermCharEnabled = false;

		/// <summary>
		/// Held as Object and cast to MessageBasedSession wherever it is used.
		/// </summary>
		private Object session = null;
        /// <summary>
        /// Despite the name, this holds the last command written with storeCommand set, and it is
        /// appended to error messages.
        /// </summary>
        private string deviceDescriptor = string.Empty;

        /// <summary>
        /// WriteWorker creates a new AutoResetEvent here for each waiting write, and the SRQ
        /// handler sets it.
        /// </summary>
        private Object waitEvent = null;

        private bool srqEnabled = false;

        private Object threadEx = null;

        /// <summary>
        /// The SRQ wait in WriteWorker takes this value in seconds.
        /// </summary>
        private int srqTimeout = 10;

        /// <summary>
        /// Per thread, so only writes made from the handler's own thread skip the SRQ wait;
        /// otherwise the handler's queries would wait on an event that only the handler itself
        /// sets.
        /// </summary>
        [ThreadStatic]
        private static bool inSrqHandler;

        /// <summary>
        /// 188 keeps status byte bits 4, 8, 16, 32 and 128, which are the bits the handler tests.
        /// </summary>
        private int stbFilter = 188;

        public Boolean TerminationCharacterEnabled
        {
            get { return TermCharEnabled; }
            set { TermCharEnabled = value; }
        }

        protected Byte TermChar = 13;
        public byte TerminationCharacter
        {
            get { return TermChar; }
            set { TermChar = value; }
        }

        /// <summary>
        /// Get and set both throw NotSupportedException; the only wait time in this code is
        /// srqTimeout.
        /// </summary>
        public int Timeout
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// If FindResources throws, an empty pool is returned, but a null or empty result throws
        /// instead. The device address is the text between the first and second "::", so
        /// "GPIB0::20::INSTR" gives "20".
        /// </summary>
        public ResourcesPool SearchForResources(string pFilter)
        {
            ResourcesPool devsResourcesPool;
            DeviceResource resource = null;

            devsResourcesPool = new ResourcesPool();

            var rm = (NationalInstruments.VisaNS.ResourceManager)NationalInstruments.VisaNS.ResourceManager.GetLocalManager();
            string[] list = null;

            try
            {
                list = rm.FindResources(pFilter);
            }
            catch
            {
                return devsResourcesPool;
            }

            if (list == null || list.Length == 0)
            {
                throw new Exception("No VISA resource found on your system!");
            }

            for (int x = 0; x < list.Length; x++)
            {
                string devAddress = list[x];
                Console.WriteLine("VISAWorker: " + devAddress);

				resource = new DeviceResource();
				NationalInstruments.VisaNS.HardwareInterfaceType intfType;
				short intfNum;
				string resourceClass;
	            rm.ParseResource(devAddress, out intfType, out intfNum, out resourceClass);
		      	resource.InterfaceType = Enum.GetName(typeof(NationalInstruments.VisaNS.HardwareInterfaceType), intfType);
			    resource.InterfaceNumber = intfNum;
				resource.SessionType = resourceClass;

				int index = devAddress.IndexOf("::");
				int index2 = devAddress.IndexOf("::", index + 1);

				if (index > -1 && index2 > -1)
					resource.DeviceAddress = devAddress.Substring(index + "::".Length, index2 - (index + "::".Length));

                devsResourcesPool.Add(resource);
			}

            return devsResourcesPool;
		}

        /// <summary>
        /// Appends "?*INSTR" to the filter and passes the resource matching the descriptor to the
        /// overload that takes a resource.
        /// </summary>
        public bool OpenConnection(string pDeviceDescriptor, string resourceFilter)
        {
            return OpenConnection(SearchForResources(resourceFilter + "?*INSTR").GetResource(pDeviceDescriptor));
        }

		public object getSession()
		{
			return session;
		}

        public string Write(string message)
        {
			return WriteWorker(message, true);
        }

        /// <summary>
        /// The argument is passed as the count to ReadByteArray.
        /// </summary>
        public byte[] Read(int ByteIndex)
        {
            lock (readMutex)
                return ((NationalInstruments.VisaNS.MessageBasedSession)session).ReadByteArray(ByteIndex);
        }

		public string ReadString()
		{
            lock (readMutex)
                return ((NationalInstruments.VisaNS.MessageBasedSession)session).ReadString();
		}

		public int ReadInt()
		{
			// Int32.Parse throws FormatException if the trimmed reply is not an integer.
			return Int32.Parse(ReadString().Trim());
		}

		public void EnableSRQ()
		{
            int opc = 188;
            int ese = 253;

            EnableSRQ(opc, ese);
		}

        
		/// <summary>
		/// The *CLS, *SRE and *ESE writes are sent on every call, but the handler is attached only
		/// once because of srqEnabled. On a repeat call srqEnabled is already true, so each of
		/// these three writes waits for a service request or the timeout.
		/// </summary>
		public void EnableSRQ(int sre, int ese)
		{
            WriteWorker("*CLS", false);
			WriteWorker("*SRE " + sre, false);
			WriteWorker("*ESE " + ese, false);

			if (!srqEnabled)
			{
				((NationalInstruments.VisaNS.MessageBasedSession)session).ServiceRequest += new NationalInstruments.VisaNS.MessageBasedSessionEventHandler(session_ServiceRequest);

				((NationalInstruments.VisaNS.MessageBasedSession)session).EnableEvent(NationalInstruments.VisaNS.MessageBasedSessionEventType.ServiceRequest, NationalInstruments.VisaNS.EventMechanism.Handler);
			}

			srqEnabled = true;
		}

		public int ReadSTB()
		{
			return (int)((NationalInstruments.VisaNS.MessageBasedSession)session).ReadStatusByte();
		}

		/// <summary>
		/// Does not wait. It only rethrows an exception stored by the last handler run, and
		/// threadEx is cleared only when the next handler run starts.
		/// </summary>
		public void WaitForSRQ()
		{
			if (threadEx != null)
				throw (Exception)threadEx;
        }

        public void SetSRQTimeout(int theTimeout)
		{
			srqTimeout = theTimeout;
		}
        

        /// <summary>
        /// Clearing termCharEnabled makes a second call return false and turns later writes into
        /// no-ops. The session reference itself is kept.
        /// </summary>
        public Boolean CloseConnection()
        {
            if (!termCharEnabled)
                return false;

            if (session == null)
                return false;

            ((NationalInstruments.VisaNS.MessageBasedSession)session).Dispose();

            termCharEnabled = false;

            return true;
        }

        public void SetSTBFilter(int filter)
        {
            stbFilter = filter;
        }

        public int GetSTBFilter()
        {
            return stbFilter;
        }

        /// <summary>
        /// Only GpibSession senders have their registers checked, but waitEvent is set for every
        /// sender. Any exception from a check is stored, not thrown, so the waiting writer is still
        /// released.
        /// </summary>
        private void session_ServiceRequest(object sender, NationalInstruments.VisaNS.MessageBasedSessionEventArgs e)
        {
            threadEx = null;
            inSrqHandler = true;

            if (sender is NationalInstruments.VisaNS.GpibSession)
            {
                try
                {
                    // Bits outside stbFilter are ignored. For example, a status byte of 36 with
                    // the default filter calls CheckError and then CheckMAV.
                    int stb = ReadSTB() & stbFilter;
				    if ((stb&4)>0)
					    CheckError();
				    if ((stb&8)>0)
					    CheckQuestinable();
				    if ((stb&16)>0)
					    CheckESR();
				    if ((stb&32)>0)
					    CheckMAV();
				    if ((stb&128)>0)
					    CheckOPER();
                }
			    catch(Exception ex)
			    {
				    threadEx = ex;
			    }
            }

            inSrqHandler = false;
            ((System.Threading.EventWaitHandle)waitEvent).Set();
        }


        private string WriteWorker(string message, bool storeCommand)
        {
            lock (readMutex)
            {
                if (!termCharEnabled)
                    return message;

                // The event is created before the write so that a service request raised right
                // after the write is not missed.
                System.Threading.WaitHandle srqEvent = null;
                if (srqEnabled && !inSrqHandler)
                {
                    waitEvent = new System.Threading.AutoResetEvent(false);
                    srqEvent = (System.Threading.WaitHandle)waitEvent;
                }

                ((NationalInstruments.VisaNS.MessageBasedSession)session).Write(message);

                if (srqEvent != null)
                {
                    // The lock is released while waiting so the handler's own reads and writes can
                    // take readMutex. It is taken again in finally so the enclosing lock statement
                    // exits a lock it holds. The wait ends at the signal or after srqTimeout
                    // seconds, whichever comes first.
                    System.Threading.Monitor.Exit(readMutex);
                    try
                    {
                        srqEvent.WaitOne(TimeSpan.FromSeconds(srqTimeout));
                    }
                    finally
                    {
                        System.Threading.Monitor.Enter(readMutex);
                    }
                }

                if (storeCommand)
                    deviceDescriptor = message;
            }

            return message;
        }


		/// <summary>
		/// Check Error Queue
		/// </summary>
		private void CheckError()
		{
			string s;

			WriteWorker("SYSTEM:ERROR?", false);
			s = ReadString();

            // A reply starting with "0," means the error queue is empty.
            if (s.StartsWith("0,"))
				return;

			WriteWorker("*CLS", false);

			throw new DeviceErrorException(s + deviceDescriptor);
		}

		/// <summary>
		/// Check Questionable States
		/// </summary>
		private void CheckQuestinable()
		{
            int s;

            WriteWorker("STATus:QUEStionable:EVENt?", false);
            s = ReadInt();

			// The method returns without error only when bit 256 is set; otherwise it clears
			// status and throws with the register value.
			if ((s&256)>0)
				return;

			 WriteWorker("*CLS", false);

			throw new DeviceErrorException("Status questionable (register value: " + s + ")");
		}

		/// <summary>
		/// Check pending message
		/// </summary>
		private void CheckESR()
		{
            // A failed read is swallowed and treated as no message. A successful read is thrown as
            // a DeviceInfoException.
            string s = null;

            WriteWorker("*CLS", false);

            try
            {
                s = ReadString();
            }
            catch { }

            if (s != null)
			{
                throw new DeviceInfoException(s + deviceDescriptor);
			}
		}

		/// <summary>
		/// Check Event Status Register
		/// </summary>
		private void CheckMAV()
		{
			int s;
			WriteWorker("*ESR?", false);
			s = ReadInt();

			// 60 covers bits 4 to 32. For example, 1 returns at once, while 5 calls CheckError,
			// which may throw and skip the later checks.
			if ((s&1)>0 && (s&60)==0)
				return;

			if ((s&4)>0)
				CheckError();
			if ((s&8)>0)
				CheckError();
			if ((s&16)>0)
				CheckError();
			if ((s&32)>0)
				CheckError();

			if ((s&64)>0)
				System.Console.Out.WriteLine( "User request" );

			if ((s&128)>0)
				System.Console.Out.WriteLine( "Power On" );
		}
        
		/// <summary>
		/// Check Measurement Events
		/// </summary>
		private void CheckOPER()
		{
			{
				int s;
				WriteWorker("STATus:OPERation:EVENt?", false);
				s = ReadInt();
				// Only the first set bit in the order 1, 2, 8, 32 is reported. For example, 10
				// prints only "Settling".
				if ((s&1)>0)
				{
					System.Console.Out.WriteLine( "Calibrating" );
					return;
				}
				if ((s&2)>0)
				{
					System.Console.Out.WriteLine( "Settling" );
					return;
				}
                if ((s & 8) > 0)
                {
                    System.Console.Out.WriteLine("Sweeping");
                    return;
                }
                if ((s & 32) > 0)
                {
                    System.Console.Out.WriteLine("Wait for trigger");
                    return;
                }
            }
		}
	}
}
