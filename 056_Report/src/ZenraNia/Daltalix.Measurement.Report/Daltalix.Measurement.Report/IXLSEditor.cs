/*
 * Lets report code edit a workbook without depending on one spreadsheet library. Sheets are passed
 * around as plain object handles obtained from GetSheet, GetSheets or AddSheet.
 */
using System.Collections.Generic;

namespace Daltalix.Measurement.Report
{
    public interface IXLSEditor
    {
        void OpenFile(string filePath);
        object GetSheet(string name);
        void SetCellValue(object sheet, int row, int col, string value);
        void SetCellValue(object sheet, int row, int col, double value);
        void SetCellValue(object sheet, object row, object col, object value);

        string SetSheetName(object sheet, string name);
        void SaveAndQuit(string fileName);
        void Quit();
        object AddSheet(string name);
        /// <summary>
        /// A null sheetAfter lets the implementation choose where the new sheet goes.
        /// </summary>
        object AddSheet(string name, object sheetAfter);
        void CopySheet(object workSheet, object before, object after);
        void ActivateSheet(object sheet);
        void DeleteSheet(object sheet);
        List<object> GetSheets();
    }
}
