/*
 * Defines the two measurement position identifiers and returns both as a list, direct first and
 * measurement second.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Plugins.CableLoss
{
    public static class Constants
    {
        public const string PosID_Direct = "dir";
        public const string PosID_Measurement = "Measurement";

        [MethodImpl(MethodImplOptions.NoInlining)]        
        public static List<string> getPositionIDs()
        {
            // A new list is built on each call, so changing it leaves the constants untouched.
            List<string> retVal = new List<string>() { PosID_Direct, PosID_Measurement };
            return retVal;
        }
    }
}
