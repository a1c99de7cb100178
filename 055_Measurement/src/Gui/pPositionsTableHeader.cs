using System.Drawing;
using System.Windows.Forms;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// The one header row (Position | shown | Traces | Finished) above the positions grid.
    /// </summary>
    public class pPositionsTableHeader : UserControl
    {
        private SourceGrid2.Grid gridHeader;

        public pPositionsTableHeader()
        {
            this.gridHeader = new SourceGrid2.Grid();
            this.SuspendLayout();
            // taller than the control, which shows its top row only: the grid never needs a scroll bar
            this.gridHeader.Dock = DockStyle.Top;
            this.gridHeader.Height = 40;
            this.gridHeader.AutoSizeMinHeight = 10;
            this.gridHeader.AutoSizeMinWidth = 10;
            this.gridHeader.FocusStyle = SourceGrid2.FocusStyle.None;
            this.gridHeader.Name = "gridHeader";
            this.gridHeader.TabStop = false;
            this.Controls.Add(this.gridHeader);
            this.Name = "pPositionsTableHeader";
            this.Size = new Size(272, 16);
            this.ResumeLayout(false);
        }

        public SourceGrid2.Grid GridHeader
        {
            get { return gridHeader; }
        }
    }
}
