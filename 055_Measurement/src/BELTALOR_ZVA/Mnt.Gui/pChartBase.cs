/*
 * A user control that shows three ZedGraph charts (monitor, measurement and results) on a tab
 * control, beside a collapsible panel holding a legend and a traces data table. Drawing is handed
 * to a MonitorChartCreator and a MeasurementChartCreator, both built with this control. After each
 * draw, the Y axis title is taken from the creator's data unit. Whenever the measurement or
 * results tab is shown, the legend and table are refilled from that chart's list of trace infos.
 * The linear/log buttons and UpdateUI apply their change and then call DrawChart(), whose base
 * two-argument overload is empty, so redrawing depends on a derived class overriding it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Resources;

using System.Text;

using System.Windows.Forms;


using CopyProtectorLib;

using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Gui
{
    public class pChartBase : UserControl
    {
        #region public members
        /// <summary>
        /// The first five entries are DashStyle values and the last three are float arrays, so any
        /// consumer has to test each entry's type before applying it to a pen.
        /// </summary>
        public readonly object[] Patterns = { System.Drawing.Drawing2D.DashStyle.Solid,
                                         System.Drawing.Drawing2D.DashStyle.Dash,
                                         System.Drawing.Drawing2D.DashStyle.Dot,
                                         System.Drawing.Drawing2D.DashStyle.DashDot,
                                         System.Drawing.Drawing2D.DashStyle.DashDotDot,
                                         new float[]{5,5,10,10,5,5,10,10,5,5,10,10,5,5,10,10,5,5,10,10,5,5,10,10,5,5,10,10},
                                         new float[]{10,10,1,1,10,10,1,1,1,1,10,10,1,1,10,10,10,10,1,1,10,10,1,1,10,10,1,1},
                                         new float[]{5,5,10,10,10,10,5,5,5,5,10,10,10,10,5,5,5,5,10,10,10,10,5,5,5,5,10,10}
                                       };

        /// <summary>
        /// Pen widths in ascending order, from 1 to 10.
        /// </summary>
        public readonly float[] Strokes = {1.0F, 1.5F, 2.0F, 2.5F, 3.0F,4.0F,5.0F,6.0F,7.0F,8.0F,9.0F,10.0F};
        #endregion

        #region protected members
        /// <summary>
        /// One list per chart. The legend and traces table read whichever list matches the selected
        /// tab, and the Results tab is shown only while the results list is non-empty.
        /// </summary>
        protected ArrayList chartDataInfosMeasurement = new ArrayList();
        protected ArrayList chartDataInfosMonitor = new ArrayList();
        protected ArrayList chartDataInfosResults = new ArrayList();
        protected MeasurementChartCreator measurementChartCreator;
        protected DataTablesView measurementData;
        protected MonitorChartCreator monitorChartCreator;
        /// <summary>
        /// Loaded once per instance; every localized text in this control comes from GetString on
        /// it.
        /// </summary>
        protected ResourceManager resourceManager = (ResourceManager)Loader.getLanguageResource();
        protected DataTable resultsData;
        protected BasicMeasurementGUILayout pluginRoot;
        #endregion // protected members

        #region private members

        private System.ComponentModel.IContainer components;
        protected SplitContainer splitContainer1;
        protected Button bSplitterPanel2Control;
        protected TabControl tabControlLegend;
        protected TabPage tabLegend;
        protected TabPage tabData;
        protected pLegendPanel legendPanel;
        protected pTracesDataView tracesDataPanel1;
        protected ToolTip toolTip1;
        protected RadioButton rbLinear;
        protected RadioButton rbLogarithmic;
        protected TabControl tabControlCharts;
        protected TabPage tabMonitor;
        protected ZedGraph.ZedGraphControl zedGraphMonitor;
        protected TabPage tabMeasurement;
        protected ZedGraph.ZedGraphControl zedGraphMeasurement;
        protected TabPage tabResults;
        protected ZedGraph.ZedGraphControl zedGraphResults;
        private Panel panel1;
        private CheckBox chLockZoom;
        #endregion // private members

        #region public properties
        //---------------------------------------------------------------------
        public DataTablesView MeasurementData
        {
            get { return measurementData; }
            set { measurementData = value; }
        }
        //---------------------------------------------------------------------

        public DataTable ResultsData
        {
            get { return resultsData; }
            set { resultsData = value; }
        }

        /// <summary>
        /// The base returns a new empty list on each call, so anything a caller adds to it is lost;
        /// derived classes override this to supply real tables.
        /// </summary>
        public virtual List<DataTable> MetaDataTables
        {
            get { return new List<DataTable>(); }
        }
        /// <summary>
        /// Returns the ZedGraphControl of the monitor chart
        /// </summary>
        public ZedGraph.ZedGraphControl MonitorGraphControl
        {
            get { return zedGraphMonitor;   }
        }
        /// <summary>
        /// Returns the ZedGraphControl of the measurement chart
        /// </summary>
        public ZedGraph.ZedGraphControl MeasurementGraphControl
        {
            get { return zedGraphMeasurement; }
        }
        /// <summary>
        /// Returns the ZedGraphControl of the results chart
        /// </summary>
        public ZedGraph.ZedGraphControl ResultsGraphControl
        {
            get { return zedGraphResults; }
        }
        /// <summary>
        /// Returns the pMonitorChart traces info as ArrayList of PaintTemplates
        /// (DataInfos and PaintInfos)
        /// </summary>
        public ArrayList ChartDataInfosMonitor
        {
            get { return chartDataInfosMonitor; }
        }
        /// <summary>
        /// Returns the pMeasurementChart traces info as ArrayList of PaintTemplates
        /// (DataInfos and PaintInfos)
        /// </summary>
        public ArrayList ChartDataInfosMeasurement
        {
            get { return chartDataInfosMeasurement; }
        }
        /// <summary>
        /// Returns the pResultsChart traces info as ArrayList of PaintTemplates
        /// (DataInfos and PaintInfos)
        /// </summary>
        public ArrayList ChartDataInfosResults
        {
            get { return chartDataInfosResults; }
        }
        /// <summary>
        /// Needed for creating UIControls (IChart)
        /// </summary>
        public MeasurementChartCreator MeasurementChartCreator
        {
            get { return measurementChartCreator; }
        }

        /// <summary>
        /// The checkbox is hidden while the monitor tab is selected, but its Checked state is kept
        /// and still read here.
        /// </summary>
        protected bool LockZoom
        {
            get { return chLockZoom.Checked; }
        }

        #endregion

        // This method name can be referenced from any derived classes to update the user interface
        // after changing the UI culture.
        public virtual void UpdateUI()
        {
            // any charts
            ZedGraph.GraphPane pane;
            
            tabMeasurement.Text = resourceManager.GetString("Measurement");
            tabMonitor.Text = resourceManager.GetString("Monitor");

            rbLinear.Text = resourceManager.GetString("Linear");
            rbLogarithmic.Text = resourceManager.GetString("Log");

            // monitor chart
            pane = zedGraphMonitor.GraphPane;
            // The monitor X title is set here, while the measurement X title is kept current by
            // the scale format event hooked in the constructor.
            pane.Title.Text = resourceManager.GetString("MeasurementProgress");
            SetXAxisTitle(pane);
            pane.YAxis.Title.Text = resourceManager.GetString("Level") + " [dBm]";

            // measurement chart
            pane = zedGraphMeasurement.GraphPane;
            pane.Title.Text = resourceManager.GetString("Measurement");
            pane.YAxis.Title.Text = resourceManager.GetString("Level") + " [dBm]";

            // results chart
            pane = zedGraphResults.GraphPane;
            // The results pane gets only a Y title here; its X axis title is not touched.
            pane.YAxis.Title.Text = resourceManager.GetString("Level") + " [dBm]";

            // tooltips
            toolTip1.SetToolTip(bSplitterPanel2Control, string.Format(resourceManager.GetString("toolTipCollapseExpandPanel"), "Ctrl+Shift+L"));
            
            // Redraws so the new texts appear; this does nothing unless a derived class overrides
            // DrawChart(String, ArrayList).
            DrawChart();
        }

        #region methods

        /// <summary>
        /// Redraws the current graph (monitor, measurement or results)
        /// </summary>
        public void DrawChart()
        {
            // Passing two nulls selects the overridable two-argument overload, whose base body is
            // empty.
            this.DrawChart(null, null);
        }

        /// <summary>
        /// Calculates the value and draws a new point (if needed)
        /// </summary>
        public virtual void DrawChartMonitor( IntermediateDataEventArgs data )
        {
            // Once the creator has added the point, the Y title is refreshed from its unit; a null
            // unit leaves the existing title unchanged.
            monitorChartCreator.DrawChartMonitor(data);
            // draw Y unit
            SetChartYUnit(zedGraphMonitor.GraphPane,
                monitorChartCreator.YDataUnit);
        }
        
        /// <summary>
        /// Redraws the measurement chart
        /// </summary>
        /// <param name="specific_posid">Position specific calibration to be redrawn
        /// If null or empty, everything
        /// is redrawn</param>
        public virtual void DrawChartMeasurement(String specific_posid, ArrayList posIDs,
            DataSet dataset, FrequencyRangeWrapper fr, bool preserveZoom )
        {
            measurementChartCreator.DrawChartMeasurement(specific_posid, posIDs, dataset, fr, preserveZoom );
            // set Y Unit
            SetChartYUnit(zedGraphMeasurement.GraphPane,
                measurementChartCreator.YDataUnit);
            // The legend and table are refreshed only while the measurement tab is visible;
            // otherwise tabControlCharts_SelectedIndexChanged fills them when the user switches to
            // it.
            if( tabControlCharts.SelectedTab == tabMeasurement )
            {
                legendPanel.DrawLegend(chartDataInfosMeasurement, this);
                tracesDataPanel1.FillTable(chartDataInfosMeasurement, MeasurementData);
            }
        }

        protected void SetResultsTabVisibility()
        {
            // The tab is removed rather than hidden, and the view then switches to Measurement so
            // a remaining chart is selected. A re-added tab is appended at the end, which matches
            // its original position because Results is added last in InitializeComponent.
            if( ChartDataInfosResults.Count <= 0 )
            {
                // If there is no Results chart, hide Results tab
                if( tabControlCharts.Controls.Contains(tabResults) )
                {
                    tabControlCharts.Controls.Remove(tabResults);
                    SwitchToMeasurementChart();
                }
            }
            else
            {
                if( !tabControlCharts.Controls.Contains(tabResults) )
                    tabControlCharts.Controls.Add(tabResults);
            }
        }



        /// <summary>
        /// Redraws the chart for one position, draws also a new point for the monitor chart if needed (default implementation without arrays)
        /// </summary>
        /// <param name="specific_posid"></param>
        public virtual void DrawChart(String specific_posid, ArrayList posIDs)
        {
        }

        /// <summary>
        /// Sets X axis title.
        /// </summary>
        /// <param name="graphPane"></param>
        public void SetXAxisTitle(ZedGraph.GraphPane graphPane)
        { 
            // IsOmitMag stops ZedGraph from adding its own magnitude to the title, so the unit is
            // written out instead. With Mag 3, labels are divided by 1000, so 2500 MHz shows as
            // 2.5 and the title says GHz. Any other Mag, including 6, keeps the MHz title.
            if( graphPane == null ) return;

            graphPane.XAxis.Title.IsOmitMag = true;
            if (graphPane.XAxis.Scale.Mag == 3)
                graphPane.XAxis.Title.Text = resourceManager.GetString("Frequency") + " [GHz]";
            else
                graphPane.XAxis.Title.Text = resourceManager.GetString("Frequency") + " [MHz]";
        }

        /// <summary>
        /// Switches to the specified tabPage if exists
        /// </summary>
        /// <param name="tabPage"></param>
        /// <returns>True, if the passed tabPage existed</returns>
        public bool SetActiveTabPage(TabPage tabPage)
        {
            // The membership check matters because SetResultsTabVisibility can remove the Results
            // tab.
            if( tabPage != null && tabControlCharts.TabPages.Contains(tabPage) )
            {
                tabControlCharts.SelectedTab = tabPage;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Switches to the monitor chart and clears the chart
        /// </summary>
        /// <returns>Returns the previos TabPage</returns>
        public TabPage SwitchToMonitorChart()
        {
            // The previous tab is captured before switching, so a caller can restore it later with
            // SetActiveTabPage.
            TabPage previousTab = tabControlCharts.SelectedTab;

            monitorChartCreator.ClearChart();
            tabControlCharts.SelectedTab = tabMonitor;
            return previousTab;
        }

        /// <summary>
        /// Switches to the Measurement chart
        /// </summary>
        public void SwitchToMeasurementChart()
        {
            // Selecting a different tab raises SelectedIndexChanged, which redraws the legend and
            // table; reselecting the current tab does not.
            tabControlCharts.SelectedTab = tabMeasurement;
        }

        protected void SetChartYUnit(ZedGraph.GraphPane graphPane, string unit)
        {
            if( graphPane == null || unit == null )
                return;

            // The unit matches are exact and case-sensitive, and "1" is treated as the
            // dimensionless VSWR ratio. Any other non-null unit clears the title, while a null
            // unit returns earlier and leaves it unchanged.
            if( unit == "dBm" )
                graphPane.YAxis.Title.Text = resourceManager.GetString("Level") + " [" + unit + "]";
            else if( unit == "dB" )
                graphPane.YAxis.Title.Text = resourceManager.GetString("Loss") + " [" + unit + "]";
            else if( unit == "1" )
                graphPane.YAxis.Title.Text = "VSWR [" + unit + "]";
            else
                graphPane.YAxis.Title.Text = "";
        }
        #endregion // methods

        public pChartBase()
        {
            // InitializeComponent is virtual and called from this constructor, so an override runs
            // before the derived class's constructor body.
            this.InitializeComponent();

            // --------------------------------
            // traces panel
            // --------------------------------
            tracesDataPanel1.PluginRoot = null; // it will always take the pertinent root

            // -----------------------------
            // measurement chart
            // -----------------------------
            this.measurementChartCreator = new MeasurementChartCreator(this);
            // ZedGraph raises this event for each X label it formats, so the title follows Mag
            // changes caused by zooming; only the measurement pane is hooked.
            this.zedGraphMeasurement.GraphPane.XAxis.ScaleFormatEvent += new ZedGraph.Axis.ScaleFormatHandler(this.XAxis_ScaleFormatEvent);
            this.monitorChartCreator = new MonitorChartCreator(this);

            // --------------------------------
            // results chart
            // --------------------------------
            rbLinear.Checked = true;
            // The panel starts collapsed, which matches image index 0 below; the click handler
            // keeps the image and the collapsed state in step.
            splitContainer1.Panel2Collapsed = true;
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.FixedPanel = FixedPanel.Panel2;
            // Image 0 (left arrow) is shown while the panel is collapsed, and image 1 (right
            // arrow) while it is expanded.
            bSplitterPanel2Control.ImageList = new ImageList();
            bSplitterPanel2Control.ImageList.ImageSize = new Size(16,16);
            bSplitterPanel2Control.ImageList.TransparentColor = System.Drawing.Color.White;
            bSplitterPanel2Control.ImageList.Images.Add(Daltalix.Measurement.Gui.Resources.arrow_left);
            bSplitterPanel2Control.ImageList.Images.Add(Daltalix.Measurement.Gui.Resources.arrow_right);
            bSplitterPanel2Control.ImageIndex = 0;
            bSplitterPanel2Control.UseVisualStyleBackColor = true;
        }

        private void rbLinear_CheckedChanged(object sender, EventArgs e)
        {
            // Switching buttons raises CheckedChanged on both, once for unchecking and once for
            // checking. This guard lets only the newly checked button act, so there is one redraw
            // per switch.
            if (rbLinear.Checked)
            {
                setAxisType(ZedGraph.AxisType.Linear);
                DrawChart();
            }
        }

        private void rbLogarithmic_CheckedChanged(object sender, EventArgs e)
        {
            if (rbLogarithmic.Checked)
            {
                setAxisType(ZedGraph.AxisType.Log);
                DrawChart();
            }
        }

        /// <summary>
        /// Sets Type of YAxes in all charts.
        /// </summary>
        /// <param name="type"></param>
        protected virtual void setAxisType(ZedGraph.AxisType type)
        {
            // All three panes are set regardless of the selected tab, so switching tabs keeps the
            // same Y scale type.
            this.zedGraphMonitor.GraphPane.YAxis.Type = type;
            this.zedGraphMeasurement.GraphPane.YAxis.Type = type;
            this.zedGraphResults.GraphPane.YAxis.Type = type;
        }

        /// <summary>
        /// Collapses or expands Chart/Traces (DataLegend) splitter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bSplitterPanel2Control_Click(object sender, System.EventArgs e)
        {
            // This is also called by KeyDownHandler with null arguments, which the body never
            // reads.
            splitContainer1.Panel2Collapsed = !splitContainer1.Panel2Collapsed;
            if( splitContainer1.Panel2Collapsed )
                bSplitterPanel2Control.ImageIndex = 0;
            else
                bSplitterPanel2Control.ImageIndex = 1;
        }

        protected virtual void tabControlCharts_SelectedIndexChanged(object sender,
            EventArgs e)
        {
            // Made visible first and hidden again only in the monitor branch, so it reappears on
            // every other tab.
            chLockZoom.Visible = true;

            if (tabControlCharts.SelectedTab == tabMeasurement)
            {
                legendPanel.DrawLegend(chartDataInfosMeasurement, this);
                tracesDataPanel1.FillTable(chartDataInfosMeasurement, MeasurementData);
            }
            else if( tabControlCharts.SelectedTab == tabResults )
            {
                legendPanel.DrawLegend(chartDataInfosResults, this);
                tracesDataPanel1.FillTable(chartDataInfosResults, ResultsData);
            }
            else if (tabControlCharts.SelectedTab == tabMonitor)
            { 
                // The monitor legend is drawn with an extra true flag, and the cast makes the null
                // data argument select the DataTablesView overload of FillTable.
                legendPanel.DrawLegend(chartDataInfosMonitor, this, true);
                tracesDataPanel1.FillTable(chartDataInfosMonitor, (DataTablesView)null);
                chLockZoom.Visible = false;
            }
        }

        /// <summary>
        /// To be called by derived classes (Ctrl+Shift+L collapses or expands the
        /// traces panel)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void KeyDownHandler(object sender, KeyEventArgs e)
        {
            // Ctrl+Shift+L has the same effect as clicking the collapse button; derived classes
            // must wire this handler to a key event themselves.
            if( e.Shift && e.Control && e.KeyCode == Keys.L )
                this.bSplitterPanel2Control_Click(this, null);
        }

        protected override void Dispose( bool disposing )
        {
            // Only the tooltip is registered with components; the base Dispose disposes the child
            // controls through the Controls collection.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// The left split panel holds the chart tabs (Monitor, Measurement, Results in that order),
        /// the linear/log/lock-zoom bar and the narrow collapse button, and the right panel holds
        /// the Legend and Data tabs. rbLinear is checked before its handler is attached, and the
        /// constructor sets the same value again, so no CheckedChanged fires during construction.
        /// </summary>
        protected virtual void InitializeComponent()
        {   
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.chLockZoom = new System.Windows.Forms.CheckBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbLinear = new System.Windows.Forms.RadioButton();
            this.rbLogarithmic = new System.Windows.Forms.RadioButton();
            this.tabControlCharts = new System.Windows.Forms.TabControl();
            this.tabMonitor = new System.Windows.Forms.TabPage();
            this.zedGraphMonitor = new ZedGraph.ZedGraphControl();
            this.tabMeasurement = new System.Windows.Forms.TabPage();
            this.zedGraphMeasurement = new ZedGraph.ZedGraphControl();
            this.tabResults = new System.Windows.Forms.TabPage();
            this.zedGraphResults = new ZedGraph.ZedGraphControl();
            this.bSplitterPanel2Control = new System.Windows.Forms.Button();
            this.tabControlLegend = new System.Windows.Forms.TabControl();
            this.tabLegend = new System.Windows.Forms.TabPage();
            this.legendPanel = new pLegendPanel();
            this.tabData = new System.Windows.Forms.TabPage();
            this.tracesDataPanel1 = new pTracesDataView();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabControlCharts.SuspendLayout();
            this.tabMonitor.SuspendLayout();
            this.tabMeasurement.SuspendLayout();
            this.tabResults.SuspendLayout();
            this.tabControlLegend.SuspendLayout();
            this.tabLegend.SuspendLayout();
            this.tabData.SuspendLayout();
            this.SuspendLayout();
            //
            // chLockZoom
            //
            this.chLockZoom.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
            this.chLockZoom.AutoSize = true;
            this.chLockZoom.Location = new System.Drawing.Point(391, 3);
            this.chLockZoom.Name = "chLockZoom";
            this.chLockZoom.Size = new System.Drawing.Size(78, 17);
            this.chLockZoom.TabIndex = 2;
            this.chLockZoom.Text = "Lock zoom";
            this.toolTip1.SetToolTip(this.chLockZoom, "Preserves the zoom on positions switching");
            this.chLockZoom.UseVisualStyleBackColor = true;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right;
            this.splitContainer1.FixedPanel = FixedPanel.Panel2;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.panel1);
            this.splitContainer1.Panel1.Controls.Add(this.tabControlCharts);
            this.splitContainer1.Panel1.Controls.Add(this.bSplitterPanel2Control);
            this.splitContainer1.Panel2.Controls.Add(this.tabControlLegend);
            this.splitContainer1.Panel2MinSize = 35;
            this.splitContainer1.Size = new System.Drawing.Size(731, 483);
            this.splitContainer1.SplitterDistance = 498;
            this.splitContainer1.TabIndex = 5;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right);
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.rbLinear);
            this.panel1.Controls.Add(this.chLockZoom);
            this.panel1.Controls.Add(this.rbLogarithmic);
            this.panel1.Location = new System.Drawing.Point(4, 455);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(477, 25);
            this.panel1.TabIndex = 9;
            // 
            // rbLinear
            // 
            this.rbLinear.AutoSize = true;
            this.rbLinear.Checked = true;
            this.rbLinear.Location = new System.Drawing.Point(3, 2);
            this.rbLinear.Name = "rbLinear";
            this.rbLinear.Size = new System.Drawing.Size(85, 17);
            this.rbLinear.TabIndex = 0;
            this.rbLinear.TabStop = true;
            this.rbLinear.Text = "radioButton1";
            this.rbLinear.UseVisualStyleBackColor = true;
            this.rbLinear.CheckedChanged += new System.EventHandler(this.rbLinear_CheckedChanged);
            // 
            // rbLogarithmic
            // 
            this.rbLogarithmic.AutoSize = true;
            this.rbLogarithmic.Location = new System.Drawing.Point(94, 2);
            this.rbLogarithmic.Name = "rbLogarithmic";
            this.rbLogarithmic.Size = new System.Drawing.Size(85, 17);
            this.rbLogarithmic.TabIndex = 0;
            this.rbLogarithmic.Text = "radioButton1";
            this.rbLogarithmic.UseVisualStyleBackColor = true;
            this.rbLogarithmic.CheckedChanged += new System.EventHandler(this.rbLogarithmic_CheckedChanged);
            // 
            // tabControlCharts
            // 
            this.tabControlCharts.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right;
            this.tabControlCharts.Appearance = TabAppearance.FlatButtons;
            this.tabControlCharts.Controls.Add(this.tabMonitor);
            this.tabControlCharts.Controls.Add(this.tabMeasurement);
            this.tabControlCharts.Controls.Add(this.tabResults);
            this.tabControlCharts.Location = new System.Drawing.Point(0, 3);
            this.tabControlCharts.Name = "tabControlCharts";
            this.tabControlCharts.SelectedIndex = 0;
            this.tabControlCharts.Size = new System.Drawing.Size(485, 460);
            this.tabControlCharts.TabIndex = 7;
            this.tabControlCharts.SelectedIndexChanged += new System.EventHandler(this.tabControlCharts_SelectedIndexChanged);
            // 
            // tabMonitor
            // 
            this.tabMonitor.Controls.Add(this.zedGraphMonitor);
            this.tabMonitor.Location = new System.Drawing.Point(4, 25);
            this.tabMonitor.Name = "tabMonitor";
            this.tabMonitor.Size = new System.Drawing.Size(477, 431);
            this.tabMonitor.TabIndex = 3;
            this.tabMonitor.Text = "tabMonitor";
            this.tabMonitor.UseVisualStyleBackColor = true;
            // 
            // zedGraphMonitor
            // 
            this.zedGraphMonitor.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right;
            this.zedGraphMonitor.Location = new System.Drawing.Point(0, 0);
            this.zedGraphMonitor.Name = "zedGraphMonitor";
            this.zedGraphMonitor.ScrollMaxX = 0.0;
            this.zedGraphMonitor.ScrollMaxY = 0.0;
            this.zedGraphMonitor.ScrollMaxY2 = 0.0;
            this.zedGraphMonitor.ScrollMinX = 0.0;
            this.zedGraphMonitor.ScrollMinY = 0.0;
            this.zedGraphMonitor.ScrollMinY2 = 0.0;
            this.zedGraphMonitor.Size = new System.Drawing.Size(477, 428);
            this.zedGraphMonitor.TabIndex = 0;
            // 
            // tabMeasurement
            // 
            this.tabMeasurement.Controls.Add(this.zedGraphMeasurement);
            this.tabMeasurement.Location = new System.Drawing.Point(4, 25);
            this.tabMeasurement.Name = "tabMeasurement";
            this.tabMeasurement.Padding = new System.Windows.Forms.Padding(3);
            this.tabMeasurement.Size = new System.Drawing.Size(477, 431);
            this.tabMeasurement.TabIndex = 0;
            this.tabMeasurement.Text = "Measurement";
            this.tabMeasurement.UseVisualStyleBackColor = true;
            // 
            // zedGraphMeasurement
            // 
            this.zedGraphMeasurement.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right;
            this.zedGraphMeasurement.Location = new System.Drawing.Point(0, 0);
            this.zedGraphMeasurement.Name = "zedGraphMeasurement";
            this.zedGraphMeasurement.ScrollMaxX = 0.0;
            this.zedGraphMeasurement.ScrollMaxY = 0.0;
            this.zedGraphMeasurement.ScrollMaxY2 = 0.0;
            this.zedGraphMeasurement.ScrollMinX = 0.0;
            this.zedGraphMeasurement.ScrollMinY = 0.0;
            this.zedGraphMeasurement.ScrollMinY2 = 0.0;
            this.zedGraphMeasurement.Size = new System.Drawing.Size(477, 428);
            this.zedGraphMeasurement.TabIndex = 1;
            // 
            // tabResults
            // 
            this.tabResults.Controls.Add(this.zedGraphResults);
            this.tabResults.Location = new System.Drawing.Point(4, 25);
            this.tabResults.Name = "tabResults";
            this.tabResults.Padding = new System.Windows.Forms.Padding(3);
            this.tabResults.Size = new System.Drawing.Size(477, 431);
            this.tabResults.TabIndex = 1;
            this.tabResults.Text = "Results";
            this.tabResults.UseVisualStyleBackColor = true;
            // 
            // zedGraphResults
            // 
            this.zedGraphResults.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right;
            this.zedGraphResults.Location = new System.Drawing.Point(0, 1);
            this.zedGraphResults.Name = "zedGraphResults";
            this.zedGraphResults.ScrollMaxX = 0.0;
            this.zedGraphResults.ScrollMaxY = 0.0;
            this.zedGraphResults.ScrollMaxY2 = 0.0;
            this.zedGraphResults.ScrollMinX = 0.0;
            this.zedGraphResults.ScrollMinY = 0.0;
            this.zedGraphResults.ScrollMinY2 = 0.0;
            this.zedGraphResults.Size = new System.Drawing.Size(477, 428);
            this.zedGraphResults.TabIndex = 1;
            // 
            // bSplitterPanel2Control
            // 
            this.bSplitterPanel2Control.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Right);
            this.bSplitterPanel2Control.FlatStyle = FlatStyle.Popup;
            this.bSplitterPanel2Control.Location = new System.Drawing.Point(485, 0);
            this.bSplitterPanel2Control.Name = "bSplitterPanel2Control";
            this.bSplitterPanel2Control.Size = new System.Drawing.Size(10, 484);
            this.bSplitterPanel2Control.TabIndex = 6;
            this.bSplitterPanel2Control.UseVisualStyleBackColor = true;
            this.bSplitterPanel2Control.Click += new System.EventHandler(this.bSplitterPanel2Control_Click);
            // 
            // tabControlLegend
            // 
            this.tabControlLegend.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right;
            this.tabControlLegend.Appearance = TabAppearance.FlatButtons;
            this.tabControlLegend.Controls.Add(this.tabLegend);
            this.tabControlLegend.Controls.Add(this.tabData);
            this.tabControlLegend.Location = new System.Drawing.Point(-1, 3);
            this.tabControlLegend.Name = "tabControlLegend";
            this.tabControlLegend.SelectedIndex = 0;
            this.tabControlLegend.Size = new System.Drawing.Size(229, 477);
            this.tabControlLegend.TabIndex = 0;
            // 
            // tabLegend
            // 
            this.tabLegend.Controls.Add(this.legendPanel);
            this.tabLegend.Location = new System.Drawing.Point(4, 25);
            this.tabLegend.Name = "tabLegend";
            this.tabLegend.Padding = new System.Windows.Forms.Padding(3);
            this.tabLegend.Size = new System.Drawing.Size(221, 448);
            this.tabLegend.TabIndex = 0;
            this.tabLegend.Text = "Legend";
            this.tabLegend.UseVisualStyleBackColor = true;
            //
            // legendPanel
            // 
            this.legendPanel.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right;
            this.legendPanel.Location = new System.Drawing.Point(0, 0);
            this.legendPanel.Name = "legendPanel";
            this.legendPanel.Size = new System.Drawing.Size(225, 448);
            this.legendPanel.TabIndex = 0;
            // 
            // tabData
            //             
            this.tabData.Controls.Add(this.tracesDataPanel1);
            this.tabData.Location = new System.Drawing.Point(4, 25);
            this.tabData.Name = "tabData";
            this.tabData.Padding = new System.Windows.Forms.Padding(3);
            this.tabData.Size = new System.Drawing.Size(221, 448);
            this.tabData.TabIndex = 1;
            this.tabData.Text = "Data";
            this.tabData.UseVisualStyleBackColor = true;
            // 
            // tracesDataPanel1
            // 
            this.tracesDataPanel1.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right;
            this.tracesDataPanel1.Location = new System.Drawing.Point(0, 0);
            this.tracesDataPanel1.Name = "tracesDataPanel1";
            this.tracesDataPanel1.PluginRoot = null;
            this.tracesDataPanel1.Size = new System.Drawing.Size(221, 448);
            this.tracesDataPanel1.TabIndex = 0;
            // 
            // pChartBase
            // 
            this.Controls.Add(this.splitContainer1);
            this.Name = "pChartBase";
            this.Size = new System.Drawing.Size(731, 483);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tabControlCharts.ResumeLayout(false);
            this.tabMonitor.ResumeLayout(false);
            this.tabMeasurement.ResumeLayout(false);
            this.tabResults.ResumeLayout(false);
            this.tabControlLegend.ResumeLayout(false);
            this.tabLegend.ResumeLayout(false);
            this.tabData.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        //---------------------------------------------------------------------
        protected string XAxis_ScaleFormatEvent(ZedGraph.GraphPane pane, ZedGraph.Axis axis, double val, int index)
        {
            // Returning null tells ZedGraph to use its default label text, so this handler only
            // refreshes the title as a side effect.
            SetXAxisTitle(pane);

            return null;
        }

        /// <summary>
        /// Exposes the split container so a host can adjust the chart and legend layout.
        /// </summary>
        public SplitContainer SpliterPanel
        {
            get { return splitContainer1; }
        }
    }
}
