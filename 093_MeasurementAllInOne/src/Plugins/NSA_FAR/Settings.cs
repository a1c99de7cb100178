/*
 * A panel that lets the user start and stop a measurement and shows its progress. It places a
 * positions grid and a traces display on two tabs and links both to the plugin's root form.
 * Setting PluginRoot passes in the plugin's data and grid status, and it must happen before a run.
 * The start button creates a MeasurementWorker, which is reused for later runs. The worker's
 * events redraw the root form's charts. When a run completes, the panel resets the button,
 * refreshes the chart on the visible tab, and may record a calibration date and autosave.
 */
using System;
using System.Xml;
using Daltalix.Plugins;
using System.Resources;
using System.Collections;
using System.ComponentModel;

using Daltalix.Common;
using Daltalix.Measurement.Base;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Settings.settingswrappers;
using Daltalix.Measurement.Gui.NSA;

using System.Data;
using System.Xml.Serialization;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
  public class pStartMeasurement : Daltalix.Measurement.Gui.pStartMeasurement 
  {
    private frmNSA_FAR plugin;
    private MeasurementWorker measurementWorker;

    public pStartMeasurement()
    {
        InitializeComponent();
    }


    public frmNSA_FAR PluginRoot
    {
        get
        {
            return plugin;
        }
        set
        {
          plugin = value;
          pPositionsView.PluginRoot = value;
          // Both views get the plugin's own grid status object, which replaces the separate
          // default status objects built in InitializeComponent.
          pPositionsView.Data = (System.Data.DataSet)Settings.Data;
          pTracesView.PluginRoot = value;
          pPositionsView.MeasurementGridStatus = (StandardMeasurementGridStatus)Settings.MeasurementGridStatus;
          pTracesView.MeasurementGridStatus = (StandardMeasurementGridStatus)Settings.MeasurementGridStatus;
          UpdateUI();
        }
    }

    private PluginSettings Settings
    {
        get
        {
            // Without a plugin, each access returns a fresh PluginSettings, so nothing written
            // through it is kept.
            if (plugin == null)
                return new PluginSettings();
            return (PluginSettings)PluginRoot.Settings;
        }
    }

    protected override System.Data.DataSet Dataset { get { return (System.Data.DataSet)Settings.Data; } }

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

    public MeasurementWorker MeasurementWorker { get { return measurementWorker; } }

    /// <summary>
    /// The handlers are attached once, when the worker is created, so events reach this panel for
    /// every run.
    /// </summary>
    private MeasurementWorker CreateMeasurementWorker(System.Data.DataSet data, MeasurementSettings settings, Daltalix.Hardware.Common.DeviceDriverPool driver)
    {
        MeasurementWorker res = new MeasurementWorker(data, settings, driver);
        res.DataChanged += new IntermediateDataEventHandler(measurementWorker_DataChanged);
        res.StatusChanged += new StatusChangedEventHandler(MeasurementWorker_StatusChanged);
        res.ProgressResponse += new Daltalix.Common.ProgressEvent(measurementWorker_ProgressResponse);
        res.MeasurementCompleted += new MeasurementCompletedEvent(measurementWorker_MeasurementCompleted);
        return res;
    }

    /// <summary>
    /// Each view starts with its own status: trace 1, row 0 and empty IDs. These stay only until
    /// PluginRoot is set.
    /// </summary>
    private void InitializeComponent()
    {
        StandardMeasurementGridStatus pPosStatus = new StandardMeasurementGridStatus();
        StandardMeasurementGridStatus pTrStatus = new StandardMeasurementGridStatus();

        SuspendLayout();
        tabTraces.SuspendLayout();
        tabMeasurement.SuspendLayout();


        //
        // pPositionsView
        //
        pPositionsView = new pPositionsView();
        pPositionsView.Size = new System.Drawing.Size(295, 435);
        pPositionsView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        pPositionsView.Data = null;
        pPositionsView.Margin = new System.Windows.Forms.Padding(4);
        pPositionsView.Location = new System.Drawing.Point(0, 0);
        pPositionsView.Name = "pPositionsView";
        pPositionsView.TabIndex = 0;
        pPositionsView.DataChanged += new DataChangedEventHandler(pMeasurementControl1_DataChanged);
        pPositionsView.StatusChanged += new StatusChangedEventHandler(pMeasurementControl1_StatusChanged);

        pPosStatus.CurrentPositionID = "";
        pPosStatus.CurrentPositionName = "";
        pPosStatus.CurrentPositionsTableRow = 0;
        pPosStatus.CurrentTableName = "";
        pPosStatus.CurrentTraceNumber = 1;
        pPosStatus.CurrentTracesTableRow = 0;
        pPositionsView.MeasurementGridStatus = pPosStatus;

        pPositionsView.PositionDoubleClick += new System.EventHandler<PositionChangedEventArgs>(this.pPositionsView_PositionDoubleClick);

        //
        // pTracesView
        //
        pTracesView = new Daltalix.Measurement.Gui.NSA.pTracesView();
        pTracesView.Size = new System.Drawing.Size(295, 399);
        pTracesView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        pTracesView.Margin = new System.Windows.Forms.Padding(4);
        pTracesView.Location = new System.Drawing.Point(0, 0);
        pTracesView.Name = "pTracesView";
        pTracesView.TabIndex = 0;
        pTracesView.DataChanged += new DataChangedEventHandler(this.pMeasurementControl1_DataChanged);

        pTrStatus.CurrentPositionID = "";
        pTrStatus.CurrentPositionName = "";
        pTrStatus.CurrentPositionsTableRow = 0;
        pTrStatus.CurrentTableName = "";
        pTrStatus.CurrentTraceNumber = 1;
        pTrStatus.CurrentTracesTableRow = 0;
        pTracesView.MeasurementGridStatus = pTrStatus;

        //
        // tabTraces
        //
        tabTraces.TabIndex = 1;
        tabTraces.Location = new System.Drawing.Point(4, 22);
        tabTraces.Name = "tabTraces";
        tabTraces.Size = new System.Drawing.Size(295, 399);
        tabTraces.Text = "Display";
        tabTraces.Controls.Add(pTracesView);

        //
        // tabMeasurement
        //
        tabMeasurement.TabIndex = 0;
        tabMeasurement.Location = new System.Drawing.Point(4, 22);
        tabMeasurement.Name = "tabMeasurement";
        tabMeasurement.Size = new System.Drawing.Size(295, 435);
        tabMeasurement.Text = "Measurement";
        tabMeasurement.Controls.Add(pPositionsView);

        tabTraces.ResumeLayout(false);
        tabMeasurement.ResumeLayout(false);

        ResumeLayout(false);
        PerformLayout();
    }

    protected override void pMeasurementControl1_DataChanged(object sender, PositionChangedEventArgs ar)
    {
        // Events that arrive before PluginRoot is set are ignored.
        if (plugin != null)
            PluginRoot.DrawChart((string)ar.PosID, (ArrayList)ar.HighlighPositions);
    }

    private void measurementWorker_DataChanged(object sender, IntermediateDataEventArgs e)
    {
        // This handler has no null check, so PluginRoot must be set before any run.
        PluginRoot.DrawChartMonitor(e);
    }

    protected override void btnStart_Click(object sender, System.EventArgs e)
    {
        // The same button stops a running measurement. The running flag and the button text are
        // reset later by the completion handler, not here.
        if (measurementIsRunning)
        {
            // stop measurement
            measurementWorker.StopMeasurement();
            return;
        }
        try
        {
            // Settings that fail the check abort the start before any state changes.
            if (Settings.MeasurementSettings.CheckSettings() == false)
            {
                return;
            }
            PluginRoot.SwitchToMonitorChart();

            // The worker is created on the first start with the data, settings and drivers
            // available then. Later starts reuse it.
            if (measurementWorker == null)
            {
                measurementWorker = CreateMeasurementWorker((System.Data.DataSet)Settings.Data, (MeasurementSettings)Settings.MeasurementSettings, (Daltalix.Hardware.Common.DeviceDriverPool)PluginRoot.BaseApplication.GetAvailableDrivers());
            }

            // start measurement
            measurementIsRunning = true;
            // The plugin is autosaved before the run begins.
            Daltalix.Plugins.Utils.AutoSave(PluginRoot);
            btnStart.Text = resourceManager.GetString("Stop");
            // The worker's settings are refreshed on every start, because the worker itself is
            // reused.
            MeasurementWorker.MeasurementSettings = (MeasurementSettings)Settings.MeasurementSettings;
            // Settings stay locked during the run. They are unlocked only when the first run fails
            // or is canceled.
            Settings.MeasurementSettings.Locked = true;
            // The run starts from the position currently selected in the shared grid status.
            measurementWorker.StartMeasurement(((StandardMeasurementGridStatus)Settings.MeasurementGridStatus).CurrentPositionID);
        }
        catch (System.Exception ex)
        {
            Log.Error(resourceManager.GetString("errMeasurement"), ex);
            Messages.Error(resourceManager.GetString("errMeasurement"));
            measurementIsRunning = false;
            btnStart.Text = resourceManager.GetString("Start");
        }
    }

    private void measurementWorker_MeasurementCompleted(object sender, MeasurementCompletedEventArgs ea)
    {
        measurementIsRunning = false;
        btnStart.Text = resourceManager.GetString("Start");
        progressMeasurement.Value = progressMeasurement.Minimum;

        // Only the chart on the visible tab is refreshed, and a wait cursor shows meanwhile.
        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
        UpdateUI();
        if (tabControl1.SelectedTab == tabMeasurement)
        {
            pPositionsView.UpdateChart();
        }
        else if (tabControl1.SelectedTab == tabTraces)
        {
            pTracesView.UpdateChart();
        }
        this.Cursor = System.Windows.Forms.Cursors.Default;

        // Only a run with no exception that was not canceled stamps today's date as the
        // calibration date and autosaves. A save error is reported but does not stop the steps
        // that follow.
        if (ea.Exception == null && ea.Status != MeasurementStatus.Canceled)
        {
            try
            {
                new MeasurementDescriptionWrapper((XmlElement)((GenericSettings)PluginRoot.Settings).Description).CalDateParameter.Value = DateTime.Today.ToShortDateString();
                Daltalix.Plugins.Utils.AutoSave(PluginRoot);
            }
            catch (System.Exception ex)
            {
                string st = Daltalix.Common.Utility.LocalizeString("errSaveData", resourceManager);
                Messages.Error(st);
                Log.Error(st, ex);
            }
        }
        else if (measurementWorker.isFirstRun())
        {
            // If the first run failed or was canceled, the settings are unlocked so they can be
            // edited again.
            Settings.MeasurementSettings.Locked = false;
            PluginRoot.updateUI();
        }

        // The view returns from the monitor chart to the chart shown before, and focus moves to
        // the measurement table.
        PluginRoot.SwitchToLastChart();
        pPositionsView.SetFocusToMeasurementTable();
    }

  }
}
