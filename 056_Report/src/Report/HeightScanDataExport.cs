/*
 * Copies selected tables from plugin settings into a spreadsheet workbook and saves it to a file
 * the user picks. Each table whose name contains "_hs" becomes a worksheet of the same name, with
 * column captions in row 0 and row values beneath. SaveAndClose builds the whole workbook first,
 * then asks for a path, deletes any existing file there and writes the XLS format. Any exception
 * in that sequence is shown as a localized error and logged, not rethrown.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using GemBox.Spreadsheet;

namespace Daltalix.Measurement.Report
{
  public class HeightScanDataExport
  {
    static HeightScanDataExport()
    {
      SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");
    }

    private readonly GenericSettings settings;
    protected System.Resources.ResourceManager resourceManager = Loader.getLanguageResource();

    public HeightScanDataExport(GenericSettings pluginSettings)
    {
      settings = pluginSettings;
    }

    public static void ExportDataToExcelFile(ExcelFile excelFile, GenericSettings pluginSettings)
    {
      if (excelFile == null)
        return;

      if (pluginSettings == null)
        return;

      foreach (DataTable dataTable in pluginSettings.Data.Tables)
      {
        // Name matching is case-sensitive, so "scan_hs" is exported and "scan_HS" is not.
        if (!dataTable.TableName.Contains("_hs"))
          continue;

        ExportTableToSheet(excelFile.Worksheets.Add(dataTable.TableName), dataTable);
      }
    }

    private static void ExportTableToSheet(object worksheet, object table)
    {
      if (worksheet == null)
        return;

      if (table == null)
        return;

      foreach (DataColumn c in ((DataTable)table).Columns)
      {
        int i = ((DataColumnCollection)((DataTable)table).Columns).IndexOf(c);
        ((AbstractRange)((ExcelWorksheet)worksheet).Cells[0, i]).Value = c.Caption;

        // Data rows start at 1, below the header, so a table with three rows fills cells 1 to 3 of
        // column i.
        int r = 1;

        foreach (DataRow dataRow in ((DataTable)table).Rows)
        {
          ((AbstractRange)((ExcelWorksheet)worksheet).Cells[r++, i]).Value = dataRow[i];
        }
      }
    }

    public void SaveAndClose(string name)
    {
      try
      {
        ExcelFile excelFile = new ExcelFile();
        ExportDataToExcelFile(excelFile, settings);

        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.OverwritePrompt = true;
        saveFileDialog.Filter = Daltalix.Common.Utility.LocalizeString("ExcelFiles", resourceManager) + " | *.xls";
        if (name != null)
          saveFileDialog.FileName = name;

        // If the dialog is cancelled, the workbook already built is dropped and nothing is
        // written.
        if (saveFileDialog.ShowDialog() != DialogResult.OK)
          return;

        string fileName = saveFileDialog.FileName;

        if (File.Exists(fileName))
          File.Delete(fileName);

        excelFile.SaveXls(fileName);
      }
      catch (Exception ex)
      {
        Messages.Error(Daltalix.Common.Utility.LocalizeString("errReportCreation", resourceManager) + Environment.NewLine + ex.Message);
        Log.Error("Report saving error.", ex);
      }
    }
  }
}
