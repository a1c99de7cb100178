/*
 * Exception type for signalling that an incorrect device is connected.
 */
using System;

namespace Daltalix.Hardware.Common.Exceptions
{
    public class IncorrectDeviceConnectedException : Exception
    {

        public IncorrectDeviceConnectedException()
            : base()
        {
        }
    }
}
