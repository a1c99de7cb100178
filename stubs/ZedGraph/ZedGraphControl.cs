// Stand-in for ZedGraph: the WinForms control holding one GraphPane and painting it.
using System.Drawing;
using System.Windows.Forms;

namespace ZedGraph
{
    public class ZedGraphControl : UserControl
    {
        private readonly GraphPane graphPane = new GraphPane();

        public ZedGraphControl()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public GraphPane GraphPane
        {
            get { return graphPane; }
        }

        /// <summary>Kept only; the stand-in shows no point tooltips.</summary>
        public bool IsShowPointValues { get; set; }

        // scroll ranges: kept only, the stand-in has no scroll bars
        public double ScrollMinX { get; set; }
        public double ScrollMaxX { get; set; }
        public double ScrollMinY { get; set; }
        public double ScrollMaxY { get; set; }
        public double ScrollMinY2 { get; set; }
        public double ScrollMaxY2 { get; set; }

        /// <summary>Recomputes the auto axis ranges from the curves.</summary>
        public void AxisChange()
        {
            graphPane.AxisChange();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            graphPane.Draw(e.Graphics, ClientRectangle);
        }
    }
}
