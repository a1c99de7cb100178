/*
 * Holds one static, process-wide list of loaded measurements, shared by every caller.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using CopyProtectorLib;

namespace Daltalix.Plugins
{
    public class PluginInfo
    {
        public static List<IMeasurement> LoadedMeasurements = new List<IMeasurement>();
    }

}
