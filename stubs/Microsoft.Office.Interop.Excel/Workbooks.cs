// Stand-in for Microsoft.Office.Interop.Excel.Workbooks and Workbook: an NPOI workbook (HSSF .xls, XSSF .xlsx/.xlsm) in memory.
using System;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbooks
    {
        private readonly Application application;

        internal Workbooks(Application application) { this.application = application; }

        /// <summary>Reads the file (format found from its content); only Filename is used. The file is not kept open.</summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            IWorkbook book;
            using (var stream = File.OpenRead(Filename)) book = WorkbookFactory.Create(stream);
            return application.ActiveWorkbook = new Workbook(application, book);
        }
    }

    public class Workbook
    {
        private readonly Application application;
        private readonly IWorkbook book;

        internal Workbook(Application application, IWorkbook book)
        {
            this.application = application;
            this.book = book;
            Worksheets = new Sheets(book);
        }

        public Sheets Worksheets { get; }

        /// <summary>Writes the workbook to Filename; only the Open XML formats are written, from a workbook read from .xlsx/.xlsm.</summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            if (FileFormat is XlFileFormat && !(book is XSSFWorkbook))
                throw new NotSupportedException("The Excel stand-in saves an .xls workbook only as .xls.");
            // Excel calculates before saving: formulas get their results (those NPOI cannot compute are left
            // to the reading program, which is told to recalculate on opening).
            IFormulaEvaluator evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
            for (int i = 0; i < book.NumberOfSheets; i++)
            {
                ISheet sheet = book.GetSheetAt(i);
                sheet.ForceFormulaRecalculation = true;
                foreach (IRow row in sheet)
                    foreach (ICell cell in row)
                        if (cell.CellType == CellType.Formula)
                            try { evaluator.EvaluateFormulaCell(cell); } catch (Exception) { }
            }
            using (var stream = new FileStream((string)Filename, FileMode.Create, FileAccess.Write)) book.Write(stream);
        }

        /// <summary>Closes without saving (the only use: SaveChanges false).</summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (application.ActiveWorkbook == this) application.ActiveWorkbook = null;
        }
    }
}
