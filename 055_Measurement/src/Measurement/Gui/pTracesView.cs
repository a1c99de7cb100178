/*
 * A Windows Forms control that lists the traces of the current measurement position in a
 * SourceGrid2 grid and acts on them from a context menu: activate, copy, paste, delete, average
 * and smooth. Its DataSet comes from the plugin's generic settings, and FillGrid rebuilds the grid
 * from the "Traces" table, keeping only rows whose id equals the position ID held in the shared
 * StandardMeasurementGridStatus. The grid has two header rows, so selection, activation and
 * comment editing all map grid row r to trace number r - 1. Copy, paste and delete are handed to
 * the plugin, and highlighted trace numbers are sent out through DataChanged. Setting PluginRoot
 * resets the current trace and rebuilds the menus and grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Common.Algorithms;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using SourceGrid2;
using SourceGrid2.BehaviorModels;
using SourceGrid2.Cells.Real;
using SourceGrid2.DataModels;
using Color = System.Drawing.Color;
using DataSet = System.Data.DataSet;

namespace Daltalix.Measurement.Gui
{
    public class pTracesView : UserControl
    {
        private readonly MenuItem ActivateMenuItem;
        private readonly MenuItem CopyMenuItem;
        protected readonly MenuItem deleteMenuItem;
        private readonly MenuItem PasteMenuItem;
        private readonly MenuItem applyMenuItem;
        private readonly MenuItem smoothingMenuItem;
        private readonly MenuItem averagingMenuItem;
        private readonly ResourceManager _resources;
        private readonly MenuItem firstSeparatorMenuItem;
        private readonly MenuItem secondSeparatorMenuItem;
        /// <summary>
        /// Grid row of the trace drawn as default in a FillGrid pass, or -1. It is written only
        /// when a default row is drawn, and HandleMeasurementGridCellsSelection uses it when
        /// nothing is selected.
        /// </summary>
        private int ActivatedPositionRow;
        /// <summary>
        /// Background colour of the two header rows. It starts as the table title colour and is
        /// replaced by the colour chosen in lstColors.
        /// </summary>
        private Color frmMain_lstColors_SelectedIndexChanged_color;
        /// <summary>
        /// Holds the current position ID, trace table row and trace number. Menu handlers and
        /// CommentCellBehaviour read it through MeasurementGridStatus.
        /// </summary>
        private StandardMeasurementGridStatus m_MeasurementGridStatus;
        private BasicMeasurementGUILayout m_plugin;
        private IContainer components;
        private Grid gridTraces;
        private ListBox lstColors;

        public pTracesView()
        {
            ActivatedPositionRow = -1;
            frmMain_lstColors_SelectedIndexChanged_color = GUIColors.TableTitleCellColor;

            _resources = Loader.getLanguageResource();
            m_MeasurementGridStatus = new StandardMeasurementGridStatus();
            // This must run before gridTraces and lstColors are used below, because it creates
            // both controls.
            InitializeComponent();

            ActivateMenuItem = new MenuItem();
            ActivateMenuItem.Click += ActivateMenuItem_Click;
            CopyMenuItem = new MenuItem();
            CopyMenuItem.Click += CopyMenuItem_Click;
            PasteMenuItem = new MenuItem();
            PasteMenuItem.Click += PasteMenuItem_Click;
            deleteMenuItem = new MenuItem();
            deleteMenuItem.Click += deleteMenuItem_Click;
            // applyMenuItem has no Click handler. It only serves as the submenu that holds
            // averaging and smoothing.
            applyMenuItem = new MenuItem();
            smoothingMenuItem = new MenuItem();
            smoothingMenuItem.Click += SmoothingMenuItem_Click;
            averagingMenuItem = new MenuItem();
            averagingMenuItem.Click += AveragingMenuItem_Click;
            applyMenuItem.MenuItems.Add(averagingMenuItem);
            applyMenuItem.MenuItems.Add(smoothingMenuItem);
            firstSeparatorMenuItem = new MenuItem("-");
            secondSeparatorMenuItem = new MenuItem("-");

            gridTraces.ContextMenu = new ContextMenu();
            // The order here is the order shown in the popup. ContextMenu_Popup hides every item
            // except Activate when not in advanced mode.
            gridTraces.ContextMenu.MenuItems.AddRange(new[]
            {
                CopyMenuItem,
                PasteMenuItem,
                deleteMenuItem,
                firstSeparatorMenuItem,
                applyMenuItem,
                secondSeparatorMenuItem,
                ActivateMenuItem
            });
            gridTraces.ContextMenu.Popup += ContextMenu_Popup;

            // Fills lstColors with the names of the public static Color properties.
            // lstColors_SelectedIndexChanged asks reflection for the same list again and matches
            // it by index, so both depend on the same property order.
            var colorType = typeof(Color);
            PropertyInfo[] pInfo = colorType.GetProperties(BindingFlags.Public | BindingFlags.Static);

            foreach (PropertyInfo p in pInfo)
            {
                lstColors.Items.Add(p.Name);
            }
        }


        /// <summary>
        /// Returns the DataSet inside the plugin's settings, cast to GenericSettings. It returns
        /// null when there is no plugin or the plugin has no settings, and callers treat null as
        /// "nothing to show".
        /// </summary>
        public DataSet Data
        {
            get
            {
                if (PluginRoot != null && PluginRoot.GetGenericSettings() != null)
                {
                    return ((GenericSettings) PluginRoot.GetGenericSettings()).Data;
                }

                return null;
            }
        }

        public BasicMeasurementGUILayout PluginRoot
        {
            get => m_plugin;
            // The plugin is stored first, because SetCurrentTraceRow and updateUI both read Data
            // through the new plugin.
            set
            {
                m_plugin = value;
                SetCurrentTraceRow(-1);
                updateUI();
            }
        }

        public StandardMeasurementGridStatus MeasurementGridStatus
        {
            get => m_MeasurementGridStatus;
            set => m_MeasurementGridStatus = value;
        }

        /// <summary>
        /// The overload below takes a ref parameter, so Data is first copied into a local variable.
        /// </summary>
        protected void FillGrid()
        {
            var ds = Data;
            FillGrid(ref ds);
        }


        /// <summary>
        /// Rebuilds the grid from scratch. Row 0 is a title spanning three columns, row 1 holds the
        /// column headings, and each trace of the current position follows. With no dataset the
        /// grid is left as it was. Example: if "Traces" has 5 rows and 3 belong to the current
        /// position, the grid is sized to 7 rows and then trimmed to 5.
        /// </summary>
        protected void FillGrid(ref DataSet dataset)
        {
            if (dataset == null)
            {
                return;
            }

            var commonPosition = new SourceGrid2.VisualModels.Common(false);
            commonPosition.BackColor = frmMain_lstColors_SelectedIndexChanged_color;
            commonPosition.ForeColor = GUIColors.TableTitleCellFontColor;
            commonPosition.TextAlignment = ContentAlignment.MiddleCenter;
            var tracesOpenToEditCell = new SourceGrid2.VisualModels.Common(false);
            tracesOpenToEditCell.BackColor = Color.White;

            int iRow = 0;
            // Clears the grid. If either table is missing, the final Redim leaves it with zero
            // rows.
            gridTraces.Redim(0, 0);

            if (dataset.Tables.Contains("Traces") && dataset.Tables.Contains("Positions"))
            {
                DataTable correntPositionTraces = dataset.Tables["Traces"];
                // Two extra rows are for the headers. This is an upper bound, because rows of
                // other positions are skipped and the surplus is trimmed at the end.
                int numRows = correntPositionTraces.Rows.Count + 2;
                gridTraces.Redim(numRows, 3);
                gridTraces.Columns[0].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
                gridTraces.Columns[0].Width = 40;
                gridTraces.Columns[2].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
                gridTraces.Columns[2].Width = 40;
                var cell = new Cell(_resources.GetString("Position") + ": " + MeasurementGridStatus.CurrentPositionName,
                    (IDataModel) null, commonPosition);
                cell.TextAlignment = ContentAlignment.MiddleLeft;
                cell.ColumnSpan = 3;
                gridTraces[iRow, 0] = cell;
                iRow++;

                cell = new Cell(_resources.GetString("Index"), (IDataModel) null, commonPosition);
                cell.TextAlignment = ContentAlignment.MiddleCenter;
                gridTraces[iRow, 0] = cell;
                gridTraces[iRow, 1] = new Cell(_resources.GetString("Comment"), (IDataModel) null, commonPosition);
                gridTraces[iRow, 2] = new Cell(_resources.GetString("Active"), (IDataModel) null, commonPosition);
                iRow++;

                foreach (DataRow row in correntPositionTraces.Rows)
                {
                    // object.Equals compares the boxed id with the position ID string, so a row
                    // matches only when its id is a string with the same text.
                    if (!row["id"].Equals(m_MeasurementGridStatus.CurrentPositionID))
                    {
                        continue;
                    }

                    Color traceBackColour = Color.White;
                    // The unboxing cast requires the "default" column to hold a bool in every row
                    // of this position.
                    bool isDefault = (bool) row["default"];

                    if (isDefault)
                    {
                        traceBackColour = Color.Honeydew;
                        // Remembers the grid row of the default trace so it can be highlighted
                        // when nothing is selected.
                        ActivatedPositionRow = iRow;
                    }

                    cell = new Cell(row["no"], (IDataModel) null, tracesOpenToEditCell);
                    cell.BackColor = traceBackColour;
                    gridTraces[iRow, 0] = cell;

                    cell = new Cell(row["comment"].ToString(), typeof(string));
                    cell.BackColor = traceBackColour;
                    gridTraces[iRow, 1] = cell;
                    // Only the comment column is an editable string cell. Its behaviour writes
                    // edits back into the Traces table.
                    gridTraces[iRow, 1].Behaviors.Add(new CommentCellBehaviour(this));

                    // A new visual model is created for each row because its background follows
                    // that row's colour.
                    var openModel = new SourceGrid2.VisualModels.Common(false);
                    openModel.ImageAlignment = ContentAlignment.MiddleCenter;
                    openModel.Image = Icons.GREENDOT;
                    openModel.BackColor = traceBackColour;

                    cell = new Cell("", (IDataModel) null, tracesOpenToEditCell);
                    cell.TextAlignment = ContentAlignment.MiddleCenter;
                    cell.BackColor = traceBackColour;
                    gridTraces[iRow, 2] = cell;

                    // Only the default trace shows the green dot in the Active column.
                    if (isDefault)
                    {
                        cell.VisualModel = openModel;
                    }

                    iRow++;
                }
            }

            // Trims the grid down to the rows that were actually filled.
            gridTraces.Redim(iRow, 3);
            gridTraces.AutoSizeAll();
            gridTraces.AutoStretchColumnsToFitWidth = true;
            gridTraces.StretchColumnsToFitWidth();
        }

        #region Context Menu

        /// <summary>
        /// Runs each time the menu opens. The advanced mode setting decides which items are
        /// visible, while the row count, the selection, the plugin's copied data and the position
        /// ID decide which items are enabled.
        /// </summary>
        protected virtual void ContextMenu_Popup(object sender, EventArgs e)
        {
            if (PluginRoot != null && PluginRoot.IsInAdvancedMode())
            {
                CopyMenuItem.Visible = true;
                deleteMenuItem.Visible = true;
                PasteMenuItem.Visible = true;
                secondSeparatorMenuItem.Visible = true;
                firstSeparatorMenuItem.Visible = true;
                averagingMenuItem.Visible = true;
                smoothingMenuItem.Visible = true;
                applyMenuItem.Visible = true;
            }
            else
            {
                CopyMenuItem.Visible = false;
                deleteMenuItem.Visible = false;
                PasteMenuItem.Visible = false;
                secondSeparatorMenuItem.Visible = false;
                firstSeparatorMenuItem.Visible = false;
                averagingMenuItem.Visible = false;
                smoothingMenuItem.Visible = false;
                applyMenuItem.Visible = false;
            }

            // A row count of two means only the header rows exist, so there is no trace to act on.
            // Averaging and smoothing keep their previous enabled state in that case.
            if (gridTraces.RowsCount == 2)
            {
                ActivateMenuItem.Enabled = false;
                CopyMenuItem.Enabled = false;
                deleteMenuItem.Enabled = false;
            }
            else
            {
                ActivateMenuItem.Enabled = true;

                if (gridTraces.Selection.Count > 0)
                {
                    CopyMenuItem.Enabled = true;
                    deleteMenuItem.Enabled = true;
                    averagingMenuItem.Enabled = true;
                    smoothingMenuItem.Enabled = true;
                }
                else
                {
                    CopyMenuItem.Enabled = false;
                    deleteMenuItem.Enabled = false;
                    averagingMenuItem.Enabled = false;
                    smoothingMenuItem.Enabled = false;
                }
            }

            if (m_plugin != null && m_plugin.GetDataToCopy() != null)
            {
                PasteMenuItem.Enabled = true;
            }
            else
            {
                PasteMenuItem.Enabled = false;
            }

            // Positions whose ID ends in "dir" never allow delete. This check comes last so it
            // overrides the enabling done above.
            if (MeasurementGridStatus.CurrentPositionID != null &&
                MeasurementGridStatus.CurrentPositionID.EndsWith("dir"))
            {
                deleteMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// Handles CellGotFocus, so focusing any cell makes its row the current trace.
        /// </summary>
        private void ExpandColumn(object sender, PositionCancelEventArgs e)
        {
            SetCurrentTraceRow(e.Position.Row);
        }

        /// <summary>
        /// Converts a grid row to a trace table row and a trace number. Example: row 3 gives table
        /// row 1 and trace number 2. Row 1 gives -1 and 0, and rows below 1 give the same -1 and 0.
        /// When Data is null nothing changes.
        /// </summary>
        private void SetCurrentTraceRow(int row)
        {
            if (Data == null) return;

            if (row >= 1)
            {
                m_MeasurementGridStatus.CurrentTracesTableRow = row - 2;
            }
            else
            {
                m_MeasurementGridStatus.CurrentTracesTableRow = -1;
            }

            m_MeasurementGridStatus.CurrentTraceNumber = m_MeasurementGridStatus.CurrentTracesTableRow + 1;
        }

        private void gridTraces_Click(object sender, EventArgs e)
        {
            HandleMeasurementGridCellsSelection();
        }


        /// <summary>
        /// Ctrl+C and Ctrl+V on the grid. The copy object returned by copyTraces is ignored here.
        /// </summary>
        private void frmMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (!e.Control) return;

            switch (e.KeyCode)
            {
                case Keys.C:

                    copyTraces();
                    break;

                case Keys.V:
                    pasteTraces();
                    break;
            }
        }

        /// <summary>
        /// Makes the current trace the only default and selected trace of its position. It does
        /// this both in "Traces" and in "Results", where the matching rows have the position ID
        /// with "_r" appended. Trace numbers below 1 mean no trace row has focus, so the method
        /// returns. Equals on the boxed "no" value matches only when that column stores Int32.
        /// </summary>
        protected virtual void ActivateMenuItem_Click(object sender, EventArgs e)
        {
            string activePositionID = MeasurementGridStatus.CurrentPositionID;
            int activeTraceNo = MeasurementGridStatus.CurrentTraceNumber;

            if (activeTraceNo < 1) return;

            DataSet dataset = Data;

            if (dataset == null) return;

            foreach (DataRow row in dataset.Tables["Traces"].Rows)
            {
                if (!row["id"].Equals(activePositionID)) continue;

                if (row["no"].Equals(activeTraceNo))
                {
                    row["default"] = true;
                    row["selected"] = true;
                }
                else
                {
                    row["default"] = false;
                    row["selected"] = false;
                }
            }

            string resultPositionID = activePositionID + "_r";

            foreach (DataRow row2 in dataset.Tables["Results"].Rows)
            {
                if (!row2["id"].Equals(resultPositionID)) continue;

                if (row2["no"].Equals(activeTraceNo))
                {
                    row2["default"] = true;
                    row2["selected"] = true;
                }
                else
                {
                    row2["default"] = false;
                    row2["selected"] = false;
                }
            }

            // The grid is rebuilt so the default colouring and green dot follow the change. The
            // highlight is then sent again.
            FillGrid(ref dataset);
            HandleMeasurementGridCellsSelection();
        }

        #endregion Context Menu

        #region Menu Item Events

        /// <summary>
        /// The plugin deletes the selected traces. Afterwards only the highlight is re-sent, and
        /// the grid is not rebuilt here.
        /// </summary>
        private void deleteMenuItem_Click(object sender, EventArgs e)
        {
            m_plugin.DeleteTraces(MeasurementGridStatus.CurrentPositionID, Selection_to_traces());

            UpdateChart();
        }

        /// <summary>
        /// Turns the selected cell positions into trace numbers using row - 1. Cells in the two
        /// header rows give 0 or less and are dropped.
        /// </summary>
        private List<int> Selection_to_traces()
        {
            int iTrace;
            List<int> selectedTracesIndexList = new List<int>();


            foreach (Position p in gridTraces.Selection.GetCellsPositions())
            {
                iTrace = p.Row - 2 + 1;
                if (iTrace <= 0)
                {
                    continue;
                }

                selectedTracesIndexList.Add(iTrace);
            }

            return selectedTracesIndexList;
        }

        private void CopyMenuItem_Click(object sender, EventArgs e)
        {
            copyTraces();
        }

        /// <summary>
        /// The plugin builds the copy object from the current position and the selected trace
        /// numbers. The averaging and smoothing handlers edit the object it returns.
        /// </summary>
        private MeasurementDataCopyObject copyTraces()
        {
            return m_plugin.CopyTraces(MeasurementGridStatus.CurrentPositionID, Selection_to_traces());
        }

        private void PasteMenuItem_Click(object sender, EventArgs e)
        {
            pasteTraces();
        }

        /// <summary>
        /// Pastes the plugin's held copy into the current position, then re-sends the highlight.
        /// </summary>
        private void pasteTraces()
        {
            m_plugin.PasteTraces(MeasurementGridStatus.CurrentPositionID);


            UpdateChart();
        }

        /// <summary>
        /// Copies the selection, replaces its first position's traces with one averaged trace, and
        /// then pastes. The comment lists the source trace numbers.
        /// </summary>
        private void AveragingMenuItem_Click(object sender, EventArgs e)
        {
            MeasurementDataCopyObject o = copyTraces();

            if (o.PositionObjects.Count <= 0) return;

            TraceCopyObject varianceTrace = Averaging.compute(o.PositionObjects[0].TraceObjects);

            varianceTrace.Comment = "Averaged ";
            foreach (TraceCopyObject t in o.PositionObjects[0].TraceObjects)
            {
                varianceTrace.Comment = varianceTrace.Comment + t.TraceNumber + ", ";
            }

            // Removes the trailing ", ". Example: traces 2 and 5 give "Averaged 2, 5, ", which
            // becomes "Averaged 2, 5". With no traces, "Averaged " becomes "Averaged".
            varianceTrace.Comment = varianceTrace.Comment.Substring(0,
                varianceTrace.Comment.Length - ", ".Length);

            o.PositionObjects[0].TraceObjects.Clear();

            o.PositionObjects[0].TraceObjects.Add(varianceTrace);

            pasteTraces();
        }

        /// <summary>
        /// Copies the selection and asks for a smoothing factor in a modal dialog. It returns if
        /// the dialog is not approved, or if there is no position or no trace.
        /// </summary>
        private void SmoothingMenuItem_Click(object sender, EventArgs e)
        {
            MeasurementDataCopyObject measuredData = copyTraces();

            if (measuredData.PositionObjects.Count <= 0) return;

            if (measuredData.PositionObjects[0].TraceObjects.Count <= 0) return;

            frmSmoothing smoothingForm = new frmSmoothing();

            smoothingForm.ShowDialog();


            if (!smoothingForm.InputApproved)
            {
                return;
            }

            double factor = smoothingForm.Factor;

            List<TraceCopyObject> smoothedTraces = new List<TraceCopyObject>();


            // Each trace is smoothed on its own with the same factor. Its comment gets "Smoothed"
            // and the source trace number appended.
            for (int i = 0; i < measuredData.PositionObjects[0].TraceObjects.Count; i++)
            {
                TraceCopyObject traceCopy = measuredData.PositionObjects[0].TraceObjects[i];

                TraceCopyObject smoothedTraceCopy = (TraceCopyObject) Smoothing.compute(traceCopy, factor);

                smoothedTraceCopy.Comment = smoothedTraceCopy.Comment + "Smoothed " + traceCopy.TraceNumber;

                smoothedTraces.Add(smoothedTraceCopy);
            }

            // The copy object's trace list is swapped for the smoothed traces before pasteTraces
            // runs.
            measuredData.PositionObjects[0].TraceObjects.Clear();

            measuredData.PositionObjects[0].TraceObjects.AddRange(smoothedTraces);

            pasteTraces();
        }

        #endregion Menu Item Events

        /// <summary>
        /// Builds the list of trace numbers to highlight and raises DataChanged with it. With no
        /// selection it uses the default trace's row. Example: ActivatedPositionRow 4 gives
        /// activeTrace 2 and highlights trace 3. With a selection it uses row - 1 for each selected
        /// cell outside the headers. An empty list raises nothing.
        /// </summary>
        protected void HandleMeasurementGridCellsSelection()
        {
            ArrayList highlightedTraces = new ArrayList();

            if (gridTraces.Selection.Count == 0 && ActivatedPositionRow > -1)
            {
                int activeTrace = ActivatedPositionRow - 2;

                if (activeTrace > -1)
                {
                    highlightedTraces.Add(activeTrace + 1);
                }
            }
            else
            {
                foreach (Position p in gridTraces.Selection.GetCellsPositions())
                {
                    int iTrace = p.Row - 2 + 1;

                    if (iTrace <= 0)
                    {
                        continue;
                    }

                    highlightedTraces.Add(iTrace);
                }
            }

            if (highlightedTraces.Count <= 0) return;

            PositionChangedEventArgs args = new PositionChangedEventArgs(m_MeasurementGridStatus.CurrentPositionID);
            args.HighlighPositions = highlightedTraces;
            DataChanged(this, args);
        }

        /// <summary>
        /// Raised by HandleMeasurementGridCellsSelection with the current position ID and the trace
        /// numbers to highlight.
        /// </summary>
        public event DataChangedEventHandler DataChanged;

        /// <summary>
        /// Reapplies the localized menu texts and rebuilds the grid from the current Data.
        /// </summary>
        public void updateUI()
        {
            var dataset = Data;
            ActivateMenuItem.Text = _resources.GetString("SetAsActive");
            CopyMenuItem.Text = _resources.GetString("Copy");
            applyMenuItem.Text = _resources.GetString("Apply");
            smoothingMenuItem.Text = _resources.GetString("Smoothing");
            averagingMenuItem.Text = _resources.GetString("Averaging");
            PasteMenuItem.Text = _resources.GetString("Paste");
            deleteMenuItem.Text = _resources.GetString("Delete");
            FillGrid(ref dataset);
        }


        public void UpdateChart()
        {
            HandleMeasurementGridCellsSelection();
        }

        /// <summary>
        /// Picks the Color property at the selected index, in the same reflection order used to
        /// fill the list. An index of -1 matches nothing, so the previous colour is kept. The grid
        /// is then rebuilt so the header cells show the new colour.
        /// </summary>
        private void lstColors_SelectedIndexChanged(object sender, EventArgs e)
        {
            Type colorType = typeof(Color);

            PropertyInfo[] pInfo = colorType.GetProperties(BindingFlags.Public | BindingFlags.Static);


            for (int i = 0; i < pInfo.Length; i++)
            {
                if (lstColors.SelectedIndex != i)
                {
                    continue;
                }

                frmMain_lstColors_SelectedIndexChanged_color = (Color) pInfo[i].GetValue(null, null);
            }

            Console.WriteLine(frmMain_lstColors_SelectedIndexChanged_color.Name);

            FillGrid();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }


        #region Component Designer generated code

        /// <summary>
        /// Besides layout, this wires the grid's Click, CellGotFocus and KeyDown events to the
        /// selection, current-row and shortcut handlers.
        /// </summary>
        private void InitializeComponent()
        {
            {
                this.gridTraces = new SourceGrid2.Grid();
                this.lstColors = new System.Windows.Forms.ListBox();
                this.SuspendLayout();
                // 
                // gridTraces
                // 
                this.gridTraces.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top |
                                                                                  System.Windows.Forms.AnchorStyles
                                                                                      .Bottom) |
                                                                                 System.Windows.Forms.AnchorStyles.Left) |
                                                                                System.Windows.Forms.AnchorStyles.Right)));
                this.gridTraces.AutoSizeMinHeight = 10;
                this.gridTraces.AutoSizeMinWidth = 10;
                this.gridTraces.AutoStretchColumnsToFitWidth = false;
                this.gridTraces.AutoStretchRowsToFitHeight = false;
                this.gridTraces.ContextMenuStyle = SourceGrid2.ContextMenuStyle.CellContextMenu;
                this.gridTraces.CustomSort = false;
                this.gridTraces.FocusStyle = SourceGrid2.FocusStyle.None;
                this.gridTraces.GridToolTipActive = true;
                this.gridTraces.Location = new System.Drawing.Point(6, 11);
                this.gridTraces.Name = "gridTraces";
                this.gridTraces.Size = new System.Drawing.Size(270, 504);
                this.gridTraces.SpecialKeys = SourceGrid2.GridSpecialKeys.Default;
                this.gridTraces.TabIndex = 6;
                this.gridTraces.Click += new System.EventHandler(this.gridTraces_Click);
                this.gridTraces.CellGotFocus += new SourceGrid2.PositionCancelEventHandler(this.ExpandColumn);
                this.gridTraces.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
                // 
                // lstColors
                // 
                this.lstColors.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom
                                                                                | System.Windows.Forms.AnchorStyles
                                                                                    .Left)));
                this.lstColors.FormattingEnabled = true;
                this.lstColors.Location = new System.Drawing.Point(6, 521);
                this.lstColors.Name = "listBox1";
                this.lstColors.Size = new System.Drawing.Size(270, 17);
                this.lstColors.TabIndex = 7;
                this.lstColors.SelectedIndexChanged +=
                    new System.EventHandler(this.lstColors_SelectedIndexChanged);
                // 
                // pTracesView
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.Controls.Add(this.lstColors);
                this.Controls.Add(this.gridTraces);
                this.Name = "pTracesView";
                this.Size = new System.Drawing.Size(282, 544);
                this.ResumeLayout(false);
            }
        }

        #endregion Component Designer generated code


        /// <summary>
        /// Attached to each comment cell by FillGrid. Every hook is empty except OnEditEnded, which
        /// copies the edited text into the matching Traces rows.
        /// </summary>
        public class CommentCellBehaviour : IBehaviorModel
        {
            private readonly pTracesView frmMain;

            public CommentCellBehaviour(pTracesView frmMain)
            {
                this.frmMain = frmMain;
            }

            public void OnClick(PositionEventArgs e)
            {
            }


            public void OnMouseDown(PositionMouseEventArgs e)
            {
            }


            public void OnMouseUp(PositionMouseEventArgs e)
            {
            }


            public void OnKeyDown(PositionKeyEventArgs e)
            {
            }


            public void OnKeyUp(PositionKeyEventArgs e)
            {
            }


            public void OnMouseEnter(PositionEventArgs e)
            {
            }


            public void OnMouseMove(PositionMouseEventArgs e)
            {
            }


            public void OnContextMenuPopUp(PositionContextMenuEventArgs e)
            {
            }


            public void OnValueChanged(PositionEventArgs e)
            {
            }


            public void OnMouseLeave(PositionEventArgs e)
            {
            }


            public void OnDoubleClick(PositionEventArgs e)
            {
            }


            public void OnKeyPress(PositionKeyPressEventArgs e)
            {
            }


            public void OnFocusEntering(PositionCancelEventArgs e)
            {
            }


            public void OnFocusEntered(PositionEventArgs e)
            {
            }


            public void OnFocusLeaving(PositionCancelEventArgs e)
            {
            }


            public void OnFocusLeft(PositionEventArgs e)
            {
            }


            public void OnEditStarting(PositionCancelEventArgs e)
            {
            }


            /// <summary>
            /// Does nothing when there is no data or no "Traces" table. Otherwise it writes the
            /// comment to every row of the current position whose "no" equals row - 1, so grid row
            /// 2 updates trace 1.
            /// </summary>
            public void OnEditEnded(PositionCancelEventArgs e)
            {
                int column;
                int row;
                string comment;
                Position pos;
                int iTrace;
                string positionID;

                if (frmMain.Data == null)
                {
                    return;
                }

                pos = e.Position;

                column = pos.Column;
                row = pos.Row;

                // Reads the new value from column 1 of the edited row, which is the comment column
                // built in FillGrid.
                comment = (string) frmMain.gridTraces.Rows[row].GetCells()[1].GetValue(new Position(row, column));

                if (!frmMain.Data.Tables.Contains("Traces"))
                {
                    return;
                }

                DataTable traces = frmMain.Data.Tables["Traces"];
                iTrace = row - 2 + 1;
                positionID = frmMain.MeasurementGridStatus.CurrentPositionID;

                foreach (DataRow r in traces.Rows)
                {
                    if (!r["id"].Equals(positionID))
                        continue;

                    if (r["no"].Equals(iTrace))
                    {
                        r["comment"] = comment;
                    }
                }
            }

            /// <summary>
            /// Lets the comment cell take focus, so it can be edited.
            /// </summary>
            public bool CanReceiveFocus => true;
        }
    }
}
