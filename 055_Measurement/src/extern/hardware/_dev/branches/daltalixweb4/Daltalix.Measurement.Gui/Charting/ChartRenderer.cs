using Daltalix.Measurement.MsmntLogic;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ZedGraph;

namespace Daltalix.Measurement.Gui.Charting
{
    /// <summary>
    /// Basis for chart renderes that are working with a pChart object.
    /// The concrete superclasses may store or change fields.
    /// </summary>
    public abstract class ChartRenderer : IChartRenderer
    {
        /// <summary>
        /// List of line thicknesses for series of the chart.
        /// </summary>
        public static readonly float[] Strokes = {3f, 2.5f, 2f, 1.5f, 1.2f, 1f, 1.2f};

        /// <summary>
        /// Ist of line patterns for series of the chart.
        /// </summary>
        public static readonly object[] Patterns = {
                                                       DashStyle.Solid, DashStyle.Solid, DashStyle.Solid,
                                                       DashStyle.Solid, DashStyle.Solid, DashStyle.Solid,
                                                       DashStyle.Dot
                                                   };

        /// <summary>
        /// Is set when Language is changed.
        /// </summary>
        protected ResourceManager resourceManager;

        /// <summary>
        /// The chart this renderer is using to chart data.
        /// Superclasses may use this to store other settings.
        /// </summary>
// ReSharper disable once InconsistentNaming
        protected pChart chartPanel;

        /// <summary>
        /// Unit of aData.
        /// </summary>
        protected string yDataUnit;

        /// <summary>
        /// Draws the data to the chart.
        /// </summary>
        public abstract void DrawChart();

        /// <summary>
        /// Clears the data of the chart.
        /// </summary>
        public abstract void ClearChart();

        /// <summary>
        /// Creates a new ChartRenderer.
        /// The instance will only be created via inheritance.
        /// </summary>
[MethodImpl(MethodImplOptions.NoInlining)]
        protected ChartRenderer()
        {
            // Loads the resources for the localization
            resourceManager = (ResourceManager) Daltalix.Common.Loader.getLanguageResource();

            //set default unit type
            yDataUnit = "";
        }

        /// <summary>
        /// Gets or sets the chart to render to.
        /// </summary>
        public pChart Chart
        {
        [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return chartPanel;
            }

        [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.chartPanel = value;

                // Initialize events
                if (this.chartPanel == null) return;
                // Each assignment of a non-null chart runs the initialization again. Assigning
                // null only clears the field.
                InitializeChart(this.chartPanel);
            }
        }

        /// <summary>
        /// Called when a chart for this renderer changes.
        /// Implementers should make all types of initializations,
        /// for plotting various data, to this chart.
        /// </summary>
        /// <param name="chart">Which has been assigned.</param>
[MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void InitializeChart(pChart chart)
        {
            // The setter already filters null, but subclasses may call this directly.
            if (chart != null)
            {
                // Initialize chart components
                GraphPane oz = chart.GraphPane;
                oz.XAxis.MajorGrid.IsVisible = true;
                oz.YAxis.MajorGrid.IsVisible = true;
                oz.YAxis.MinorGrid.IsVisible = true;
                oz.Legend.IsVisible = false;
                // A grace of 0.1 pads the axis by 10% of the data range on each side, so data from
                // 0 to 100 gets roughly -10 to 110 before rounding to steps.
                oz.YAxis.Scale.MinGrace = 0.1;
                oz.YAxis.Scale.MaxGrace = 0.1;
                oz.XAxis.Scale.MinGrace = 0.1;
                oz.XAxis.Scale.MaxGrace = 0.1;
                // Recomputes the scales so the grid and grace settings take effect right away.
                chart.AxisChange();

                // Each call adds another handler. The handler is only used to refresh the X title
                // whenever tick labels are formatted.
                this.chartPanel.GraphPane.XAxis.ScaleFormatEvent += XAxis_ScaleFormatEvent;
            }
        }

        /// <param name="pane">Graph Panel</param>
        /// <param name="axis">X Axis</param>
        /// <param name="val">Position</param>
        /// <param name="index">Position Index</param>
        protected string XAxis_ScaleFormatEvent(GraphPane pane, Axis axis, double val, int index)
        {
            // The title follows the current scale magnitude, which can change after every rescale
            // or zoom.
            SetXAxisTitle(pane);
            // Returning null leaves the tick label itself to ZedGraph's default format.
            return null;
        }

        /// <summary>
        /// Unit of y eValues(result data).
        /// This gives information about the data that is currently plotted in this chart.
        /// </summary>
        public string YDataUnit
        {
        [MethodImpl(MethodImplOptions.NoInlining)]
            get
        {
            return yDataUnit;
        }
        }

        /// <summary>
        /// Sets the X axis title.
        /// </summary>
        /// <param name="graphPane">Renderer.</param>
[MethodImpl(MethodImplOptions.NoInlining)]
        public void SetXAxisTitle(GraphPane graphPane)
        {
            if (graphPane == null)
                return;
            //X Axis vissible label should not use Magnitude
            graphPane.XAxis.Title.IsOmitMag = true;
            // With IsOmitMag set, the magnitude suffix is hidden, so the unit must carry it. Mag 3
            // means labels are divided by 1000, so 2500 shows as 2.5 and the title says GHz. Any
            // other magnitude, including 0, keeps MHz.
            if (graphPane.XAxis.Scale.Mag != 3)
            {
                graphPane.XAxis.Title.Text = resourceManager.GetString("Frequency") + " [MHz]";
            }
            else
            {
                graphPane.XAxis.Title.Text = resourceManager.GetString("Frequency") + " [GHz]";
            }
        }

        /// <summary>
        /// Sets the Y axis title.
        /// </summary>
        /// <param name="label">Label of the axis.</param>
[MethodImpl(MethodImplOptions.NoInlining)]
        public void SetYAxisTitle(string label)
        {
        // Before a chart is assigned, the call does nothing.
        if (Chart != null)
        {
            this.Chart.GraphPane.YAxis.Title.Text = label;
        }
        }

        /// <summary>
        /// Sets the Y axis title with unit.
        /// </summary>
        /// <param name="graphPane">Renderer.</param>
        /// <param name="unit">Unit of the axis.</param>
[MethodImpl(MethodImplOptions.NoInlining)]
        public void SetYAxisTitle(GraphPane graphPane, string unit)
        {
            // A null unit leaves the current title unchanged. Units not listed below clear the
            // title.
            if (graphPane != null && unit != null)
            {
                if (unit == "dBm")
                {
                    graphPane.YAxis.Title.Text =
                        resourceManager.GetString("Level") + " [" + unit + "]";
                    return;
                }
                if (unit == "dB")
                {
                    graphPane.YAxis.Title.Text =
                        resourceManager.GetString("Loss") + " [" + unit + "]";
                    return;
                }
                // "1" marks a dimensionless ratio, shown as VSWR.
                if (unit == "1")
                {
                    graphPane.YAxis.Title.Text = "VSWR [" + unit + "]";
                    return;
                }
                graphPane.YAxis.Title.Text = "";
            }
        }

        /// <summary>
        /// Clears the data from a list.
        /// </summary>
        /// <param name="list">To clear.</param>
[MethodImpl(MethodImplOptions.NoInlining)]
        protected static void ClearList(IPointListEdit list)
        {
            // A null list is ignored, so callers may clear series that were never created.
            if (list != null)
                list.Clear();
        }
    }
}
