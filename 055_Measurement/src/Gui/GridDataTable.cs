using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Virtual;
using Daltalix.Common;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// A grid bound to a DataTable (after the SourceGrid2 sample of that name): one header row with the column
    /// captions, then one row per table row; each column shows and edits its table column through a column template.
    /// </summary>
    public class GridDataTable : GridVirtual
    {
        public enum GridDataTableStyle
        {
            None,
            ColumnHeader
        }

        private DataTable dataTable;
        private CellColumnTemplate[] columns = new CellColumnTemplate[0];
        private ICellVirtual[] headers = new ICellVirtual[0];
        private int headerRows;

        public GridDataTable()
        {
            EnableEdit = true;
        }

        /// <summary>
        /// Editing is allowed in the columns whose template has an editor.
        /// </summary>
        public bool EnableEdit { get; set; }

        /// <summary>
        /// The Delete key removes the selected rows from the table.
        /// </summary>
        public bool EnableDelete { get; set; }

        /// <summary>
        /// Shows <paramref name="table"/>: a header row (ColumnHeader style) and the table's rows, each column through its template.
        /// </summary>
        public void LoadDataSource(DataTable table, GridDataTableStyle style, CellColumnTemplate[] templates)
        {
            dataTable = table;
            columns = templates ?? GetColumnsFromDataTable(table, false);
            headerRows = style == GridDataTableStyle.ColumnHeader ? 1 : 0;

            SourceGrid2.VisualModels.Common headerVisual = new SourceGrid2.VisualModels.Common(false);
            headerVisual.BackColor = GUIColors.TableTitleCellColor;
            headerVisual.ForeColor = GUIColors.TableTitleCellFontColor;
            headerVisual.TextAlignment = ContentAlignment.MiddleCenter;
            headers = new ICellVirtual[columns.Length];
            for (int c = 0; c < columns.Length; c++)
            {
                columns[c].Table = table;
                columns[c].ColumnIndex = c;
                if (!EnableEdit)
                    columns[c].DataModel = null;
                headers[c] = new SourceGrid2.Cells.Real.Cell(columns[c].ColumnCaption, null, headerVisual);
            }

            FixedRows = headerRows;
            Redim(0, 0);
            Redim(table == null ? headerRows : table.Rows.Count + headerRows, columns.Length);
        }

        public override ICellVirtual GetCell(int row, int column)
        {
            if (row < 0 || row >= RowsCount || column < 0 || column >= columns.Length)
                return null;
            if (row < headerRows)
                return headers[column];
            return columns[column];
        }

        /// <summary>
        /// The names of the shown table columns, left to right.
        /// </summary>
        public List<string> GetColumnsNames()
        {
            List<string> names = new List<string>();
            foreach (CellColumnTemplate column in columns)
                names.Add(dataTable.Columns[column.ColumnIndex].ColumnName);
            return names;
        }

        /// <summary>
        /// One template per table column, captioned with the column's caption; with an editor for the column's type when <paramref name="editable"/>.
        /// </summary>
        public static CellColumnTemplate[] GetColumnsFromDataTable(DataTable table, bool editable)
        {
            if (table == null)
                return null;
            CellColumnTemplate[] templates = new CellColumnTemplate[table.Columns.Count];
            for (int c = 0; c < templates.Length; c++)
            {
                DataColumn column = table.Columns[c];
                templates[c] = new CellColumnTemplate();
                templates[c].ColumnCaption = column.Caption;
                templates[c].DataModel = editable ? SourceGrid2.Utility.CreateDataModel(column.DataType) : null;
            }
            return templates;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (EnableDelete && e.KeyCode == Keys.Delete && dataTable != null)
            {
                RowInfo[] selected = Selection.SelectedRows;
                for (int i = selected.Length - 1; i >= 0; i--)
                {
                    int row = selected[i].Index - headerRows;
                    if (row >= 0 && row < dataTable.Rows.Count)
                        dataTable.Rows.RemoveAt(row);
                }
                LoadDataSource(dataTable, headerRows > 0 ? GridDataTableStyle.ColumnHeader : GridDataTableStyle.None, columns);
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// The cell of one table column: reads and writes the column's value in the row shown at a position.
        /// </summary>
        public class CellColumnTemplate : CellVirtual
        {
            internal DataTable Table;
            internal int ColumnIndex;

            public string ColumnCaption { get; set; }

            private DataRow RowAt(Position position)
            {
                int row = position.Row - (Grid is GridDataTable ? ((GridDataTable)Grid).headerRows : 1);
                if (Table == null || row < 0 || row >= Table.Rows.Count)
                    return null;
                return Table.Rows[row];
            }

            public override object GetValue(Position position)
            {
                DataRow row = RowAt(position);
                if (row == null || row.IsNull(ColumnIndex))
                    return null;
                return row[ColumnIndex];
            }

            protected override void StoreValue(Position position, object value)
            {
                DataRow row = RowAt(position);
                if (row != null)
                    row[ColumnIndex] = value ?? DBNull.Value;
            }
        }
    }
}
