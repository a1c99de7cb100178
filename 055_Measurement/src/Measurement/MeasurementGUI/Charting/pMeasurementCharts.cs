/*
 * Hosts a tab set of ZedGraph charts beside a collapsible side panel that holds a legend and a
 * traces data table. The constructor attaches a MonitorChartRenderer to the monitor tab's chart,
 * and DrawChartMonitor pushes intermediate data through that renderer. The parameterless
 * DrawChart, UpdateUI and both axis radio buttons all route into the virtual DrawChart(string,
 * ArrayList), which subclasses override. Whenever the selected chart tab changes, the legend and
 * the data table are refilled from that tab's chart, so the side panel always follows the visible
 * chart.
 */
using System;
using System.Collections;
using System.Resources;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui.Charting;
using Daltalix.Measurement.Settings;

using ZedGraph;

namespace Daltalix.Measurement.Gui.Charting
{
	/// <summary>
	/// Summary description for pMeasurementCharts.
	/// </summary>
	public class pMeasurementCharts : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Renderer shared with the monitor tab's chart; DrawChartMonitor hands it data and asks it
		/// to draw.
		/// </summary>
		protected MonitorChartRenderer monitorChartRenderer;

		/// <summary>
		/// Supplies the localized texts that UpdateUI looks up by key.
		/// </summary>
		protected System.Resources.ResourceManager resourceManager = Loader.getLanguageResource();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		protected System.Windows.Forms.SplitContainer splitContainer1;
		protected System.Windows.Forms.Button bSplitterPanel2Control;
		protected System.Windows.Forms.TabControl tabControlLegend;
		protected System.Windows.Forms.TabPage tabLegend;
		protected System.Windows.Forms.TabPage tabData;
		protected pLegendPanel legendPanel;
		protected pTracesDataView tracesDataPanel1;
		protected System.Windows.Forms.ToolTip toolTip1;
		protected System.Windows.Forms.RadioButton rbLinear;
		protected System.Windows.Forms.RadioButton rbLogarithmic;
		protected System.Windows.Forms.TabControl tabControlCharts;
		protected ChartTabPage tabMonitor;
		private System.Windows.Forms.CheckBox chLockZoom;
		private System.Windows.Forms.Panel pChartControls;

		public pMeasurementCharts()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Must follow InitializeComponent, because tabMonitor does not exist before that call.
			this.monitorChartRenderer = new MonitorChartRenderer();
			this.tabMonitor.Chart.Renderer = this.monitorChartRenderer;

			this.tabControlCharts.SelectedTab = this.tabMonitor;

            // Button control images
            ImageList il = new ImageList();
            // Tall narrow images sized for the 10-pixel-wide toggle button. Index 0, the left
            // arrow, shows while Panel2 is collapsed and index 1 while it is open;
            // bSplitterPanel2Control_Click keeps this pairing.
            il.ImageSize = new Size(8, 160);
			il.TransparentColor = Color.White;
			il.Images.Add(Icons.ARROW_LEFT1);
			il.Images.Add(Icons.ARROW_RIGHT1);
			this.bSplitterPanel2Control.ImageList = il;
			this.bSplitterPanel2Control.ImageIndex = 0;
			this.splitContainer1.Panel2Collapsed = true;

			// Runs the handler by hand so the legend and data table are filled for the initial
			// monitor tab and Lock zoom is hidden. The handler does not read its arguments, so
			// passing nulls is fine.
			this.tabControlCharts_SelectedIndexChanged(null, null);
		}

		/// <summary>
		/// Sets window controls values (labels, etc) acording to selected language
		/// </summary>
		public virtual void UpdateUI()
		{
            this.tabMonitor.Text = this.resourceManager.GetString("Monitor");
            this.rbLogarithmic.Text = this.resourceManager.GetString("Log");
            this.rbLinear.Text = this.resourceManager.GetString("Linear");

			GraphPane monitorPane = this.tabMonitor.Chart.GraphPane;
			monitorPane.Title.Text = this.resourceManager.GetString("MeasurementProgress");
			monitorPane.YAxis.Title.Text = this.resourceManager.GetString("Level") + " [dBm]";

			string str = this.resourceManager.GetString("toolTipCollapseExpandPanel");
			// The resource string is a format pattern whose {0} receives the shortcut that
			// KeyDownHandler reacts to.
			this.toolTip1.SetToolTip(this.bSplitterPanel2Control, string.Format(str, "Ctrl+Shift+L"));
			// Redraws so the newly set titles appear on the chart.
			this.DrawChart();
		}

		public void DrawChart()
		{
            this.DrawChart(null, null);
		}

		/// <summary>
		/// Does nothing in this class; subclasses do the drawing. The parameterless overload passes
		/// nulls for both arguments.
		/// </summary>
		public virtual void DrawChart(string specific_posid, ArrayList posIDs) {}

		public virtual void DrawChartMonitor(IntermediateDataEventArgs data)
		{
			this.monitorChartRenderer.SetData(data);
			this.monitorChartRenderer.DrawChart();
		}

		/// <summary>
		/// Lets subclasses read Lock zoom. The checkbox is hidden on the monitor tab and shown on
		/// the other tabs.
		/// </summary>
		protected bool LockZoom 
		{
			get
			{
				return this.chLockZoom.Checked;
			}
		}

		public bool SetActiveTabPage(TabPage tabPage)
		{
			// Returns false and leaves the selection unchanged when the page is null or not in the
			// tab control, for example after SetChartTabPageVisibility has removed it.
			if(tabPage == null)
				return false;

			if(!this.tabControlCharts.TabPages.Contains(tabPage))
				return false;

			this.tabControlCharts.SelectedTab = tabPage;
			return true;
		}
		/// <summary>
		/// Switches to monitor chart tab
		/// ! It clears monitor chart and returns previously selected tab !
		/// </summary>
		/// <returns></returns>
		public TabPage SwitchToMonitorChart()
		{
			// Captured before the switch so the caller can later restore it with SetActiveTabPage.
			TabPage result = this.tabControlCharts.SelectedTab;

			// clear monitor chart
			this.tabMonitor.Chart.ClearChart();
			// switch to monitor chart
			this.tabControlCharts.SelectedTab = this.tabMonitor;

			return result;
		}

		/// <summary>
		/// Sets visibility of specified chart tab page
		/// </summary>
		/// <param name="tabPage">chart tabpage</param>
		/// <param name="minCurvesCount">minimum number of curves to display specified chart tab</param>
		/// <param name="before">Chart tab will be located after this tab</param>
		/// <param name="after">Chart tab will be located before this tab (this tab is not used if 'before' is set!) </param>
		protected void SetChartTabPageVisibility(ChartTabPage tabPage, int minCurvesCount, TabPage before, TabPage after)
		{
			if (tabPage == null)
				return;

			// A chart with too few curves is removed. For example, minCurvesCount 2 with one curve
			// hides the tab.
			if (tabPage.Chart.GraphPane.CurveList.Count < minCurvesCount)
			{
				if (this.tabControlCharts.TabPages.Contains(tabPage))
					this.tabControlCharts.TabPages.Remove(tabPage);
				return;
			}

			// A tab that is already shown keeps its position.
			if (this.tabControlCharts.TabPages.Contains(tabPage))
				return;

			// 'before' takes precedence: the tab goes right after it. Otherwise it goes at the
			// index of 'after', which puts it in front of that tab, or at the end.
			if (before != null && this.tabControlCharts.TabPages.Contains(before))
			{
				this.tabControlCharts.TabPages.Insert(
					this.tabControlCharts.TabPages.IndexOf(before) + 1, tabPage);
				return;
			}

			if (after != null && this.tabControlCharts.TabPages.Contains(after))
				this.tabControlCharts.TabPages.Insert(
					this.tabControlCharts.TabPages.IndexOf(after), tabPage);
			else
				this.tabControlCharts.TabPages.Add(tabPage);
		}

		/// <summary>
		/// Selects primary unless another tab is current and secondary is present, in which case
		/// secondary is chosen. When primary is missing, the selection is left alone and only the
		/// side panel is refreshed. The selected tab must be a ChartTabPage or null, because the
		/// cast throws otherwise.
		/// </summary>
		protected void SetSelectedTab(TabPage secondary, TabPage primary)
		{
			if (primary == null || !this.tabControlCharts.TabPages.Contains(primary))
			{
				this.updateLegendAndData((ChartTabPage)this.tabControlCharts.SelectedTab);
				return;
			}

			if (this.tabControlCharts.SelectedTab != primary
				&& secondary != null && this.tabControlCharts.TabPages.Contains(secondary))
			{
				this.tabControlCharts.SelectedTab = secondary;
				this.updateLegendAndData((ChartTabPage)this.tabControlCharts.SelectedTab);
				return;
			}

			this.tabControlCharts.SelectedTab = primary;
			this.updateLegendAndData((ChartTabPage)this.tabControlCharts.SelectedTab);
		}

		#region Events
		private void rbLinear_CheckedChanged(object sender, System.EventArgs e)		//Linear
		{
			// CheckedChanged fires on both buttons of the pair, so only the newly checked one
			// acts. Only chart tabs that are currently in the control get the new axis type; tabs
			// that have been removed keep their old type.
			if (this.rbLinear.Checked)
            {
                foreach (TabPage tabPage in this.tabControlCharts.TabPages)
                {
                    if (tabPage is ChartTabPage)
                        ((ChartTabPage)tabPage).Chart.GraphPane.XAxis.Type = AxisType.Linear;
                }
			    this.DrawChart();
			}
		}

		private void rbLogarithmic_CheckedChanged(object sender, System.EventArgs e)		//Logarithmic
		{
			if(this.rbLogarithmic.Checked)
			{
				foreach (TabPage tabPage in this.tabControlCharts.TabPages)
				{
					if (tabPage is ChartTabPage)
						((ChartTabPage)tabPage).Chart.GraphPane.XAxis.Type = AxisType.Log;
				}
				this.DrawChart();
			}
		}

		private void bSplitterPanel2Control_Click(object sender, System.EventArgs e)
		{
			// Toggles Panel2 and swaps the arrow image to match.
			this.splitContainer1.Panel2Collapsed = !this.splitContainer1.Panel2Collapsed;
			this.bSplitterPanel2Control.ImageIndex = this.splitContainer1.Panel2Collapsed ? 0 : 1;
		}
		
		protected virtual void tabControlCharts_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ChartTabPage selectedTab;

			this.chLockZoom.Visible = true;

			// On the monitor tab, the legend gets the extra true flag, the table gets no
			// measurement data, and Lock zoom is hidden. Tabs that are not chart tabs leave the
			// side panel unchanged.
			if(this.tabControlCharts.SelectedTab == this.tabMonitor)
			{
                this.legendPanel.DrawLegend(this.tabMonitor.Chart.ChartDataInfos, true);
				this.tracesDataPanel1.FillTable(this.tabMonitor.Chart.ChartDataInfos, null);
				this.chLockZoom.Visible = false;
                return;
			}

		    if (!(this.tabControlCharts.SelectedTab is ChartTabPage))
			    return;
            
		    selectedTab = (ChartTabPage)this.tabControlCharts.SelectedTab;
		    this.updateLegendAndData(selectedTab);
		}

		protected virtual void updateLegendAndData(ChartTabPage chartPage)
		{
			if (chartPage == null)
				return;

			this.legendPanel.DrawLegend(chartPage.Chart.ChartDataInfos);
			// Unlike the monitor tab, these charts also pass their MeasurementData to the table.
			this.tracesDataPanel1.FillTable(chartPage.Chart.ChartDataInfos, chartPage.Chart.MeasurementData);
		}

		public virtual void KeyDownHandler(object sender, KeyEventArgs e)
		{
			// Ctrl+Shift+L toggles the side panel; the host must forward its key events to this
			// method.
			if ((e.Shift && e.Control) && e.KeyCode == Keys.L)
				this.bSplitterPanel2Control_Click(this, null);
		}

		/// <summary>
		/// Reapplies the selected chart's UI after a legend color change; this assumes a
		/// ChartTabPage is selected.
		/// </summary>
		private void legendPanel_ItemColorChanged(object sender, System.EventArgs e)
		{
			((ChartTabPage)this.tabControlCharts.SelectedTab).UpdateUI();
		}
		#endregion
		#region Component Designer generated code
		protected override void Dispose( bool disposing )
		{
			// Only managed disposal frees the designer's component container; base disposal runs
			// in every case.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected virtual void InitializeComponent() 
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.rbLinear = new System.Windows.Forms.RadioButton();
			this.rbLogarithmic = new System.Windows.Forms.RadioButton();
			this.bSplitterPanel2Control = new System.Windows.Forms.Button();
			this.tabControlLegend = new System.Windows.Forms.TabControl();
			this.tabLegend = new System.Windows.Forms.TabPage();
			this.tabData = new System.Windows.Forms.TabPage();
			this.chLockZoom = new System.Windows.Forms.CheckBox();
			this.pChartControls = new System.Windows.Forms.Panel();
			this.tabControlCharts = new System.Windows.Forms.TabControl();
			this.tabMonitor = new Daltalix.Measurement.Gui.Charting.ChartTabPage();
			this.legendPanel = new Daltalix.Measurement.Gui.Charting.pLegendPanel();
			this.tracesDataPanel1 = new Daltalix.Measurement.Gui.Charting.pTracesDataView();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.tabControlLegend.SuspendLayout();
			this.tabLegend.SuspendLayout();
			this.tabData.SuspendLayout();
			this.pChartControls.SuspendLayout();
			this.tabControlCharts.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.pChartControls);
			this.splitContainer1.Panel1.Controls.Add(this.tabControlCharts);
			this.splitContainer1.Panel1.Controls.Add(this.bSplitterPanel2Control);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.tabControlLegend);
			this.splitContainer1.Panel2MinSize = 35;
			this.splitContainer1.Size = new System.Drawing.Size(731, 483);
			this.splitContainer1.SplitterDistance = 498;
			this.splitContainer1.TabIndex = 5;
			// 
			// rbLinear
			// 
			this.rbLinear.AutoSize = true;
			this.rbLinear.Checked = true;
			this.rbLinear.Location = new System.Drawing.Point(3, 2);
			this.rbLinear.Name = "rbLinear";
			this.rbLinear.Size = new System.Drawing.Size(85, 17);
			this.rbLinear.TabIndex = 0;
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
			// bSplitterPanel2Control
			// 
			this.bSplitterPanel2Control.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.bSplitterPanel2Control.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bSplitterPanel2Control.Location = new System.Drawing.Point(485, 0);
			this.bSplitterPanel2Control.Name = "bSplitterPanel2Control";
			this.bSplitterPanel2Control.Size = new System.Drawing.Size(10, 484);
			this.bSplitterPanel2Control.TabIndex = 6;
			this.bSplitterPanel2Control.UseVisualStyleBackColor = true;
			this.bSplitterPanel2Control.Click += new System.EventHandler(this.bSplitterPanel2Control_Click);
			// 
			// tabControlLegend
			// 
			this.tabControlLegend.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tabControlLegend.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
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
			// chLockZoom
			// 
			this.chLockZoom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.chLockZoom.AutoSize = true;
			this.chLockZoom.Location = new System.Drawing.Point(396, 4);
			this.chLockZoom.Name = "chLockZoom";
			this.chLockZoom.Size = new System.Drawing.Size(78, 17);
			this.chLockZoom.TabIndex = 3;
			this.chLockZoom.Text = "Lock zoom";
			this.toolTip1.SetToolTip(this.chLockZoom, "Preserves the zoom on positions switching");
			this.chLockZoom.UseVisualStyleBackColor = true;
			// 
			// pChartControls
			// 
			this.pChartControls.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pChartControls.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pChartControls.Controls.Add(this.rbLinear);
			this.pChartControls.Controls.Add(this.chLockZoom);
			this.pChartControls.Controls.Add(this.rbLogarithmic);
			this.pChartControls.Location = new System.Drawing.Point(4, 455);
			this.pChartControls.Name = "pChartControls";
			this.pChartControls.Size = new System.Drawing.Size(477, 25);
			this.pChartControls.TabIndex = 9;
			// 
			// tabControlCharts
			// 
			this.tabControlCharts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tabControlCharts.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.tabControlCharts.Controls.Add(this.tabMonitor);
			this.tabControlCharts.Location = new System.Drawing.Point(0, 3);
			this.tabControlCharts.Name = "tabControlCharts";
			this.tabControlCharts.SelectedIndex = 0;
			this.tabControlCharts.Size = new System.Drawing.Size(485, 460);
			this.tabControlCharts.TabIndex = 7;
			this.tabControlCharts.SelectedIndexChanged += new System.EventHandler(this.tabControlCharts_SelectedIndexChanged);
			// 
			// tabMonitor
			// 
			this.tabMonitor.Location = new System.Drawing.Point(4, 25);
			this.tabMonitor.Name = "tabMonitor";
			this.tabMonitor.Size = new System.Drawing.Size(477, 431);
			this.tabMonitor.TabIndex = 3;
			this.tabMonitor.Text = "tabMonitor";
			this.tabMonitor.UseVisualStyleBackColor = true;
			// 
			// legendPanel
			// 
			this.legendPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.legendPanel.Location = new System.Drawing.Point(0, 0);
			this.legendPanel.Name = "legendPanel";
			this.legendPanel.Size = new System.Drawing.Size(225, 448);
			this.legendPanel.TabIndex = 0;
			this.legendPanel.ItemColorChanged += new System.EventHandler(this.legendPanel_ItemColorChanged);
			// 
			// tracesDataPanel1
			// 
			this.tracesDataPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tracesDataPanel1.Location = new System.Drawing.Point(0, 0);
			this.tracesDataPanel1.Name = "tracesDataPanel1";
			this.tracesDataPanel1.PluginRoot = null;
			this.tracesDataPanel1.Size = new System.Drawing.Size(221, 448);
			this.tracesDataPanel1.TabIndex = 0;
			// 
			// pMeasurementCharts
			// 
			this.Controls.Add(this.splitContainer1);
			this.Name = "pMeasurementCharts";
			this.Size = new System.Drawing.Size(731, 483);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.tabControlLegend.ResumeLayout(false);
			this.tabLegend.ResumeLayout(false);
			this.tabData.ResumeLayout(false);
			this.pChartControls.ResumeLayout(false);
			this.pChartControls.PerformLayout();
			this.tabControlCharts.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

	    /// <summary>
	    /// Gives hosts direct access to the split container, for example to resize the side panel.
	    /// </summary>
	    public SplitContainer SpliterPanel
	    {
	        get { return this.splitContainer1; }
		}
	}
}
