/*
 * Defines an exception type for measurement information with no members of its own except three
 * internal static helpers: one forwards a single call, and two return fixed boolean values.
 */
using System;

namespace Daltalix.Measurement.MsmntLogic
{
    public class MeasurementInfoException : Exception
    {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static internal void Initialize()
        {
            wlV8NbPJCZeCqHVIag.lpovcotuoaPgGWC0CS.g1kKj4XV0X8cs();
        }
        /// <summary>
        /// NoInlining keeps each helper a real call, so the JIT cannot fold the constant true or
        /// false into its callers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static internal bool AlwaysTrue()
        {
            return true;
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static internal bool AlwaysFalse()
        {
            return false;
        }
    }
}
