/*
 * Wraps one in-memory GemBox workbook behind IXLSEditor, so callers load a file or stream, fetch
 * worksheets as plain objects, read and write cells by one-based coordinates, and save in a format
 * chosen by file extension. GetSheet, AddSheet and GetSheets hand out ExcelWorksheet instances
 * that the other methods cast back, so callers must pass those objects. Every load, edit and save
 * acts on the same workbook created in the constructor. Sheet names go through CheckName before
 * being applied.
 */
using System;
using System.Collections.Generic;

namespace Daltalix.Measurement.Report
{
    using System.IO;
    using GemBox.Spreadsheet;

    public class XLSEditorGemBox : IXLSEditor
    {
        /// <summary>
        /// Held for the instance's lifetime; Document exposes this same object.
        /// </summary>
        private readonly ExcelFile workBook;

        /// <summary>
        /// Runs once, before the first instance exists, so the license is set before the
        /// constructor creates any ExcelFile.
        /// </summary>
        static XLSEditorGemBox()
        {
            SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");
        }

        public XLSEditorGemBox()
        {
            this.workBook = new ExcelFile();
        }

        public ExcelFile Document
        {
            get { return this.workBook; }
        }

        public String[] GetWorksheetNames()
        {
            // Sized from Count, then filled in enumeration order, so the names follow the
            // workbook's sheet order.
            String[] arrSheetNames = new string[this.Document.Worksheets.Count];
            int intCounter = 0;

            foreach (ExcelWorksheet wsh in this.Document.Worksheets)
            {
                arrSheetNames[intCounter++] = wsh.Name;
            }
            return arrSheetNames;
        }

        public List<string> GetColumnRows(int columnIndex, string sheetName)
        {
            List<string> rows = new List<string>();
            // A negative column or a null sheet name returns an empty list.
            if (columnIndex >= 0 && sheetName != null)
            {
                ExcelWorksheet ws = this.workBook.Worksheets[sheetName];
                if (ws != null)
                {
                    int i = 0;
                    // Reads down the column from row 0 and stops after three consecutive empty
                    // cells. j counts the current run of empties and resets on any value. Empty
                    // cells are added as null, so gaps inside the data keep their positions. For
                    // A, empty, B, then three empties, the list is A, null, B, null, null, null,
                    // and the RemoveRange below leaves A, null, B.
                    for (int j = 0; j < 3; )
                    {
                        object val = ws.Cells[i++, columnIndex].Value;
                        if (val != null)
                        {
                            rows.Add(val.ToString());
                            j = 0;
                        }
                        else
                        {
                            rows.Add((String)val);
                            j++;
                        }
                    }
                    // need to remove last 3 rows, as they are not required
                    rows.RemoveRange(rows.Count - 3, 3);
                }
            }
            return rows;
        }


        /// <summary>
        /// May raise exceptions
        /// </summary>
        public void OpenFile(string filePath)
        {
            // The extension test is case-sensitive. A null path, or a path with any other ending,
            // loads nothing and raises no error.
            if (filePath != null)
            {
                if (filePath.EndsWith(".xls"))
                {
                    this.Document.LoadXls(filePath);
                }
                else if (filePath.EndsWith(".xlsx") || filePath.EndsWith(".xlsm"))
                {
                    this.Document.LoadXlsx(filePath, XlsxOptions.PreserveMakeCopy);
                }
            }
        }

        public void OpenStream(Stream stream)
        {
            if (stream != null)
                this.Document.LoadXls(stream);
        }

        public Object GetSheet(string name)
        {
            return this.Document.Worksheets[name];
        }


        public void SetCellValue(Object sheet, Object row, Object col, Object value)
        {
            throw new Exception("Method not supported");
        }

        public void SetCellValue(Object sheet, int row, int col, string value)
        {
            // Row and col are one-based, so row 1, col 1 writes Cells[0, 0]. A null sheet is
            // ignored.
            if (sheet != null)
                ((ExcelWorksheet)sheet).Cells[row - 1, col - 1].Value = value;
        }

        public void SetCellValue(Object sheet, int row, int col, double value)
        {
            if (sheet != null)
                ((ExcelWorksheet)sheet).Cells[row - 1, col - 1].Value = value;
        }

        public Object GetCellValue(Object sheet, int row, int col)
        {
            // Uses the same one-based mapping as SetCellValue. A null sheet yields null.
            return sheet != null ? ((ExcelWorksheet)sheet).Cells[row - 1, col - 1].Value : null;
        }

        public string SetSheetName(Object sheet, string name)
        {
            if (sheet != null)
            {
                // The name is truncated first, and the truncated name is what the method returns,
                // so callers learn the name actually applied. With a null sheet the name comes
                // back unchanged.
                name = CheckName(name);
                if (((ExcelWorksheet)sheet).Name != name)
                {
                    ((ExcelWorksheet)sheet).Name = name;
                }
            }
            return name;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileName">save the file as the specified name</param>
        public void SaveAndQuit(string fileName)
        {
            // Trimmed before the extension test. .xlsm is written with SaveXlsx like .xlsx. Any
            // other extension saves nothing, but Quit is still called.
            fileName = fileName.Trim();
            if (fileName.EndsWith(".xlsx"))
            {
                workBook.SaveXlsx(fileName);
            }
            else if (fileName.EndsWith(".xlsm"))
            {
                workBook.SaveXlsx(fileName);
            }
            else if (fileName.EndsWith(".xls"))
            {
                workBook.SaveXls(fileName);
            }

            this.Quit();
        }

        /// <summary>
        /// Activate/make visible the given worksheet
        /// </summary>
        /// <param name="sheet"></param>
        public void ActivateSheet(object sheet)
        {
            // Null, or anything that is not an ExcelWorksheet, is ignored.
            if (sheet != null && (sheet is ExcelWorksheet))
                this.Document.Worksheets.ActiveWorksheet = (ExcelWorksheet)sheet;
        }

        public void Quit()
        {
        }


        public Object AddSheet(string name)
        {
            name = CheckName(name);
            // A 40-character name becomes its first 31 characters. The new worksheet is returned
            // as object for later calls.
            return this.Document.Worksheets.Add(name);
        }

        public Object AddSheet(string name, Object sheetAfter)
        {
            throw new NotImplementedException("Class doesn't supports this functionality");
        }

        public void CopySheet(object workSheet, object before, object after)
        {
            throw new NotImplementedException("Class doesn't supports this functionality");
        }

        /// <summary>
        /// Delete a worksheet
        /// Exceptions are not thrown instead errors generated in this method are ignored
        /// </summary>
        /// <param name="sheet"></param>
        public void DeleteSheet(Object sheet)
        {
            if (sheet != null)
            {
                // The cast sits inside the try, so an object that is not a worksheet is also
                // swallowed silently.
                try
                {
                    ((ExcelWorksheet)sheet).Delete();
                }
                catch
                {
                    //could throw an exception if the sheet can't be deleted
                }
            }
        }


        public List<Object> GetSheets()
        {
            // Builds a fresh list on each call, in enumeration order. Changing the list does not
            // add or remove sheets.
            List<object> workSheets = new List<object>();
            foreach (ExcelWorksheet workSheet in this.Document.Worksheets)
            {
                workSheets.Add(workSheet);
            }

            return workSheets;
        }

        private string CheckName(string name)
        {
            // 31 is Excel's maximum worksheet name length. Longer names keep only their first 31
            // characters.
            if (name.Length > 31)
            {
                name = name.Substring(0, 31);
            }

            return name;
        }
    }
}
