// Stand-in for GemBox.Spreadsheet.AbstractRange and ExcelCell: Value reads and writes one NPOI cell.
using System;
using NPOI.SS.UserModel;

namespace GemBox.Spreadsheet
{
    public abstract class AbstractRange
    {
        public abstract object Value { get; set; }
    }

    public sealed class ExcelCell : AbstractRange
    {
        private readonly ISheet sheet;
        private readonly int row, column;

        internal ExcelCell(ISheet sheet, int row, int column) { this.sheet = sheet; this.row = row; this.column = column; }

        /// <summary>double (DateTime if date-formatted), string, bool, or null for an empty cell; a formula gives its cached result.</summary>
        public override object Value
        {
            get
            {
                ICell cell = sheet.GetRow(row)?.GetCell(column);
                if (cell == null) return null;
                switch (cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType)
                {
                    case CellType.Numeric: return DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : cell.NumericCellValue;
                    case CellType.String: return cell.StringCellValue;
                    case CellType.Boolean: return cell.BooleanCellValue;
                    case CellType.Error: return FormulaError.ForInt(cell.ErrorCellValue).String;
                    default: return null;
                }
            }
            set
            {
                IRow r = sheet.GetRow(row);
                ICell cell = r?.GetCell(column);
                if (value == null || value is DBNull)
                {
                    if (cell != null) r.RemoveCell(cell);
                    return;
                }
                if (cell == null) cell = (r ?? sheet.CreateRow(row)).CreateCell(column);
                else if (cell.CellType == CellType.Formula) cell.RemoveFormula();
                TypeCode code = Type.GetTypeCode(value.GetType());
                if (value is bool b) cell.SetCellValue(b);
                else if (code >= TypeCode.SByte && code <= TypeCode.Decimal) cell.SetCellValue(Convert.ToDouble(value));
                else cell.SetCellValue(value.ToString());
            }
        }
    }
}
