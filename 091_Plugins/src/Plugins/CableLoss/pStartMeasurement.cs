/*
 * A start-measurement panel for the cable loss plugin ties a positions view and a traces view to
 * the plugin root's settings. Its start button either launches a measurement worker or stops the
 * one running. The worker is created on the first start and reused. Its events feed the live
 * monitor chart, the progress and the completion handler. On completion the panel resets the
 * button and redraws the visible tab's chart. A successful run then stamps the calibration date
 * and autosaves, while a failed or aborted first run unlocks the settings.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Settings.settingswrappers;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;

namespace Daltalix.Measurement.Plugins.CableLoss
{
    public partial class pStartMeasurement : Daltalix.Measurement.Gui.pStartMeasurement
    {
        private frmCableLoss iPluginRoot;
        private MeasurementWorker iMeasurementWorker;

        public pStartMeasurement()
        {
            InitializeComponent();
        }

        public frmCableLoss PluginRoot
        {
            set
            {
                iPluginRoot = value;
                pPositionsView.PluginRoot = value;

                // Only the positions view gets the data set; the traces view gets just the root.
                pPositionsView.Data = (DataSet)Settings.Data;

                pTracesView.PluginRoot = iPluginRoot;

                // With a non-null root, both views receive the status object held in the root's
                // settings, replacing the separate defaults built in InitializeComponent.
                pPositionsView.MeasurementGridStatus =
                    (StandardMeasurementGridStatus)Settings.MeasurementGridStatus;
                pTracesView.MeasurementGridStatus =
                    (StandardMeasurementGridStatus)Settings.MeasurementGridStatus;

                UpdateUI();
            }
            get
            {
                return iPluginRoot;
            }
        }

        /// <summary>
        /// Without a root this returns a new PluginSettings on each access, so reads do not fail
        /// but any change made to it is lost.
        /// </summary>
        private PluginSettings Settings
        {
            get
            {
                if (iPluginRoot == null)
                    return new PluginSettings();
                return (PluginSettings)iPluginRoot.Settings;
            }
        }

        public pPositionsView PositionsView
        {
            get { return (pPositionsView)pPositionsView; }
            set { pPositionsView = value; }
        }

        public StandardMeasurementGridStatus MeasurementGridStatus
        {
            get
            {
                return (StandardMeasurementGridStatus)Settings.MeasurementGridStatus;
            }
        }

        #region Abstract class implementation

        protected override DataSet Dataset
        {
            get
            {
                return (DataSet)Settings.Data;
            }
        }

        public MeasurementWorker MeasurementWorker
        {
            get
            {
                return iMeasurementWorker;
            }
        }

        /// <summary>
        /// Subscribes this panel's handlers to the worker's four events; btnStart_Click calls it
        /// only while no worker is cached, so handlers are attached once.
        /// </summary>
        private MeasurementWorker _CreateWorker(XDataSet pData,
                                                  MeasurementSettings pSettings,
                                                  DeviceDriverPool pPool)
        {
            MeasurementWorker lWorker = new MeasurementWorker(
                pData,
                pSettings,
                pPool);

            lWorker.DataChanged +=
                new IntermediateDataEventHandler(iMeasurementWorker_DataChanged);

            lWorker.StatusChanged +=
                new StatusChangedEventHandler(this.MeasurementWorker_StatusChanged);

            lWorker.ProgressResponse +=
                new ProgressEvent(this.measurementWorker_ProgressResponse);

            lWorker.MeasurementCompleted +=
                new MeasurementCompletedEvent(this.MeasurementWorker_MeasurementCompleted);

            return lWorker;
        }

        /// <summary>
        /// Both views start with default grid statuses (trace 1, row 0, empty IDs), which the
        /// PluginRoot setter later replaces.
        /// </summary>
        private void InitializeComponent()
        {
            StandardMeasurementGridStatus positionsGridStatus = new StandardMeasurementGridStatus();
            StandardMeasurementGridStatus tracesGridStatus = new StandardMeasurementGridStatus();
            this.pPositionsView = new pPositionsView();
            this.pTracesView = new pTracesView();
            this.tabMeasurement.SuspendLayout();
            this.tabTraces.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabMeasurement
            // 
            this.tabMeasurement.Controls.Add(this.pPositionsView);
            // 
            // pPositionsView
            // 
            this.pPositionsView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.pPositionsView.Data = null;
            this.pPositionsView.Location = new System.Drawing.Point(0, 0);
            this.pPositionsView.Margin = new System.Windows.Forms.Padding(4);
            positionsGridStatus.CurrentPositionID = "";
            positionsGridStatus.CurrentPositionName = "";
            positionsGridStatus.CurrentPositionsTableRow = 0;
            positionsGridStatus.CurrentTableName = "";
            positionsGridStatus.CurrentTraceNumber = 1;
            positionsGridStatus.CurrentTracesTableRow = 0;
            this.pPositionsView.MeasurementGridStatus = positionsGridStatus;
            this.pPositionsView.Name = "pPositionsView";
            this.pPositionsView.Size = new System.Drawing.Size(295, 435);
            this.pPositionsView.TabIndex = 0;
            this.pPositionsView.StatusChanged +=
                new StatusChangedEventHandler(this.pMeasurementControl1_StatusChanged);
            this.pPositionsView.DataChanged +=
                new DataChangedEventHandler(this.pMeasurementControl1_DataChanged);
            this.pPositionsView.PositionDoubleClick +=
                new EventHandler<PositionChangedEventArgs>(this.pPositionsView_PositionDoubleClick);
            // 
            // tabTraces
            // 
            this.tabTraces.Controls.Add(this.pTracesView);
            this.tabTraces.Location = new System.Drawing.Point(4, 22);
            this.tabTraces.Name = "tabTraces";
            this.tabTraces.Size = new System.Drawing.Size(295, 399);
            this.tabTraces.TabIndex = 1;
            this.tabTraces.Text = "Display";
            // 
            // pTracesView
            // 
            this.pTracesView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.pTracesView.Location = new System.Drawing.Point(0, 0);
            this.pTracesView.Margin = new System.Windows.Forms.Padding(4);
            tracesGridStatus.CurrentPositionID = "";
            tracesGridStatus.CurrentPositionName = "";
            tracesGridStatus.CurrentPositionsTableRow = 0;
            tracesGridStatus.CurrentTableName = "";
            tracesGridStatus.CurrentTraceNumber = 1;
            tracesGridStatus.CurrentTracesTableRow = 0;
            this.pTracesView.MeasurementGridStatus = tracesGridStatus;
            this.pTracesView.Name = "pTracesView";
            this.pTracesView.Size = new System.Drawing.Size(295, 399);
            this.pTracesView.TabIndex = 0;
            this.pTracesView.DataChanged +=
                new DataChangedEventHandler(this.pMeasurementControl1_DataChanged);

            this.tabMeasurement.ResumeLayout(false);
            this.tabTraces.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void pMeasurementControl1_DataChanged(object sender,
            PositionChangedEventArgs ar)
        {
            // Guarded because the views can raise this before a root is assigned.
            if (iPluginRoot != null)
                iPluginRoot.DrawChart(ar.PosID, ar.HighlighPositions);
        }

        private void iMeasurementWorker_DataChanged(object sender,
            IntermediateDataEventArgs e)
        {
            // No null check here: the worker only exists after a start, which uses the root.
            iPluginRoot.DrawChartMonitor(e);
        }

        protected override void btnStart_Click(object sender, EventArgs e)
        {
            // The base handler runs first; a click during a run only requests a stop, and the
            // completion handler resets the state.
            base.btnStart_Click(sender, e);

            if (measurementIsRunning)
            {
                iMeasurementWorker.StopMeasurement();
                return;
            }

            try
            {
                // Invalid settings end the click before anything is switched, saved or locked.
                if (!Settings.MeasurementSettings.CheckSettings())
                {
                    return;
                }
                iPluginRoot.SwitchToMonitorChart();
                if (iMeasurementWorker == null)
                    iMeasurementWorker = _CreateWorker((XDataSet)Settings.Data,
                                                      Settings.MeasurementSettings,
                                                      iPluginRoot.BaseApplication.GetAvailableDrivers());
                // The flag and the Stop label are set before starting, so the next click stops the
                // run; the catch block restores both if any step throws.
                measurementIsRunning = true;

                //save before each measurement
                Daltalix.Plugins.Utils.AutoSave(iPluginRoot);

                btnStart.Text = resourceManager.GetString("Stop");

                iMeasurementWorker.MeasurementSettings = Settings.MeasurementSettings;
                iMeasurementWorker.StartMeasurement(MeasurementGridStatus.CurrentPositionID);

                // Locked after a successful start; the completion handler unlocks only after a
                // failed or aborted first run.
                Settings.MeasurementSettings.Locked = true;

            }
            catch (Exception ex)
            {
                string messagetext = resourceManager.GetString("errMeasurement");
                Log.Error(messagetext, ex);
                Messages.Error(messagetext);

                measurementIsRunning = false;
                btnStart.Text = resourceManager.GetString("Start");
                return;
            }
        }

        private void MeasurementWorker_MeasurementCompleted(object o,
            MeasurementCompletedEventArgs e)
        {
            measurementIsRunning = false;

            btnStart.Text = resourceManager.GetString("Start");

            progressMeasurement.Value = progressMeasurement.Minimum;

            // Wait cursor covers the UI refresh and chart redraw below.
            Cursor = Cursors.WaitCursor;

            UpdateUI();

            // Only the chart of the currently selected tab is refreshed.
            if (tabControl1.SelectedTab == tabMeasurement)
                pPositionsView.UpdateChart();
            else if (tabControl1.SelectedTab == tabTraces)
                pTracesView.UpdateChart();

            Cursor = Cursors.Default;

            // A run counts as successful only with no exception and a status other than Aborted;
            // then today's short date becomes the calibration date and the data is autosaved, with
            // save errors reported but not rethrown.
            if (e.Exception == null && e.Status != MeasurementStatus.Aborted)
            {
                try
                {
                    new MeasurementDescriptionWrapper((System.Xml.XmlElement)Settings.Description).CalDateParameter.Value = DateTime.Today.ToShortDateString();
                    Daltalix.Plugins.Utils.AutoSave(iPluginRoot);
                }
                catch (Exception ex)
                {
                    string messagetext = Daltalix.Common.Utility.LocalizeString("errSaveData", resourceManager);
                    Messages.Error(messagetext);
                    Log.Error(messagetext, ex);
                }
            }
            else if (iMeasurementWorker.isFirstRun())
            {
                // After a failed or aborted run, settings are unlocked only if the worker reports
                // a first run; otherwise they stay locked.
                Settings.MeasurementSettings.Locked = false;
                iPluginRoot.updateUI();
            }

            // Undoes the switch to the monitor chart made when the run started.
            iPluginRoot.SwitchToLastChart();

            pPositionsView.SetFocusToMeasurementTable();

            return;
        }
        #endregion

    }
}
