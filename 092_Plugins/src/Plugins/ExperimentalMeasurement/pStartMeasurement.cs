/*
 * Provides the start/stop panel for an experimental measurement plugin. It hands the plugin root's
 * data and grid status to the positions and traces views, and runs a MeasurementWorker from the
 * current grid position. The start button toggles between starting and stopping, and
 * measurementIsRunning records which action is next. Worker events feed the monitor chart and the
 * mast status while a run is in progress. When the run ends, the completion handler resets the
 * panel, refreshes the visible chart, and then either unlocks the settings after a failed first
 * run or saves the results.
 */
using System;
using System.Data;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text;
using System.Xml;
using Daltalix.Plugins;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings.settingswrappers;
using Daltalix.Common;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public partial class pStartMeasurement : pStartMeasurementHeightScan
       {

        public pStartMeasurement():
            base()
        {
            InitializeComponent();
        }
        public frmExperimentalMeasurement PluginRoot
        {
            get { return pluginRoot; }
            set
            {
                // The root is stored first because PluginSettings reads it, so the views below get
                // data and grid status from this root's settings.
                pluginRoot = value;
                pPositionsView.PluginRoot = value;
                pPositionsView.Data = (DataSet)PluginSettings.Data;
                pTracesView.PluginRoot = pluginRoot;
                pPositionsView.MeasurementGridStatus = (StandardMeasurementGridStatus)PluginSettings.MeasurementGridStatus;
                pTracesView.MeasurementGridStatus = (StandardMeasurementGridStatus)PluginSettings.MeasurementGridStatus;
                // This runs after both views are wired, so the refreshed UI reflects the new root.
                UpdateUI();
            }
        }
        private PluginSettings PluginSettings
        {
            get
            {
                // With no root yet, an empty settings object is returned, so callers such as
                // Dataset can read before PluginRoot is set.
                if (pluginRoot == null)
                    return new PluginSettings();
                return (PluginSettings)((frmExperimentalMeasurement)pluginRoot).Settings;
            }
        }
        protected override DataSet Dataset
        {
            get {
                return (DataSet)PluginSettings.Data;
            }
        }


        public pPositionsView PositionsView
        {
            get
            {
                  return (pPositionsView)pPositionsView;
            }
            set
            {
                pPositionsView = value;
            }
        }

        public MeasurementWorker MeasurementWorker
        {
            get { return measurementWorker; }
        }

        #region virtual functions
        protected override void pMeasurementControl1_DataChanged(object sender, PositionChangedEventArgs ar)
        {

            if (pluginRoot != null)
                ((frmExperimentalMeasurement)pluginRoot).DrawChart(ar.PosID,ar.HighlighPositions);
        }

        private void MeasurementWorker_DataChanged(object e, IntermediateDataEventArgs o)
        {

            // Monitor data only redraws the monitor chart, while main-source data updates the mast
            // status display.
            if (o.DataSource == IntermediateDataEventArgs.SOURCETYPE.SOURCEMONITOR)
            {
                ((frmExperimentalMeasurement)PluginRoot).DrawChartMonitor(o);
            }
            else if (o.DataSource == IntermediateDataEventArgs.SOURCETYPE.SOURCEMAIN)
            {
                base.UpdateMastStatus(o.DeviceData);
            }
        }

        protected override void btnStart_Click(object sender, EventArgs e)
        {
            // The base handler runs before the running flag is checked, so this override acts on
            // the state the base leaves.
            base.btnStart_Click(sender, e);
            if (!measurementIsRunning)
            {

                try
                {
                    // If the check fails, the method returns before any state changes, so the
                    // button keeps its Start label.
                    if (!((MeasurementSettings)PluginSettings.MeasurementSettings).CheckSettings())
                        return;

                    ((frmExperimentalMeasurement)pluginRoot).SwitchToMonitorChart();

                    // The worker is created once and reused on later starts; only its settings are
                    // reassigned on each run.
                    if (measurementWorker == null)
                    {
                        measurementWorker = CreateMeasurementWorker((DataSet)PluginSettings.Data,
                                                              (MeasurementSettings)PluginSettings.MeasurementSettings,
                                                                  (DeviceDriverPool)PluginRoot.BaseApplication.GetAvailableDrivers());
                    }
                    // The flag is set before StartMeasurement, so a second click during the run
                    // takes the stop branch.
                    measurementIsRunning = true;
                    Daltalix.Plugins.Utils.AutoSave(PluginRoot);
                    btnStart.Text = resourceManager.GetString("Stop");
                    measurementWorker.MeasurementSettings = ((MeasurementSettings)PluginSettings.MeasurementSettings);

                    // The run resumes from the grid's current position rather than the first
                    // position.
                    measurementWorker.StartMeasurement(((StandardMeasurementGridStatus)PluginSettings.MeasurementGridStatus).CurrentPositionID);


                        ((MeasurementSettings)PluginSettings.MeasurementSettings).Locked = true;
                }
                catch (Exception ex)
                {
                    Log.Error(resourceManager.GetString("errMeasurement"), ex);
                    Messages.Error(resourceManager.GetString("errMeasurement"));
                    // Any failure during startup restores the idle flag and the Start label, so
                    // the user can retry.
                    measurementIsRunning = false;
                    btnStart.Text = resourceManager.GetString("Start");
                }
            }
            else
            {
                // Stopping only signals the worker; the flag and button text are reset later in
                // measurementWorker_MeasurementComplete.
                measurementWorker.StopMeasurement();
            }
        }

        private void measurementWorker_MeasurementComplete(object e, MeasurementCompletedEventArgs o)
        {
            measurementIsRunning = false;

            btnStart.Text = resourceManager.GetString("Start");

            progressMeasurement.Value = progressMeasurement.Minimum;

            // The wait cursor covers the UI and chart refresh, and it is restored before any error
            // handling.
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

            UpdateUI();

            // Only the chart on the selected tab is redrawn; the other view is left as it is.
            if (tabControl1.SelectedTab == tabMeasurement)
                pPositionsView.UpdateChart();
            else if (tabControl1.SelectedTab == tabTraces)
                pTracesView.UpdateChart();

            this.Cursor = System.Windows.Forms.Cursors.Default;

            if ((o.Exception != null) || (o.Status == MeasurementStatus.ABORTED))
            {
                // Settings are unlocked again only when the failed or aborted run was the worker's
                // first, so earlier data stays tied to the locked settings.
                if (measurementWorker.isFirstRun())
                {
                    ((MeasurementSettings)PluginSettings.MeasurementSettings).Locked = false;
                    PluginRoot.updateUI();
                }
            }
            else
            {
                try
                {
                    // After a successful run, the calibration date parameter in the description is
                    // set to today's short date before the auto-save writes it.
                    new MeasurementDescriptionWrapper((XmlElement)pluginRoot.Settings.Description).CalDateParameter.Value = DateTime.Today.ToShortDateString();

                    Daltalix.Plugins.Utils.AutoSave(PluginRoot);

                    Daltalix.Measurement.Settings.Utils.SaveDeviceSettings(((MeasurementSettings)PluginSettings.MeasurementSettings).Mast);
                }
                catch (Exception ex)
                {
                    // A save failure is reported and logged but does not stop the chart switch and
                    // table focus below.
                    string msg = Daltalix.Common.Utility.LocalizeString("errSaveData", resourceManager);
                    Messages.Error(msg);
                    Log.Error(msg, ex);
                }
            }

            ((frmExperimentalMeasurement)pluginRoot).SwitchToLastChart();

            pPositionsView.SetFocusToMeasurementTable();
        }
     
       #endregion

    }
}
