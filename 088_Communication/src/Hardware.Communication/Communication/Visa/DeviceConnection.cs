/*
 * Wraps one VISA session to a SCPI instrument. Open finds or uses the resource string, opens the
 * handle, takes a shared lock and resets the termination settings; Close releases the locks and
 * the handle. Writes either go straight to the device or, for commands ending in *OPC, wait for a
 * service request. That path reads the status byte and sends each set bit to a pluggable
 * IStbHandler or to a built-in handler that queries the status registers and throws IOException on
 * errors. Most native calls run under one static lock, so I/O on every instance in the process is
 * serialized.
 */
using Daltalix.Common;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Elvadex.Hardware.Visa
{
   /// <summary>
   /// Communication via IEEE-488 bus or USB
   /// </summary>
   public class DeviceConnection : VisaSession
   {
      #region static
      /// <summary>
      /// Set to true to log all SCPI commands and responses
      /// </summary>
      public static bool LogCommands = false;

      /// <summary>
      /// Set to true to profile each command sent via WriteSafe command
      /// </summary>
      public static bool ProfileWriteSafeCommands = false;

      /// <summary>
      /// Default terminator character <cr>
      /// </summary>
      public const byte DEFAULT_TERMINATION_CHARACTER = 13;

      /// <summary>
      /// Synchronization object
      /// </summary>
      private static readonly object _syncObject = new object();

      /// <summary>
      /// Unique identifier used as access key when locking devices
      /// </summary>
      public static readonly System.Guid Guid = System.Guid.NewGuid();
      #endregion

      /// <summary>
      /// Native session handle. Zero means closed, and Open, Close and CheckConnection all test
      /// against zero.
      /// </summary>
      private uint handle;
      /// <summary>
      /// Timeout in milliseconds passed to the native open call; 2000 by default.
      /// </summary>
      private uint openTimeout;
      /// <summary>
      /// Cached copies of the values last written through the TerminationCharacter and
      /// TerminationCharacterEnabled setters; WriteRaw reads them to decide whether to append the
      /// character.
      /// </summary>
      private byte _terminationCharacter;
      private bool _terminationCharacterEnabled;
      /// <summary>
      /// Track whether this object holds the shared or exclusive lock. This makes the set and
      /// release methods idempotent, and Close unlocks only what was taken.
      /// </summary>
      private bool connLocked;
      private bool connExclusiveLocked;
      /// <summary>
      /// Last command written with store set to true; it is appended to exception messages so an
      /// error names the command that caused it. Status queries pass false to keep it unchanged.
      /// </summary>
      private string lastCommand;
      /// <summary>
      /// In seconds. It is the polling deadline in WaitForSRQ and, multiplied by 1000, the
      /// millisecond event wait in WriteAndWaitForSrq.
      /// </summary>
      private int SRQTimeout;
      /// <summary>
      /// Last service request enable mask written by EnableSRQ; Open writes it again when SRQ was
      /// enabled before.
      /// </summary>
      private int SRE;
      /// <summary>
      /// Mask applied to the status byte. The default 188 = 128+32+16+8+4, exactly the five bits
      /// ProcessStatusByte dispatches on.
      /// </summary>
      private int STBFilter;
      private int ESE;
      /// <summary>
      /// Interface, address and server address are used to search for the instrument when no
      /// connection string is set, and in log lines.
      /// </summary>
      protected string Address;
      protected Daltalix.Hardware.Communication.Comunication.Interfaces Iface;
      protected string ServerAddress;

      /// <summary>
      /// Keeps the raw resource string so Open uses it directly instead of searching. Parsing only
      /// fills the interface and address fields, and a string the parser rejects with
      /// ArgumentException is still accepted for opening.
      /// </summary>
      public DeviceConnection(string connectionString)
         : this(Daltalix.Hardware.Communication.Comunication.Interfaces.None, null, null)
      {
         _connectionString = connectionString;
         try
         {
            ParseConnectionString(connectionString, out Iface, out Address, out ServerAddress);
         }
         catch (ArgumentException)
         {
            // ASRL and other names: the connection string alone opens the resource
         }
      }

      /// <summary>
      /// Leaves the connection string null, so Open looks the instrument up with FindInstrument.
      /// Defaults: SRQ timeout 10 s, SRE and STB filter 188, ESE 253, open timeout 2000 ms.
      /// </summary>
      public DeviceConnection(Daltalix.Hardware.Communication.Comunication.Interfaces iface, string address, string serverAddress)
      {
         Iface = iface;
         Address = address;
         ServerAddress = serverAddress;
         SRQTimeout = 10;
         STBFilter = 188;
         SRE = 188;
         ESE = 253;
         openTimeout = 2000;
      }

      /// <summary>
      /// Closes the connection when the object is collected
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      ~DeviceConnection()
      {
         // Runs on the finalizer thread. Close takes the static lock here, and every exception is
         // swallowed because one escaping a finalizer would end the process.
         if (_debug)
         {
            Console.WriteLine(string.Format("Connection {0} {1} destructor is executing.", handle, _connectionString));
         }
         try
         {
            Close();
         }
         catch
         {
         }
      }
      
      /// <summary>
      /// Optional handler for status byte bit 4; when it is null, ProcessStatusByte runs
      /// CheckErrorQueue instead. The four handler properties below follow the same pattern for
      /// bits 8, 16, 32 and 128, each receiving the masked status byte.
      /// </summary>
      private IStbHandler srqHandler;
      /// <summary>
      /// Failure handler
      /// </summary>
      public IStbHandler FailureHandler
      {
          [MethodImpl(MethodImplOptions.NoInlining)]
          get { return srqHandler; }
          [MethodImpl(MethodImplOptions.NoInlining)]
          set { srqHandler = value; }
      }

      private IStbHandler questionableHandler;
      /// <summary>
      /// Questionable status handler
      /// </summary>
      public IStbHandler QuestionableStatusHandler
      {
          [MethodImpl(MethodImplOptions.NoInlining)]
          get { return questionableHandler; }
          [MethodImpl(MethodImplOptions.NoInlining)]
          set { questionableHandler = value; }
      }

      private IStbHandler outputHandler;
      /// <summary>
      /// Output queue handler
      /// </summary>
      public IStbHandler OutputQueueHandler
      {
          [MethodImpl(MethodImplOptions.NoInlining)]
          get { return outputHandler; }
          [MethodImpl(MethodImplOptions.NoInlining)]
          set { outputHandler = value; }
      }

      private IStbHandler eventHandler;
      /// <summary>
      /// Event status handler
      /// </summary>
      public IStbHandler EventStatusHandler
      {
          [MethodImpl(MethodImplOptions.NoInlining)]
          get { return eventHandler; }
          [MethodImpl(MethodImplOptions.NoInlining)]
          set { eventHandler = value; }
      }

      private IStbHandler operationHandler;
      /// <summary>
      /// Operation status handler
      /// </summary>
      public IStbHandler OperationStatusHandler
      {
          [MethodImpl(MethodImplOptions.NoInlining)]
          get { return operationHandler; }
          [MethodImpl(MethodImplOptions.NoInlining)]
          set { operationHandler = value; }
      }

      /// <summary>
      /// Set only by EnableSRQ and never cleared by Close, so a reopened connection gets its
      /// SRE/ESE masks written again. WriteSafe reads it to choose the *OPC path.
      /// </summary>
      private bool srqEnabled;
      /// <summary>
      /// Is SRQ eventing enabled
      /// </summary>
      public bool IsSRQEnabled
      {
          [MethodImpl(MethodImplOptions.NoInlining)]
          get { return srqEnabled; }
          [MethodImpl(MethodImplOptions.NoInlining)]
          private set { srqEnabled = value; }
      }

      /// <summary>
      /// Set true at the end of Open and false in Close. The I/O methods test the handle instead of
      /// this flag.
      /// </summary>
      private bool connected;
      /// <summary>
      /// Is VISA device opened
      /// </summary>
      public bool IsConnected
      {
          [MethodImpl(MethodImplOptions.NoInlining)]
          get { return connected; }
          [MethodImpl(MethodImplOptions.NoInlining)]
          private set { connected = value; }
      }
      #region Connection/locking methods
      /// <summary>
      /// Opens VISA communication with device
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Open()
      {
         // The static lock serializes opening with I/O on every other instance. An already open
         // handle makes Open a no-op.
         lock (_syncObject)
         {
            if (handle != 0)
            {
               return;
            }
            Init();
            // Only the three-argument constructor leaves the string null. The instrument is then
            // searched for by interface and address, and the result is kept so later reopens skip
            // the search.
            if (_connectionString == null)
            {
               _connectionString = FindInstrument(Iface, Address, ServerAddress);
               if (_connectionString == null)
               {
                  throw new IOException("No instrument found at " + Iface + "  " + Address);
               }
            }
            
            if (_debug)
            {
               Console.WriteLine( "Opening connection: " + _connectionString );
            }
            // The new handle is written into the field here, so every following step may use it.
            HandleStatus(Visa32.ViNativeMethods.Open(SessionHandle, _connectionString, 0u, openTimeout, out handle));
            if (_debug)
            {
               Console.WriteLine("Connection opened: " + handle);
            }
            // Taken before any attribute is touched. The process-wide Guid is the access key, so
            // other DeviceConnection objects in this process can share the resource.
            SetSharedLock();
            
            // These setters write device attributes through the handle, so they must come after
            // the open call. The character becomes 13 (carriage return), but appending is off, so
            // WriteRaw sends commands unchanged.
            TerminationCharacter = 13;
            TerminationCharacterEnabled = false;
            // Replays the stored SRE/ESE masks when SRQ was enabled before a Close.
            if (IsSRQEnabled)
            {
               EnableSRQ(SRE, ESE);
            }
            // Raised last, only after every step above has succeeded.
            IsConnected = true;
         }
      }

      /// <summary>
      /// Closes VISA communication with device
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Close()
      {
         lock (_syncObject)
         {
            // The finally block closes and zeroes the handle even if an unlock throws; that unlock
            // error still reaches the caller.
            try
            {
               ReleaseLocks();
            }
            finally
            {
               IsConnected = false;
               if (handle != 0)
               {
                  Visa32.ViNativeMethods.Close(handle);
                  if (_debug)
                  {
                     Console.WriteLine("Connection " + handle + " closed");
                  }
                  // Resetting to zero lets Open reopen later and makes CheckConnection reject
                  // further I/O.
                  handle = 0;
               }
            }
         }
      }

      /// <summary>
      /// Lock connection in shared mode.
      /// Used to know how many users use this connection.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected void SetSharedLock()
      {
         // A second call while the flag is set does nothing, so only one shared lock is taken per
         // connection.
         if (connLocked)
         {
            return;
         }
         if (_debug)
         {
            Console.WriteLine("Setting shared lock on connection: " + handle);
         }
         // VISA lock type 2 is the shared lock, with a 2000 ms timeout. The 100-byte buffer
         // receives the granted access key, which is not read afterwards.
         byte[] key = new byte[100];
         HandleStatus(Visa32.ViNativeMethods.Lock(handle, 2, 2000u, Guid.ToString(), key));
         connLocked = true;
      }

      /// <summary>
      /// Release shared lock done by this connection
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected void ReleaseSharedLock()
      {
         if (!connLocked)
         {
            return;
         }
         if (_debug)
         {
            Console.WriteLine("Releasing shared lock on connection: " + handle);
         }
         // The flag is cleared only after the unlock call has returned.
         HandleStatus(Visa32.ViNativeMethods.Unlock(handle));
         connLocked = false;
      }

      /// <summary>
      /// Set exclusive lock on device
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void SetExclusiveLock()
      {
         // Lock type 1 is exclusive and no key buffer is passed. Unlike Open, this runs without
         // the static lock.
         if (connExclusiveLocked)
         {
            return;
         }
         if (_debug)
         {
            Console.WriteLine("Setting exclusive lock on connection: " + handle);
         }
         HandleStatus(Visa32.ViNativeMethods.Lock(handle, 1, 2000u, Guid.ToString(), null));
         connExclusiveLocked = true;
      }

      /// <summary>
      /// Release exclusive lock if owned by this connection object
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ReleaseExclusiveLock()
      {
         if (!connExclusiveLocked)
         {
            return;
         }
         if (_debug)
         {
            Console.WriteLine("Releasing exclusive lock on connection: " + handle);
         }
         // The flag is cleared only after the unlock call has returned.
         HandleStatus(Visa32.ViNativeMethods.Unlock(handle));
         connExclusiveLocked = false;
      }

      /// <summary>
      /// Release locks activated by this connection
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ReleaseLocks()
      {
         // Exclusive first, then shared, so both flags end cleared when neither unlock throws. If
         // the exclusive unlock throws, the shared lock is left in place.
         ReleaseExclusiveLock();
         ReleaseSharedLock();
      }
      #endregion
      #region USB/LAN status methods
      /// <summary>
      /// Gets GPIB REN state
      /// </summary>
      /// <returns>GPIB REN state</returns>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public int GetDeviceGPIBRenState()
      {
         // Reads one integer attribute under the static lock and returns it as is.
         lock (_syncObject)
         {
            int state;
            HandleStatus(Visa32.ViNativeMethods.GetAttribute(handle, 1073676673, out state));
            return state;
         }
      }
      #endregion
      #region SCPI Commands
      /// <summary>
      /// Write command via VISA interface
      /// </summary>
      /// <param name="command">Command to be written</param>
      /// <param name="storeLastCommand">Store command as last command</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Write(string command, bool storeLastCommand = true)
      {
         // Throws if not open. A command already ending in *OPC goes to the SRQ wait whatever
         // IsSRQEnabled says; storeLastCommand is then ignored and the command is stored.
         CheckConnection();
         if (command.EndsWith("*OPC"))
         {
            WriteChecked(command);
            return;
         }
         WriteRaw(command, storeLastCommand);
      }

      /// <summary>
      /// Write command to the device
      /// </summary>
      /// <param name="command">command</param>
      /// <param name="store">store as last command</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void WriteRaw(string command, bool store = true)
      {
         try
         {
            // The terminator is appended to the string itself, so it also ends up in lastCommand
            // and in the log line.
            if (TerminationCharacterEnabled)
            {
               command = command + ((char)TerminationCharacter).ToString();
            }
            if (store)
            {
               lastCommand = command;
            }
            if (LogCommands && command != null)
            {
               Log.Info(Iface + ":" + Address + "> " + command);
            }
            // Only the native write is locked; lastCommand is updated before the lock is taken.
            lock (_syncObject)
            {
               uint written;
               HandleStatus(Visa32.ViNativeMethods.Write(handle, command, (uint)command.Length, out written));
            }
         }
         catch (ThreadAbortException e)
         {
            throw e;
         }
      }

      /// <summary>
      /// Write command via interface with verification of all responsce codes
      /// </summary>
      /// <param name="command">Command to be sent</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void WriteSafe(string command)
      {
         // With SRQ enabled, 'FREQ 1E6' becomes 'FREQ 1E6;*OPC' and 'A;B;' becomes 'A;B;*OPC'. The
         // device then flags operation complete once the command finishes, and this call blocks
         // until that service request arrives.
         if (IsSRQEnabled)
         {
            if (!command.EndsWith(";"))
            {
               command = command + ";";
            }
            command = command + "*OPC";

            WriteChecked(command);
         }
         else
         {
            // Without SRQ, Write still takes the SRQ path if the command already ends with *OPC.
            Write(command, true);
         }
      }

      /// <summary>
      /// Internal safe write implementation with optional profiling
      /// </summary>
      /// <param name="command">Command to be sent</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void WriteChecked(string command)
      {
         // The timing covers the whole write-and-wait, including *CLS and status processing.
         // Commands starting with '*' are not profiled, and a handler that throws skips the log.
         DateTime start = DateTime.UtcNow;
         WriteAndWaitForSrq(command);
         if (ProfileWriteSafeCommands && command != null && !command.StartsWith("*"))
         {
            TimeSpan elapsed = DateTime.UtcNow - start;
            long milliseconds = (long)elapsed.TotalMilliseconds;
            Log.Info(Iface + ":" + Address + "> " + command + " : " + milliseconds + "ms");
         }
      }

      /// <summary>
      /// Write command via interface with verification of all responsce codes
      /// </summary>
      /// <param name="command">Command to be sent</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void WriteAndWaitForSrq(string command)
      {
         // The lock is held for the whole sequence so no other thread can clear status or consume
         // the event between the write and the wait. WriteRaw is used instead of Write so a
         // command ending in *OPC does not loop back here.
         lock (_syncObject)
         {
            // Clears the status registers first, so stale bits from earlier commands neither
            // trigger the wait nor get blamed on this command.
            WriteRaw("*CLS", true);
            // Event queuing is enabled before the command is sent, so a service request raised
            // quickly is not missed.
            HandleStatus(Visa32.ViNativeMethods.EnableEvent(handle, 1073684491, 1, 0u));
            WriteRaw(command, true);
            // Seconds to milliseconds: the default 10 gives 10000.
            uint timeout = (uint)(SRQTimeout * 1000);
            uint eventType;
            uint context;
            HandleStatus(Visa32.ViNativeMethods.WaitOnEvent(handle, 1073684491, timeout, out eventType, out context));
            // Any other event type counts as failure, and its id goes into the message.
            if (eventType != 1073684491)
            {
               throw new IOException("Service request finished with error " + eventType);
            }
            // The event context returned by the wait is closed at once; its data is not used.
            Visa32.ViNativeMethods.Close(context);
            // Event delivery is turned off again before the status byte is read and dispatched.
            HandleStatus(Visa32.ViNativeMethods.DisableEvent(handle, 1073709055, 1));
            ProcessStatusByte(ReadSTB());
         }
      }

      /// <summary>
      /// Process STB
      /// </summary>
      /// <param name="stb">Status byte</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ProcessStatusByte(int stb)
      {
         // Bits outside the filter are dropped. Bits 4, 8, 16, 32 and 128 are then handled in that
         // order; a built-in fallback that throws stops later bits. Example: stb 52 (32+16+4) with
         // filter 188 runs the error queue check, then the output queue handler, then event
         // status. Bit 64 is never dispatched.
         stb &= STBFilter;
         if((stb & 4) > 0)
         {
            if(FailureHandler != null)
            {
               FailureHandler.Process(stb, this);
            }
            else
            {
               CheckErrorQueue();
            }
         }
         if((stb & 8) > 0)
         {
            if(QuestionableStatusHandler != null)
            {
               QuestionableStatusHandler.Process(stb, this);
            }
            else
            {
               HandleQuestionableStatus();
            }
         }
         if((stb & 16) > 0)
         {
            if(OutputQueueHandler != null)
            {
               OutputQueueHandler.Process(stb, this);
            }
            else
            {
               HandleOutputQueue();
            }
         }
         if((stb & 32) > 0)
         {
            if(EventStatusHandler != null)
            {
               EventStatusHandler.Process(stb, this);
            }
            else
            {
               HandleEventStatus();
            }
         }
         if((stb & 128) > 0)
         {
            if(OperationStatusHandler != null)
            {
               OperationStatusHandler.Process(stb, this);
            }
            else
            {
               HandleOperationStatus();
            }
         }
      }

      #region Read commands
      /// <summary>
      /// Read string from device
      /// </summary>
      /// <returns>String read from instrument</returns>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public string ReadString(bool ignoreTimeout = false)
      {
         string result = null;
         CheckConnection();
         try
         {
            // Reads in 1024-byte chunks. A chunk that exactly fills the buffer means more data may
            // be pending, so the loop reads again until a shorter chunk arrives.
            uint size = 1024u;
            byte[] buffer = new byte[size];
            lock (_syncObject)
            {
               uint count;
               int status = Visa32.ViNativeMethods.Read(handle, buffer, size, out count);
               // With ignoreTimeout set, this one status code returns whatever the buffer holds
               // without passing the status to HandleStatus; every other status takes the normal
               // path.
               if (ignoreTimeout && status == -1073807339)
               {
                  result = ToAsciiString(buffer);
               }
               else
               {
                  HandleStatus(status);
                  StringBuilder builder = new StringBuilder(ToAsciiString(buffer));
                  while (count == size)
                  {
                     HandleStatus(Visa32.ViNativeMethods.Read(handle, buffer, size, out count));
                     // Later chunks are cut to count, because the buffer is reused and bytes past
                     // count are left over from the previous chunk.
                     builder.Append(ToAsciiString(buffer.Take((int)count).ToArray()));
                  }
                  result = builder.ToString();
               }
            }
         }
         catch (ThreadAbortException e)
         {
            throw e;
         }
         catch (Exception e)
         {
            // Any failure, including one from HandleStatus, is rethrown as IOException with the
            // last stored command appended. The original exception type is not kept.
            throw new System.IO.IOException(e.Message + "\nCommand: " + lastCommand);
         }
         return result;
      }

      /// <summary>
      /// Read data from device
      /// </summary>
      /// <param name="length">Data lentgh</param>
      /// <returns>Data read</returns>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public byte[] Read(int length)
      {
         // Makes a single native read of at most length bytes, with no loop for longer replies.
         CheckConnection();
         try
         {
            uint num;
            byte[] array = new byte[length];
            lock (_syncObject)
            {
               int status = Visa32.ViNativeMethods.Read(handle, array, (uint)length, out num);
               // Only negative statuses reach HandleStatus. Zero and positive completion codes,
               // which VISA uses for success and warnings, are accepted.
               if (status < 0)
               {
                  HandleStatus(status);
               }
            }
            // The array is shrunk to the bytes actually received; for example, length 100 with 37
            // read returns 37 bytes.
            if (num < (uint)length)
            {
               Array.Resize(ref array, (int)num);
            }
            return array;
         }
         catch (ThreadAbortException e)
         {
            throw e;
         }
      }

      /// <summary>
      /// Read integer value from instrument
      /// </summary>
      /// <returns>Integer value</returns>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public int ReadInt()
      {
         // Trim removes surrounding whitespace and line endings before parsing. A non-integer
         // reply throws int.Parse's FormatException unwrapped.
         return int.Parse(ReadString().Trim());
      }
      #endregion

      #region Query commands
      /// <summary>
      /// Query method - send query and read data
      /// </summary>
      /// <param name="query">Instrument command query to be send</param>
      /// <returns>Instrument response</returns>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public string Query(string query)
      {
         // The lock spans both the write and the read, so no other thread can send or take this
         // reply in between. Monitor locks are reentrant, so the nested locks in Write and
         // ReadString do not block.
         CheckConnection();
         lock (_syncObject)
         {
            Write(query, true);
            return ReadString();
         }
      }

      /// <summary>
      /// Return integer value from device status byte
      /// </summary>
      /// <returns>Integer value</returns>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public int ReadSTB()
      {
         // Uses the native status-byte read (a serial poll on GPIB) rather than a *STB? query, so
         // the output queue is not touched.
         lock (_syncObject)
         {
            uint state;
            HandleStatus(Visa32.ViNativeMethods.ReadStb(handle, out state));
            return (int)state;
         }
      }
      #endregion
      #region Settings
      /// <summary>
      /// End termination character
      /// </summary>
      public byte TerminationCharacter
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _terminationCharacter; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            // Written to the device before caching, so a native call that throws leaves the cached
            // value unchanged.
            HandleStatus(Visa32.ViNativeMethods.SetAttribute(handle, 1073676312, (int)value));
            _terminationCharacter = value;
         }
      }

      /// <summary>
      /// Enation of termination character
      /// </summary>
      public bool TerminationCharacterEnabled
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _terminationCharacterEnabled; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            // WriteRaw checks the cached flag, not the device attribute, when deciding whether to
            // append the character.
            HandleStatus(Visa32.ViNativeMethods.SetAttribute(this.handle, 1073676344, value ? 1 : 0));
            this._terminationCharacterEnabled = value;
         }
      }
      #endregion
      #region SRQ Handling
      /// <summary>
      /// Enable SRQ eventing
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void EnableSRQ()
      {
         // Reuses the masks stored last: 188 and 253 by default.
         EnableSRQ(SRE, ESE);
      }

      /// <summary>
      /// Enable SRQ eventing
      /// </summary>
      /// <param name="sre">Service request enable</param>
      /// <param name="ese">Event status enable</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void EnableSRQ(int sre, int ese)
      {
         // Clears status, then programs the service request and event status enable masks, storing
         // each one after its write so Open can replay them. IsSRQEnabled turns true only after
         // all three writes.
         lock (_syncObject)
         {
            Write("*CLS");
            Write("*SRE " + sre);
            SRE = sre;
            Write("*ESE " + ese);
            ESE = ese;
            IsSRQEnabled = true;
         }
      }

      /// <summary>
      /// Wait until the status byte reports an event of the STB filter (or the SRQ timeout passes) and process it
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void WaitForSRQ()
      {
         // Polls the status byte every 10 ms instead of waiting on a VISA event, and holds the
         // static lock only during each read, so other threads may interleave. With SRQTimeout 10
         // the deadline is 10 s of local time ahead.
         DateTime deadline = DateTime.Now.AddSeconds(SRQTimeout);
         int stb = ReadSTB();
         while ((stb & STBFilter) <= 0)
         {
            if (deadline.CompareTo(DateTime.Now) < 0)
            {
               throw new IOException("Device response timeout");
            }
            Thread.Sleep(10);
            stb = ReadSTB();
         }
         // The unmasked value is passed on, because ProcessStatusByte applies the filter itself.
         ProcessStatusByte(stb);
      }

      /// <summary>
      /// Internal response to failure
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void CheckErrorQueue()
      {
         // Passing false keeps lastCommand pointing at the command that raised the error. A reply
         // containing 'No error' or starting with code 0 counts as clear, and only one queue entry
         // is read.
         Write("SYSTEM:ERROR?", storeLastCommand: false);
         string s = ReadString();
         if (s.Contains("No error") || s.StartsWith("0,"))
         {
            return;
         }
         // Status is cleared before throwing, so the next command starts from clean registers.
         Write("*CLS", storeLastCommand: false);
         throw new IOException(s + "\nCommand: " + lastCommand);
      }

      /// <summary>
      /// Handling of questionable status
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleQuestionableStatus()
      {
         // Any nonzero questionable event value is treated as failure and reported with the
         // register value.
         Write("STATus:QUEStionable:EVENt?", storeLastCommand: false);
         int o = ReadInt();
         if (o == 0)
         {
            return;
         }
         Write("*CLS", storeLastCommand: false);
         throw new IOException("Status questionable (register value: " + o + ")");
      }

      /// <summary>
      /// Handling of queue status
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleOutputQueue()
      {
         // Bit 16 signals waiting output. After *CLS, the pending text is read and, if the read
         // succeeds, thrown along with the last command; a failed read is swallowed and the method
         // returns quietly.
         Write("*CLS", storeLastCommand: false);
         string s = null;
         try
         {
            s = ReadString();
         }
         catch
         {
         }
         if (s != null)
         {
            throw new IOException(s + "\nCommand: " + lastCommand);
         }
      }

      /// <summary>
      /// Default handling of SRQ event and failure register status - no handler is implemented
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleEventStatus()
      {
         // *ESR? returns the standard event status register. Operation complete (1) with none of
         // the error bits in 60 = 4+8+16+32 is the normal end of an *OPC command and returns. Each
         // error bit leads to CheckErrorQueue, which throws on a real error; 64 and 128 only
         // print. Example: 33 (32+1) checks the error queue.
         Write("*ESR?", storeLastCommand: false);
         int o = ReadInt();
         if ((o & 1) > 0 && (o & 60) == 0)
         {
            return;
         }
         if ((o & 4) > 0)
         {
            CheckErrorQueue();
         }
         if ((o & 8) > 0)
         {
            CheckErrorQueue();
         }
         if ((o & 16) > 0)
         {
            CheckErrorQueue();
         }
         if ((o & 32) > 0)
         {
            CheckErrorQueue();
         }
         if ((o & 64) > 0)
         {
            Console.Out.WriteLine("User request");
         }
         if ((o & 128) > 0)
         {
            Console.Out.WriteLine("Power On");
         }
      }   

      /// <summary>
      /// Operation status print/handling
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleOperationStatus()
      {
         // Prints only the first matching state in the order 1, 2, 8, 32; for example, 10 (8+2)
         // prints 'Settling'. Nothing here throws.
         Write("STATus:OPERation:EVENt?", storeLastCommand: false);
         int o = ReadInt();
         if ((o & 1) > 0)
         {
            Console.Out.WriteLine("Calibrating");
         }
         else if ((o & 2) > 0)
         {
            Console.Out.WriteLine("Settling");
         }
         else if ((o & 8) > 0)
         {
            Console.Out.WriteLine("Sweeping");
         }
         else if ((o & 32) > 0)
         {
            Console.Out.WriteLine("Wait for trigger");
         }
      }
      #endregion
      #endregion
      #region Aux/Internal
      /// <summary>
      /// Set status value mask
      /// </summary>
      /// <param name="val">Value</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void SetSTBFilter(int val)
      {
         // Also read by WaitForSRQ, so bits cleared here are neither waited for nor dispatched.
         STBFilter = val;
      }

      /// <summary>
      /// Get STB mask
      /// </summary>
      /// <returns>Mask value</returns>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public int GetSTBFilter()
      {
         return STBFilter;
      }

      /// <summary>
      /// Set SRQ timeout in seconds
      /// </summary>
      /// <param name="sec"></param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void SetSRQTimeout(int sec)
      {
         // Seconds. WaitForSRQ uses the value as is, while the event wait multiplies it by 1000.
         SRQTimeout = sec;
      }

      /// <summary>
      /// Raises exception in case of device is not connected
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void CheckConnection()
      {
         // Tests the handle rather than IsConnected; the handle is zero before Open and after
         // Close.
         if (handle == 0)
         {
            throw new IOException("Device not connected");
         }
      }
      #endregion
      #region RS232 attributes
      /// <summary>
      /// Set RS232 baudrate
      /// </summary>
      /// <param name="val">value</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void SetComPortBaudrate(int val)
      {
         // Each RS232 setter writes one native attribute under the static lock and caches nothing,
         // so Open does not replay these values.
         lock (_syncObject)
         {
            HandleStatus(Visa32.ViNativeMethods.SetAttribute(handle, 1073676321, (int)val));
         }
      }

      /// <summary>
      /// Set RS232 data bits
      /// </summary>
      /// <param name="val">value</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void SetComPortDataBits(int val)
      {
         lock (_syncObject)
         {
            HandleStatus(Visa32.ViNativeMethods.SetAttribute(handle, 1073676322, (int)val));
         }
      }

      /// <summary>
      /// Set RS232 parity
      /// </summary>
      /// <param name="val">value</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void SetComPortParity(int val)
      {
         lock (_syncObject)
         {
            HandleStatus(Visa32.ViNativeMethods.SetAttribute(handle, 1073676323, (int)val));
         }
      }

      /// <summary>
      /// Set RS232 stop bits
      /// </summary>
      /// <param name="val">value</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void SetComPortStopBits(int val)
      {
         lock (_syncObject)
         {
            HandleStatus(Visa32.ViNativeMethods.SetAttribute(handle, 1073676324, (int)val));
         }
      }

      /// <summary>
      /// Set RS232 flow control
      /// </summary>
      /// <param name="val">value</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void SetComPortFlowControl(int val)
      {
         lock (_syncObject)
         {
            HandleStatus(Visa32.ViNativeMethods.SetAttribute(handle, 1073676325, (int)val));
         }
      }

      /// <summary>
      /// Set RS232 termination character
      /// </summary>
      /// <param name="val">value</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void SetComPortTermChar(int val)
      {
         lock (_syncObject)
         {
            // Writes the same attribute as the TerminationCharacter setter but leaves its cached
            // value alone, so TerminationCharacter and the character WriteRaw appends keep their
            // previous value.
            HandleStatus(Visa32.ViNativeMethods.SetAttribute(handle, 1073676312, (int)val));
         }
      }

      /// <summary>
      /// Set RS232 end out attribute
      /// </summary>
      /// <param name="val">value</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void SetComPortEndOut(int val)
      {
         lock (_syncObject)
         {
            HandleStatus(Visa32.ViNativeMethods.SetAttribute(handle, 1073676468, (int)val));
         }
      }

      /// <summary>
      /// Set RS232 end in attribute
      /// </summary>
      /// <param name="val">value</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void SetComPortEndIn(int val)
      {
         lock (_syncObject)
         {
            // As in the other RS232 setters, val goes to the device unchanged, and its validity is
            // left to the native call and HandleStatus.
            HandleStatus(Visa32.ViNativeMethods.SetAttribute(handle, 1073676467, (int)val));
         }
      }
      #endregion
   }
}
