using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Base;
using Daltalix.Plugins;
using Daltalix.Hardware.Common;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    public class pMeasurementSettings : Daltalix.Measurement.Gui.pMeasurementSettings
    {
        private frmNSA_SAC pluginRoot;

        public frmNSA_SAC PluginRoot
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                pluginRoot = value;

                if (pluginRoot != null)
                {
                    ((PluginSettings)((frmNSA_SAC)PluginRoot).Settings).MeasurementSettings.UpdateUINotifier += new UpdateUIEventHandler(base.MeasurementSettings_UpdateUINotifier);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return pluginRoot;
            }
        }

        private MeasurementSettings pmset()
        {
            if (PluginRoot == null)
            {
                return new MeasurementSettings();
            }
            return ((PluginSettings)((frmNSA_SAC)PluginRoot).Settings).MeasurementSettings;
        }

        public DeviceDriverPool DriverPool
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (PluginRoot != null ? ((frmNSA_SAC)PluginRoot).DriverPool : null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public pMeasurementSettings()
        {
            SetPMeasurementSettings(this);
        }
    }
}
