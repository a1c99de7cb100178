// Stand-in for GemBox.Spreadsheet.ExcelFile (3.x LoadXls/SaveXls API): an NPOI workbook, HSSF for .xls, XSSF for .xlsx/.xlsm.
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace GemBox.Spreadsheet
{
    public enum XlsxOptions { PreserveMakeCopy = 2 }

    public sealed class ExcelFile
    {
        internal IWorkbook Book = new HSSFWorkbook();

        public ExcelFile() { Worksheets = new ExcelWorksheetCollection(this); }

        public ExcelWorksheetCollection Worksheets { get; }

        public void LoadXls(string fileName)
        {
            using (var stream = File.OpenRead(fileName)) LoadXls(stream);
        }

        public void LoadXls(Stream stream) { Book = new HSSFWorkbook(stream); }

        // The whole package is kept by NPOI (macros and parts it does not read included), so every option preserves.
        public void LoadXlsx(string fileName, XlsxOptions options)
        {
            using (var stream = File.OpenRead(fileName)) Book = new XSSFWorkbook(stream);
        }

        public void SaveXls(string fileName) { Save(fileName, Book is HSSFWorkbook ? Book : CopyTo(new HSSFWorkbook())); }

        public void SaveXlsx(string fileName)
        {
            bool macros = fileName.EndsWith(".xlsm", System.StringComparison.OrdinalIgnoreCase);
            Save(fileName, Book is XSSFWorkbook ? Book : CopyTo(new XSSFWorkbook(macros ? XSSFWorkbookType.XLSM : XSSFWorkbookType.XLSX)));
        }

        private static void Save(string fileName, IWorkbook book)
        {
            for (int i = 0; i < book.NumberOfSheets; i++)
                book.GetSheetAt(i).ForceFormulaRecalculation = true; // cached results of formulas over written cells are stale
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write)) book.Write(stream);
        }

        // Saving in the other format: sheets, values, formulas, number formats and column widths are carried over.
        private IWorkbook CopyTo(IWorkbook target)
        {
            var formats = target.CreateDataFormat();
            var styles = new System.Collections.Generic.Dictionary<string, ICellStyle>();
            for (int s = 0; s < Book.NumberOfSheets; s++)
            {
                ISheet from = Book.GetSheetAt(s), to = target.CreateSheet(from.SheetName);
                for (int r = from.FirstRowNum; r <= from.LastRowNum; r++)
                {
                    IRow row = from.GetRow(r);
                    if (row == null) continue;
                    IRow newRow = to.CreateRow(r);
                    foreach (ICell cell in row)
                    {
                        ICell c = newRow.CreateCell(cell.ColumnIndex);
                        switch (cell.CellType)
                        {
                            case CellType.Numeric: c.SetCellValue(cell.NumericCellValue); break;
                            case CellType.String: c.SetCellValue(cell.StringCellValue); break;
                            case CellType.Boolean: c.SetCellValue(cell.BooleanCellValue); break;
                            case CellType.Formula: c.SetCellFormula(cell.CellFormula); break;
                            case CellType.Error: c.SetCellErrorValue(cell.ErrorCellValue); break;
                        }
                        string format = cell.CellStyle.GetDataFormatString();
                        if (!string.IsNullOrEmpty(format) && format != "General")
                        {
                            if (!styles.TryGetValue(format, out ICellStyle style))
                            {
                                styles[format] = style = target.CreateCellStyle();
                                style.DataFormat = formats.GetFormat(format);
                            }
                            c.CellStyle = style;
                        }
                    }
                }
                for (int col = 0; col < 256; col++)
                    if (from.GetColumnWidth(col) != from.DefaultColumnWidth * 256) to.SetColumnWidth(col, from.GetColumnWidth(col));
            }
            if (target.NumberOfSheets > 0) target.SetActiveSheet(Book.ActiveSheetIndex);
            return target;
        }
    }
}
