using System;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// Base of the plug-ins' start panels: the positions and traces tabs, the start button, the progress bar
    /// and a status line. The plug-in creates its measurement worker and starts it in btnStart_Click.
    /// </summary>
    public class pStartMeasurement : UserControl
    {
        private System.ComponentModel.IContainer components;
        protected TabControl tabControl1;
        protected TabPage tabMeasurement;
        protected TabPage tabTraces;
        protected pPositionsView pPositionsView;
        protected pTracesView pTracesView;
        protected Button btnStart;
        protected ProgressBar progressMeasurement;
        protected StatusStrip statusStrip1;
        protected ToolStripStatusLabel toolStripStatusLabel1;
        protected ResourceManager resourceManager;
        protected bool measurementIsRunning;

        public pStartMeasurement()
        {
            resourceManager = Loader.getLanguageResource();
            InitializeComponent();
        }

        /// <summary>
        /// The measurement data the panel shows.
        /// </summary>
        protected virtual DataSet Dataset
        {
            get { return null; }
        }

        /// <summary>
        /// Starts (or stops) the measurement, as the start button does (Ctrl+M).
        /// </summary>
        public void StartMesurement()
        {
            if (btnStart.Enabled)
                btnStart_Click(btnStart, EventArgs.Empty);
        }

        public virtual void UpdateUI()
        {
            tabMeasurement.Text = resourceManager.GetString("Measurement");
            tabTraces.Text = resourceManager.GetString("Traces");
            btnStart.Text = resourceManager.GetString(measurementIsRunning ? "Stop" : "Start");
            pPositionsView.Data = Dataset;
            pPositionsView.updateUI();
            pTracesView.updateUI();
        }

        protected virtual void btnStart_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Another position or trace was chosen: the plug-in redraws its charts.
        /// </summary>
        protected virtual void pMeasurementControl1_DataChanged(object sender, PositionChangedEventArgs ar)
        {
        }

        /// <summary>
        /// A position was marked finished or not: the measurement is modified and the traces show it.
        /// </summary>
        protected void pMeasurementControl1_StatusChanged(object sender)
        {
            if (pPositionsView.PluginRoot != null)
                pPositionsView.PluginRoot.isModified = true;
            pTracesView.updateUI();
        }

        /// <summary>
        /// A double click on a position measures it.
        /// </summary>
        protected void pPositionsView_PositionDoubleClick(object sender, PositionChangedEventArgs e)
        {
            if (!measurementIsRunning)
                StartMesurement();
        }

        /// <summary>
        /// The worker finished a step: the positions and traces show the new data.
        /// </summary>
        protected void MeasurementWorker_StatusChanged(object sender)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new StatusChangedEventHandler(MeasurementWorker_StatusChanged), sender);
                return;
            }
            pPositionsView.updateUI();
            pTracesView.updateUI();
        }

        protected void measurementWorker_ProgressResponse(object sender, ProgressEventArgs ar)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ProgressEvent(measurementWorker_ProgressResponse), sender, ar);
                return;
            }
            progressMeasurement.Value = Math.Max(progressMeasurement.Minimum, Math.Min(progressMeasurement.Maximum, ar.Progress));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl1 = new TabControl();
            this.tabMeasurement = new TabPage();
            this.tabTraces = new TabPage();
            this.pPositionsView = new pPositionsView();
            this.pTracesView = new pTracesView();
            this.btnStart = new Button();
            this.progressMeasurement = new ProgressBar();
            this.statusStrip1 = new StatusStrip();
            this.toolStripStatusLabel1 = new ToolStripStatusLabel();
            this.tabControl1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabControl1.Controls.Add(this.tabMeasurement);
            this.tabControl1.Controls.Add(this.tabTraces);
            this.tabControl1.Location = new Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(303, 461);
            this.tabControl1.TabIndex = 0;
            // 
            // tabMeasurement
            // 
            this.tabMeasurement.Location = new Point(4, 22);
            this.tabMeasurement.Name = "tabMeasurement";
            this.tabMeasurement.Size = new Size(295, 435);
            this.tabMeasurement.TabIndex = 0;
            this.tabMeasurement.Text = "Measurement";
            // 
            // tabTraces
            // 
            this.tabTraces.Location = new Point(4, 22);
            this.tabTraces.Name = "tabTraces";
            this.tabTraces.Size = new Size(295, 435);
            this.tabTraces.TabIndex = 1;
            this.tabTraces.Text = "Traces";
            // 
            // pPositionsView, pTracesView: placed into the tabs by the plug-in's panel
            // 
            this.pPositionsView.Name = "pPositionsView";
            this.pTracesView.Name = "pTracesView";
            // 
            // btnStart
            // 
            this.btnStart.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnStart.Location = new Point(4, 467);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new Size(90, 25);
            this.btnStart.TabIndex = 1;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new EventHandler(this.btnStart_Click);
            // 
            // progressMeasurement
            // 
            this.progressMeasurement.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.progressMeasurement.Location = new Point(100, 470);
            this.progressMeasurement.Name = "progressMeasurement";
            this.progressMeasurement.Size = new Size(199, 19);
            this.progressMeasurement.TabIndex = 2;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] { this.toolStripStatusLabel1 });
            this.statusStrip1.Location = new Point(0, 497);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(303, 22);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 3;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Text = "";
            // 
            // pStartMeasurement
            // 
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.progressMeasurement);
            this.Controls.Add(this.statusStrip1);
            this.Name = "pStartMeasurement";
            this.Size = new Size(303, 519);
            this.tabControl1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
