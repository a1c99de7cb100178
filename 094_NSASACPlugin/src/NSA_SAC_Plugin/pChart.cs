/*
 * Chart panel of the NSA/SAC plugin that draws from the plugin's stored settings. The plugin root
 * must be assigned through PluginRoot so that Settings resolves to the plugin's own
 * PluginSettings; until then Settings yields a new default instance. DrawChart reads the frequency
 * range from those settings and passes it to the monitor chart. It then draws the measurement, NSA
 * and DSA charts in that order from the same data and limit.
 */
using System;
using System.Collections;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using System.Xml;
using System.Data;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Base;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Common;
using Daltalix.Plugins;
using log4net;
using DataSet = System.Data.DataSet;
using Exception = System.Exception;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using Point = System.Drawing.Point;
using RectangleF = System.Drawing.RectangleF;
using Type = System.Type;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    public partial class pChart : pChartNSA
    {
        /// <summary>
        /// Setting the root also forwards it to tracesDataPanel1, so that panel and this chart read
        /// the same plugin.
        /// </summary>
        public frmNSA_SAC PluginRoot
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                pluginRoot = value;
                tracesDataPanel1.PluginRoot = value;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (frmNSA_SAC)pluginRoot;
            }
        }

        public override GenericSettings Settings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Without a root, a new default PluginSettings is built on every read, so values
                // written to it are not kept.
                if (PluginRoot == null)
                {
                    return new PluginSettings();
                }
                return ((frmNSA_SAC)PluginRoot).Settings;
            }
        }

        #region IChart Members

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DrawChart(string specific_posid, System.Collections.ArrayList posIDs)
        {
            // Each drawing step runs only if the one before it returned; an exception skips the
            // remaining steps, is logged and is shown to the user as a message.
            try
            {
                // Settings is overridden above, so this read through the base type still reaches
                // that override; if the result is not a PluginSettings, the cast throws into the
                // catch below.
                PluginSettings settings = ((PluginSettings)((pChartNSA)this).Settings);
                FrequencyRangeWrapper range = new FrequencyRangeWrapper((XmlElement)settings.MeasurementSettings.FrequencyRange);
                IntermediateDataEventArgs e = new IntermediateDataEventArgs();
                e.StartFrequency = range.Start;
                e.StopFrequency = range.Stop;
                // The monitor chart receives only the start and stop frequency here, with no data
                // points.
                DrawChartMonitor(e);
                DrawChartMeasurement(specific_posid, posIDs, settings.Data, range, LockZoom);
                DrawNSAChart(specific_posid, posIDs, settings.Data, range, settings.MeasurementSettings.Limit.Data);
                DrawDSAChart(specific_posid, posIDs, settings.Data, range, settings.MeasurementSettings.Limit.Data);
            }
            catch (Exception err)
            {
                Log.log.Error("Draw chart error", err);
                Messages.Error(err.Message);
            }
        }
        #endregion
        [MethodImpl(MethodImplOptions.NoInlining)]
        public pChart()
        {
        }
    }
}
