using System.Collections.Generic;

using System.Windows.Forms;

using ZedGraph;
using Daltalix.Measurement.Common;

using Daltalix.Measurement.Report;
using System.Drawing.Printing;
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Communication;
using System.Diagnostics.CodeAnalysis;
using log4net;
using Daltalix.Plugins;
using Daltalix.Measurement.MsmntLogic;


namespace Daltalix.Measurement.Gui.Charting
{
    /// <summary>
    /// ZedGraph control that hands drawing and clearing to a swappable renderer.
    /// </summary>
    public class pChart : ZedGraphControl
    {
        #region var

        protected DataTablesView measurementData;
        protected IChartRenderer renderer;
        protected List<ChartDataInfo> chartDataInfos;

        #endregion

        #region Constructor

        public pChart() : base()
        {
            this.measurementData = new DataTablesView();

            // The pane fill takes the control's back colour at construction time only, so a later
            // BackColor change does not recolour the pane.
            this.GraphPane.Fill = new Fill(this.BackColor);

            chartDataInfos = new List<ChartDataInfo>();

            this.IsShowPointValues = true;
            

            // This is assigned to the field directly, so the renderer's Chart link that the
            // Renderer setter makes is not set here.
            this.renderer = new MeasurementChartRenderer("Traces", null);
        }

        #endregion

        /// <summary>
        /// Returns the live list rather than a copy, so callers' changes affect the chart's list.
        /// </summary>
        public List<ChartDataInfo> ChartDataInfos
        {
            get
            {
                return chartDataInfos;
            }
        }

        /// <summary>
        /// A DataTablesView. This data store the raw and features tables to be displayed on the chart
        /// </summary>
        public DataTablesView MeasurementData
        {
            set
            {
                this.measurementData = value;
            }
            get
            {
                return measurementData;
            }
        }


        /// <summary>
        /// This defines the class that is used for rendering the chart.
        /// </summary>
        public IChartRenderer Renderer
        {
            set
            {
                this.renderer = value;

                // Null is accepted, and drawing and clearing then do nothing.
                if (this.renderer != null)
                {
                    this.renderer.Chart = this;
                }
            }
            get
            {
                return renderer;
            }
        }

        /// <summary>
        /// This is called by the gui application to draw the main data on the graph.
        /// </summary>
        public void DrawChart()
        {
            if (this.renderer != null)
                this.renderer.DrawChart();
        }


        /// <summary>
        /// This is the second of the primary methods used to draw on the chart. This will clear the traces from the chart.
        /// </summary>
        public void ClearChart()
        {
            if (this.renderer != null)
                this.renderer.ClearChart();
        }



    }
}
