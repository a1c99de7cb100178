// Stand-in for SourceGrid2: the grid control (layout, painting, selection, focus, editing, menus, events).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.DataModels;

namespace SourceGrid2
{
    /// <summary>
    /// A grid of rows and columns. It asks GetCell(row, col) for the cell at each position: here the cells kept
    /// by Grid's indexer (or Rows.Insert); a derived grid may override GetCell to serve virtual cells.
    /// </summary>
    public class GridVirtual : UserControl
    {
        internal const int DefaultRowHeight = 20;
        internal const int DefaultColumnWidth = 50;
        private const int WM_CONTEXTMENU = 0x007B;

        private readonly RowInfo.RowInfoCollection rows;
        private readonly ColumnInfo.ColumnInfoCollection columns = new ColumnInfo.ColumnInfoCollection();
        private readonly Selection selection;
        private readonly ContextMenu ownContextMenu = new ContextMenu();
        private readonly MenuItem autoSizeColumnsItem = new MenuItem("Auto size columns");
        private readonly MenuItem autoSizeRowsItem = new MenuItem("Auto size rows");
        private readonly MenuItem separatorItem = new MenuItem("-");

        private Position focusPosition = Position.Empty;
        private Position mouseDownPosition = Position.Empty;
        private MouseButtons mouseDownButton = MouseButtons.None;
        private Position hoverPosition = Position.Empty;
        private ToolTip toolTip;
        private bool gridToolTipActive;

        // the open editor
        private readonly EditorTextBox_ textEditor = new EditorTextBox_();
        private readonly EditorComboBox_ comboEditor = new EditorComboBox_();
        private Control activeEditor;
        private CellVirtual editCell;
        private Position editPosition = Position.Empty;
        private bool endingEdit;

        public GridVirtual()
        {
            rows = new RowInfo.RowInfoCollection(this);
            selection = new Selection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                     | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            AutoScroll = true;
            BackColor = SystemColors.Window;
            AutoSizeMinHeight = 10;
            AutoSizeMinWidth = 10;
            SpecialKeys = GridSpecialKeys.Default;
            ContextMenuStyle = ContextMenuStyle.None;
            ContextMenu = ownContextMenu;
            autoSizeColumnsItem.Click += delegate { AutoSizeColumns(); };
            autoSizeRowsItem.Click += delegate { AutoSizeRows(); };

            foreach (Control editor in new Control[] { textEditor, comboEditor })
            {
                editor.Visible = false;
                editor.Leave += delegate(object sender, EventArgs e)
                {
                    if (ReferenceEquals(sender, activeEditor)) EndEdit(false);
                };
                editor.KeyDown += Editor_KeyDown;
                Controls.Add(editor);
            }
            comboEditor.SelectionChangeCommitted += delegate
            {
                if (comboEditor.DropDownStyle != ComboBoxStyle.DropDownList) return;
                if (IsHandleCreated) BeginInvoke(new MethodInvoker(delegate { EndEdit(false); }));
                else EndEdit(false);
            };
        }

        #region properties

        public RowInfo.RowInfoCollection Rows { get { return rows; } }
        public ColumnInfo.ColumnInfoCollection Columns { get { return columns; } }
        public int RowsCount { get { return rows.Count; } }
        public int ColumnsCount { get { return columns.Count; } }
        public Selection Selection { get { return selection; } }

        /// <summary>The focused cell (row and column -1: none).</summary>
        public Position FocusCellPosition { get { return focusPosition; } }

        /// <summary>Top rows that act as headers: not selected or focused by the mouse, drawn with a raised border.</summary>
        public int FixedRows { get; set; }

        /// <summary>Left columns that act as headers, like FixedRows.</summary>
        public int FixedColumns { get; set; }

        /// <summary>Smallest row height AutoSizeAll gives.</summary>
        public int AutoSizeMinHeight { get; set; }

        /// <summary>Smallest column width AutoSizeAll gives.</summary>
        public int AutoSizeMinWidth { get; set; }

        /// <summary>Stretch the columns to the control's width whenever it is resized.</summary>
        public bool AutoStretchColumnsToFitWidth { get; set; }

        /// <summary>Stretch the rows to the control's height whenever it is resized.</summary>
        public bool AutoStretchRowsToFitHeight { get; set; }

        public ContextMenuStyle ContextMenuStyle { get; set; }

        /// <summary>Kept only: this grid never sorts.</summary>
        public bool CustomSort { get; set; }

        public FocusStyle FocusStyle { get; set; }

        public GridSpecialKeys SpecialKeys { get; set; }

        /// <summary>Show the ToolTipText of the cell under the mouse.</summary>
        public bool GridToolTipActive
        {
            get { return gridToolTipActive; }
            set
            {
                gridToolTipActive = value;
                if (!value && toolTip != null) toolTip.SetToolTip(this, null);
            }
        }

        #endregion

        #region events

        /// <summary>Raised after the focus moved to another cell.</summary>
        public event PositionCancelEventHandler CellGotFocus;

        #endregion

        #region cells and dimensions

        /// <summary>The cell at a position (null: none). Override to serve virtual cells.</summary>
        public virtual ICellVirtual GetCell(int row, int column)
        {
            if (row < 0 || row >= rows.Count || column < 0 || column >= columns.Count)
                return null;
            return rows[row].Cells[column];
        }

        /// <summary>The cell at a position as a CellVirtual bound to this grid (null: none).</summary>
        internal CellVirtual CellAt(Position p)
        {
            if (p.IsEmpty) return null;
            CellVirtual cell = GetCell(p.Row, p.Column) as CellVirtual;
            if (cell != null && cell.Grid == null)
                cell.Grid = this;
            return cell;
        }

        internal void PutCell(int row, int column, ICellVirtual cell)
        {
            if (row < 0 || row >= rows.Count || column < 0 || column >= columns.Count)
                throw new IndexOutOfRangeException("Cell position " + new Position(row, column) + " is outside the grid.");
            Cells.Real.Cell real = cell as Cells.Real.Cell;
            if (real != null && real.RowInfo != null)
            {
                if (real.RowInfo == rows[row] && real.ColumnInfo == columns[column])
                    return;
                if (real.Grid != null && real.ColumnInfo != null)
                    real.RowInfo.Cells[real.ColumnInfo.Index] = null;
            }
            Unbind(rows[row].Cells[column]);
            rows[row].Cells[column] = cell;
            CellVirtual virt = cell as CellVirtual;
            if (virt != null) virt.Grid = this;
            if (real != null)
            {
                real.RowInfo = rows[row];
                real.ColumnInfo = columns[column];
            }
            Invalidate();
        }

        private static void Unbind(ICellVirtual cell)
        {
            Cells.Real.Cell real = cell as Cells.Real.Cell;
            if (real != null)
            {
                real.RowInfo = null;
                real.ColumnInfo = null;
                real.Grid = null;
            }
        }

        /// <summary>Sets the number of rows and columns; cells inside the new size stay.</summary>
        public void Redim(int rowsCount, int columnsCount)
        {
            CancelEditSilently();
            while (rows.List.Count > rowsCount)
            {
                RowInfo last = rows.List[rows.List.Count - 1];
                foreach (ICellVirtual cell in last.Cells) Unbind(cell);
                rows.List.RemoveAt(rows.List.Count - 1);
            }
            while (rows.List.Count < rowsCount)
                rows.List.Add(new RowInfo(this));
            while (columns.List.Count > columnsCount)
                columns.List.RemoveAt(columns.List.Count - 1);
            while (columns.List.Count < columnsCount)
                columns.List.Add(new ColumnInfo(this));
            foreach (RowInfo row in rows.List)
                FitCells(row);
            Renumber();
            selection.Trim(rowsCount, columnsCount);
            if (focusPosition.Row >= rowsCount || focusPosition.Column >= columnsCount)
                focusPosition = Position.Empty;
            hoverPosition = Position.Empty;
            LayoutChanged();
        }

        private void FitCells(RowInfo row)
        {
            if (row.Cells.Length == columns.Count) return;
            for (int c = columns.Count; c < row.Cells.Length; c++)
                Unbind(row.Cells[c]);
            ICellVirtual[] cells = new ICellVirtual[columns.Count];
            Array.Copy(row.Cells, cells, Math.Min(cells.Length, row.Cells.Length));
            row.Cells = cells;
        }

        private void Renumber()
        {
            for (int i = 0; i < rows.List.Count; i++) rows.List[i].Index = i;
            for (int i = 0; i < columns.List.Count; i++) columns.List[i].Index = i;
        }

        internal void InsertRow(int index, ICellVirtual[] cells)
        {
            CancelEditSilently();
            RowInfo row = new RowInfo(this);
            rows.List.Insert(index, row);
            FitCells(row);
            Renumber();
            if (cells != null)
            {
                for (int c = 0; c < cells.Length && c < columns.Count; c++)
                {
                    if (cells[c] != null) PutCell(index, c, cells[c]);
                }
            }
            selection.Clear();
            focusPosition = Position.Empty;
            LayoutChanged();
        }

        internal void RemoveRow(int index)
        {
            CancelEditSilently();
            foreach (ICellVirtual cell in rows[index].Cells) Unbind(cell);
            rows.List.RemoveAt(index);
            Renumber();
            selection.Clear();
            focusPosition = Position.Empty;
            hoverPosition = Position.Empty;
            LayoutChanged();
        }

        private int ColumnSpanOf(ICellVirtual cell)
        {
            Cells.Real.Cell real = cell as Cells.Real.Cell;
            return real == null ? 1 : real.ColumnSpan;
        }

        /// <summary>The position of the cell that covers (row, column): itself or a cell to its left spanning over it.</summary>
        private Position OwnerOf(int row, int column)
        {
            for (int c = column; c >= 0; c--)
            {
                ICellVirtual cell = GetCell(row, c);
                if (cell == null) continue;
                if (c == column || c + ColumnSpanOf(cell) > column) return new Position(row, c);
                break;
            }
            return new Position(row, column);
        }

        private bool IsFixed(Position p)
        {
            return p.Row < FixedRows || p.Column < FixedColumns;
        }

        #endregion

        #region layout

        internal void LayoutChanged()
        {
            if (AutoStretchColumnsToFitWidth) StretchColumns();
            if (AutoStretchRowsToFitHeight) StretchRows();
            UpdateScrollSize();
        }

        private int TotalWidth()
        {
            int w = 0;
            foreach (ColumnInfo c in columns.List) w += c.Width;
            return w;
        }

        private int TotalHeight()
        {
            int h = 0;
            foreach (RowInfo r in rows.List) h += r.Height;
            return h;
        }

        private void UpdateScrollSize()
        {
            AutoScrollMinSize = new Size(TotalWidth(), TotalHeight());
            Invalidate();
        }

        /// <summary>Rectangle of a cell (with its span) in client coordinates.</summary>
        internal Rectangle CellBounds(Position p)
        {
            int x = AutoScrollPosition.X, y = AutoScrollPosition.Y;
            for (int c = 0; c < p.Column; c++) x += columns[c].Width;
            for (int r = 0; r < p.Row; r++) y += rows[r].Height;
            int w = 0;
            int span = ColumnSpanOf(GetCell(p.Row, p.Column));
            for (int c = p.Column; c < Math.Min(columns.Count, p.Column + span); c++) w += columns[c].Width;
            return new Rectangle(x, y, w, rows[p.Row].Height);
        }

        private Position PositionAtPoint(Point point)
        {
            int x = point.X - AutoScrollPosition.X, y = point.Y - AutoScrollPosition.Y;
            int row = -1, column = -1;
            for (int r = 0, top = 0; r < rows.Count; top += rows[r].Height, r++)
            {
                if (y >= top && y < top + rows[r].Height) { row = r; break; }
            }
            for (int c = 0, left = 0; c < columns.Count; left += columns[c].Width, c++)
            {
                if (x >= left && x < left + columns[c].Width) { column = c; break; }
            }
            if (row < 0 || column < 0) return Position.Empty;
            return OwnerOf(row, column);
        }

        /// <summary>Fits each auto-size column to its widest cell and each row to its tallest cell.</summary>
        public void AutoSizeAll()
        {
            AutoSizeColumns();
            AutoSizeRows();
        }

        /// <summary>AutoSizeAll with the given smallest row height and column width; then stretches the columns when asked.</summary>
        public void AutoSizeView(bool expandToView, int minHeight, int minWidth)
        {
            int oldHeight = AutoSizeMinHeight, oldWidth = AutoSizeMinWidth;
            AutoSizeMinHeight = minHeight;
            AutoSizeMinWidth = minWidth;
            try
            {
                AutoSizeAll();
            }
            finally
            {
                AutoSizeMinHeight = oldHeight;
                AutoSizeMinWidth = oldWidth;
            }
            if (expandToView) StretchColumnsToFitWidth();
        }

        private void AutoSizeColumns()
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                for (int c = 0; c < columns.Count; c++)
                {
                    ColumnInfo col = columns[c];
                    if ((col.AutoSizeMode & SourceGrid2.AutoSizeMode.EnableAutoSize) == 0) continue;
                    int width = AutoSizeMinWidth;
                    for (int r = 0; r < rows.Count; r++)
                    {
                        ICellVirtual cell = GetCell(r, c);
                        if (cell == null || ColumnSpanOf(cell) > 1) continue;
                        width = Math.Max(width, cell.VisualModel.GetMinimumSize(cell, new Position(r, c), g, Font).Width);
                    }
                    col.SetWidthSilently(width);
                    col.BaseWidth = width;
                }
            }
            LayoutChanged();
        }

        private void AutoSizeRows()
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                for (int r = 0; r < rows.Count; r++)
                {
                    int height = AutoSizeMinHeight;
                    for (int c = 0; c < columns.Count; c++)
                    {
                        ICellVirtual cell = GetCell(r, c);
                        if (cell == null) continue;
                        height = Math.Max(height, cell.VisualModel.GetMinimumSize(cell, new Position(r, c), g, Font).Height);
                    }
                    rows[r].SetHeightSilently(height);
                }
            }
            LayoutChanged();
        }

        /// <summary>Widens the stretchable columns so that together they fill the control's width.</summary>
        public void StretchColumnsToFitWidth()
        {
            StretchColumns();
            UpdateScrollSize();
        }

        private void StretchColumns()
        {
            int available = ClientSize.Width;
            if (TotalHeight() > ClientSize.Height && !VScroll)
                available -= SystemInformation.VerticalScrollBarWidth;
            int baseTotal = 0;
            List<ColumnInfo> stretchable = new List<ColumnInfo>();
            foreach (ColumnInfo c in columns.List)
            {
                baseTotal += c.BaseWidth;
                if ((c.AutoSizeMode & SourceGrid2.AutoSizeMode.EnableStretch) != 0) stretchable.Add(c);
            }
            int extra = available - baseTotal;
            foreach (ColumnInfo c in columns.List) c.SetWidthSilently(c.BaseWidth);
            if (extra <= 0 || stretchable.Count == 0) return;
            int each = extra / stretchable.Count;
            for (int i = 0; i < stretchable.Count; i++)
            {
                int add = i == stretchable.Count - 1 ? extra - each * (stretchable.Count - 1) : each;
                stretchable[i].SetWidthSilently(stretchable[i].BaseWidth + add);
            }
        }

        private void StretchRows()
        {
            int extra = ClientSize.Height - TotalHeight();
            if (extra <= 0 || rows.Count == 0) return;
            int each = extra / rows.Count;
            for (int i = 0; i < rows.Count; i++)
                rows[i].SetHeightSilently(rows[i].Height + (i == rows.Count - 1 ? extra - each * (rows.Count - 1) : each));
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (AutoStretchColumnsToFitWidth || AutoStretchRowsToFitHeight)
                LayoutChanged();
        }

        /// <summary>Scrolls so that the cell at <paramref name="p"/> is visible.</summary>
        internal void ShowCell(Position p)
        {
            if (p.IsEmpty || p.Row >= rows.Count || p.Column >= columns.Count) return;
            Rectangle r = CellBounds(p);
            r.Offset(-AutoScrollPosition.X, -AutoScrollPosition.Y);
            int x = -AutoScrollPosition.X, y = -AutoScrollPosition.Y;
            if (r.Left < x) x = r.Left;
            else if (r.Right > x + ClientSize.Width) x = Math.Min(r.Left, r.Right - ClientSize.Width);
            if (r.Top < y) y = r.Top;
            else if (r.Bottom > y + ClientSize.Height) y = Math.Min(r.Top, r.Bottom - ClientSize.Height);
            AutoScrollPosition = new Point(x, y);
            Invalidate();
        }

        #endregion

        #region painting

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Rectangle clip = e.ClipRectangle;
            int y = AutoScrollPosition.Y;
            for (int r = 0; r < rows.Count; r++)
            {
                int h = rows[r].Height;
                if (y > clip.Bottom) break;
                if (y + h >= clip.Top)
                {
                    int x = AutoScrollPosition.X;
                    for (int c = 0; c < columns.Count;)
                    {
                        ICellVirtual cell = GetCell(r, c);
                        int span = cell == null ? 1 : Math.Min(ColumnSpanOf(cell), columns.Count - c);
                        int w = 0;
                        for (int k = c; k < c + span; k++) w += columns[k].Width;
                        Rectangle bounds = new Rectangle(x, y, w, h);
                        if (bounds.IntersectsWith(clip) && w > 0 && h > 0)
                            PaintCell(g, cell, new Position(r, c), bounds);
                        x += w;
                        c += span;
                    }
                }
                y += h;
            }
        }

        private void PaintCell(Graphics g, ICellVirtual cell, Position p, Rectangle bounds)
        {
            bool focused = p.Equals(focusPosition);
            if (cell != null)
                cell.VisualModel.DrawCell(cell, p, g, bounds, Font, selection.Contains(p), focused);
            if (IsFixed(p))
            {
                if (cell == null)
                    g.FillRectangle(SystemBrushes.Control, bounds);
                ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedInner);
            }
            if (focused && Focused)
                ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(bounds, -1, -1));
        }

        #endregion

        #region focus and selection

        /// <summary>Moves the focus to a cell and selects it alone; false when the position is outside the grid or a behaviour refused.</summary>
        public bool SetFocusCell(Position position)
        {
            if (position.Row < 0 || position.Row >= rows.Count || position.Column < 0 || position.Column >= columns.Count)
                return false;
            if (CanFocus && !ContainsFocus) Focus();
            if (!ChangeFocus(position)) return false;
            selection.Clear();
            selection.Add(position);
            return true;
        }

        private bool ChangeFocus(Position p)
        {
            if (p.Equals(focusPosition)) return true;
            CellVirtual cell = CellAt(p);
            if (cell != null && !cell.CanReceiveFocus) return false;

            Position old = focusPosition;
            CellVirtual oldCell = CellAt(old);
            if (oldCell != null)
            {
                PositionCancelEventArgs leaving = new PositionCancelEventArgs(old, oldCell);
                oldCell.Raise(b => b.OnFocusLeaving(leaving));
                if (leaving.Cancel) return false;
            }
            if (cell != null)
            {
                PositionCancelEventArgs entering = new PositionCancelEventArgs(p, cell);
                cell.Raise(b => b.OnFocusEntering(entering));
                if (entering.Cancel) return false;
            }

            EndEdit(false);
            focusPosition = p;
            Invalidate();
            if (oldCell != null)
            {
                PositionEventArgs left = new PositionEventArgs(old, oldCell);
                oldCell.Raise(b => b.OnFocusLeft(left));
            }
            if (cell != null)
            {
                PositionEventArgs entered = new PositionEventArgs(p, cell);
                cell.Raise(b => b.OnFocusEntered(entered));
            }
            if (CellGotFocus != null)
                CellGotFocus(this, new PositionCancelEventArgs(p, cell));

            // a handler may have rebuilt the grid: start editing only if the cell is still there
            if (cell != null && (cell.EditableMode & EditableMode.Focus) != 0
                && focusPosition.Equals(p) && ReferenceEquals(CellAt(p), cell))
                StartEditCell(cell, p, null, false);
            return true;
        }

        private void MoveFocus(int rowDelta, int columnDelta)
        {
            if (rows.Count == 0 || columns.Count == 0) return;
            Position from = focusPosition.IsEmpty ? new Position(FixedRows, FixedColumns) : focusPosition;
            int r = Math.Max(Math.Min(FixedRows, rows.Count - 1), Math.Min(rows.Count - 1, from.Row + rowDelta));
            int c = Math.Max(Math.Min(FixedColumns, columns.Count - 1), Math.Min(columns.Count - 1, from.Column + columnDelta));
            Position to = OwnerOf(r, c);
            if (focusPosition.IsEmpty || !to.Equals(focusPosition))
            {
                SetFocusCell(to);
                ShowCell(to);
            }
        }

        #endregion

        #region mouse

        protected override void OnMouseDown(MouseEventArgs e)
        {
            EndEdit(false);
            if (CanFocus && !ContainsFocus) Focus();
            base.OnMouseDown(e);

            Position p = PositionAtPoint(e.Location);
            mouseDownPosition = p;
            mouseDownButton = e.Button;
            if (p.IsEmpty) return;
            CellVirtual cell = CellAt(p);
            if (cell != null)
            {
                PositionMouseEventArgs args = new PositionMouseEventArgs(p, cell, e);
                cell.Raise(b => b.OnMouseDown(args));
            }
            if (IsFixed(p)) return;

            if (e.Button == MouseButtons.Left)
            {
                Position anchor = focusPosition;
                if (!ChangeFocus(p)) return;
                if ((ModifierKeys & Keys.Shift) != 0 && !anchor.IsEmpty)
                    selection.SelectRange(anchor, p);
                else if ((ModifierKeys & Keys.Control) != 0)
                    selection.Toggle(p);
                else
                {
                    selection.Clear();
                    selection.Add(p);
                }
            }
            else if (e.Button == MouseButtons.Right && !selection.Contains(p))
            {
                if (!ChangeFocus(p)) return;
                selection.Clear();
                selection.Add(p);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Position p = PositionAtPoint(e.Location);
            CellVirtual cell = CellAt(p);
            if (cell != null)
            {
                PositionMouseEventArgs args = new PositionMouseEventArgs(p, cell, e);
                cell.Raise(b => b.OnMouseUp(args));
            }
            if (e.Button == MouseButtons.Right)
                ShowContextMenu(p, e.Location);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (mouseDownButton != MouseButtons.Left) return;
            Position p = mouseDownPosition;
            CellVirtual cell = CellAt(p);
            if (cell == null) return;
            cell.OnClick(new PositionEventArgs(p, cell));
            if ((cell.EditableMode & EditableMode.SingleClick) != 0 && ReferenceEquals(CellAt(p), cell))
                StartEditCell(cell, p, null, false);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (mouseDownButton != MouseButtons.Left) return;
            Position p = mouseDownPosition;
            CellVirtual cell = CellAt(p);
            if (cell == null) return;
            PositionEventArgs args = new PositionEventArgs(p, cell);
            cell.Raise(b => b.OnDoubleClick(args));
            if ((cell.EditableMode & EditableMode.DoubleClick) != 0 && ReferenceEquals(CellAt(p), cell))
                StartEditCell(cell, p, null, false);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Position p = PositionAtPoint(e.Location);
            if (!p.Equals(hoverPosition))
            {
                SetHover(p);
            }
            CellVirtual cell = CellAt(p);
            if (cell != null)
            {
                PositionMouseEventArgs args = new PositionMouseEventArgs(p, cell, e);
                cell.Raise(b => b.OnMouseMove(args));
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            SetHover(Position.Empty);
        }

        private void SetHover(Position p)
        {
            CellVirtual old = CellAt(hoverPosition);
            Position oldPosition = hoverPosition;
            hoverPosition = p;
            if (old != null)
            {
                PositionEventArgs args = new PositionEventArgs(oldPosition, old);
                old.Raise(b => b.OnMouseLeave(args));
            }
            CellVirtual cell = CellAt(p);
            if (cell != null)
            {
                PositionEventArgs args = new PositionEventArgs(p, cell);
                cell.Raise(b => b.OnMouseEnter(args));
            }
            if (gridToolTipActive)
            {
                if (toolTip == null) toolTip = new ToolTip();
                ICell real = cell as ICell;
                toolTip.SetToolTip(this, real == null ? null : real.ToolTipText);
            }
        }

        #endregion

        #region context menu

        /// <summary>Shows the right-click menu: the grid's own menu filled per ContextMenuStyle, or a menu the caller put in ContextMenu.</summary>
        private void ShowContextMenu(Position p, Point location)
        {
            ContextMenu menu = ContextMenu;
            if (menu == null) return;
            if (ReferenceEquals(menu, ownContextMenu))
            {
                MenuCollection items = new MenuCollection();
                if ((ContextMenuStyle & ContextMenuStyle.CellContextMenu) != 0 && selection.ContextMenuItems != null)
                {
                    foreach (MenuItem item in selection.ContextMenuItems) items.Add(item);
                }
                bool resize = false;
                if ((ContextMenuStyle & ContextMenuStyle.ColumnResizeWithoutDouble) != 0)
                {
                    if (items.Count > 0 && !resize) items.Add(separatorItem);
                    resize = true;
                    items.Add(autoSizeColumnsItem);
                }
                if ((ContextMenuStyle & ContextMenuStyle.RowResize) != 0)
                {
                    if (items.Count > 0 && !resize) items.Add(separatorItem);
                    items.Add(autoSizeRowsItem);
                }
                CellVirtual cell = CellAt(p);
                if (cell != null)
                {
                    PositionContextMenuEventArgs args = new PositionContextMenuEventArgs(p, cell, items);
                    cell.Raise(b => b.OnContextMenuPopUp(args));
                }
                menu.MenuItems.Clear();
                foreach (MenuItem item in items)
                {
                    if (item.Parent != null) item.Parent.MenuItems.Remove(item);
                    menu.MenuItems.Add(item);
                }
            }
            if (menu.MenuItems.Count > 0)
                menu.Show(this, location);
        }

        protected override void WndProc(ref Message m)
        {
            // the menu is shown by OnMouseUp, after the grid filled it
            if (m.Msg == WM_CONTEXTMENU) return;
            base.WndProc(ref m);
        }

        #endregion

        #region keys

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    return (SpecialKeys & GridSpecialKeys.Arrows) != 0;
                case Keys.Tab:
                    return (SpecialKeys & GridSpecialKeys.Tab) != 0 && (keyData & Keys.Control) == 0;
                case Keys.PageUp:
                case Keys.PageDown:
                    return (SpecialKeys & GridSpecialKeys.PageDownUp) != 0;
                case Keys.Enter:
                    return (SpecialKeys & GridSpecialKeys.Enter) != 0;
                case Keys.Escape:
                    return (SpecialKeys & GridSpecialKeys.Escape) != 0;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled) return;
            Position p = focusPosition;
            CellVirtual cell = CellAt(p);
            if (cell != null)
            {
                PositionKeyEventArgs args = new PositionKeyEventArgs(p, cell, e);
                cell.Raise(b => b.OnKeyDown(args));
                if (e.Handled) return;
            }
            bool arrows = (SpecialKeys & GridSpecialKeys.Arrows) != 0;
            int page = Math.Max(1, ClientSize.Height / DefaultRowHeight);
            switch (e.KeyCode)
            {
                case Keys.Up: if (arrows) MoveFocus(-1, 0); break;
                case Keys.Down: if (arrows) MoveFocus(1, 0); break;
                case Keys.Left: if (arrows) MoveFocus(0, -1); break;
                case Keys.Right:
                    if (arrows) MoveFocus(0, focusPosition.IsEmpty ? 0 : ColumnSpanOf(GetCell(p.Row, p.Column)));
                    break;
                case Keys.Tab:
                    if ((SpecialKeys & GridSpecialKeys.Tab) != 0) MoveFocus(0, e.Shift ? -1 : 1);
                    break;
                case Keys.PageDown: if ((SpecialKeys & GridSpecialKeys.PageDownUp) != 0) MoveFocus(page, 0); break;
                case Keys.PageUp: if ((SpecialKeys & GridSpecialKeys.PageDownUp) != 0) MoveFocus(-page, 0); break;
                case Keys.F2:
                    if (cell != null && (cell.EditableMode & EditableMode.F2Key) != 0) StartEditCell(cell, p, null, false);
                    break;
                case Keys.Enter:
                    if (cell != null && (SpecialKeys & GridSpecialKeys.Enter) != 0 && cell.EditableMode != EditableMode.None)
                        StartEditCell(cell, p, null, false);
                    break;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            CellVirtual cell = CellAt(focusPosition);
            if (cell != null)
            {
                PositionKeyEventArgs args = new PositionKeyEventArgs(focusPosition, cell, e);
                cell.Raise(b => b.OnKeyUp(args));
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            Position p = focusPosition;
            CellVirtual cell = CellAt(p);
            if (cell == null) return;
            PositionKeyPressEventArgs args = new PositionKeyPressEventArgs(p, cell, e);
            cell.Raise(b => b.OnKeyPress(args));
            if (e.Handled || char.IsControl(e.KeyChar)) return;
            if (cell is Cells.Real.CheckBox && e.KeyChar == ' ')
            {
                cell.OnClick(new PositionEventArgs(p, cell));
                e.Handled = true;
            }
            else if ((cell.EditableMode & EditableMode.AnyKey) != 0 && StartEditCell(cell, p, e.KeyChar.ToString(), true))
                e.Handled = true;
        }

        #endregion

        #region editing

        /// <summary>Opens the cell's editor (a text box or combo box over the cell).</summary>
        internal bool StartEditCell(CellVirtual cell, Position p, object startValue, bool caretAtEnd)
        {
            if (cell == null || cell.DataModel == null || !cell.EnableEdit) return false;
            if (p.Row < 0 || p.Row >= rows.Count || p.Column < 0 || p.Column >= columns.Count) return false;
            if (activeEditor != null)
            {
                if (ReferenceEquals(editCell, cell) && editPosition.Equals(p)) return true;
                EndEdit(false);
            }

            PositionCancelEventArgs starting = new PositionCancelEventArgs(p, cell);
            cell.Raise(b => b.OnEditStarting(starting));
            if (starting.Cancel) return false;

            string text = startValue as string ?? cell.DataModel.ValueToString(startValue ?? cell.GetValue(p));
            ShowCell(p);
            Rectangle bounds = CellBounds(p);

            EditorComboBox comboModel = cell.DataModel as EditorComboBox;
            Control editor;
            if (comboModel != null)
            {
                comboEditor.Items.Clear();
                int selected = -1;
                foreach (object item in comboModel.StandardValues)
                {
                    string s = comboModel.ValueToString(item);
                    if (s == text && selected < 0) selected = comboEditor.Items.Count;
                    comboEditor.Items.Add(s);
                }
                comboEditor.DropDownStyle = comboModel.StandardValuesExclusive ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
                comboEditor.SelectedIndex = selected;
                if (selected < 0 && !comboModel.StandardValuesExclusive) comboEditor.Text = text;
                editor = comboEditor;
            }
            else
            {
                textEditor.Text = text;
                if (caretAtEnd)
                    textEditor.Select(text.Length, 0);
                else
                    textEditor.SelectAll();
                editor = textEditor;
            }

            editCell = cell;
            editPosition = p;
            activeEditor = editor;
            editor.Font = Font;
            editor.Bounds = bounds;
            editor.Visible = true;
            editor.BringToFront();
            editor.Focus();
            return true;
        }

        /// <summary>Closes the editor: stores the typed value (unless cancelled or not valid) and calls the behaviours' OnEditEnded.</summary>
        internal void EndEdit(bool cancel)
        {
            if (activeEditor == null || endingEdit) return;
            endingEdit = true;
            CellVirtual cell = editCell;
            Position p = editPosition;
            Control editor = activeEditor;
            string text = editor.Text;
            object chosen = null;
            EditorComboBox comboModel = cell.DataModel as EditorComboBox;
            if (editor == comboEditor && comboModel != null && comboEditor.SelectedIndex >= 0
                && comboEditor.SelectedIndex < comboModel.StandardValues.Length)
                chosen = comboModel.StandardValues[comboEditor.SelectedIndex];
            bool hadFocus = editor.ContainsFocus;
            activeEditor = null;
            editCell = null;
            editPosition = Position.Empty;
            try
            {
                editor.Visible = false;
                if (hadFocus && CanFocus) Focus();
            }
            finally
            {
                endingEdit = false;
            }

            bool cancelled = cancel;
            object value = null;
            if (!cancel)
            {
                try
                {
                    value = chosen ?? cell.DataModel.StringToValue(text);
                }
                catch (Exception)
                {
                    cancelled = true;
                }
            }
            if (!cancelled)
                cell.SetValue(p, value);
            PositionCancelEventArgs ended = new PositionCancelEventArgs(p, cell);
            ended.Cancel = cancelled;
            cell.Raise(b => b.OnEditEnded(ended));
            Invalidate();
        }

        private void CancelEditSilently()
        {
            if (activeEditor == null) return;
            Control editor = activeEditor;
            activeEditor = null;
            editCell = null;
            editPosition = Position.Empty;
            endingEdit = true;
            try
            {
                editor.Visible = false;
            }
            finally
            {
                endingEdit = false;
            }
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                EndEdit(false);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                EndEdit(true);
            }
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            EndEdit(false);
            base.OnScroll(se);
        }

        /// <summary>Text box that keeps Enter and Escape for itself (not the form's accept/cancel buttons).</summary>
        private class EditorTextBox_ : TextBox
        {
            public EditorTextBox_()
            {
                BorderStyle = BorderStyle.FixedSingle;
            }

            protected override bool IsInputKey(Keys keyData)
            {
                Keys k = keyData & Keys.KeyCode;
                return k == Keys.Enter || k == Keys.Escape || base.IsInputKey(keyData);
            }
        }

        private class EditorComboBox_ : System.Windows.Forms.ComboBox
        {
            protected override bool IsInputKey(Keys keyData)
            {
                Keys k = keyData & Keys.KeyCode;
                return k == Keys.Enter || k == Keys.Escape || base.IsInputKey(keyData);
            }
        }

        #endregion
    }
}
