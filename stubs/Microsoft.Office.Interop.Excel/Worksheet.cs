// Stand-in for Microsoft.Office.Interop.Excel.Worksheet/_Worksheet and Range: one NPOI sheet, cells addressed 1-based.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Worksheet
    {
        void Activate();
    }

    public class Worksheet : _Worksheet
    {
        private static readonly ConditionalWeakTable<ISheet, Worksheet> wrappers = new ConditionalWeakTable<ISheet, Worksheet>();
        internal readonly ISheet Sheet;

        private Worksheet(ISheet sheet) { Sheet = sheet; Cells = Columns = new Range(sheet); }

        // One object per sheet, as COM hands out: the same sheet compares equal however it was reached.
        internal static Worksheet Of(ISheet sheet) => wrappers.GetValue(sheet, s => new Worksheet(s));

        private IWorkbook Book => Sheet.Workbook;

        public string Name
        {
            set { Book.SetSheetName(Book.GetSheetIndex(Sheet), value); }
        }

        public Range Cells { get; }

        public Range Columns { get; }

        /// <summary>Copies the sheet, named as Excel does ("Name (2)"), after After or before Before.</summary>
        public void Copy(object Before, object After)
        {
            ISheet copy = Book.CloneSheet(Book.GetSheetIndex(Sheet));
            int position = After is Worksheet after ? Book.GetSheetIndex(after.Sheet) + 1
                : Before is Worksheet before ? Book.GetSheetIndex(before.Sheet) : Book.NumberOfSheets - 1;
            Book.SetSheetOrder(copy.SheetName, position);
        }

        public void Delete()
        {
            if (Book.NumberOfSheets == 1) throw new COMException("A workbook must contain at least one visible worksheet.");
            Book.RemoveSheetAt(Book.GetSheetIndex(Sheet));
        }

        // Reached as ((_Worksheet)sheet).Activate(), as with the real interop where Activate is also an event name.
        void _Worksheet.Activate() { Book.SetActiveSheet(Book.GetSheetIndex(Sheet)); }
    }

    public class Range
    {
        private readonly ISheet sheet;

        internal Range(ISheet sheet) { this.sheet = sheet; }

        /// <summary>Sets the cell (1-based, the column also as letters "B") as typing would: text that reads as a number becomes a number, "=..." a formula, null clears.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            set
            {
                int r = Convert.ToInt32(RowIndex) - 1;
                int c = ColumnIndex is string letters ? CellReference.ConvertColStringToIndex(letters) : Convert.ToInt32(ColumnIndex) - 1;
                IRow row = sheet.GetRow(r);
                ICell cell = row?.GetCell(c);
                if (value == null) { if (cell != null) row.RemoveCell(cell); return; }
                if (cell == null) cell = (row ?? sheet.CreateRow(r)).CreateCell(c);
                else if (cell.CellType == CellType.Formula) cell.RemoveFormula();
                TypeCode code = Type.GetTypeCode(value.GetType());
                if (value is bool b) cell.SetCellValue(b);
                else if (code >= TypeCode.SByte && code <= TypeCode.Decimal) cell.SetCellValue(Convert.ToDouble(value));
                else if (value is string s && s.Length > 1 && s[0] == '=') cell.SetCellFormula(s.Substring(1));
                else if (value is string t && double.TryParse(t, NumberStyles.Float, CultureInfo.CurrentCulture, out double d)
                         && !double.IsNaN(d) && !double.IsInfinity(d)) cell.SetCellValue(d);
                else cell.SetCellValue(value.ToString());
            }
        }

        /// <summary>Width in characters of every column (used on Worksheet.Columns).</summary>
        public object ColumnWidth
        {
            set { sheet.DefaultColumnWidth = Convert.ToDouble(value); }
        }
    }
}
