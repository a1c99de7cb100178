/*
 * Shows a chart legend in a two-column grid, with a drawn sample of each plot's pen beside its
 * name, and lets the user recolor selected entries. DrawLegend fills the grid from a list of plots
 * and keeps both that list and the chart form. It also attaches the context menu items built in
 * the constructor. A color choice goes through SetColor, which maps selected grid rows back to
 * plots, writes the color into matching rows of the chart's metadata tables and asks the chart to
 * redraw, so DrawLegend has to run before any menu click.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using Microsoft.Win32;
using System.Resources;
using Daltalix.Common;
using Daltalix.Plugins;
using SourceLibrary.Windows.Forms;
using SourceGrid2;
using SourceGrid2.Cells.Real;
using CopyProtectorLib;
using Daltalix.Measurement.Common;
using System.Data;

namespace Daltalix.Measurement.Gui
{
    #region pLegendPanel
    public class pLegendPanel : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// One generator shared by every GetRandomColor call.
        /// </summary>
        private Random m_myRandom = new Random();
        System.ComponentModel.IContainer components;
        SourceLibrary.Windows.Forms.MenuItemImage m_menuItemColorChooser;
        MenuItemImage _MenuItemRandomColoChooser;
        /// <summary>
        /// The list last passed to DrawLegend, kept by reference; grid rows index into its
        /// ChartDataInfo entries.
        /// </summary>
        ArrayList _sources;
        /// <summary>
        /// Set by DrawLegend; SetColor reads its metadata tables and redraws through it.
        /// </summary>
        pChartBase chartForm;

        protected global::System.Resources.ResourceManager resourceManager;
        private SourceGrid2.Grid grid;

        public pLegendPanel()
        {
            InitializeComponent();
            // Menu texts below come from this language resource, so it must be loaded before the
            // items are built.
            resourceManager = Loader.getLanguageResource();
            m_menuItemColorChooser = new MenuItemImage();
            m_menuItemColorChooser.Text = resourceManager.GetString("Color") + "...";
            
            _MenuItemRandomColoChooser = new MenuItemImage();
            _MenuItemRandomColoChooser.Text = resourceManager.GetString("RandomColor");
            // These items only reach the grid's context menu when DrawLegend adds them.
            _MenuItemRandomColoChooser.Click += new EventHandler(randomcolor_Click);
            m_menuItemColorChooser.Click += new EventHandler(m_menuItemColorChooser_Click);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.grid = new SourceGrid2.Grid();
            this.SuspendLayout();
            // 
            // grid1
            // 
            this.grid.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.grid.AutoSizeMinHeight = 10;
            this.grid.AutoSizeMinWidth = 10;
            this.grid.AutoStretchColumnsToFitWidth = false;
            this.grid.AutoStretchRowsToFitHeight = false;
            this.grid.ContextMenuStyle = SourceGrid2.ContextMenuStyle.CellContextMenu;
            this.grid.CustomSort = false;
            this.grid.FocusStyle = SourceGrid2.FocusStyle.None;
            this.grid.GridToolTipActive = true;
            this.grid.Location = new System.Drawing.Point(0, 3);
            this.grid.Name = "grid1";
            this.grid.Size = new System.Drawing.Size(206, 369);
            this.grid.SpecialKeys = SourceGrid2.GridSpecialKeys.Default;
            this.grid.TabIndex = 0;
            // 
            // LegendPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grid);
            this.Name = "LegendPanel";
            this.Size = new System.Drawing.Size(209, 375);
            this.ResumeLayout(false);
        }
        #endregion

        public ArrayList ChartDataInfos
        {
            // Creates an empty list on first read if DrawLegend hasn't run; afterwards it returns
            // the caller's plots list itself.
            get { if (_sources == null) { _sources = new ArrayList(); } return _sources; }
        }
        void m_menuItemColorChooser_Click(object sender, EventArgs e)
        {
            ColorDialog diag = new ColorDialog();
            diag.AllowFullOpen = true;
            diag.ShowHelp = false;
            // Cancelling the dialog leaves all colors unchanged.
            if (diag.ShowDialog() == DialogResult.OK)
            {
                SetColor(diag.Color, false);
            }
        }
        void randomcolor_Click(object sender, EventArgs e)
        {
            // The color passed is ignored because isRadom is true; each matching row gets its own
            // random color.
            SetColor(Color.ForestGreen, true);
        }
        void SetColor(Color c, bool isRadom)
        {
            // Without metadata tables there is nothing to recolor, and no redraw happens.
            if (chartForm.MetaDataTables == null)
            {
                return;
            }
            string _posID = null;
            // Groups the selected plots as PosID to (TraceNo to info), so that each metadata row
            // can be matched by its id and no columns. Hashtable lookups use object equality, so
            // those column values must equal PosID and TraceNo including their type.
            Hashtable colorT = new Hashtable();
            Hashtable colorRowT;
            RowInfo[] seletedRows = grid.Selection.SelectedRows;
            for (int i = 0; i < seletedRows.Length; i++)
            {
                RowInfo r = seletedRows[i];
                ChartDataInfo inf = GetInfoAtRow(r.Index);
                if (inf == null)
                {
                    continue;
                }
                // Ends up holding the PosID of the last selected plot, or null when no selected
                // row maps to a plot.
                _posID = (string)inf.PosID;
                if (!colorT.ContainsKey(inf.PosID))
                {
                    colorRowT = new Hashtable();
                    colorT[inf.PosID] = colorRowT;
                }
                else
                {
                    colorRowT = (Hashtable)colorT[inf.PosID];
                }
                colorRowT[inf.TraceNo] = inf;
            }
            // Only the first two plots are compared; if their PosIDs differ, DrawChart receives
            // null instead of a position.
            if (_sources.Count > 1)
            {
                ChartDataInfo i1 = (ChartDataInfo)ChartDataInfos[0];
                ChartDataInfo i2 = (ChartDataInfo)ChartDataInfos[1];
                if ((string)i1.PosID != (string)i2.PosID)
                {
                    _posID = null;
                }
            }
            foreach (DataTable dt in chartForm.MetaDataTables)
            {
                foreach (DataRow row in dt.Rows)
                {
                    if (colorT.ContainsKey(row["id"]))
                    {
                        // Rows whose id matches but whose no wasn't selected keep their color.
                        if (((Hashtable)colorT[row["id"]]).ContainsKey(row["no"]))//if ID is here... set its color
                        {
                            if (isRadom)
                            {
                                row["color"] = GetRandomColor().ToArgb();
                            }
                            else
                            {
                                row["color"] = c.ToArgb();
                            }
                        }
                    }
                }
            }
            // Only the part before the first underscore is passed on, e.g. "P7_2" becomes "P7"; an
            // ID without an underscore passes unchanged.
            if (_posID != null)
            {
                int index = _posID.IndexOf("_");
                if (index > -1)
                {
                    _posID = _posID.Substring(0, index);
                }
            }
            // Runs even when no row was recolored.
            chartForm.DrawChart(_posID, null);
        }
        /// <summary>
        /// The upper bound is exclusive, so the ARGB value lies in 1,800,000,000 to 2,147,483,646,
        /// which puts the alpha byte between 0x6B and 0x7F and makes every random color partly
        /// transparent.
        /// </summary>
        Color GetRandomColor()
        { return Color.FromArgb(m_myRandom.Next((1800000000), Int32.MaxValue)); }

        private ChartDataInfo GetInfoAtRow(int row)
        {
            // Counts only ChartDataInfo entries, as DrawLegend does when assigning grid rows, so
            // grid row n maps to the n-th ChartDataInfo; a row past them yields null.
            int counter = 0;
            foreach (object o in ChartDataInfos)
            {
                if (o is ChartDataInfo)
                {
                    if (counter == row)
                    {
                        return (ChartDataInfo)o;
                    }
                    counter++;
                }
            }
            return null;
        }

        public void DrawLegend(ArrayList plots, pChartBase chartForm)
        {
            // Leaves both color menu items enabled.
            DrawLegend(plots, chartForm, false);
        }

        public void DrawLegend(ArrayList plots, pChartBase chartForm, bool disableColorChooser)
        {
            // Shrinking to zero first drops the previous legend's cells. The grid then gets one
            // row per list entry, including entries that are skipped below.
            grid.Redim(0, 0);
            grid.Redim(plots.Count, 2);
            grid.Columns[0].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
            // Matches the 60-pixel width of the preview images.
            grid.Columns[0].Width = 60;
            // Next grid row to fill; it advances only for ChartDataInfo entries, so skipped
            // objects leave no gap between legend rows.
            int counter = 0;
            for (int i = 0; i < plots.Count; i++)
            {
                if (!(plots[i] is ChartDataInfo))
                {
                    continue;
                }
                ChartDataInfo dat = (ChartDataInfo)plots[i];
                SourceGrid2.VisualModels.Common warm = new SourceGrid2.VisualModels.Common(false);
                warm.BackColor = BackColor;
                SourceGrid2.VisualModels.Common cc;
                string name = (string)dat.PosName;
                // With TraceNo -1 no suffix is added; otherwise PosName "A" with trace 3 reads "A
                // #3".
                if (dat.TraceNo != -1)
                {
                    name += " #" + dat.TraceNo;
                    cc = new SourceGrid2.VisualModels.Common(false);
                }
                else
                {
                    cc = new SourceGrid2.VisualModels.Common(false);
                }
                // The cell is built with the background model, then switched to its own model cc,
                // which carries the centered preview image.
                Cell cell = new Cell("", (SourceGrid2.DataModels.IDataModel)null, warm);
                cell.TextAlignment = ContentAlignment.MiddleCenter;
                cell.VisualModel = cc;
                cc.ImageAlignment = ContentAlignment.MiddleCenter;
                cc.Image = GetPagePreview(dat);
                grid[counter, 0] = cell;
                grid[counter, 1] = new Cell(name, (SourceGrid2.DataModels.IDataModel)null, warm);
                counter++;
            }
            // Stored after the grid is filled; SetColor and GetInfoAtRow rely on this list
            // matching the grid rows.
            _sources = plots;
            grid.AutoSizeAll();
            this.chartForm = chartForm;
            grid.AutoStretchColumnsToFitWidth = true;
            grid.StretchColumnsToFitWidth();
            // A fresh collection on each call, so repeated DrawLegend calls don't stack duplicate
            // menu items.
            grid.Selection.ContextMenuItems = new MenuCollection();
            grid.Selection.ContextMenuItems.Add(_MenuItemRandomColoChooser);
            grid.Selection.ContextMenuItems.Add(m_menuItemColorChooser);
            _MenuItemRandomColoChooser.Enabled = !disableColorChooser;
            m_menuItemColorChooser.Enabled = !disableColorChooser;
        }
        /// <summary>
        /// Draws a 60×20 sample. A pen draws a horizontal line at y=10 from x=5 to x=55, while any
        /// other draw tool leaves the image plain white.
        /// </summary>
        Image GetPagePreview(ChartDataInfo e)
        {
            Image img = null;
            if (e.DrawTool is Pen)
            {
                img = new Bitmap(60, 20);
            }
            else
            {
                img = new Bitmap(60, 20);
            }
            using (Graphics g = Graphics.FromImage(img))
            {
                // clean the background
                g.FillRectangle(new SolidBrush(Color.White), 0, 0, img.Width, img.Height);
                if (e.DrawTool is Pen)
                {
                    Pen p = ((Pen)e.DrawTool);
                    g.DrawLine(p, 5, img.Height / 2, img.Width - 5, img.Height / 2);
                }
                else
                {
                    g.FillRectangle(new SolidBrush(Color.White), 0, 0, img.Width, img.Height);
                }
            }
            return img;
        }
    }
    #endregion
}
