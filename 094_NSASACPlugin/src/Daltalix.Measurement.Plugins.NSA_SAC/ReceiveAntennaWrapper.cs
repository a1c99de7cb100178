/*
 * Extends the settings library's receive antenna wrapper with static helpers that take untyped
 * object arguments, cast them to the expected settings or logging types and forward the call, plus
 * a read-only Theory property.
 */
namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    using Daltalix.Common;
    using Daltalix.Measurement.Settings;
    using System;
    using System.Runtime.CompilerServices;

    public class ReceiveAntennaWrapper : Daltalix.Measurement.Settings.ReceiveAntennaWrapper
    {
        /// <summary>
        /// NoInlining keeps each of these helpers as a separate call rather than folded into its
        /// callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            Orfkm91UYNefCfQPfN.Ox5yLqkDrg1JJUJsC9.QEbIm5WYgRYn6();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetParameter(object e, object o)
        {
            // Throws InvalidCastException unless e is a SettingsGroupWrapper and o is a string or
            // null.
            return ((SettingsGroupWrapper) e).GetParameter((string) o);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetParameterValue(object e)
        {
            return ((SettingsParameterWrapper) e).Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LogError(object e, object o)
        {
            // Argument order matters: message first, exception second; swapping them fails the
            // casts.
            Log.Error((string) e, (Exception) o);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReturnTrue()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReturnFalse()
        {
            return false;
        }

        /// <summary>
        /// Has no setter, so callers can only read the value the getter returns.
        /// </summary>
        public string Theory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return SoFfoLHqp;
            }
        }
    }
}
