namespace Daltalix.Measurement.Gui.Charting
{
    partial class pLegendPanel
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.grid1 = new SourceGrid2.Grid();
            this.SuspendLayout();
            // 
            // grid1
            // 
            this.grid1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grid1.AutoSizeMinHeight = 10;
            this.grid1.AutoSizeMinWidth = 10;
            this.grid1.AutoStretchColumnsToFitWidth = false;
            this.grid1.AutoStretchRowsToFitHeight = false;
            this.grid1.ContextMenuStyle = ((SourceGrid2.ContextMenuStyle)(32));
            this.grid1.CustomSort = false;
            this.grid1.FocusStyle = SourceGrid2.FocusStyle.None;
            this.grid1.GridToolTipActive = true;
            this.grid1.Location = new System.Drawing.Point(0, 3);
            this.grid1.Name = "grid1";
            this.grid1.Size = new System.Drawing.Size(206, 369);
            this.grid1.SpecialKeys = SourceGrid2.GridSpecialKeys.Default;
            this.grid1.TabIndex = 0;
            // 
            // pLegendPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grid1);
            this.Name = "LegendPanel";
            this.Size = new System.Drawing.Size(209, 375);
            this.ResumeLayout(false);
        }

        private SourceGrid2.Grid grid1;
    }
}
