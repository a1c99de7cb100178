using System.Data;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Settings
{
    // The constructors the plug-in workers call; each sets up the factor table through the wrapper's own set-up method.

    public partial class AFWrapper
    {
        // the result chosen in frmFactors (e.g. "AF_r") is the antenna factor
        public AFWrapper(GenericPlugin plugin)
        {
            afPositionId = plugin.Settings.DefaultResultId;
            init(plugin.getData());
        }
    }

    public partial class DAFWrapper
    {
        public DAFWrapper(DataSet data, string positionId)
        {
            factorSuffix = Data.PosID_Results_Sufix;
            wrappData(data, positionId);
        }

        // a site reference plug-in may name another result suffix ("_aprcispr1614") in frmFactors
        public DAFWrapper(GenericPlugin plugin, string positionId)
        {
            factorSuffix = plugin.Settings.DefaultResultId ?? Data.PosID_Results_Sufix;
            wrappData(plugin.getData(), positionId);
        }
    }

    public partial class ProtectiveAttenuatorWrapper
    {
        public ProtectiveAttenuatorWrapper(DataSet data)
        {
            wrappData(data);
        }

        public ProtectiveAttenuatorWrapper(GenericPlugin plugin) : this(plugin.getData())
        {
        }
    }
}
