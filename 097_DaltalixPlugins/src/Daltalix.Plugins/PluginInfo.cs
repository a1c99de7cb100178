using System.Collections.Generic;
using System.Windows.Forms;
using Daltalix.Common.Events;
using Daltalix.Common.Forms;
using CopyProtectorLib;

namespace Daltalix.Plugins
{
    public class PluginInfo
    {
        public static List<IMeasurement> LoadedMeasurements = new List<IMeasurement>();
    }

}
