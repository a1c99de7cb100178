// Stand-in for GemBox.Spreadsheet.ExcelWorksheetCollection: the sheets of the NPOI workbook behind an ExcelFile.
using System.Collections;
using System.Collections.Generic;

namespace GemBox.Spreadsheet
{
    public sealed class ExcelWorksheetCollection : IEnumerable<ExcelWorksheet>
    {
        private readonly ExcelFile file;

        internal ExcelWorksheetCollection(ExcelFile file) { this.file = file; }

        public int Count => file.Book.NumberOfSheets;

        /// <summary>The sheet of that name, or null.</summary>
        public ExcelWorksheet this[string name]
        {
            get { var sheet = file.Book.GetSheet(name); return sheet == null ? null : ExcelWorksheet.Of(sheet); }
        }

        public ExcelWorksheet Add(string name) => ExcelWorksheet.Of(file.Book.CreateSheet(name));

        public ExcelWorksheet ActiveWorksheet
        {
            set { file.Book.SetActiveSheet(file.Book.GetSheetIndex(value.Sheet)); }
        }

        public IEnumerator<ExcelWorksheet> GetEnumerator()
        {
            for (int i = 0; i < file.Book.NumberOfSheets; i++)
                yield return ExcelWorksheet.Of(file.Book.GetSheetAt(i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
