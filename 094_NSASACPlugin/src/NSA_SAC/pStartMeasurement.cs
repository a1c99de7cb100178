/*
 * A panel that starts and stops a position measurement through a lazily created MeasurementWorker,
 * sends the worker's intermediate data to the monitor chart or the mast status, and puts the UI
 * back together when the run completes. It relies on PluginRoot being set first, because Settings
 * and the chart calls go through pluginRoot. Until then, Settings falls back to an empty
 * PluginSettings. One worker is built on the first start and reused for later runs, with its
 * settings reassigned each time.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Daltalix.Measurement.Gui;
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Settings.settingswrappers;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Base;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    /// <summary>
    /// Summary description for pStartMeasurement.
    /// </summary>
    public partial class pStartMeasurement : Daltalix.Measurement.Gui.pStartMeasurementHeightScan
    {
        #region Constructor and Variables definition
        /// <summary>
        /// Null until the PluginRoot setter runs. Most handlers call through it without a null
        /// check.
        /// </summary>
        private frmNSA_SAC pluginRoot;
        /// <summary>
        /// Created on the first Start click and kept for later runs.
        /// </summary>
        private MeasurementWorker _mrw;

        /// <summary>
        /// Constructor
        /// </summary>
        public pStartMeasurement()
            : base()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Assigns frmNSA_SAC handculling to the PluginRoot property
        /// </summary>
        public new frmNSA_SAC PluginRoot
        {
            set
            {
                // Assigned first because the Settings lookups below read pluginRoot. Set in
                // another order, the views would get data from an empty PluginSettings.
                pluginRoot = value;

                pPositionsView.PluginRoot = value;
                pPositionsView.Data = (DataSet)Settings.Data;
                pTracesView.PluginRoot = pluginRoot;

                // Both views share the same grid status object held by the settings.
                pPositionsView.MeasurementGridStatus = Settings.MeasurementGridStatus;
                pTracesView.MeasurementGridStatus = Settings.MeasurementGridStatus;

                // Runs last, after the views have their data.
                UpdateUI();
            }
            get
            {
                return pluginRoot;
            }
        }

        /// <summary>
        /// Returns MeasurementPluginWrapper class as an instance of PluginSettings
        /// </summary>
        private new PluginSettings Settings 
        {
            get
            {
                // A new PluginSettings is returned on each call, so nothing written through it
                // while the root is null is kept.
                if (pluginRoot == null)
                    return new PluginSettings();
                return (PluginSettings)pluginRoot.Settings;
            }
        }

        protected override System.Data.DataSet Dataset
        {
            get
            {
                return (DataSet)Settings.Data;
            }
        }

        public new pPositionsView PositionsView
        {
            get
            {
                // Casts the base view to this plugin's pPositionsView type.
                return (pPositionsView)base.pPositionsView;
            }
            set
            {
                base.pPositionsView = value;
            }
        }

        public MeasurementWorker MeasurementWorker
        {
            get
            {
                return _mrw;
            }
        }

        /// <summary>
        /// Creates the worker that measures the positions and listens to it.
        /// </summary>
        private MeasurementWorker CreateMeasurementWorker(DataSet data, MeasurementSettings settings, Daltalix.Hardware.Common.DeviceDriverPool drivers)
        {
            // The caller stores the returned worker in _mrw. These four subscriptions are made
            // once, at creation.
            MeasurementWorker worker = new MeasurementWorker(data, settings, drivers);
            worker.DataChanged += new IntermediateDataEventHandler(mrw_DataChanged);
            worker.StatusChanged += new StatusChangedEventHandler(MeasurementWorker_StatusChanged);
            worker.ProgressResponse += new ProgressEvent(measurementWorker_ProgressResponse);
            worker.MeasurementCompleted += new MeasurementCompletedEvent(mrw_MeasurementCompleted);
            return worker;
        }
        #endregion
        
                             
        /// <summary>
        /// Click on the grid table, reflect to UI components.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ar"></param>
        protected override void pMeasurementControl1_DataChanged(object sender, PositionChangedEventArgs ar)
        {           
            // Grid clicks can arrive before a root is assigned, so the chart is only drawn when
            // one exists.
            if (pluginRoot != null)
            {
                pluginRoot.DrawChart(ar.PosID, ar.HighlighPositions);
            }
        }

        /// <summary>
        /// Sets the status of the mast on Gui
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="o">Event arguments: IntermediateDataEventArgs)</param>
        private void mrw_DataChanged(object sender, Daltalix.Measurement.Settings.IntermediateDataEventArgs o)
        {
            // Mast data goes to the monitor chart and device data updates the mast status. Any
            // other source is ignored.
            switch (o.DataSource)
            {
                case IntermediateDataEventArgs.SOURCETYPE.Mast:
                    pluginRoot.DrawChartMonitor(o);
                    break;
                case IntermediateDataEventArgs.SOURCETYPE.Device:
                    UpdateMastStatus(o.DeviceData);
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Starts or stop the measurement, depending on "measurementIsRunning" variable
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void btnStart_Click(System.Object sender, System.EventArgs e)
        {
            // The same button stops a running measurement. The flag is left set here and is
            // cleared in mrw_MeasurementCompleted.
            if (measurementIsRunning)
            {
                MeasurementWorker.StopMeasurement();
                return;
            }
            try
            {
                // If the settings check fails, the method returns with the flag, button and lock
                // untouched.
                if (false == Settings.MeasurementSettings.CheckSettings())
                    return;
                pluginRoot.SwitchToMonitorChart();
                if (MeasurementWorker == null)
                {
                    _mrw = CreateMeasurementWorker((XDataSet)Settings.Data, Settings.MeasurementSettings, (Daltalix.Hardware.Common.DeviceDriverPool)pluginRoot.BaseApplication.GetAvailableDrivers());
                }

                // The flag is set before starting, so the next click takes the stop branch.
                measurementIsRunning = true;
                Daltalix.Plugins.Utils.AutoSave(PluginRoot);
                btnStart.Text = resourceManager.GetString("Stop");

                // The settings are reassigned on every start because a reused worker still holds
                // the previous run's settings.
                MeasurementWorker.MeasurementSettings = Settings.MeasurementSettings;
                // Locked for the run. Only a failed or cancelled first run unlocks them again.
                Settings.MeasurementSettings.Locked = true;
                MeasurementWorker.StartMeasurement(Settings.MeasurementGridStatus.CurrentPositionID);
            }
            catch(Exception ex)
            {
                Log.Error(resourceManager.GetString("errMeasurement"), ex);
                Messages.Error(resourceManager.GetString("errMeasurement"));
                // Restores the start state so the next click tries to start again.
                measurementIsRunning = false;
                btnStart.Text = resourceManager.GetString("Start");
            }            
        }

        private void mrw_MeasurementCompleted(object sender, MeasurementCompletedEventArgs o)
        {            
            measurementIsRunning = false;

            // Start stays disabled after the run only when the current position ID is not "dir"
            // and the mast is still moving.
            if (Settings.MeasurementGridStatus.CurrentPositionID != "dir" && isMastMoving)
            {
                btnStart.Enabled = false;
            }

            btnStart.Text = resourceManager.GetString("Start");
            progressMeasurement.Value = progressMeasurement.Minimum;
            // A wait cursor is shown while the UI and the visible chart refresh.
            Cursor = Cursors.WaitCursor;
            UpdateUI();

            // Only the chart on the selected tab is refreshed.
            if (tabControl1.SelectedTab == tabMeasurement)
            {
                pPositionsView.UpdateChart();
            }
            else if (tabControl1.SelectedTab == tabTraces)
            {
                pTracesView.UpdateChart();
            }

            Cursor = Cursors.Default;

            // A run that threw or was cancelled leaves the settings locked, unless it was the
            // worker's first run.
            if (o.Exception != null || o.Status == MeasurementStatus.Cancelled)
            {
                if (MeasurementWorker.isFirstRun())
                {
                    Settings.MeasurementSettings.Locked = false;
                    PluginRoot.updateUI();
                }
            }
            else
            {
                try
                {
                    // On success, the description's calibration date becomes today's date in short
                    // format. The data is then autosaved and the mast device settings are saved.
                    new MeasurementDescriptionWrapper((System.Xml.XmlElement)(pluginRoot.Settings as Daltalix.Plugins.GenericSettings).Description).CalDateParameter.Value = DateTime.Today.ToShortDateString();

                    Daltalix.Plugins.Utils.AutoSave(PluginRoot);

                    Utils.SaveDeviceSettings(Settings.MeasurementSettings.Mast);
                }
                catch (Exception ex)
                {
                    // Save errors are shown and logged but not rethrown, so the chart switch and
                    // focus below still run.
                    string save = Daltalix.Common.Utility.LocalizeString("errSaveData", resourceManager);
                    Messages.Error(save);
                    Log.Error(save, ex);
                }
            }

            // Runs after both outcomes, undoing the monitor chart switch made at start.
            pluginRoot.SwitchToLastChart();
            pPositionsView.SetFocusToMeasurementTable();
        }
    }
}
