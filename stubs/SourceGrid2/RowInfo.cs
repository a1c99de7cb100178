// Stand-in for SourceGrid2: the rows and columns of a grid and their collections.
using System;
using System.Collections;
using System.Collections.Generic;
using SourceGrid2.Cells;

namespace SourceGrid2
{
    public class RowInfo
    {
        private readonly GridVirtual grid;
        private int height;
        /// <summary>The cells a Grid keeps in this row, one slot per column.</summary>
        internal ICellVirtual[] Cells = new ICellVirtual[0];

        internal RowInfo(GridVirtual grid)
        {
            this.grid = grid;
            height = GridVirtual.DefaultRowHeight;
        }

        public int Index { get; internal set; }

        public int Height
        {
            get { return height; }
            set
            {
                height = Math.Max(0, value);
                grid.LayoutChanged();
            }
        }

        internal void SetHeightSilently(int value)
        {
            height = Math.Max(0, value);
        }

        /// <summary>Whether a cell of the row is selected; setting selects or unselects every cell of the row.</summary>
        public bool Select
        {
            get { return grid.Selection.IsRowSelected(Index); }
            set { grid.Selection.SelectRow(Index, value); }
        }

        /// <summary>Moves the focus to the first cell of the row.</summary>
        public void Focus()
        {
            grid.SetFocusCell(new Position(Index, 0));
        }

        /// <summary>The row's cells, one per column (null where there is none).</summary>
        public ICellVirtual[] GetCells()
        {
            ICellVirtual[] cells = new ICellVirtual[grid.ColumnsCount];
            for (int c = 0; c < cells.Length; c++)
                cells[c] = grid.GetCell(Index, c);
            return cells;
        }

        public class RowInfoCollection : IEnumerable
        {
            private readonly GridVirtual grid;
            internal readonly List<RowInfo> List = new List<RowInfo>();

            internal RowInfoCollection(GridVirtual grid)
            {
                this.grid = grid;
            }

            public GridVirtual Grid { get { return grid; } }

            public int Count { get { return List.Count; } }

            public RowInfo this[int index] { get { return List[index]; } }

            /// <summary>Inserts a row at <paramref name="index"/> holding <paramref name="cells"/> (one per column, may be shorter).</summary>
            public void Insert(int index, ICellVirtual[] cells)
            {
                grid.InsertRow(index, cells);
            }

            public void Remove(int index)
            {
                grid.RemoveRow(index);
            }

            public IEnumerator GetEnumerator()
            {
                return List.GetEnumerator();
            }
        }
    }

    public class ColumnInfo
    {
        private readonly GridVirtual grid;
        private int width;

        internal ColumnInfo(GridVirtual grid)
        {
            this.grid = grid;
            width = GridVirtual.DefaultColumnWidth;
            BaseWidth = width;
            AutoSizeMode = AutoSizeMode.Default;
        }

        public int Index { get; internal set; }

        /// <summary>Whether AutoSizeAll sizes the column and StretchColumnsToFitWidth widens it.</summary>
        public AutoSizeMode AutoSizeMode { get; set; }

        public int Width
        {
            get { return width; }
            set
            {
                width = Math.Max(0, value);
                BaseWidth = width;
                grid.LayoutChanged();
            }
        }

        /// <summary>The width before stretching.</summary>
        internal int BaseWidth;

        internal void SetWidthSilently(int value)
        {
            width = Math.Max(0, value);
        }

        public class ColumnInfoCollection : IEnumerable
        {
            internal readonly List<ColumnInfo> List = new List<ColumnInfo>();

            internal ColumnInfoCollection()
            {
            }

            public int Count { get { return List.Count; } }

            public ColumnInfo this[int index] { get { return List[index]; } }

            public IEnumerator GetEnumerator()
            {
                return List.GetEnumerator();
            }
        }
    }
}
