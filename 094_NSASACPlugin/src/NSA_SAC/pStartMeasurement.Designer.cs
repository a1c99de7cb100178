using System.Drawing;
using System.Windows.Forms;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    public partial class pStartMeasurement
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Daltalix.Measurement.Gui.StandardMeasurementGridStatus msGridStatus = new Daltalix.Measurement.Gui.StandardMeasurementGridStatus();

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.pPositionsView = new pPositionsView();
            // 
            // pPositionsView
            // 
            this.pPositionsView.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left)));
            this.pPositionsView.Location = new Point(4, 4);
            this.pPositionsView.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pPositionsView.Name = "pPositionsView";
            this.pPositionsView.Size = new System.Drawing.Size(665, 340);
            this.pPositionsView.TabIndex = 0;
            this.pPositionsView.Dock = DockStyle.Fill;      // in the place of the table selector that held it
            this.pPositionsView.StatusChanged += new Daltalix.Measurement.Settings.StatusChangedEventHandler(this.pMeasurementControl1_StatusChanged);
            this.pPositionsView.DataChanged += new Daltalix.Measurement.Settings.DataChangedEventHandler(this.pMeasurementControl1_DataChanged);
            // 
            // pTracesView
            // 
            this.tabTraces.Location = new Point(4, 25);
            this.tabTraces.Name = "tabTraces";
            this.tabTraces.Size = new Size(748, 365);
            this.tabTraces.TabIndex = 1;
            this.pTracesView.DataChanged += new Daltalix.Measurement.Settings.DataChangedEventHandler(this.pMeasurementControl1_DataChanged);
            this.tabTraces.Controls.Add(this.pTracesView);
            // 
            // pStartMeasurement
            // 
            this.Name = "pStartMeasurement";
            this.Size = new Size(760, 525);
            this.msGridStatus.CurrentPositionID = "";
            this.msGridStatus.CurrentPositionName = "";
            this.msGridStatus.CurrentPositionsTableRow = 1;
            this.msGridStatus.CurrentTableName = "";
            this.msGridStatus.CurrentTraceNumber = 1;
            this.msGridStatus.CurrentTracesTableRow = 1;

            
            this.tabMeasurement.Location = new System.Drawing.Point(4, 25);
            this.tabMeasurement.TabIndex = 0;
            this.tabMeasurement.Controls.Add(this.pPositionsView);
            this.ResumeLayout(true);

        }
        #endregion
    }
}
