// Stand-in for SourceGrid2: the selected cells of a grid and the menu items offered for them.
using System.Collections.Generic;

namespace SourceGrid2
{
    public class Selection
    {
        private readonly GridVirtual grid;
        private readonly HashSet<Position> cells = new HashSet<Position>();
        private MenuCollection contextMenuItems = new MenuCollection();

        internal Selection(GridVirtual grid)
        {
            this.grid = grid;
        }

        /// <summary>Number of selected cells.</summary>
        public int Count { get { return cells.Count; } }

        /// <summary>Rows with at least one selected cell, top to bottom.</summary>
        public RowInfo[] SelectedRows
        {
            get
            {
                SortedSet<int> rows = new SortedSet<int>();
                foreach (Position p in cells)
                    rows.Add(p.Row);
                List<RowInfo> result = new List<RowInfo>();
                foreach (int r in rows)
                    result.Add(grid.Rows[r]);
                return result.ToArray();
            }
        }

        /// <summary>Items shown in the grid's right-click menu when its ContextMenuStyle has CellContextMenu.</summary>
        public MenuCollection ContextMenuItems
        {
            get { return contextMenuItems; }
            set { contextMenuItems = value; }
        }

        /// <summary>The selected positions, row by row.</summary>
        public Position[] GetCellsPositions()
        {
            List<Position> list = new List<Position>(cells);
            list.Sort((a, b) => a.Row != b.Row ? a.Row.CompareTo(b.Row) : a.Column.CompareTo(b.Column));
            return list.ToArray();
        }

        internal bool Contains(Position p)
        {
            return cells.Contains(p);
        }

        internal void Clear()
        {
            cells.Clear();
            grid.Invalidate();
        }

        internal void Add(Position p)
        {
            cells.Add(p);
            grid.Invalidate();
        }

        internal void Toggle(Position p)
        {
            if (!cells.Remove(p))
                cells.Add(p);
            grid.Invalidate();
        }

        /// <summary>Selects the rectangle between two corners (only this).</summary>
        internal void SelectRange(Position a, Position b)
        {
            cells.Clear();
            for (int r = System.Math.Min(a.Row, b.Row); r <= System.Math.Max(a.Row, b.Row); r++)
                for (int c = System.Math.Min(a.Column, b.Column); c <= System.Math.Max(a.Column, b.Column); c++)
                    cells.Add(new Position(r, c));
            grid.Invalidate();
        }

        internal bool IsRowSelected(int row)
        {
            foreach (Position p in cells)
            {
                if (p.Row == row) return true;
            }
            return false;
        }

        internal void SelectRow(int row, bool select)
        {
            for (int c = 0; c < grid.ColumnsCount; c++)
            {
                if (select)
                    cells.Add(new Position(row, c));
                else
                    cells.Remove(new Position(row, c));
            }
            grid.Invalidate();
        }

        /// <summary>Drops positions outside the grid.</summary>
        internal void Trim(int rows, int columns)
        {
            cells.RemoveWhere(p => p.Row >= rows || p.Column >= columns);
        }
    }
}
