/*
 * Supplies the fixed pair of position identifiers as a new list on each call.
 */
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Security.Principal;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using log4net;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using System.Windows.Forms;


namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public static class Constants
    {
        /// <summary>
        /// The attribute stops the JIT from inlining this method, so it always runs as its own
        /// call.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static List<String> getPositionIDs()
        {
            // A new list is built each call, so callers may edit theirs; order is Reference, then
            // Measurement.
            return (new List<String> { "Reference", "Measurement"});

        }
    }
}
