using System.Data;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    /// <summary>
    /// The panel's own positions and traces views, its plug-in, and the worker it creates and listens to
    /// </summary>
    public partial class pStartMeasurement
    {
        private frmExperimentalMeasurement pluginRoot;
        private MeasurementWorker measurementWorker;

        private MeasurementWorker CreateMeasurementWorker(DataSet data, MeasurementSettings settings, DeviceDriverPool drivers)
        {
            MeasurementWorker worker = new MeasurementWorker(data, settings, drivers);
            worker.DataChanged += new IntermediateDataEventHandler(MeasurementWorker_DataChanged);
            worker.StatusChanged += new StatusChangedEventHandler(MeasurementWorker_StatusChanged);
            worker.ProgressResponse += new Daltalix.Common.ProgressEvent(measurementWorker_ProgressResponse);
            worker.MeasurementCompleted += new MeasurementCompletedEvent(measurementWorker_MeasurementComplete);
            return worker;
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            tabMeasurement.SuspendLayout();
            tabTraces.SuspendLayout();
            // 
            // pPositionsView
            // 
            pPositionsView = new pPositionsView();
            pPositionsView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            pPositionsView.Data = null;
            pPositionsView.Location = new System.Drawing.Point(0, 0);
            pPositionsView.Margin = new System.Windows.Forms.Padding(4);
            pPositionsView.Name = "pPositionsView";
            pPositionsView.Size = new System.Drawing.Size(295, 435);
            pPositionsView.TabIndex = 0;
            pPositionsView.MeasurementGridStatus = new StandardMeasurementGridStatus();
            pPositionsView.DataChanged += new DataChangedEventHandler(pMeasurementControl1_DataChanged);
            pPositionsView.StatusChanged += new StatusChangedEventHandler(pMeasurementControl1_StatusChanged);
            pPositionsView.PositionDoubleClick += new System.EventHandler<PositionChangedEventArgs>(pPositionsView_PositionDoubleClick);
            // 
            // pTracesView
            // 
            pTracesView = new pTracesView();
            pTracesView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            pTracesView.Location = new System.Drawing.Point(0, 0);
            pTracesView.Margin = new System.Windows.Forms.Padding(4);
            pTracesView.Name = "pTracesView";
            pTracesView.Size = new System.Drawing.Size(295, 435);
            pTracesView.TabIndex = 0;
            pTracesView.MeasurementGridStatus = new StandardMeasurementGridStatus();
            pTracesView.DataChanged += new DataChangedEventHandler(pMeasurementControl1_DataChanged);
            // 
            // tabMeasurement, tabTraces
            // 
            tabMeasurement.Controls.Add(pPositionsView);
            tabTraces.Controls.Add(pTracesView);
            tabMeasurement.ResumeLayout(false);
            tabTraces.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
