/*
 * Drives a hidden Excel instance through COM interop to fill in a report workbook. OpenFile loads
 * a template, and every sheet and cell method then works on that workbook, so it must be called
 * first. Sheets go out as plain objects and come back cast to Worksheet. SaveAndQuit or Quit ends
 * the Excel process.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Daltalix.Common;
using Microsoft.Office.Interop.Excel;

namespace Daltalix.Measurement.Report
{
    public class XLSEditorMicrosoft : IXLSEditor
    {
        /// <summary>
        /// Set only by OpenFile; stays null until then, so sheet methods called earlier fail on it.
        /// </summary>
        protected Workbook openedWorkbook = null;
        protected Application ExcelApp;

        public XLSEditorMicrosoft()
        {
            // Each editor starts its own Excel process, kept hidden.
            ExcelApp = new Application();
            ExcelApp.Visible = false;
        }

        #region IXLSEditor Members

        public void OpenFile(string filePath)
        {
            // Opens the file read-only and without updating links. The changes are only written
            // out later through SaveAs under a new name.
            openedWorkbook = ExcelApp.Workbooks.Open(filePath, 0, true, 5, "", "",
                                                true, XlPlatform.xlWindows, "\t", true, false, 0,
                                                true, Type.Missing, Type.Missing);

        }

        public List<object> GetSheets()
        {
            List<object> vecRetValue = new List<object>();

            // Sheets keep the workbook's own tab order.
            foreach (object xlSheet in openedWorkbook.Worksheets)
            {
                vecRetValue.Add(xlSheet);
            }
            return vecRetValue;
        }

        public object GetSheet(string name)
        {
            return openedWorkbook.Worksheets[name];
        }

        public void SetCellValue(object sheet, object row, object col, object value)
        {
            ((Worksheet)sheet).Cells[row, col] = value;
        }


        public void SetCellValue(object sheet, int row, int col, string value)
        {
            ((Worksheet)sheet).Cells[row, col] = value;
        }

        public void SetCellValue(object sheet, int row, int col, double value)
        {
            ((Worksheet)sheet).Cells[row, col] = value;
        }

        public string SetSheetName(object sheet, string name)
        {
            // The stored name may differ from the one asked for, so the name actually applied is
            // returned.
            name = TrimSheetName(name);
            ((Worksheet)sheet).Name = name;
            return name;
        }
        private string TrimSheetName(string name)
        {
            // Excel limits sheet names to 31 characters. A 40-character name keeps only its first
            // 31; a null name throws here.
            if (name.Length > 31)
                name = name.Substring(0, 31);
            return name;
        }

        public void SaveAndQuit(string fileName)
        {
            if (ExcelApp != null)
            {
                // Saves the active workbook, not necessarily openedWorkbook, in the macro-enabled
                // Open XML format.
                if (ExcelApp.ActiveWorkbook != null)
                {
                    Log.Info("MS library version: " + ExcelApp.Version);
                    ExcelApp.ActiveWorkbook.SaveAs(fileName, XlFileFormat.xlOpenXMLWorkbookMacroEnabled, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
                ((_Application)ExcelApp).Quit();
            }
        }

        public void Quit()
        {
            if (ExcelApp != null)
            {
                if (ExcelApp.ActiveWorkbook != null)
                {
                    // Closes without saving, so all edits are discarded.
                    ExcelApp.ActiveWorkbook.Close(false, null, Type.Missing);
                }
                ((_Application)ExcelApp).Quit();
            }
        }

        public object AddSheet(string name)
        {
            return AddSheet(name, null);
        }

        public object AddSheet(string name, object sheetAfter)
        {
            name = TrimSheetName(name);
            if (sheetAfter == null)
            {
                // Worksheet indexes are 1-based, so indexing by Count picks the last sheet and the
                // new sheet is appended at the end.
                sheetAfter = openedWorkbook.Worksheets[((Sheets)openedWorkbook.Worksheets).Count];
            }
            // Before is left missing and After is given, and exactly one sheet is added.
            Worksheet retValue = (Worksheet)openedWorkbook.Worksheets.Add(Type.Missing, sheetAfter, 1, Type.Missing);
            retValue.Name = name;
            // Sets a width of 20 for every column of the new sheet.
            retValue.Columns.ColumnWidth = 20;
            return retValue;
        }

        public void ActivateSheet(object sheet)
        {
            // Other sheet kinds, such as chart sheets, and null are ignored.
            if ((sheet != null) && (sheet is Worksheet))
                ((_Worksheet)sheet).Activate();
        }

        public void CopySheet(object workSheet, object before, object after)
        {
            // Excel needs a before or an after target, so without one nothing is copied.
            if ((workSheet != null) && (before != null || after != null))
            {
                try
                {
                    // Turns off confirmation prompts so the hidden instance is not blocked waiting
                    // for input.
                    ExcelApp.DisplayAlerts = false;

                    ((Worksheet)workSheet).Copy(before, after);

                    ExcelApp.DisplayAlerts = true;
                }
                catch { }
            }
        }

        public void DeleteSheet(object workSheet)
        {
            if (workSheet != null)
            {
                // Any failure is swallowed, and the caller gets no sign of it.
                try
                {
                    ExcelApp.DisplayAlerts = false;
                    ((Worksheet)workSheet).Delete();
                    ExcelApp.DisplayAlerts = true;
                }
                catch { }
            }
        }

        public double Version
        {
            get
            {
                try
                {
                    // A comma is turned into a point so that a version such as "16,0" parses with
                    // the invariant culture as 16.0.
                    double retVal = double.Parse(ExcelApp.Version.Replace(",", "."),
                            System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowTrailingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowExponent,
                            System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    return retVal;
                }
                catch (Exception)
                {
                    Log.Error("Unable to determine Excel Version from string : " + ExcelApp.Version);
                }
                // Returns -1 when the version text cannot be parsed.
                return -1;
            }
        }
        #endregion
    }
}
