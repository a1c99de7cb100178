/*
 * Shows a legend for chart traces as a two-column grid and lets the user recolour the selected
 * traces. DrawLegend stores the list it is given and adds one row per non-null entry: a colour-bar
 * image from the entry's DrawTool, then its name. The context menu, rebuilt on each draw, asks for
 * a colour or picks random ones. It writes ARGB values into the "color" column of the matching
 * metadata rows, raises ItemColorChanged and redraws the grid from the stored list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.Cells.Real;
using SourceGrid2.VisualModels;
using System.Collections;
using Daltalix.Measurement.Common;
using System.Resources;
using SourceLibrary.Windows.Forms;

namespace Daltalix.Measurement.Gui.Charting
{
    public partial class pLegendPanel : UserControl
    {
        readonly MenuItemImage CMenuTraceColor;
        readonly MenuItemImage CMenuRandomTraceColor;

        readonly Random rand = new Random();

        /// <summary>
        /// Backing list. It is created empty on first read, and DrawLegend replaces it with the
        /// caller's list.
        /// </summary>
        List<ChartDataInfo> CChartDataInfos;
        public List<ChartDataInfo> ChartDataInfos
        {
            get
            {
                if (CChartDataInfos == null)
                {
                    CChartDataInfos = new List<ChartDataInfo>();
                }

                return CChartDataInfos;
            }
        }


        protected ResourceManager resourceManager;

        public event EventHandler ItemColorChanged = null; 

        public pLegendPanel()
        {
            InitializeComponent();

             // Menu captions are read from the language resource once, here, so they do not follow
             // a later change of language.
             resourceManager = Daltalix.Common.Loader.getLanguageResource();
            CMenuTraceColor = new MenuItemImage();
            CMenuTraceColor.Text = resourceManager.GetString("Color") +  "...";
            CMenuTraceColor.Click += new EventHandler(CMenuTraceColor_Click);

            CMenuRandomTraceColor = new MenuItemImage();
            CMenuRandomTraceColor.Text = resourceManager.GetString("RandomColor");
            CMenuRandomTraceColor.Click += new EventHandler(CMenuRandomTraceColor_Click);
        }

        void CMenuTraceColor_Click(object sender, EventArgs e)
        {
            ColorDialog CDlgPickColour = new ColorDialog();
            CDlgPickColour.AllowFullOpen = true;
            CDlgPickColour.ShowHelp = false;
            // Cancelling the dialog leaves every colour unchanged and raises no event.
            if (CDlgPickColour.ShowDialog() == DialogResult.OK)
            {
                CMenuTraceColor_Click(CDlgPickColour.Color, false);
            }
        }

        void CMenuRandomTraceColor_Click(object sender, EventArgs e)
        {
            // The colour argument is ignored when bRandomColor is true, because each matching row
            // gets its own RandomColor() value.
            CMenuTraceColor_Click(Color.ForestGreen, true);
        }

        void CMenuTraceColor_Click(Color color, bool bRandomColor)
        {
            // Maps each selected PosID to a Hashtable of its selected TraceNo keys. The values
            // stored there are never read.
            Hashtable CDataRowClickBackup = new Hashtable();
            SourceGrid2.RowInfo[] rows = (SourceGrid2.RowInfo[])grid1.Selection.SelectedRows;

            ChartDataInfo CChartDataInfo;
            for (int i = 0; i < rows.Length; i++)
            {
                // The grid row index is used directly as the list index.
                CChartDataInfo = ChartDataInfos[rows[i].Index];

                if (!CDataRowClickBackup.ContainsKey(CChartDataInfo.PosID))
                {
                    Hashtable CTraceNos = new Hashtable();
                    CTraceNos.Add(CChartDataInfo.TraceNo, CChartDataInfo.TraceNo);
                    CDataRowClickBackup.Add(CChartDataInfo.PosID, CTraceNos);
                }
                else
                {
                    ((Hashtable)CDataRowClickBackup[CChartDataInfo.PosID]).Add(CChartDataInfo.TraceNo, 0);
                }
            }

            if (CChartDataInfos != null)
            {
                foreach (ChartDataInfo CChartDataInfo1 in CChartDataInfos)
                {
                    // Matching goes through the metadata row's "id" and "no" cells. Hashtable
                    // compares keys with Equals, so these cells must hold the same boxed types as
                    // PosID and TraceNo to match.
                    object id = CChartDataInfo1.MetaDataTableRow["id"];
                    if (!CDataRowClickBackup.ContainsKey(id))
                        continue;

                    Hashtable CTraceNos = (Hashtable)CDataRowClickBackup[id];
                    if (!CTraceNos.ContainsKey(CChartDataInfo1.MetaDataTableRow["no"]))
                        continue;

                    CChartDataInfo1.MetaDataTableRow["color"] = (bRandomColor ? RandomColor().ToArgb() : color.ToArgb());
                }
            }

            // The event is raised before the redraw. Listeners therefore see the new "color"
            // values first.
            if (ItemColorChanged != null)
                ItemColorChanged(this, new EventArgs());

            // RefreshGrid passes false, so both colour menu items are enabled again after any
            // recolour.
            RefreshGrid();
        }

        private Color RandomColor()
        {
            // Next never returns int.MaxValue. The results lie from 1800000000 to 0x7FFFFFFE, so
            // the alpha byte stays between 107 and 127 while red, green and blue vary.
            return Color.FromArgb(rand.Next(1800000000, int.MaxValue));
        }

        private void RefreshGrid()
        {
            DrawLegend(ChartDataInfos, false);
        }

        public void DrawLegend(List<ChartDataInfo> plots)
        {
            DrawLegend(plots, false);
        }

        public void DrawLegend(List<ChartDataInfo> plots, bool disableColorChooser)
        {
            // The list reference is kept, not copied, so later recolouring reads and writes the
            // caller's entries. Passing null throws at plots.Count.
            CChartDataInfos = plots;

            // Resizing to zero first removes the cells of the previous legend before the new size
            // is set.
            grid1.Redim(0, 0);
            grid1.Redim(plots.Count, 2);

            grid1.Columns[0].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
            // Sixty pixels matches the width of the bitmap drawn by GetTraceLegendColourBar.
            grid1.Columns[0].Width = 60;
            

            // ln counts filled rows separately from counter, so null entries are skipped without
            // leaving a gap.
            int ln = 0;
            for (int counter = 0; counter < plots.Count; counter++)
            {
                if (plots[counter] != null)
                {
                    ChartDataInfo CTemp = plots[counter];

                    SourceGrid2.VisualModels.Common cmn = new SourceGrid2.VisualModels.Common(false);
                    cmn.BackColor = this.BackColor;

                    // Assign color in a Color controller
                    SourceGrid2.Cells.Real.Cell ColorCell = new SourceGrid2.Cells.Real.Cell("", null, cmn);
                    ColorCell.TextAlignment = ContentAlignment.MiddleCenter;

                    SourceGrid2.VisualModels.Common common = new SourceGrid2.VisualModels.Common(false);
                    common.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                    common.Image = GetTraceLegendColourBar(CTemp);

                    ColorCell.VisualModel = common;
                    grid1[ln, 0] = ColorCell;
                    // The label adds the trace number unless it is -1. For example, PosName "P1"
                    // with TraceNo 3 gives "P1 #3", while TraceNo -1 gives just "P1".
                    grid1[ln, 1] = new SourceGrid2.Cells.Real.Cell(CTemp.PosName + (CTemp.TraceNo != -1 ? " #" + CTemp.TraceNo : ""), null, cmn);

                    ln++;

                }
            }
            
            grid1.AutoSizeAll();
            grid1.AutoStretchColumnsToFitWidth = true;
            grid1.StretchColumnsToFitWidth();

            // A new collection is made on each draw, so the two items are not added again on every
            // redraw.
            grid1.Selection.ContextMenuItems = new SourceGrid2.MenuCollection();
            grid1.Selection.ContextMenuItems.Add(CMenuRandomTraceColor);
            grid1.Selection.ContextMenuItems.Add(CMenuTraceColor);

            this.CMenuTraceColor.Enabled = !disableColorChooser;
            this.CMenuRandomTraceColor.Enabled = !disableColorChooser;
        }

        static Image GetTraceLegendColourBar(ChartDataInfo chartDataInfo)
        {
                Image image = null;

                // A Pen gives a horizontal line at y = 10 from x = 5 to x = 55 on a white 60 by 20
                // bitmap. Any other DrawTool gives only the white bitmap.
                if (chartDataInfo.DrawTool is Pen)
                {
                    image = new Bitmap(60, 20);
                    Graphics graphics = Graphics.FromImage(image);

                    graphics.FillRectangle(new SolidBrush(Color.White), 0, 0, image.Width, image.Height);
                    graphics.DrawLine((Pen)chartDataInfo.DrawTool, 5, image.Height / 2, image.Width - 5, image.Height / 2);
                }
                else
                {
                    image = new Bitmap(60, 20);
                    Graphics graphics = Graphics.FromImage(image);

                    graphics.FillRectangle(new SolidBrush(Color.White), 0, 0, image.Width, image.Height);
                }

                return image;
        }
    }
}
