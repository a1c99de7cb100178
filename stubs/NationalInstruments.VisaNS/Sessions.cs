// Stand-in for the NI-VISA .NET API (NationalInstruments.VisaNS) over simulated instruments: the sessions.
using System;
using System.Threading;

namespace NationalInstruments.VisaNS
{
    public abstract class Session : IDisposable
    {
        internal readonly SimulatedInstrument Instrument;
        private bool disposed;

        internal Session(SimulatedInstrument instrument)
        {
            Instrument = instrument;
            Timeout = 2000;
        }

        /// <summary>I/O timeout in ms (kept; a simulated instrument that does not answer times out at once).</summary>
        public int Timeout { get; set; }

        /// <summary>Kept; events are raised on a thread-pool thread either way.</summary>
        public bool SynchronizeCallbacks { get; set; }

        public void Dispose()
        {
            disposed = true;
        }

        internal void CheckOpen()
        {
            if (disposed) throw new ObjectDisposedException(GetType().Name, "The session to " + Instrument.Name + " is closed.");
        }
    }

    public class MessageBasedSession : Session
    {
        private bool serviceRequestEnabled;

        internal MessageBasedSession(SimulatedInstrument instrument) : base(instrument)
        {
            TerminationCharacter = (byte)'\n';
        }

        public bool TerminationCharacterEnabled { get; set; }

        public byte TerminationCharacter { get; set; }

        public event MessageBasedSessionEventHandler ServiceRequest;

        public void EnableEvent(MessageBasedSessionEventType eventType, EventMechanism mechanism)
        {
            CheckOpen();
            serviceRequestEnabled = true;
        }

        public void Write(string data)
        {
            CheckOpen();
            bool requested = Instrument.Write(data);
            MessageBasedSessionEventHandler handler = ServiceRequest;
            if (requested && serviceRequestEnabled && handler != null)
                ThreadPool.QueueUserWorkItem(_ => handler(this, new MessageBasedSessionEventArgs()));
        }

        /// <summary>Reads the pending response up to END (or the termination character when enabled).</summary>
        public string ReadString()
        {
            return SimulatedInstrument.Latin1.GetString(ReadByteArray());
        }

        public byte[] ReadByteArray()
        {
            CheckOpen();
            return Instrument.Read(-1, TerminationCharacterEnabled, TerminationCharacter);
        }

        /// <summary>Reads at most countToRead bytes; fewer when the response ends first.</summary>
        public byte[] ReadByteArray(int countToRead)
        {
            if (countToRead <= 0) throw new ArgumentOutOfRangeException("countToRead");
            CheckOpen();
            return Instrument.Read(countToRead, TerminationCharacterEnabled, TerminationCharacter);
        }

        public short ReadStatusByte()
        {
            CheckOpen();
            return Instrument.StatusByte();
        }
    }

    public class GpibSession : MessageBasedSession
    {
        internal GpibSession(SimulatedInstrument instrument) : base(instrument) { }
    }

    /// <summary>Serial port settings are kept; the simulated instrument answers whatever they are.</summary>
    public class SerialSession : MessageBasedSession
    {
        internal SerialSession(SimulatedInstrument instrument) : base(instrument)
        {
            BaudRate = 9600;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBitType.One;
        }

        public int BaudRate { get; set; }

        public short DataBits { get; set; }

        public Parity Parity { get; set; }

        public StopBitType StopBits { get; set; }
    }

    public delegate void MessageBasedSessionEventHandler(object sender, MessageBasedSessionEventArgs e);

    public class MessageBasedSessionEventArgs : EventArgs
    {
    }
}
