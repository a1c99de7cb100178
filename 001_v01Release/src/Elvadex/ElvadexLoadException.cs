/*
 * Exception type that carries only a message, for failed loads.
 */
using System;

namespace Daltalix.Common
{
    public class ElvadexLoadException : Exception
    {
        public ElvadexLoadException(String message) : base(message)
        { }
    }
}
