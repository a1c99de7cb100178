/*
 * Removes from a target device description each parameter whose value equals that of the
 * same-named editable parameter in a source description, except one named Delay, so only differing
 * parameters or those missing from source remain; the target is changed in place and returned.
 */
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.MsmntLogic
{
   internal static class DeviceDescriptionWrapperExtensions
   {
      public static DeviceDescriptionWrapper RemoveUnchangedParameters(
         object target,
         object source)
      {
         // A null target yields null, and a null source returns the target untouched.
         if (target == null)
            return null;
         if (source == null)
            return (DeviceDescriptionWrapper) target;

         DeviceDescriptionWrapper description = (DeviceDescriptionWrapper) target;
         foreach (SettingsParameterWrapper x in ((DeviceDescriptionWrapper) source).EditableParameters)
         {
            SettingsParameterWrapper y = (SettingsParameterWrapper) description.GetParameter(x.Name);
            if (y == null)
               continue;
            if (!y.Value.Equals(x.Value))
               continue;
            if (y.Name.Equals("Delay"))
               continue;
            y.RemoveFromParent();
         }
         return (DeviceDescriptionWrapper) target;
      }
   }
}
