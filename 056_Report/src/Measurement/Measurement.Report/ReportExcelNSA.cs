/*
 * Builds an NSA measurement report in an Excel workbook from a template embedded as a resource.
 * Create copies the template to templatePath, opens it in the editor and fetches every worksheet
 * handle by name. It then writes localized headers through UpdateUI and lets the derived class
 * fill the data through WriteSheets. The handles live in fields shared with the base class and
 * subclasses, so they must be assigned before UpdateUI or WriteSheets runs. WriteTheoryData fills
 * the theoretical sheet from the plugin's DataSet.
 */
using System;
using System.Data;
using System.IO;

using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Report
{
    /// <summary>
    /// Derived classes supply WriteSheets, which decides which sheets get data.
    /// </summary>
    public abstract class ReportExcelNSA : ReportExcelDM
    {
        #region Protected Constants

        /// <summary>
        /// These names must match the template's tab names, because GetSheet looks sheets up by
        /// name.
        /// </summary>
        protected const string AFRx_SHEET            = "AF Rx";
        protected const string AFTx_SHEET            = "AF Tx";
        protected const string ANTHEORETICAL_SHEET   = "AN Theoretical";
        protected const string DEVIATION_SHEET       = "Deviation";
        protected const string OTHERAF_SHEET         = "Other AF";
        #endregion

        #region Protected Fields
        /// <summary>
        /// Opaque handles returned by editor.GetSheet; they are unset until Create assigns them.
        /// </summary>
        protected object    afrxWorkSheet;
        protected object    aftxWorkSheet;
        protected object    antheoreticalWorkSheet;
        protected object    deviationWorkSheet;
        protected object    otherafWorkSheet;
        #endregion	

        /// <summary>
        /// Create calls this after the headers are written and every sheet field is assigned.
        /// </summary>
        protected abstract void WriteSheets();
                
        #region Public Methods

        public override void Create(GenericSettings pluginSettings)
        {
            // The resource name comes from the plugin name, so a plugin named X resolves to
            // "Daltalix.Measurement.Plugins.X.report.reporttemplate.xls".
            string assemblyFileName = "Daltalix.Measurement.Plugins." + pluginSettings.Name + ".report.reporttemplate.xls";
            Create(pluginSettings, assemblyFileName);
        }

        /// <summary>
        /// Lets a subclass pass a different template resource name.
        /// </summary>
        protected void Create(GenericSettings pluginSettings, string assemblyFileName)
        {
            try
            {
                // reportFinished is set to true only at the end, so it stays false if any step
                // throws.
                reportFinished = false;
                this.pluginSettings = pluginSettings;
                // The resource is looked up in the assembly of the runtime type, which is the
                // derived plugin's assembly.
                Stream templateStream = GetType().Assembly.GetManifestResourceStream(assemblyFileName);
                FileOperations.WriteStreamToFile(templateStream, templatePath);
                editor.OpenFile(templatePath);
				vdirectWorkSheet            = editor.GetSheet(VDIRECT_SHEET);
				vsiteWorkSheet              = editor.GetSheet(VSITE_SHEET);
				aftxWorkSheet               = editor.GetSheet(AFTx_SHEET);
				afrxWorkSheet               = editor.GetSheet(AFRx_SHEET);
				otherafWorkSheet            = editor.GetSheet(OTHERAF_SHEET);
				anmeasurementWorkSheet      = editor.GetSheet(ANMEASURED_SHEET);
				antheoreticalWorkSheet      = editor.GetSheet(ANTHEORETICAL_SHEET);
				deviationWorkSheet          = editor.GetSheet(DEVIATION_SHEET);
				limitWorkSheet              = editor.GetSheet(LIMIT_SHEET);
				protectiveattenuatorWorkSheet = editor.GetSheet(PROTECTIVEATTENUATOR_SHEET);
				measurementInfoWorksheet    = editor.GetSheet(MEASUREMENTINFO_SHEET);
				measurementSettingsWorksheet = editor.GetSheet(MEASUREMENTSETTINGS_SHEET);
                // Must run after the sheet lookups above, because it writes into those handles.
                UpdateUI();
                WriteSheets();
                // Makes the deviation sheet the visible one when the workbook is shown.
                editor.ActivateSheet(deviationWorkSheet);
                reportFinished = true;
            }
            catch (Exception ex)
            {
                // On any failure the editor is closed and the error is shown and logged; the
                // exception is not rethrown.
                editor.Quit();
                Messages.Error(Daltalix.Common.Utility.LocalizeString("errReportCreation", resourceManager) + Environment.NewLine + ex.Message);
                Log.Error("Report creation error.", ex);
            }
            finally
            {
                // The splash screen closes on both success and failure.
                SplashProgress.CloseSplash();
            }
        }
        protected override void UpdateUI()
        {
            // Every data sheet gets the same localized frequency header in row 1, column 1.
            string col1 = Daltalix.Common.Utility.LocalizeString("Frequency", resourceManager) + " [MHz]";
            editor.SetCellValue(vdirectWorkSheet, 1, 1, col1);
            editor.SetCellValue(aftxWorkSheet, 1, 1, col1);
            editor.SetCellValue(afrxWorkSheet, 1, 1, col1);
            editor.SetCellValue(otherafWorkSheet, 1, 1, col1);
            editor.SetCellValue(anmeasurementWorkSheet, 1, 1, col1);
            editor.SetCellValue(antheoreticalWorkSheet, 1, 1, col1);
            editor.SetCellValue(deviationWorkSheet, 1, 1, col1);
            editor.SetCellValue(limitWorkSheet, 1, 1, col1);
            editor.SetCellValue(protectiveattenuatorWorkSheet, 1, 1, col1);
            // The info and settings sheets get localized tab names instead of a header cell.
            editor.SetSheetName(measurementInfoWorksheet, Daltalix.Common.Utility.LocalizeString("MeasurementInfo", resourceManager));
            editor.SetSheetName(measurementSettingsWorksheet, Daltalix.Common.Utility.LocalizeString("MeasurementSettings", resourceManager));
        }
       
        
        protected void WriteTheoryData()
        {
            DataSet  dataSet;
            DataTable theoryDataTable;
            int       i = 0;
            bool      contchecking = false;
			
			dataSet = (DataSet)pluginSettings.Data;

            // Check if there are theory values availble to write
			if(!dataSet.Tables.Contains("Theoretical"))
				return;
            
            theoryDataTable = dataSet.Tables["Theoretical"];

            // Write all positions except the direct path
            i = 2;
            // contchecking makes sure the frequency column is written only once, by the first
            // position that has a matching theory column.
            contchecking = true;
            foreach (DataRow siteRow in dataSet.Tables["Positions"].Rows)
            {
                var posid = (string)siteRow["id"];
                // The direct path is skipped before i advances, so it takes no column index.
                if (posid == "dir")
                    continue;
                if ((bool)siteRow["finished"])
                {
                    // Maps the position id to the theory column name; positions without such a
                    // column write nothing.
                    string posType = Constants.GetNSAPositionType(posid);
                    if (theoryDataTable.Columns.Contains(posType))
                    {
                        // Data rows start at row 2, below the header row.
                        int j = 2;
                        foreach (DataRow theoryRow in theoryDataTable.Rows)
                        {
                            if (contchecking)
                                editor.SetCellValue(antheoreticalWorkSheet, j, 1, (double)theoryRow["x"]);
                            editor.SetCellValue(antheoreticalWorkSheet, j++, PosIdToNumber(posid, i), (double)theoryRow[posType]);
                        }
                        contchecking = false;
                    }
                }
                // i advances for every position except the direct path, including unfinished ones,
                // so column placement stays stable.
                i++;
            }
        }
        #endregion
    }

}
