using System.Windows.Forms;

namespace Daltalix.Measurement.Gui.Charting
{
    /// <summary>
    /// TabPage with a pChart in it.
    /// </summary>
    public class ChartTabPage : TabPage
    {
        private readonly pChart chart;

        /// <summary>
        /// Creates a new tab page.
        /// </summary>
        public ChartTabPage()
        {
            chart = new pChart();
            Controls.Add(Chart);
            // Fill docking makes the chart take the whole tab area.
            Chart.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Gets the chart in this tab.
        /// </summary>
        public pChart Chart
        {
            get
            {
                return chart;
            }
        }

        /// <summary>
        /// Updates the UI with chart.DrawChart().
        /// </summary>
        public void UpdateUI()
        {
            // This only forwards to the chart. The tab holds no data of its own.
            chart.DrawChart();
        }

        /// <summary>
        /// Gets or sets the text for this tab.
        /// Also sets the GraphPane title.
        /// </summary>
        public override string Text {
            get {
                return base.Text;
            }
            set {
                base.Text = value;
                // A virtual setter can run from the base constructor before the chart field is
                // assigned, so the chart may still be null here.
                if (Chart != null) {
                    Chart.GraphPane.Title.Text = value;
                }
            }
        }
    }
}
