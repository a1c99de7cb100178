/*
 * Holds the settings of one receive antenna read from an XML element, adding to the base wrapper a
 * theory name that the constructor reads once from the element's settings and the Theory property
 * returns unchanged. Static helpers take untyped arguments, cast them and forward to settings
 * lookups or the error log, or return a fixed boolean.
 */
using System;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Gui;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Common;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    /// <summary>
    /// Operates a single receive antenna measurement.
    /// </summary>

    public class ReceiveAntennaWrapper : Daltalix.Measurement.Settings.ReceiveAntennaWrapper
    {
        /// <summary>
        /// Kept when the settings carry no theory parameter.
        /// </summary>
        private string theory = Constants.THEORY_STANDARD;

        public ReceiveAntennaWrapper(System.Xml.XmlElement receiveAntenna) : base(receiveAntenna)
        {
            // Only a found parameter replaces the default, stored as its value's string form.
            SettingsParameterWrapper theoryParameter = wrapper.GetParameter(Constants.THEORY);
            if (theoryParameter != null)
                theory = theoryParameter.Value.ToString();
        }

        /// <summary>
        /// Gets the theory type.
        /// </summary>
        /// <value>A <see cref="string">string</see> containing 
        /// the theory name.</value>
        public string Theory
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return theory; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetGroupParameter(object e, object o)
        {
            // Casting fails with InvalidCastException when the arguments are not a settings group
            // and a string.
            return ((SettingsGroupWrapper)e).GetParameter((string)o);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetParameterValue(object e)
        {
            return ((SettingsParameterWrapper)e).Value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void LogError(object e, object o)
        {
            // The first argument is the message, the second the exception to log with it.
            Log.Error((string)e, (Exception)o);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool ReturnTrue()
        {
            return true;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool ReturnFalse()
        {
            return false;
        }
    }
}
