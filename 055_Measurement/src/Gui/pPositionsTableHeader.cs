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
            this.gridHeader.Dock = DockStyle.Fill;
            this.gridHeader.AutoSizeMinHeight = 10;
            this.gridHeader.AutoSizeMinWidth = 10;
            this.gridHeader.FocusStyle = SourceGrid2.FocusStyle.None;
            this.gridHeader.AutoScroll = false;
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
