// Stand-in for SourceGrid2: the grid that keeps a cell object at each position.
using SourceGrid2.Cells;

namespace SourceGrid2
{
    public class Grid : GridVirtual
    {
        public Grid()
        {
        }

        /// <summary>The cell at a position (null: none). Throws IndexOutOfRangeException outside the grid when set.</summary>
        public ICell this[int row, int column]
        {
            get { return GetCell(row, column) as ICell; }
            set { PutCell(row, column, value); }
        }

        /// <summary>Scrolls so that <paramref name="cell"/> is visible.</summary>
        public void ShowCell(ICell cell)
        {
            if (cell == null || cell.Row < 0 || cell.Column < 0) return;
            ShowCell(new Position(cell.Row, cell.Column));
        }
    }
}
