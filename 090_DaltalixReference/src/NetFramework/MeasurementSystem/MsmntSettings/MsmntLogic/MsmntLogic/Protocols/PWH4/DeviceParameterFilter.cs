/*
 * Trims a device description down to the parameters that differ from a prototype. For each
 * editable parameter of the prototype, the device's parameter of the same name is looked up; when
 * its value equals the prototype's and its name is not "Delay", it is detached from its parent.
 * Small helpers cast the untyped arguments to the wrapper types.
 */
using System;
using System.Runtime.CompilerServices;
using Daltalix.Measurement.Settings;

namespace DeviceParameterFiltering
{
    internal static class DeviceParameterFilter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DeviceDescriptionWrapper RemoveModifiedParameters(object device, object devicePrototype)
        {
            if (device == null)
            {
                return null;
            }
            if (devicePrototype == null)
            {
                // With no prototype there is nothing to compare, so the device comes back
                // unchanged.
                return (DeviceDescriptionWrapper)device;
            }

            foreach (SettingsParameterWrapper current in ((DeviceDescriptionWrapper)devicePrototype).EditableParameters)
            {
                SettingsParameterWrapper y = (SettingsParameterWrapper)FindParameter(device, GetParameterName(current));
                // A prototype parameter that the device lacks is skipped.
                if ((object)y == null)
                {
                    continue;
                }
                // Differing values are the modifications, so they stay.
                if (!GetParameterValue(y).Equals(GetParameterValue(current)))
                {
                    continue;
                }
                // "Delay" is kept even when it matches the prototype.
                if (NamesEqual(GetParameterName(y), "Delay"))
                {
                    continue;
                }
                RemoveParameter(y);
            }
            return (DeviceDescriptionWrapper)device;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetParameterName(object e)
        {
            return ((SettingsParameterWrapper)e).Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FindParameter(object e, object o)
        {
            return ((DeviceDescriptionWrapper)e).GetParameter((string)o);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetParameterValue(object e)
        {
            return ((SettingsParameterWrapper)e).Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool NamesEqual(object e, object o)
        {
            // Ordinal, case-sensitive comparison of the two names.
            return ((string)e).Equals((string)o);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RemoveParameter(object e)
        {
            ((SettingsParameterWrapper)e).RemoveFromParent();
        }
    }
}
