// Stand-in for the NI-VISA .NET API (NationalInstruments.VisaNS) over simulated instruments: error and enums.
using System;

namespace NationalInstruments.VisaNS
{
    public enum VisaStatusCode
    {
        ErrorResourceNotFound = unchecked((int)0xBFFF0011),
        ErrorInvalidResourceName = unchecked((int)0xBFFF0012),
        ErrorTimeout = unchecked((int)0xBFFF0015),
    }

    public class VisaException : Exception
    {
        internal VisaException(VisaStatusCode errorCode, string message)
            : base(errorCode + " (0x" + ((int)errorCode).ToString("X8") + "): " + message)
        {
            ErrorCode = errorCode;
        }

        public VisaStatusCode ErrorCode { get; private set; }
    }

    public enum HardwareInterfaceType
    {
        Gpib = 1,
        Serial = 4,
        Tcpip = 6,
        Usb = 7,
    }

    public enum Parity
    {
        None = 0,
    }

    public enum StopBitType
    {
        One = 10,
    }

    public enum MessageBasedSessionEventType
    {
        ServiceRequest = 0x3FFF200B,
    }

    public enum EventMechanism
    {
        Handler = 2,
    }
}
