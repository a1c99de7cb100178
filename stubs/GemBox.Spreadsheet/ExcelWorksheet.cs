// Stand-in for GemBox.Spreadsheet.ExcelWorksheet and CellRange: one NPOI sheet, cells addressed 0-based.
using System.Runtime.CompilerServices;
using NPOI.SS.UserModel;

namespace GemBox.Spreadsheet
{
    public sealed class ExcelWorksheet
    {
        private static readonly ConditionalWeakTable<ISheet, ExcelWorksheet> wrappers = new ConditionalWeakTable<ISheet, ExcelWorksheet>();
        internal readonly ISheet Sheet;

        private ExcelWorksheet(ISheet sheet) { Sheet = sheet; Cells = new CellRange(sheet); }

        // One wrapper per sheet, so that the same sheet compares equal however it was reached.
        internal static ExcelWorksheet Of(ISheet sheet) => wrappers.GetValue(sheet, s => new ExcelWorksheet(s));

        public string Name
        {
            get { return Sheet.SheetName; }
            set { Sheet.Workbook.SetSheetName(Sheet.Workbook.GetSheetIndex(Sheet), value); }
        }

        public CellRange Cells { get; }

        public void Delete() { Sheet.Workbook.RemoveSheetAt(Sheet.Workbook.GetSheetIndex(Sheet)); }
    }

    public sealed class CellRange
    {
        private readonly ISheet sheet;

        internal CellRange(ISheet sheet) { this.sheet = sheet; }

        public ExcelCell this[int row, int column] => new ExcelCell(sheet, row, column);
    }
}
