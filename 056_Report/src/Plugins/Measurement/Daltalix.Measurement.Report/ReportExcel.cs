/*
 * Builds an Excel report for a measurement plugin: it unpacks a workbook template embedded in the
 * calling assembly, fills its sheets through an IXLSEditor, and then lets the user save it. Create
 * is the entry point. It stores the plugin settings, opens the template and looks up four sheets
 * by name. It then writes the measurement data with per-trace results, the info, the settings, the
 * device sheets and the factors, in that order, and sets reportFinished only if every step
 * succeeds. SaveAndClose must be called afterwards; it saves only a finished report, and every
 * path through it ends the editor session. Several write steps are empty virtual hooks for
 * subclasses, which use the shared table, parameter-file, device and limit helpers.
 */
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Daltalix.Measurement.Report
{
    public class ReportExcel
    {
        protected const string MEASUREMENT_SHEET = "Measurement Data";
        protected const string MEASUREMENTINFO_SHEET = "Measurement Info";
        protected const string MEASUREMENTSETTINGS_SHEET = "Measurement Settings";
        protected const string LIMIT_SHEET = "Limits";

        protected object anmeasurementWorkSheet;
        protected IXLSEditor editor;
        protected object measurementInfoWorksheet;
        protected object measurementSettingsWorksheet;
        protected object limitWorkSheet;
        protected GenericSettings pluginSettings;
        protected bool reportFinished;
        protected ResourceManager resourceManager;

        protected string RESULT_SHEET;
        protected string templatePath;
        protected object vsiteWorkSheet;

        /// <summary>
        /// Sets the default result sheet name, the disk location for the extracted template and the
        /// editor. RESULT_SHEET is an instance field, so it can be reassigned before Create looks
        /// the sheet up.
        /// </summary>
        public ReportExcel()
        {
            RESULT_SHEET = "Result Data";
            templatePath = Paths.APPLICATIONDATA_DIR + "reporttemplate.xls";
            resourceManager = Loader.getLanguageResource();
            editor = new XLSEditorGemBox();
        }

        public virtual void Create(GenericSettings pluginSettings)
        {
            try
            {
                reportFinished = false;
                this.pluginSettings = pluginSettings;
                // The template is found in whichever assembly called Create. For a plugin named X,
                // the resource name is Daltalix.Measurement.Plugins.X.report.reporttemplate.xls,
                // and it is written over templatePath before the file is opened.
                var assembly = Assembly.GetCallingAssembly();
                var resourceName = "Daltalix.Measurement.Plugins." + pluginSettings.Name + ".report.reporttemplate.xls";
                FileOperations.WriteStreamToFile(assembly.GetManifestResourceStream(resourceName), templatePath);
                editor.OpenFile(templatePath);
                vsiteWorkSheet = editor.GetSheet(MEASUREMENT_SHEET);
                anmeasurementWorkSheet = editor.GetSheet(RESULT_SHEET);
                measurementInfoWorksheet = editor.GetSheet(MEASUREMENTINFO_SHEET);
                measurementSettingsWorksheet = editor.GetSheet(MEASUREMENTSETTINGS_SHEET);
                // Headers and localized sheet names are set before any data is written, while the
                // sheets still have the template names that were used to find them.
                UpdateUI();
                SplashProgress.StartSplash(resourceManager.GetString("CreatingReport") + " ...");
                WriteMeasurementData();
                WriteMeasurementInfo(measurementInfoWorksheet);
                WriteMeasurementSettings(measurementSettingsWorksheet);
                WriteDeviceSettings();
                WriteFactorsData();
                // Only set when every write step returns without throwing. SaveAndClose checks
                // this flag, so a failed report is discarded rather than saved.
                reportFinished = true;
            }
            catch (Exception ex)
            {
                // On any failure the editor session is ended, the user gets a localized message
                // and the exception is logged; nothing is rethrown.
                editor.Quit();
                Messages.Error(Daltalix.Common.Utility.LocalizeString("errReportCreation", resourceManager) + Environment.NewLine + ex.Message);
                Log.Error("Report creation error.", ex);
            }
            finally
            {
                // Runs whether or not the splash was started, because an exception can happen
                // before StartSplash.
                SplashProgress.CloseSplash();
            }
        }

        /// <summary>
        /// Returns the x column of the data table named by the first Traces row's id, in row order.
        /// It returns null when Traces has no rows or no table has that id.
        /// </summary>
        protected double[] GetFrequencies()
        {
            double[] dataArray = null;
            var dataSet = (DataSet)pluginSettings.Data;
            var dataTable = dataSet.Tables["Traces"];
            if (dataTable.Rows.Count > 0)
            {
                var id = (string)dataTable.Rows[0]["id"];
                if (dataSet.Tables.Contains(id))
                {
                    var data = dataSet.Tables[id];
                    dataArray = new double[data.Rows.Count];
                    int ix = 0;
                    foreach (DataRow row in data.Rows)
                        dataArray[ix++] = (double)row["x"];
                }
            }

            return dataArray;
        }

        /// <summary>
        /// Despite the variable names, col steps through sweep points and row steps through
        /// positions. They are passed in the same order WriteTableData uses for its row and column.
        /// So x values fill slot 1 of the sweep axis, and each position gets its own slot starting
        /// at 2, on both the measurement and result sheets.
        /// </summary>
        protected virtual void WriteMeasurementData()
        {
            var dataSet = (DataSet)pluginSettings.Data;
            var dataTable = dataSet.Tables["Positions"];
            var traces = dataSet.Tables["Traces"];

            var row = 2;
            // With no traces there is nothing to write, and the progress division below would
            // divide by zero.
            if (traces.Rows.Count == 0)
                return;
            // Only the first default trace written supplies the x values; every later position
            // reuses them.
            var writeXValues = true;
            foreach (DataRow positionRow in dataTable.Rows)
            {
                if ((bool)positionRow["finished"])
                {
                    var posID = (string)positionRow["id"];
                    foreach (DataRow traceRow in traces.Rows)
                    {
                        // Only the default trace that belongs to this position is written.
                        if (!traceRow["id"].Equals(posID) || !(bool)traceRow["default"])
                            continue;
                        var traceNo = (int)traceRow["no"];
                        var activeTrace = traceNo.ToString();
                        if (dataSet.Tables.Contains(posID))
                        {
                            int col = 2;
                            foreach (DataRow sweepRow in dataSet.Tables[posID].Rows)
                            {
                                if (writeXValues)
                                    editor.SetCellValue(vsiteWorkSheet, col, 1, (double)sweepRow["x"]);
                                editor.SetCellValue(vsiteWorkSheet, col++, row, (double)sweepRow[activeTrace]);
                            }
                        }

                        WriteResultsData(traceNo, anmeasurementWorkSheet, row, posID, dataSet, writeXValues);
                        // Cleared after the first written trace even if that position had no data
                        // table, so x values are then never written for later positions.
                        writeXValues = false;
                    }
                }

                // The position slot advances for every position row, finished or not, so
                // unfinished positions leave an empty slot. Example: with 4 trace rows, the first
                // position gives 100*(2-1)/4 = 25.
                SplashProgress.SetProgress(100 * (row - 1) / traces.Rows.Count);
                row++;
            }
        }

        /// <summary>
        /// Result values for a position are read from its table named with the suffix _r, for
        /// example P1_r for position P1.
        /// </summary>
        protected virtual void WriteResultsData(int activeTraceNo, object resultsDataWorksheet, int col, string currentPosID, DataSet dataSet, bool writeXValues)
        {
            var tableName = currentPosID + "_r";
            WriteTableData(activeTraceNo, resultsDataWorksheet, col, tableName, dataSet, writeXValues);
        }

        /// <summary>
        /// Data starts at index 2 because index 1 holds the Frequency header and the x values.
        /// </summary>
        protected virtual void WriteTableData(int activeTraceNo, object dataWorksheet, int col, string tableName, DataSet dataSet, bool writeXValues)
        {
            WriteTableData(activeTraceNo, dataWorksheet, 2, col, tableName, dataSet, writeXValues);
        }

        protected virtual void WriteTableData(int activeTraceNo, object dataWorksheet, int row, int col, string tableName, DataSet dataSet, bool writeXValues)
        {
            // A missing table is skipped silently, with no header and no values.
            if (!dataSet.Tables.Contains(tableName))
                return;
            var results = dataSet.Tables[tableName];
            var activeTrace = activeTraceNo.ToString();
            if (writeXValues)
                editor.SetCellValue(dataWorksheet, 1, 1, Daltalix.Common.Utility.LocalizeString("Frequency", resourceManager) + " [MHz]");
            foreach (DataRow dr in results.Rows)
            {
                if (writeXValues)
                    editor.SetCellValue(dataWorksheet, row, 1, (double)dr["x"]);
                // Each data row writes its value under the column named by the trace number as
                // text, for example column "3" for trace 3.
                editor.SetCellValue(dataWorksheet, row++, col, (double)dr[activeTrace]);
            }
        }

        protected virtual void WriteMeasurementInfo(object workSheet)
        {
            if (pluginSettings == null || workSheet == null)
                return;
            // The first row holds the product label and AppConstants.VERSION. Then each parameter
            // of the plugin description gets one name/value row.
            var paramSettings = new SettingsGroupWrapper((XmlElement)pluginSettings.Description);
            int row = 1;
            editor.SetCellValue(workSheet, row, 1, "Daltalix 10");
            editor.SetCellValue(workSheet, row, 2, AppConstants.VERSION);
            row++;

            foreach (var param in paramSettings.Parameters)
            {
                editor.SetCellValue(workSheet, row, 1, param.Name);
                editor.SetCellValue(workSheet, row++, 2, param.Value.ToString());
            }
        }

        protected virtual void WriteMeasurementSettings(object workSheet)
        {
        }

        /// <summary>
        /// Writes the parameter's localized name, a File row with the directory and file name
        /// joined, and a header row. Each header shows the localized column name with the unit
        /// taken from the column caption. Below each header, that column's values are written as
        /// text.
        /// </summary>
        protected void WriteParameterFile(object workSheet, Params param, ref int row)
        {
            editor.SetCellValue(workSheet, row++, 1, Daltalix.Common.Utility.LocalizeString(param.Name, resourceManager));
            editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("File", resourceManager));
            editor.SetCellValue(workSheet, row++, 2, param.Dir + param.File);
            int j = 1;
            // j is 1-based for the sheet and j - 1 is the matching 0-based DataRow column index.
            foreach (DataColumn c in param.Data.Columns)
            {
                var stringBuilder = new StringBuilder();
                stringBuilder.Append(Daltalix.Common.Utility.LocalizeString(c.ColumnName, resourceManager));
                stringBuilder.Append(" [");
                stringBuilder.Append(Params.GetUnit(c.Caption));
                stringBuilder.Append("]");
                editor.SetCellValue(workSheet, row, j, stringBuilder.ToString());
                int row1 = row + 1;
                foreach (DataRow row2 in param.Data.Rows)
                {
                    editor.SetCellValue(workSheet, row1++, j, row2[j - 1].ToString());
                }
                j++;
            }
            // Afterwards row is the header row index plus the number of data rows. With no data
            // rows it stays on the header row.
            row += param.Data.Rows.Count;
        }

        protected virtual void WriteFactorsData()
        {
        }

        /// <summary>
        /// Adds a sheet for a factors plugin. Index 1 holds the File label and the plugin's recent
        /// save file, index 2 is left empty, index 3 holds the header, and data starts at index 4.
        /// Each Results row becomes its own column, starting at 2.
        /// </summary>
        protected virtual void WriteFactorsData(GenericPlugin factorsMeasurement)
        {
            var name = Daltalix.Common.Utility.LocalizeString(factorsMeasurement.getName(), resourceManager);
            object fmWorksheet = editor.AddSheet(name);
            // Sheet names are cut to 31 characters, the Excel limit. The untruncated name is still
            // what AddSheet receives.
            if (name.Length > 31)
                editor.SetSheetName(fmWorksheet, name.Substring(0, 31));
            else
                editor.SetSheetName(fmWorksheet, name);

            var num1 = 1;
            editor.SetCellValue(fmWorksheet, num1, 1, Daltalix.Common.Utility.LocalizeString("File", resourceManager));
            editor.SetCellValue(fmWorksheet, num1++, 2, factorsMeasurement.getRecentSaveFile());
            num1++;

            var dataSet = (XDataSet)factorsMeasurement.Settings.Data;
            // Without a Results table, or with an empty one, only the File line is written.
            if (!dataSet.Tables.Contains("Results"))
                return;
            var results = dataSet.Tables["Results"];
            var num2 = 2;
            if (results.Rows.Count == 0)
                return;
            var writeXValues = true;
            var headerRow = num1;
            editor.SetCellValue(fmWorksheet, headerRow, 1, Daltalix.Common.Utility.LocalizeString("Frequency", resourceManager) + " [MHz]");
            num1++;
            foreach (DataRow dataRow in results.Rows)
            {
                string str = dataRow["id"].ToString();
                // The last two characters of the id are cut to give the position name used in the
                // header. _r is then appended again to name the table that holds the values.
                str = str.Substring(0, str.Length - "_r".Length);
                editor.SetCellValue(fmWorksheet, headerRow, num2, str.ToUpper());
                var traceNo = (int)dataRow["no"];
                string tableName = str + "_r";
                WriteTableData(traceNo, fmWorksheet, num1, num2, tableName, dataSet, writeXValues);
                writeXValues = false;
                num2++;
            }
        }

        protected virtual void WriteDeviceSettings()
        {
        }

        /// <summary>
        /// Adds a sheet named after the localized device name. Each XmlElement child of the
        /// description becomes a block of name/value rows followed by one empty row. Other node
        /// types, such as comments or text, are skipped. The device parameter file follows after
        /// the last block.
        /// </summary>
        protected void WriteDeviceSettings(string deviceName, DeviceSettings deviceSettings)
        {
            var workSheet = editor.AddSheet(Daltalix.Common.Utility.LocalizeString(deviceName, resourceManager));
            var row = 1;
            foreach (XmlNode node in deviceSettings.Description)
            {
                if (node.GetType() != typeof(XmlElement))
                    continue;
                foreach (var param in new SettingsGroupWrapper((XmlElement)node).Parameters)
                {
                    editor.SetCellValue(workSheet, row, 1, param.Name);
                    editor.SetCellValue(workSheet, row++, 2, param.Value.ToString());
                }
                row++;
            }
            WriteParameterFile(workSheet, deviceSettings.Parameters, ref row);
        }

        /// <summary>
        /// Writes nothing if the sheet is null or if no frequencies are given, for example when
        /// GetFrequencies returned null.
        /// </summary>
        protected virtual void WriteLimitData(DataTable limitDefTable, double[] frequencies, object limitWorkSheet)
        {
            if (limitWorkSheet == null)
                return;
            if (frequencies != null)
            {
                var row = 2;
                foreach (DataRow dataRow in limitDefTable.Rows)
                {
                    double num1 = (double)dataRow[Params.FREQSTART_COL];
                    double num2 = (double)dataRow[Params.FREQSTOP_COL];
                    double num3 = (double)dataRow["LowerLimit"];
                    double num4 = (double)dataRow["UpperLimit"];
                    // Every frequency inside the inclusive start-stop range gets a row with
                    // frequency, lower limit and upper limit. Rows follow the order of the limit
                    // definitions, and overlapping ranges repeat frequencies. Example: a range of
                    // 30 to 80 with frequencies 30, 50 and 100 gives two rows, for 30 and 50.
                    for (int index = 0; index < frequencies.Length; index++)
                    {
                        double num5 = frequencies[index];
                        if (num1 <= num5 && num5 <= num2)
                        {
                            editor.SetCellValue(limitWorkSheet, row, 1, num5);
                            editor.SetCellValue(limitWorkSheet, row, 2, num3);
                            editor.SetCellValue(limitWorkSheet, row++, 3, num4);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns column 1 of the first Positions row whose column 0 starts with posID, and
        /// otherwise posID itself. The match is a prefix match, so P1 also matches an earlier row
        /// P10.
        /// </summary>
        protected string GetCustomPositionName(string posID)
        {
            foreach (DataRow row in ((DataSet)pluginSettings.Data).Tables["Positions"].Rows)
            {
                if (((string)row[0]).StartsWith(posID))
                    return (string)row[1];
            }
            return posID;
        }

        protected virtual void UpdateUI()
        {
            string obj;
            obj = Daltalix.Common.Utility.LocalizeString("Frequency", resourceManager) + " [MHz]";
            editor.SetCellValue(vsiteWorkSheet, 1, 1, obj);
            editor.SetSheetName(vsiteWorkSheet, Daltalix.Common.Utility.LocalizeString("MeasurementData", resourceManager));
            editor.SetSheetName(anmeasurementWorkSheet, Daltalix.Common.Utility.LocalizeString("ResultData", resourceManager));
            editor.SetCellValue(anmeasurementWorkSheet, 1, 1, obj);
            editor.SetSheetName(measurementInfoWorksheet, Daltalix.Common.Utility.LocalizeString("MeasurementInfo", resourceManager));
            editor.SetSheetName(measurementSettingsWorksheet, Daltalix.Common.Utility.LocalizeString("MeasurementSettings", resourceManager));
        }

        public virtual string SaveAndClose(string name)
        {
            try
            {
                var saveFileDialog = new SaveFileDialog();
                if (name != null)
                    saveFileDialog.FileName = name;
                var str1 = "xls";
                // An xlsm extension is offered only when the Microsoft editor reports version 14.0
                // or higher. Every other case, including the GemBox editor, uses xls.
                if (editor is XLSEditorMicrosoft && ((XLSEditorMicrosoft)editor).Version >= 14.0)
                    str1 = "xlsm";
                saveFileDialog.Filter = Daltalix.Common.Utility.LocalizeString("ExcelFiles", resourceManager) + " | *." + str1;
                saveFileDialog.OverwritePrompt = true;
                // An unfinished report is never offered for saving; the session is simply ended
                // and null is returned, the same as when the user cancels.
                if (!reportFinished || saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    editor.Quit();
                    return null;
                }
                // Any existing file at the chosen path is deleted before the workbook is saved
                // there.
                if (File.Exists(saveFileDialog.FileName))
                    File.Delete(saveFileDialog.FileName);
                // The extension is appended when the user typed a name without it, so the returned
                // path always ends with the chosen extension.
                if (!saveFileDialog.FileName.EndsWith("." + str1))
                    saveFileDialog.FileName = saveFileDialog.FileName + "." + str1;
                editor.SaveAndQuit(saveFileDialog.FileName);
                return saveFileDialog.FileName;
            }
            catch (Exception ex)
            {
                // A failure while saving ends the editor session, shows a localized error, logs it
                // and falls through to return null.
                editor.Quit();
                Messages.Error(Daltalix.Common.Utility.LocalizeString("errReportCreation", resourceManager) + Environment.NewLine + ex.Message);
                Log.Error("Report saving error.", ex);
            }
            return null;
        }
    }
}
