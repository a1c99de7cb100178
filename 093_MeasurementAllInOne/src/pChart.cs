/*
 * Chart control for this plugin. It takes its settings from the attached frmNSA_FAR and draws the
 * monitor, measurement, NSA and DSA views in that order, all for one frequency range.
 */
using System;
using System.Collections;
using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Base;
using Daltalix.Measurement.Gui;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    public class pChart : Daltalix.Measurement.Gui.pChartNSA
    {
        /// <summary>
        /// The setter also passes the form to the traces panel. The getter casts the stored root
        /// directly, so it throws if that root is of another type.
        /// </summary>
        public frmNSA_FAR PluginRoot
        { set { pluginRoot = value; this.tracesDataPanel1.PluginRoot = value; } get { return (frmNSA_FAR)(pluginRoot); } }

        public override GenericSettings Settings
        {
            get
            {
                // Without a root, each read yields a separate new PluginSettings, so values set on
                // one are not kept.
                if (this.PluginRoot == null)
                    return (new PluginSettings());
                return (this.PluginRoot.Settings);
            }
        }

        public override void DrawChart(string specific_posid, ArrayList posIDs)
        {
            try
            {
                PluginSettings _settings = (PluginSettings)this.Settings;
                Daltalix.Measurement.Settings.FrequencyRangeWrapper f;
                f = new Daltalix.Measurement.Settings.FrequencyRangeWrapper(_settings.MeasurementSettings.FrequencyRange);
                IntermediateDataEventArgs e;
                e = new IntermediateDataEventArgs();
                e.StartFrequency = f.Start;
                e.StopFrequency = f.Stop;
                // Only the start and stop frequencies are set on the event args. Any exception
                // from the cast or a draw step is logged and shown as an error message, and the
                // remaining steps are skipped.
                this.DrawChartMonitor(e);
                DrawChartMeasurement(specific_posid, posIDs, this.Settings.Data, f, this.LockZoom);
                this.DrawNSAChart(specific_posid, posIDs, this.Settings.Data, f, _settings.MeasurementSettings.Limit.Data);
                this.DrawDSAChart(specific_posid, posIDs, this.Settings.Data, f, _settings.MeasurementSettings.Limit.Data);
            }
            catch (Exception ex)
            {
                Log.log.Error("Draw chart error", ex);
                Messages.Error(ex.Message);
            }
        }
    }
}
