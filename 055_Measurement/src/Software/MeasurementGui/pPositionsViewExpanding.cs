/*
 * Shows measurement positions as a two-level grid: each location gets one summary row, and only
 * the location holding the current position is expanded to list its positions beneath it. FillGrid
 * rebuilds the active grid from the Positions and Traces tables. For every grid row it records
 * whether the row is a location row and which Positions row it stands for, and the focus handlers,
 * UpdateMeasurementGridStatus and GetSelectedPositionIds read those maps back to turn a grid row
 * into a position id. Clicking a location row in column 0 moves drawing to the other of two grids
 * and refills it, sending the previous grid to the back. The nested behaviour classes handle
 * clicks on the selection checkbox and on the finished icon: they change the selected or finished
 * columns in the shared data set, then refill the grid and raise a change event.
 */
using Daltalix.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using SourceGrid = SourceGrid2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// Positions Control with Locations.
    /// </summary>
    public abstract class pPositionsViewExpanding : pPositionsViewImageLoading
    {
        /// <summary>
        /// Keys are grid rows that hold a location summary; the value is true only for the expanded
        /// location. The focus handlers only test whether a row is a key, and FillGrid clears and
        /// rebuilds the map on every fill.
        /// </summary>
        readonly Dictionary<int, bool> LocationIndex = new Dictionary<int, bool>();
        /// <summary>
        /// Maps each filled grid row, location rows included, to the index of its row in the
        /// Positions table; a location row maps to the first Positions row seen for that location.
        /// Rows missing from the map are treated as Positions row 0 by UpdateMeasurementGridStatus
        /// and skipped by GetSelectedPositionIds.
        /// </summary>
        readonly Dictionary<int, int> PositonIndex = new Dictionary<int, int>();
        /// <summary>
        /// Second grid, created in InitializeGridMeasurement and placed in the same panel; it takes
        /// turns with gridMeasurement as the grid being filled.
        /// </summary>
        private SourceGrid.Grid gridTable;
        /// <summary>
        /// The grid that FillGrid, the cell helpers and GetSelectedPositionIds work on; the focus
        /// handlers swap it between gridMeasurement and gridTable.
        /// </summary>
        private SourceGrid.Grid currentGrid;

        protected pPositionsViewExpanding()
        {
            // The second grid must exist before anything can switch to it, and the status object
            // is replaced with the expanding variant so the cast in MeasurementGridStatus
            // succeeds.
            InitializeGridMeasurement();
            currentGrid = gridMeasurement;
            measurementGridStatus = new ExpandingMeasurementGridStatus();
        }

        /// <summary>
        /// Code here treats a result equal to the input id as meaning the id names a location
        /// itself rather than a position under one.
        /// </summary>
        public abstract string PositionIdToLocationId(string posID);
        public abstract string IDToName(string id);
        public abstract List<string> GetLocationIDs();
        /// <summary>
        /// All position ids across all locations; FillGrid sizes the grid with this count and
        /// AddFinishedCell uses it as the upper bound of the numbers it tries.
        /// </summary>
        public abstract List<string> GetPositionIDs();
        /// <summary>
        /// Position ids of one location, in the order GetGridRowIndex uses to compute a row offset,
        /// and whose count AddFinishedCell compares with the finished count.
        /// </summary>
        public abstract List<string> GetPositionIDs(string locationID);

        public ExpandingMeasurementGridStatus MeasurementGridStatus
        {
            // The cast holds because the constructor stores an ExpandingMeasurementGridStatus and
            // the setter accepts only that type.
            get { return (ExpandingMeasurementGridStatus)measurementGridStatus; }
            set
            {
                measurementGridStatus = value;
            }
        }

        protected override void gridMeasurement_CellGotFocus(object sender, SourceGrid.PositionCancelEventArgs e)
        {
            var position = e.Position;
            // The status is updated from the row first, so the checks below read the position id
            // of the row that just got focus.
            UpdateMeasurementGridStatus(position.Row);

            position = e.Position;
            if (position.Column != 0) return;
            // Only a click in the name column of a location summary row can change which location
            // is expanded.
            if (!LocationIndex.ContainsKey(position.Row)) return;

            var id = PositionIdToLocationId(MeasurementGridStatus.CurrentPositionID);
            // A status id that maps to a different location id is a position, so the layout is
            // redrawn in the other grid and this one is sent behind it; when the id is the
            // location itself nothing is redrawn.
            if (MeasurementGridStatus.CurrentPositionID != id)
            {
                currentGrid = gridTable;
                FillGrid();
                gridMeasurement.SendToBack();
            }

            // Runs for every location row clicked in column 0, whether or not the grids were
            // swapped.
            HandleMeasurementGridCellsSelection();
        }

        /// <summary>
        /// Mirror of gridMeasurement_CellGotFocus for the second grid: same checks, but it switches
        /// drawing back to gridMeasurement and sends gridTable behind.
        /// </summary>
        void gridTable_CellGotFocus(object sender, SourceGrid.PositionCancelEventArgs e)
        {
            var position = e.Position;
            UpdateMeasurementGridStatus(position.Row);

            position = e.Position;
            if (position.Column != 0) return;
            if (!LocationIndex.ContainsKey(position.Row)) return;

            var id = PositionIdToLocationId(MeasurementGridStatus.CurrentPositionID);
            if (MeasurementGridStatus.CurrentPositionID != id)
            {
                currentGrid = gridMeasurement;
                FillGrid();
                gridTable.SendToBack();
            }

            HandleMeasurementGridCellsSelection();
        }

        /// <summary>
        /// Rebuilds currentGrid with four columns: name, selection checkbox, trace count and
        /// finished icon. Positions rows are walked in table order. The first row seen for each
        /// location adds a beige summary row, and the rows of the expanded location follow it as
        /// white rows indented by three spaces. A null data set leaves the grid untouched.
        /// </summary>
        protected override void FillGrid(DataSet dataset)
        {
            if (dataset == null)
            {
                return;
            }

            SourceGrid.VisualModels.Common positionVisual = new SourceGrid.VisualModels.Common(false);
            positionVisual.BackColor = Color.White;

            SourceGrid.VisualModels.Common locationVisual = new SourceGrid.VisualModels.Common(false);
            locationVisual.BackColor = Color.Beige;

            int a = 0;

            // Resizing to zero first drops every old cell before the new size is set.
            currentGrid.Redim(0, 0);

            DataTable positionsTable = dataset.Tables["Positions"];

            // Room is reserved for every location plus every position, as if all locations were
            // expanded; with collapsed locations the rows after the last filled one stay without
            // cells.
            currentGrid.Redim(GetLocationIDs().Count + GetPositionIDs().Count, 4);

            // Checkbox, count and finished columns are fixed at 40 pixels and excluded from auto
            // sizing.
            currentGrid.Columns[1].AutoSizeMode = SourceGrid.AutoSizeMode.None;
            currentGrid.Columns[1].Width = 40;
            currentGrid.Columns[2].AutoSizeMode = SourceGrid.AutoSizeMode.None;
            currentGrid.Columns[2].Width = 40;
            currentGrid.Columns[3].AutoSizeMode = SourceGrid.AutoSizeMode.None;
            currentGrid.Columns[3].Width = 40;

            // Location ids that already have a summary row; the value counts the positions listed
            // under it.
            var _locationIds = new Dictionary<string, int>();

            //* Clear previous indexes
            PositonIndex.Clear();
            // Both maps are rebuilt from scratch, so indexes from an earlier layout never survive
            // a refill.
            LocationIndex.Clear();

            // Set each time a new location appears and kept for all following rows until the next
            // new location, so positions land under the right summary row only when a location's
            // rows are adjacent in the table.
            bool showPositions = false;
            // Location of the current position; its summary row is the one that may be expanded.
            string currentLocationId = PositionIdToLocationId(MeasurementGridStatus.CurrentPositionID);

            foreach (DataRow dataRow in positionsTable.Rows)
            {
                string name = dataRow["position"].ToString();
                string id = dataRow["id"].ToString();
                string locationid = PositionIdToLocationId(id);
                int traceCount = 0;
                bool selected = false;

                if (!_locationIds.ContainsKey(locationid))
                {
                    // Expands the location only when it holds the current position and the row
                    // that introduced it is not the location's own id. For example, with current
                    // position L2 mapping to L, a first row L1 expands L, while a first row whose
                    // id is L itself does not.
                    if (currentLocationId == locationid && locationid != id)
                    {
                        showPositions = true;
                        LocationIndex.Add(a, true);
                    }
                    else
                    {
                        showPositions = false;
                        LocationIndex.Add(a, false);
                    }

                    _locationIds.Add(locationid, 0);

                    // Column 0 of a summary row holds the location id itself rather than a name.
                    currentGrid[a, 0] = new SourceGrid.Cells.Real.Cell(locationid, null, locationVisual);

                    // CountSelectedPositions adds one to traceCount per position of this location
                    // that has any trace, and the box is ticked when at least one of them has a
                    // selected trace.
                    if (CountSelectedPositions(dataset, locationid, ref traceCount) > 0)
                    {
                        selected = true;
                    }

                    // Editability is decided from the count before the dir override below.
                    AddCheckBoxCell(a, traceCount, selected, true, locationVisual);

                    // For the location id dir the count column shows the number of Traces rows
                    // with that exact id instead of the number of positions with traces.
                    if ("dir".Equals(locationid))
                    {
                        traceCount = CountTraces("dir");
                    }

                    var c = new SourceGrid.Cells.Real.Cell(traceCount, null, locationVisual)
                                {
                                    TextAlignment = ContentAlignment.MiddleCenter
                                };
                    currentGrid[a, 2] = c;

                    AddFinishedCell(a, dataRow, true, locationVisual);
                    // The summary row points at the Positions row that introduced the location,
                    // which is what UpdateMeasurementGridStatus and GetSelectedPositionIds resolve
                    // it to.
                    PositonIndex.Add(a, positionsTable.Rows.IndexOf(dataRow));

                    a++;
                }

                // Positions of collapsed locations get no row; the introducing row itself also
                // appears as a position row when its location is expanded.
                if (!showPositions) continue;

                _locationIds[locationid]++;

                currentGrid[a, 0] = new SourceGrid.Cells.Real.Cell("   " + name, null, positionVisual);

                // For a position, traceCount becomes the number of its Traces rows and the box is
                // ticked when any of them is selected.
                selected = IsTraceSelected(dataset, id, ref traceCount);

                AddCheckBoxCell(a, traceCount, selected, false, positionVisual);

                var checkCell = new SourceGrid.Cells.Real.Cell(traceCount, null, positionVisual)
                                    {TextAlignment = ContentAlignment.MiddleCenter};
                currentGrid[a, 2] = checkCell;

                AddFinishedCell(a, dataRow, false, positionVisual);
                PositonIndex.Add(a, positionsTable.Rows.IndexOf(dataRow));

                a++;
            }

            AddAdvancedPositionItemsToContextMenu();

            // The menu is attached only when one exists; otherwise cell context menus are turned
            // off for this grid.
            if (gridcontextMenu != null)
            {
                currentGrid.Selection.ContextMenuItems = gridcontextMenu;
                currentGrid.ContextMenuStyle = SourceGrid.ContextMenuStyle.CellContextMenu;
            }
            else
            {
                currentGrid.ContextMenuStyle = SourceGrid.ContextMenuStyle.None;
            }

            // With no remembered row, row 2 is used as the default row to select and show.
            if (MeasurementGridStatus.CurrentPositionGridRowIndex == -1)
            {
                MeasurementGridStatus.CurrentPositionGridRowIndex = 2;
            }

            // An existing selection is kept; the remembered row is selected only when nothing is
            // selected and the row lies inside the new row count.
            if (currentGrid.Selection.SelectedRows.Length == 0 &&
                MeasurementGridStatus.CurrentPositionGridRowIndex < currentGrid.RowsCount)
            {
                currentGrid.Rows[MeasurementGridStatus.CurrentPositionGridRowIndex].Select = true;
            }

            currentGrid.AutoSizeAll();
            currentGrid.AutoStretchColumnsToFitWidth = true;
            currentGrid.StretchColumnsToFitWidth();

            // Scrolls so the row after the current one is visible when there is one, else the
            // current row itself. For example, with 6 rows, index 3 shows row 4, index 5 shows row
            // 5, and index 6 or more scrolls nothing.
            if (MeasurementGridStatus.CurrentPositionGridRowIndex < currentGrid.RowsCount - 1)
            {
                currentGrid.ShowCell(currentGrid[MeasurementGridStatus.CurrentPositionGridRowIndex + 1, 0]);
            }
            else if (MeasurementGridStatus.CurrentPositionGridRowIndex < currentGrid.RowsCount)
            {
                currentGrid.ShowCell(currentGrid[MeasurementGridStatus.CurrentPositionGridRowIndex, 0]);
            }
        }

        /// <summary>
        /// Puts the selection checkbox in column 1 of row j with the row's back colour and the
        /// click behaviour for a location or a position row; the box stays read-only when the row
        /// has no traces.
        /// </summary>
        void AddCheckBoxCell(int j, int traceCount, bool f, bool isLocation, SourceGrid.VisualModels.IVisualModel _visual)
        {
            currentGrid[j, 1] = new SourceGrid.Cells.Real.CheckBox(f);

            var checkBoxVisual = new SourceGrid.VisualModels.CheckBox(false);
            checkBoxVisual.BackColor = _visual.BackColor;
            currentGrid[j, 1].VisualModel = checkBoxVisual;

            if (isLocation)
            {
                currentGrid[j, 1].Behaviors.Add(new DisplayCellBehaviourLocation(this));
            }
            else
            {
                currentGrid[j, 1].Behaviors.Add(new DisplayCellBehaviourPosition(this));
            }

            ((SourceGrid.Cells.Real.CheckBox)currentGrid[j, 1]).EnableEdit = (traceCount > 0);
        }

        /// <summary>
        /// Puts the finished icon in column 3 and attaches the matching click behaviour. A position
        /// shows APPLY when its finished flag is set and DELETE otherwise; a location counts its
        /// finished positions and shows DELETE for none, APPLY for all and ORANGEDOT for some.
        /// </summary>
        void AddFinishedCell(int a, DataRow row, bool isLocation, SourceGrid.VisualModels.IVisualModel _visual)
        {
            var finishedVisual = new SourceGrid.VisualModels.Common(false);
            finishedVisual.BackColor = _visual.BackColor;
            finishedVisual.ImageAlignment = ContentAlignment.MiddleCenter;

            // Stays -1, the DELETE icon, for an unfinished position and for a location when the
            // Positions table is missing.
            int finishedState = -1;
            if (isLocation)
            {
                string locationId = PositionIdToLocationId(row["id"].ToString());
                DataSet ds = Data;
                int finishedCount = 0;

                if (ds.Tables.Contains("Positions"))
                {
                    DataTable positionsTable = ds.Tables["Positions"];

                    // Position ids are rebuilt as the location id plus a running number from 1 up
                    // to the count of all positions, for example L1, L2 and so on for location L;
                    // ids that do not follow this form are never counted.
                    for (int i = 1; i <= GetPositionIDs().Count; i++)
                    {
                        string positionId = locationId + i;

                        foreach (DataRow positionRow in positionsTable.Rows)
                        {
                            // Only the first Positions row carrying the built id is checked.
                            if (!positionRow["id"].Equals(positionId)) continue;

                            if ((bool)positionRow["finished"])
                            {
                                finishedCount++;
                            }
                            break;
                        }
                    }

                    // For example, if L has three positions and two built ids hit finished rows,
                    // finishedCount is 2, which is neither 0 nor 3, so the state is 0.
                    if (finishedCount == 0)
                    {
                        finishedState = -1;
                    }
                    else if (finishedCount == GetPositionIDs(locationId).Count)
                    {
                        finishedState = 1;
                    }
                    else
                    {
                        finishedState = 0;
                    }
                }
            }
            else if ((bool)row["finished"])
            {
                finishedState = 1;
            }

            if (finishedState == 1)
            {
                finishedVisual.Image = Daltalix.Common.Icons.APPLY;
            }
            else
            {
                finishedVisual.Image = finishedState == 0
                    ? Daltalix.Common.Icons.ORANGEDOT
                    : Daltalix.Common.Icons.DELETE;
            }

            // The text stays empty; the icon in the visual model is the cell's only content.
            SourceGrid.Cells.Real.Cell finishedCell = new SourceGrid.Cells.Real.Cell("", null, finishedVisual);
            finishedCell.TextAlignment = ContentAlignment.MiddleCenter;
            currentGrid[a, 3] = finishedCell;

            if (isLocation)
            {
                currentGrid[a, 3].Behaviors.Add(new FinishedCellBehaviourLocation(this));
            }
            else
            {
                currentGrid[a, 3].Behaviors.Add(new FinishedCellBehaviourPosition(this));
            }

            finishedCell.VisualModel = finishedVisual;
        }

        /// <summary>
        /// Counts the positions of a location that have a selected trace
        /// and adds the positions that have traces to traceCount.
        /// </summary>
        int CountSelectedPositions(DataSet ds, string posid, ref int traceCount)
        {
            // Returns 0 and leaves traceCount unchanged for a null data set or id. x is reset by
            // each IsTraceSelected call to that position's trace count, so traceCount grows by one
            // per position with traces, not by the number of traces: positions with 3, 0 and 1
            // traces add 2.
            int indx = 0;

            if (ds == null) return indx;
            if (posid == null) return indx;

            int x = 0;

            foreach (var pid in GetPositionIDs(posid))
            {
                if (IsTraceSelected(ds, pid, ref x))
                {
                    indx++;
                }

                if (x > 0)
                {
                    traceCount = traceCount + 1;
                }
            }

            return indx;
        }

        /// <summary>
        /// Counts Traces rows whose id equals the given id exactly; returns 0 and logs an error
        /// when the id is null or the Traces table is missing. Data is read directly and must not
        /// be null here.
        /// </summary>
        int CountTraces(string id)
        {
            DataSet ds = Data;

            int w = 0;

            if (id != null && ds.Tables.Contains("Traces"))
            {
                foreach (DataRow dataRow in ds.Tables["Traces"].Rows)
                {
                    if (dataRow["id"].Equals(id))
                    {
                        w++;
                    }
                }
            }
            else
                Log.log.Error("Traces table is missing");

            return w;
        }

        /// <summary>
        /// Sets cindx to the number of Traces rows with this id and returns true when any of them
        /// is selected. cindx is reset to 0 before the null checks, so callers get a fresh count
        /// even on an early return.
        /// </summary>
        static bool IsTraceSelected(object ds, object id, ref int cindx)
        {
            bool t = false;
            cindx = 0;

            if (ds == null) return false;
            if (id == null) return false;

            if (((DataSet)ds).Tables.Contains("Traces"))
            {
                foreach (DataRow dataRow in ((DataSet)ds).Tables["Traces"].Rows)
                {
                    if (dataRow["id"].Equals(id))
                    {
                        cindx = cindx + 1;
                        // The OR keeps the result true once a selected row is seen, while the loop
                        // still counts the remaining rows.
                        t = t || (bool)dataRow["selected"];
                    }
                }
            }

            return t;
        }

        /// <summary>
        /// Sets the selection of the default traces
        /// of a position.
        /// </summary>
        void SetPositionTracesSelected(string posid, bool sel)
        {
            // Only rows flagged default change; other traces of the position keep their selection.
            DataSet ds = Data;

            if (ds == null) return;
            if (posid == null) return;

            if (ds.Tables.Contains("Traces"))
            {
                foreach (DataRow dataRow in ds.Tables["Traces"].Rows)
                {
                    if ((bool)dataRow["default"])
                    {
                        if (dataRow["id"].Equals(posid))
                        {
                            dataRow["selected"] = sel;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update location Checkbox.
        /// </summary>
        void SetLocationTracesSelected(string id, bool sel)
        {
            // Default traces are matched by mapping each trace id to its location, so every
            // position of the location is changed; default Results rows are matched against the
            // location id directly.
            DataSet ds = Data;

            if (ds == null) return;
            if (id == null) return;

            if (ds.Tables.Contains("Traces"))
            {
                foreach (DataRow dataRow in ds.Tables["Traces"].Rows)
                {
                    if ((bool)dataRow["default"])
                    {
                        if (PositionIdToLocationId((string)dataRow["id"]).Equals(id))
                        {
                            dataRow["selected"] = sel;
                        }
                    }
                }
            }

            if (ds.Tables.Contains("Results"))
            {
                foreach (DataRow dataRow in ds.Tables["Results"].Rows)
                {
                    if ((bool)dataRow["default"])
                    {
                        if (dataRow["id"].Equals(id))
                        {
                            dataRow["selected"] = sel;
                        }
                    }
                }
            }
        }

        public void UpdateMeasurementLayoutPicture(string positionID)
        {

        }

        /// <summary>
        /// Resolves a grid row to a Positions row through PositonIndex and copies that row's id,
        /// its name and a grid row index derived from the id into the status. Rows without a
        /// mapping fall back to Positions row 0.
        /// </summary>
        protected override void UpdateMeasurementGridStatus(int rowindex)
        {
            DataSet ds = Data;

            if (ds == null)
            {
                return;
            }

            // Row -1 keeps the current status when a position is already recorded.
            if (rowindex == -1 && MeasurementGridStatus.CurrentPositionID != "")
            {
                return;
            }

            if (PositonIndex.ContainsKey(rowindex))
            {
                MeasurementGridStatus.CurrentPositionsTableRow = PositonIndex[rowindex];
            }
            else
            {
                MeasurementGridStatus.CurrentPositionsTableRow = 0;
            }

            DataTable locationTable = ds.Tables["Positions"];

            // The index may come from an earlier fill, so it is checked against the current table
            // in both directions; out of range, the error is logged and shown and the status id
            // and name stay unchanged.
            if (MeasurementGridStatus.CurrentPositionsTableRow <= -1)
            {
                Log.log.Error("Index out of bounds.");
                Daltalix.Common.Messages.Error(@"Index out of bounds. See log file for detail.");
                return;
            }

            if (MeasurementGridStatus.CurrentPositionsTableRow >= locationTable.Rows.Count)
            {
                Log.log.Error("Index out of bounds.");
                Daltalix.Common.Messages.Error(@"Index out of bounds. See log file for detail.");
                return;
            }

            DataRow selectedRow = locationTable.Rows[MeasurementGridStatus.CurrentPositionsTableRow];

            MeasurementGridStatus.CurrentPositionID = (string)selectedRow["id"];
            // The grid row index is computed from the id by GetGridRowIndex, not taken from
            // rowindex.
            MeasurementGridStatus.CurrentPositionGridRowIndex = GetGridRowIndex(MeasurementGridStatus.CurrentPositionID);
            MeasurementGridStatus.CurrentPositionName = (string)selectedRow["position"];
        }

        /// <summary>
        /// Adds the one-based index of the location among all locations to the one-based index of
        /// the position within it. For example, the second location and its third position give 2 +
        /// 3 = 5. An unknown location gives 0, and a position missing from its location adds
        /// nothing.
        /// </summary>
        int GetGridRowIndex(string posid)
        {
            var parent = PositionIdToLocationId(posid);
            int a = GetLocationIDs().IndexOf(parent) + 1;

            int b = GetPositionIDs(parent).IndexOf(posid) + 1;

            if (a == 0)
            {
                b = 0;
            }

            return b + a;

        }

        /// <summary>
        /// Turns the selected rows of the active grid into Positions ids through PositonIndex. A
        /// selected location row yields the id of the Positions row that introduced it, and rows
        /// without a mapping or with an out-of-range index are skipped. Data must hold a Positions
        /// table.
        /// </summary>
        public override ArrayList GetSelectedPositionIds()
        {
            SourceGrid.RowInfo[] sp = (SourceGrid.RowInfo[])this.currentGrid.Selection.SelectedRows;
            ArrayList selectedPositions = new ArrayList();
            DataTable _locationTable = this.Data.Tables["Positions"];

            int i = 0;

            while (i < sp.Length)
            {
                if (PositonIndex.ContainsKey(sp[i].Index))
                {
                    int indx = PositonIndex[sp[i].Index];

                    if (indx > -1 && indx < _locationTable.Rows.Count)
                    {
                        selectedPositions.Add((string)_locationTable.Rows[indx]["id"]);
                    }
                }

                i++;
            }

            return selectedPositions;
        }

        /// <summary>
        /// Builds the second grid with the same click, key and double-click handlers as
        /// gridMeasurement, except that focus changes go to gridTable_CellGotFocus, which switches
        /// drawing back to gridMeasurement.
        /// </summary>
        private void InitializeGridMeasurement()
        {
            this.gridTable = new SourceGrid.Grid();
            this.gridTable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.gridTable.AutoSizeMinHeight = 10;
            this.gridTable.AutoSizeMinWidth = 10;
            this.gridTable.AutoStretchColumnsToFitWidth = false;
            this.gridTable.AutoStretchRowsToFitHeight = false;
            this.gridTable.ContextMenuStyle = SourceGrid.ContextMenuStyle.CellContextMenu;
            this.gridTable.CustomSort = false;
            this.gridTable.FocusStyle = SourceGrid.FocusStyle.None;
            this.gridTable.GridToolTipActive = true;
            this.gridTable.Location = new System.Drawing.Point(0, 16);
            this.gridTable.Name = "gridMeasurement1";
            this.gridTable.Size = new System.Drawing.Size(272, 122);
            this.gridTable.SpecialKeys = SourceGrid.GridSpecialKeys.Default;
            this.gridTable.TabIndex = 22;
            this.gridTable.Click += new System.EventHandler(gridMeasurement_Click);
            this.gridTable.KeyUp += new System.Windows.Forms.KeyEventHandler(gridMeasurement_KeyUp);
            this.gridTable.KeyDown += new System.Windows.Forms.KeyEventHandler(gridMeasurement_KeyDown);
            this.gridTable.CellGotFocus += new SourceGrid.PositionCancelEventHandler(gridTable_CellGotFocus);
            this.gridTable.DoubleClick += new System.EventHandler(gridMeasurement_DoubleClick);

            this.gridTable.ContextMenu.Popup += new System.EventHandler(this.ContextMenu_Popup);

            // Added to pMeasurement; the focus handlers choose which grid is on top by sending the
            // other one to the back.
            this.pMeasurement.Controls.Add(this.gridTable);
            this.pMeasurement.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region "Behavior Classes"

        /// <summary>
        /// Behavior for normal cells that makes
        /// it possible run a function on mouse/keyboard
        /// events in the position view
        /// </summary>
        public class DisplayCellBehaviourLocation : SourceGrid.BehaviorModels.IBehaviorModel
        {
            /// <summary>
            /// Owning view, used to read the status and the data, change selections and refill the
            /// grid.
            /// </summary>
            readonly pPositionsViewExpanding _frmMain;

            public DisplayCellBehaviourLocation(pPositionsViewExpanding frmMain)
            {
                _frmMain = frmMain;
            }

            #region IBehaviorModel Members

            /// <summary>
            /// Applies the clicked box's state to all default traces of the location and to its
            /// default Results row, then refills and raises a data change. The location comes from
            /// the current position in the grid status, which the CellGotFocus handlers set, not
            /// from e.Position.
            /// </summary>
            public void OnClick(SourceGrid.PositionEventArgs e)
            {
                var cell = (SourceGrid.Cells.Real.CheckBox)e.Cell;
                string parentid = _frmMain.PositionIdToLocationId(_frmMain.MeasurementGridStatus.CurrentPositionID);
                _frmMain.SetLocationTracesSelected(parentid, cell.Checked);
                _frmMain.FillGrid();
                _frmMain.FireDataChanged(this, new PositionChangedEventArgs(null));
            }

            public bool CanReceiveFocus
            {
                get { return true; }
            }
            #endregion

            /// <summary>
            /// Besides OnClick and CanReceiveFocus every member is empty, so only clicks act on the
            /// checkbox.
            /// </summary>
            public void OnMouseDown(SourceGrid.PositionMouseEventArgs e)
            {
            }

            public void OnMouseUp(SourceGrid.PositionMouseEventArgs e)
            {
            }

            public void OnKeyDown(SourceGrid.PositionKeyEventArgs e)
            {
            }

            public void OnKeyUp(SourceGrid.PositionKeyEventArgs e)
            {
            }

            public void OnMouseEnter(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnMouseMove(SourceGrid.PositionMouseEventArgs e)
            {
            }

            public void OnContextMenuPopUp(SourceGrid.PositionContextMenuEventArgs e)
            {
            }

            public void OnValueChanged(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnMouseLeave(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnDoubleClick(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnKeyPress(SourceGrid.PositionKeyPressEventArgs e)
            {
            }

            public void OnFocusEntering(SourceGrid.PositionCancelEventArgs e)
            {
            }

            public void OnFocusEntered(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnFocusLeaving(SourceGrid.PositionCancelEventArgs e)
            {
            }

            public void OnFocusLeft(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnEditStarting(SourceGrid.PositionCancelEventArgs e)
            {
            }

            public void OnEditEnded(SourceGrid.PositionCancelEventArgs e)
            {
            }
        }

        /// <summary>
        /// Click behaviour of a position row's checkbox, attached by AddCheckBoxCell.
        /// </summary>
        public class DisplayCellBehaviourPosition : SourceGrid.BehaviorModels.IBehaviorModel
        {
            readonly pPositionsViewExpanding _frmMain;

            public DisplayCellBehaviourPosition(pPositionsViewExpanding frmMain)
            {
                _frmMain = frmMain;
            }

            #region IBehaviorModel Members

            /// <summary>
            /// Applies the box's state to the default traces of the current position. If afterwards
            /// no position of its location has a selected trace, the location's traces and results
            /// get the same state and the grid is refilled: unticking the last ticked position
            /// clears the whole location and updates its summary box. Otherwise the grid is not
            /// refilled here. A data change is raised in both cases.
            /// </summary>
            public void OnClick(SourceGrid.PositionEventArgs e)
            {
                SourceGrid.Cells.Real.CheckBox cell = (SourceGrid.Cells.Real.CheckBox)e.Cell;
                string s = _frmMain.MeasurementGridStatus.CurrentPositionID;

                _frmMain.SetPositionTracesSelected(
                    s,
                    cell.Checked
                    );

                int tracecount = 0;

                string parentid = _frmMain.PositionIdToLocationId(s);

                if (_frmMain.CountSelectedPositions(_frmMain.Data, parentid, ref tracecount) == 0)
                {
                    _frmMain.SetLocationTracesSelected(parentid, cell.Checked);
                    _frmMain.FillGrid();
                }

                _frmMain.FireDataChanged(this, new PositionChangedEventArgs(null));

            }

            public bool CanReceiveFocus
            {
                get { return true; }
            }
            #endregion

            public void OnMouseDown(SourceGrid.PositionMouseEventArgs e)
            {
            }

            public void OnMouseUp(SourceGrid.PositionMouseEventArgs e)
            {
            }

            public void OnKeyDown(SourceGrid.PositionKeyEventArgs e)
            {
            }

            public void OnKeyUp(SourceGrid.PositionKeyEventArgs e)
            {
            }

            public void OnMouseEnter(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnMouseMove(SourceGrid.PositionMouseEventArgs e)
            {
            }

            public void OnContextMenuPopUp(SourceGrid.PositionContextMenuEventArgs e)
            {
            }

            public void OnValueChanged(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnMouseLeave(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnDoubleClick(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnKeyPress(SourceGrid.PositionKeyPressEventArgs e)
            {
            }

            public void OnFocusEntering(SourceGrid.PositionCancelEventArgs e)
            {
            }

            public void OnFocusEntered(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnFocusLeaving(SourceGrid.PositionCancelEventArgs e)
            {
            }

            public void OnFocusLeft(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnEditStarting(SourceGrid.PositionCancelEventArgs e)
            {
            }

            public void OnEditEnded(SourceGrid.PositionCancelEventArgs e)
            {
            }
        }

        /// <summary>
        /// Behavior for normal cells that makes
        /// it possible run a function on mouse/keyboard
        /// events in the position view
        /// </summary>
        public class FinishedCellBehaviourLocation : SourceGrid.BehaviorModels.IBehaviorModel
        {
            readonly pPositionsViewExpanding _frmMain;

            public FinishedCellBehaviourLocation(pPositionsViewExpanding frmMain)
            {
                _frmMain = frmMain;
            }

            #region IBehaviorModel Members

            /// <summary>
            /// The icon decides the new state: a location showing APPLY is set unfinished, and any
            /// other icon sets its positions finished. Positions match by id prefix, so every id
            /// starting with the location id counts, and those without trace numbers are left
            /// alone. The grid is then refilled and a status change raised.
            /// </summary>
            public void OnClick(SourceGrid.PositionEventArgs e)
            {
                string locationId = _frmMain.PositionIdToLocationId(_frmMain.MeasurementGridStatus.CurrentPositionID);
                bool boo;

                if (((SourceGrid.VisualModels.Common)((SourceGrid.Cells.ICellVirtual)e.Cell).VisualModel).Image ==
                    Daltalix.Common.Icons.APPLY)
                {
                    boo = false;
                }
                else
                {
                    boo = true;
                }

                DataSet ds = _frmMain.Data;

                if (ds.Tables.Contains("Positions"))
                {
                    foreach (DataRow dataRow in ds.Tables["Positions"].Rows)
                    {
                        string id = (string)dataRow["id"];

                        if (!id.StartsWith(locationId)) continue;

                        if (Daltalix.Measurement.Settings.Data.GetTraceNumbersForPosition(ds, id).Count <= 0) continue;

                        dataRow["finished"] = boo;
                    }
                }
                else
                {
                    Log.log.Error("Positions table is missing");
                }

                _frmMain.FillGrid();
                _frmMain.FireStatusChanged(this);
            }

            public bool CanReceiveFocus
            {
                get { return true; }
            }
            #endregion

            public void OnMouseDown(SourceGrid.PositionMouseEventArgs e)
            {
            }

            public void OnMouseUp(SourceGrid.PositionMouseEventArgs e)
            {
            }

            public void OnKeyDown(SourceGrid.PositionKeyEventArgs e)
            {
            }

            public void OnKeyUp(SourceGrid.PositionKeyEventArgs e)
            {
            }

            public void OnMouseEnter(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnMouseMove(SourceGrid.PositionMouseEventArgs e)
            {
            }

            public void OnContextMenuPopUp(SourceGrid.PositionContextMenuEventArgs e)
            {
            }

            public void OnValueChanged(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnMouseLeave(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnDoubleClick(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnKeyPress(SourceGrid.PositionKeyPressEventArgs e)
            {
            }

            public void OnFocusEntering(SourceGrid.PositionCancelEventArgs e)
            {
            }

            public void OnFocusEntered(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnFocusLeaving(SourceGrid.PositionCancelEventArgs e)
            {
            }

            public void OnFocusLeft(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnEditStarting(SourceGrid.PositionCancelEventArgs e)
            {
            }

            public void OnEditEnded(SourceGrid.PositionCancelEventArgs e)
            {
            }
        }

        /// <summary>
        /// Click behaviour of a position row's finished icon, attached by AddFinishedCell.
        /// </summary>
        public class FinishedCellBehaviourPosition : SourceGrid.BehaviorModels.IBehaviorModel
        {
            readonly pPositionsViewExpanding _frmMain;

            public FinishedCellBehaviourPosition(pPositionsViewExpanding frmMain)
            {
                _frmMain = frmMain;
            }

            #region IBehaviorModel Members

            /// <summary>
            /// Toggles the finished flag of the current position, found by exact id in Positions,
            /// only when it has at least one Traces row; the grid is refilled and a status change
            /// raised even when nothing changed.
            /// </summary>
            public void OnClick(SourceGrid.PositionEventArgs e)
            {
                int indx = _frmMain.CountTraces(_frmMain.MeasurementGridStatus.CurrentPositionID);

                DataSet ds = _frmMain.Data;

                if (indx > 0)
                {
                    if (ds.Tables.Contains("Positions"))
                    {
                        foreach (DataRow dataRow in ds.Tables["Positions"].Rows)
                        {
                            if (dataRow["id"].Equals(_frmMain.MeasurementGridStatus.CurrentPositionID))
                            {
                                bool b = (bool)dataRow["finished"];

                                dataRow["finished"] = !b;
                                break;
                            }
                        }
                    }
                    else
                        Log.log.Error("Positions table is missing");
                }

                _frmMain.FillGrid();
                _frmMain.FireStatusChanged(this);
            }

            public bool CanReceiveFocus
            {
                get { return true; }
            }
            #endregion

            public void OnMouseDown(SourceGrid.PositionMouseEventArgs e)
            {
            }

            public void OnMouseUp(SourceGrid.PositionMouseEventArgs e)
            {
            }

            public void OnKeyDown(SourceGrid.PositionKeyEventArgs e)
            {
            }

            public void OnKeyUp(SourceGrid.PositionKeyEventArgs e)
            {
            }

            public void OnMouseEnter(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnMouseMove(SourceGrid.PositionMouseEventArgs e)
            {
            }

            public void OnContextMenuPopUp(SourceGrid.PositionContextMenuEventArgs e)
            {
            }

            public void OnValueChanged(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnMouseLeave(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnDoubleClick(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnKeyPress(SourceGrid.PositionKeyPressEventArgs e)
            {
            }

            public void OnFocusEntering(SourceGrid.PositionCancelEventArgs e)
            {
            }

            public void OnFocusEntered(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnFocusLeaving(SourceGrid.PositionCancelEventArgs e)
            {
            }

            public void OnFocusLeft(SourceGrid.PositionEventArgs e)
            {
            }

            public void OnEditStarting(SourceGrid.PositionCancelEventArgs e)
            {
            }

            public void OnEditEnded(SourceGrid.PositionCancelEventArgs e)
            {
            }
        }

        #endregion
    }
}
