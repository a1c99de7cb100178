/*
 * Shows experimental measurement charts: a field-strength tab is added beside the measurement,
 * monitor and results charts of the base class. DrawChart reads the frequency range from the
 * plugin settings and redraws the monitor, measurement, results and field-strength charts in that
 * order. The results and field-strength charts are drawn by creator objects that receive this
 * form. After each draw, the matching tab is shown or hidden depending on whether its graph has
 * curves. The legend panel and the trace table are refilled only for the tab that is currently
 * selected.
 */
namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Resources;
    using System.Windows.Forms;
    using System.Drawing;
    using Daltalix.Common;
    using Daltalix.Measurement.Common;
    using Daltalix.Plugins;
    using Daltalix.Measurement.Gui;
    using Daltalix.Measurement.Settings;
    using Daltalix.Measurement.Settings.settingswrappers;
    using Daltalix.Measurement.Report;
    using ZedGraph;
    using System.Xml;

    public class pChartExperimentalMeasurement : pChartBase
    {
        /// <summary>
        /// List handed to the legend panel and the trace table for the field-strength tab;
        /// readonly, so ChartDataInfosFieldStrength always returns this same list.
        /// </summary>
        readonly ArrayList chartDataInfosFieldStrength = new ArrayList();

        public frmExperimentalMeasurement PluginRoot
        {
            set 
            { 
                // The trace table gets the same root, so it works from the same plugin as this
                // chart.
                pluginRoot = value;
                tracesDataPanel1.PluginRoot = value;
            }
            // Returns null when the root is missing or is not a frmExperimentalMeasurement.
            get { return pluginRoot as frmExperimentalMeasurement; }
        }

        /// <summary>
        /// Shortcut for PluginRoot.Settings.
        /// </summary>
        public PluginSettings Settings
        {
            // Without a root, each read builds a new PluginSettings, so anything written through
            // it is lost on the next read.
            get { return PluginRoot == null ? new PluginSettings() 
                : (PluginSettings)PluginRoot.Settings; }
        }

        public override List<DataTable> MetaDataTables
        {
            get
            {
                DataSet ds = Settings.Data;
                // Either entry is null if the data set has no table of that name.
                return new List<DataTable>() { ds.Tables["Traces"], ds.Tables["Results"] };
            }
        }

        protected FieldStrengthChartCreator fieldStrengthChartCreator;
        protected ResultsChartCreator resultsChartCreator;

        public ZedGraphControl FieldStrengthGraphControl
        {
            get { return zedGraphFieldStrength; }
        }

        public ArrayList ChartDataInfosFieldStrength
        {
            get { return chartDataInfosFieldStrength; }
        }

        DataTable fieldStrengthData = new DataTable();

        private System.Windows.Forms.TabPage tabFieldStrength;
        private ZedGraph.ZedGraphControl zedGraphFieldStrength;

        public DataTable FieldStrengthData
        {
            get { return fieldStrengthData; }
            set { fieldStrengthData = value; }
        }

        public pChartExperimentalMeasurement()
        {
            // Relies on zedGraphFieldStrength already having been created by the
            // InitializeComponent override, since it is used below.
            measurementChartCreator.ShowPositionNames = true;

            resultsChartCreator = new ResultsChartCreator(this);
            fieldStrengthChartCreator = new FieldStrengthChartCreator(this);

            // Creators are built first so that the titles and tab texts are set before the first
            // draw.
            UpdateUI();
            zedGraphFieldStrength.IsShowPointValues = true;
        }

        protected override void tabControlCharts_SelectedIndexChanged(object sender, EventArgs e)
        {
            base.tabControlCharts_SelectedIndexChanged(sender, e);

            // On switching to the field-strength tab, the legend and trace table are rebuilt from
            // its own list and data table.
            if (tabControlCharts.SelectedTab == tabFieldStrength)
            {
                legendPanel.DrawLegend(chartDataInfosFieldStrength, this);
                tracesDataPanel1.FillTable(chartDataInfosFieldStrength, fieldStrengthData);
            }
        }

        public override void UpdateUI()
        {
            base.UpdateUI();

            // The localized "Deviation" text is reused as the window title, the results tab
            // caption and the results Y-axis title.
            Text = resourceManager.GetString("Deviation");
            tabResults.Text = Text;
            tabFieldStrength.Text = resourceManager.GetString("FieldStrength");
            Location = Settings.WindowLocation;

            zedGraphFieldStrength.GraphPane.Title.Text = resourceManager.GetString("FieldStrength");
            zedGraphFieldStrength.GraphPane.YAxis.Title.Text = resourceManager.GetString("FieldStrength") + " [dBμV/m]";

            ResultsGraphControl.GraphPane.Title.Text = Text;
            ResultsGraphControl.GraphPane.YAxis.Title.Text = Text + " [dB]";

            // A non-empty measurement title from the description replaces the localized titles of
            // all three graphs; a missing or empty title keeps them.
            string measurementType = null;

            SettingsParameterWrapper par = new MeasurementDescriptionWrapper((XmlElement)Settings.Description).Title;
            if (par != null && par.Value != null && par.Value != String.Empty)
            {
                measurementType = par.Value.ToString();
            }

            if (measurementType != null)
            {
                zedGraphMeasurement.GraphPane.Title.Text = measurementType;
                ResultsGraphControl.GraphPane.Title.Text = measurementType;
                zedGraphFieldStrength.GraphPane.Title.Text = measurementType;
            }
        }

        protected override void setAxisType(ZedGraph.AxisType type)
        {
            base.setAxisType(type);
            // Keeps the field-strength X axis on the same scale type as the other charts.
            zedGraphFieldStrength.GraphPane.XAxis.Type = type;
        }

        /// <summary>
        /// Draws chart.
        /// </summary>
        /// <param name="specific_posid">Positioner ID for "Specific Configuration", or null.</param>
        /// <param name="posIDs">List of positioner IDs to draw current measurements for.</param>
        public override void DrawChart(string specific_posid, ArrayList posIDs)
        {
            // Any exception is logged and shown to the user but not rethrown; charts after the
            // failing one are not redrawn.
            try
            {
                FrequencyRangeWrapper fr = new FrequencyRangeWrapper((XmlElement)Settings
                    .MeasurementSettings.FrequencyRange);

                IntermediateDataEventArgs arg = new IntermediateDataEventArgs();
                arg.StartFrequency = fr.Start;
                arg.StopFrequency = fr.Stop;
                // The monitor chart receives only the start and stop frequency of the configured
                // range.
                DrawChartMonitor(arg);

                DrawChartMeasurement(specific_posid, posIDs, Settings
                    .Data, fr, LockZoom);

                // No limit table is passed here.
                DrawResultsChart(specific_posid, posIDs, Settings.Data, fr, null);
                DrawFieldStrengthChart(specific_posid, posIDs, Settings.Data, fr);
            }
            catch (Exception ex)
            {
                Log.log.Error("Draw chart error", ex);
                Messages.Error(ex.Message);
            }
        }

        public void DrawResultsChart(string specific_posid, ArrayList posIDs,
          DataSet dataset, FrequencyRangeWrapper fr, DataTable limitData)
        {
            resultsChartCreator.DrawChart(specific_posid, posIDs, dataset, fr, limitData, LockZoom);

            // Tab visibility is updated before the selected-tab check, because a removed tab can
            // no longer be the selected one.
            SetResultsTabVisibility();

            if (tabControlCharts.SelectedTab == tabResults)
            {
                legendPanel.DrawLegend(chartDataInfosResults, this);
                tracesDataPanel1.FillTable(chartDataInfosResults, ResultsData);
            }
        }

        public void DrawFieldStrengthChart(string specific_posid, ArrayList posIDs,
          DataSet dataset, FrequencyRangeWrapper fr)
        {
            // Uses the same LockZoom flag as the measurement and results charts.
            fieldStrengthChartCreator.DrawChart(specific_posid, posIDs, dataset, fr, LockZoom);

            SetFieldStrengthTabVisibility();

            if (tabControlCharts.SelectedTab == tabFieldStrength)
            {
                legendPanel.DrawLegend(chartDataInfosFieldStrength, this);
                tracesDataPanel1.FillTable(chartDataInfosFieldStrength, fieldStrengthData);
            }
        }

        /// <summary>
        /// Shows the field-strength tab only while its graph has at least one curve. When the
        /// results tab is present, the field-strength tab is inserted just before it. For example,
        /// if the tabs are measurement at 0 and results at 1, field strength goes in at index 1 and
        /// results moves to 2.
        /// </summary>
        private void SetFieldStrengthTabVisibility()
        {
            if (zedGraphFieldStrength.GraphPane.CurveList.Count > 0)
            {
                if (tabControlCharts.TabPages.Contains(tabFieldStrength) == false)
                {
                    if (tabControlCharts.TabPages.Contains(tabResults))
                    {
                        tabControlCharts.TabPages.Insert(tabControlCharts.TabPages
                            .IndexOf(tabResults), tabFieldStrength);
                    }
                    else
                    {
                        tabControlCharts.TabPages.Add(tabFieldStrength);
                    }
                }
            }
            else
            {
                if (tabControlCharts.TabPages.Contains(tabFieldStrength))
                {
                    // After removing the tab, the view switches back to the measurement chart, so
                    // no deleted tab is left selected.
                    tabControlCharts.TabPages.Remove(tabFieldStrength);
                    SwitchToMeasurementChart();
                }
            }
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// </summary>
        protected override void InitializeComponent()
        {
            base.InitializeComponent();
            tabFieldStrength = new System.Windows.Forms.TabPage();
            zedGraphFieldStrength = new ZedGraph.ZedGraphControl();
            tabFieldStrength.SuspendLayout();
            SuspendLayout();
            tabControlCharts.Controls.Add(tabFieldStrength);
            // 
            // tabFieldStrength
            // 
            tabFieldStrength.Controls.Add(zedGraphFieldStrength);
            tabFieldStrength.Location = new System.Drawing.Point(4, 25);
            tabFieldStrength.Name = "tabFieldStrength";
            tabFieldStrength.Size = new System.Drawing.Size(477, 431);
            tabFieldStrength.TabIndex = 2;
            tabFieldStrength.Text = "FieldStrength";
            tabFieldStrength.UseVisualStyleBackColor = true;
            // 
            // zedGraphFieldStrength
            // 
            zedGraphFieldStrength.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            zedGraphFieldStrength.Location = new System.Drawing.Point(0, 1);
            zedGraphFieldStrength.Name = "zedGraphFieldStrength";
            zedGraphFieldStrength.ScrollMaxX = 0D;
            zedGraphFieldStrength.ScrollMaxY = 0D;
            zedGraphFieldStrength.ScrollMaxY2 = 0D;
            zedGraphFieldStrength.ScrollMinX = 0D;
            zedGraphFieldStrength.ScrollMinY = 0D;
            zedGraphFieldStrength.ScrollMinY2 = 0D;
            zedGraphFieldStrength.Size = new System.Drawing.Size(477, 428);
            zedGraphFieldStrength.GraphPane.XAxis.ScaleFormatEvent += new ZedGraph.Axis.ScaleFormatHandler(XAxis_ScaleFormatEvent);
            zedGraphFieldStrength.TabIndex = 2;
            tabFieldStrength.ResumeLayout(false);
            ResumeLayout(false);
        }      
    }
}
