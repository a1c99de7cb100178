/*
 * Fills Excel report worksheets from the plugin's DataSet. Each sheet has one column per
 * measurement position, frequencies or x values in column A, and data from row 2 down. Positions
 * are taken from the "Positions" table in row order, and the "dir" entry is skipped. Every other
 * position takes the next column from B whether or not it is finished, so unfinished positions
 * leave empty columns, and with the default PosIdToNumber the headers from the name methods line
 * up with the data columns. The factor methods write factor values at the frequencies array and
 * record each factor's file and result id in two dictionaries, which writeFactorFileNames prints,
 * so they must run before it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using GemBox.Spreadsheet;

namespace Daltalix.Measurement.Report
{
    public class ReportExcelDM : ReportExcel
    {
        protected const string
            ANMEASURED_SHEET = "AN Measured",
            PROTECTIVEATTENUATOR_SHEET = "Protective Attenuator",
            VDIRECT_SHEET = "V direct",
            VSITE_SHEET = "V site";

        protected Dictionary<string, string> factorFileNames = new Dictionary<string, string>();     // Name of Factor Files and Results
        /// <summary>
        /// Maps a localized factor name to the factor's default result id at the time it was
        /// written; writeFactorFileNames skips null values here.
        /// </summary>
        protected Dictionary<string, string> factorResultsUsed = new Dictionary<string, string>();
        /// <summary>
        /// Report frequencies, written in array order from row 2; when null, WriteFrequencies and
        /// WriteFactorValues write nothing.
        /// </summary>
        protected double[] frequencies;
        protected object protectiveattenuatorWorkSheet;
        protected object vdirectWorkSheet;
        #region Report WriteData

        protected virtual void WriteVDirect()
        {
            DataSet pluginDataSet = (DataSet)pluginSettings.Data;
            DataTable directMetaDataTable = null;

            // Without a "dir" table the sheet is left as it is.
            if (pluginDataSet.Tables.Contains(("dir")))
                directMetaDataTable = (DataTable)pluginDataSet.Tables["dir"];
            else
                return;

            DataTable positionsDataTable = (DataTable)pluginDataSet.Tables["Positions"];
            DataTable metaResultDataTable = pluginDataSet.Tables["Results"];
            if (metaResultDataTable.Rows.Count == 0)
                return;

            int col = 2;    // Reference position is always in column B - not A. Column A contains the respective frequency
            // Column A gets the x values only while the first position with a default result is
            // written, so it is filled once.
            bool titleRow = true;
            foreach (DataRow positionDataRow in positionsDataTable.Rows)
            {
                string positionId = (string)positionDataRow["id"];
                if (positionId != "dir")
                {
                    if ((bool)positionDataRow["finished"])
                    {
                        // Result rows are keyed by the position id plus "_r"; this suffixed id is
                        // also what PosIdToNumber receives here.
                        positionId += "_r";
                        foreach (DataRow metaResultDataRow in metaResultDataTable.Rows)
                        {
                            if (metaResultDataRow["id"].Equals(positionId) && (bool)metaResultDataRow["default"])
                            {
                                // The result's "reference" number names the "dir" table column
                                // holding this position's values, e.g. reference 3 reads
                                // directMetaDataRow["3"].
                                int referenceNumber = (int)metaResultDataRow["reference"];
                                string dataRowString = referenceNumber.ToString();

                                // Each position restarts at row 2 so its values line up row by row
                                // with the x values in column A.
                                int row = 2;
                                foreach (DataRow directMetaDataRow in directMetaDataTable.Rows)
                                {
                                    if (titleRow)
                                        editor.SetCellValue(vdirectWorkSheet, row, 1, (double)directMetaDataRow["x"]);
                                    editor.SetCellValue(vdirectWorkSheet, row++, PosIdToNumber(positionId, col), (double)directMetaDataRow[dataRowString]);
                                }
                                titleRow = false;
                                // Only the first default result found for a position is used.
                                break;
                            }
                        }
                    }
                    // Advances for every non-dir position, finished or not, so each keeps a fixed
                    // column: if the second position is unfinished, the third still goes to column
                    // D.
                    col++;
                }
            }
        }

        /// <summary>
        /// Maps a position to its worksheet column; here the running column is returned unchanged,
        /// and a derived report can override it to place positions by id.
        /// </summary>
        protected virtual int PosIdToNumber(string positionId, int col)
        {
            return col;
        }

        /// <summary>
        /// Create a list of position names and number them
        /// </summary>
        protected virtual void WritePositionNames(object workSheet)
        {
            string positionName = null;

            DataTable wpData = ((DataSet)pluginSettings.Data).Tables["Positions"];
            int row = 2;
            foreach (DataRow wpRow in wpData.Rows)
            {
                if ((string)wpRow["id"] == "dir")
                    continue;
                if ((bool)wpRow["finished"])
                {
                    positionName = (string)wpRow["position"];
                    // Arguments are row then column, so names run across row 1 from column B,
                    // matching the data columns.
                    editor.SetCellValue(workSheet, 1, row, positionName);
                }
                // Counts unfinished positions too, leaving a blank header above their blank data
                // column.
                row++;
            }
        }

        protected virtual void WritePositionNamesWithUnits(string metaDataTableName, string poIdSuffix, object workSheet)
        {
            DataSet pluginDataSet = (DataSet)pluginSettings.Data;
            int indexRow = 2;
            DataTable wpData = pluginDataSet.Tables["Positions"];

            // A null suffix is treated as no suffix.
            if(poIdSuffix == null)
                poIdSuffix = String.Empty;

            foreach (DataRow wpRow in wpData.Rows)
            {
                if ((string)wpRow["id"] == "dir")
                    continue;
                string posId = (string)wpRow["id"] + poIdSuffix;
                try
                {
                    // Built before the finished check, so a position whose trace cannot be set up
                    // throws here; the empty catch then leaves its header blank and the loop goes
                    // on.
                    PositionTraceWrapper aptw = new PositionTraceWrapper(posId, metaDataTableName, pluginDataSet);
                    if ((bool)wpRow["finished"])
                    {
                        StringBuilder positionString = new StringBuilder((string)wpRow["position"]);
                        string[] traceUnits = aptw.GetDefaultTraceUnits();
                        // Only the second unit is shown, e.g. position "P1" with units {u0, u1}
                        // gives "P1 [u1]"; with fewer than two units the bare name is written.
                        if (traceUnits != null && traceUnits.Length > 1)
                            positionString.AppendFormat(" [{0}]", traceUnits[1]);
                        editor.SetCellValue(workSheet, 1, indexRow, positionString.ToString());
                    }
                }
                catch (Exception)
                {}
                // Advances even after an exception, so later headers keep their columns.
                indexRow++;
            }
        }

        protected virtual void WritePositionsData(string metaDataTableName, string dataTableSuffix, object workSheet)
        {
            DataSet pluginDataSet = (DataSet)pluginSettings.Data;

            DataTable posTable = pluginDataSet.Tables["Positions"];
            DataTable metaTable = pluginDataSet.Tables[metaDataTableName];

            // The running data column, starting at B.
            int activeTraceNo = 2;
            if (metaTable.Rows.Count == 0)
                return;

            bool writeXValues = true;
            foreach (DataRow positionDataRow in posTable.Rows)
            {
                string positionId = (string)positionDataRow["id"];
                if (positionId != "dir")
                {
                    if ((bool)positionDataRow["finished"])
                    {
                        positionId = positionId + dataTableSuffix;
                        foreach (DataRow metaResultDataRow in metaTable.Rows)
                        {
                            if (metaResultDataRow["id"].Equals(positionId))
                            {
                                if ((bool)metaResultDataRow["default"])
                                {
                                    // The result's "no" selects the trace that WriteTableData
                                    // writes into the position's column; x values are requested
                                    // only for the first position written.
                                    int no = (int)metaResultDataRow["no"];
                                    WriteTableData(no, workSheet, PosIdToNumber(positionId, activeTraceNo), positionId, pluginDataSet, writeXValues);
                                    writeXValues = false;
                                    break;
                                }
                            }
                        }
                    }
                    // Same column rule as in WriteVDirect: unfinished positions still use up a
                    // column.
                    activeTraceNo++;
                }
            }

        }

        protected void WriteFrequencies(object sheet)
        {
            if (frequencies == null)
                return;

            // Row 1 is left for headers; frequencies go from row 2, the same rows
            // WriteFactorValues uses.
            int row = 2;
            foreach (double frequency in frequencies)
            {

                editor.SetCellValue(sheet, row++, 1, frequency);
            }
        }

        /// <summary>
        /// Writes each factor file name with its file and, where known, the results used with it.
        /// Returns the next row.
        /// </summary>
        protected int writeFactorFileNames(object workSheet, int row)
        {
            // Each factor gets a block, e.g. starting at row 5: name in A5, "File" and the file in
            // A6:B6, "Results" and the id in A7:B7, blank row 8, returning 9; without a result id
            // it returns 7 and no blank row follows.
            foreach (KeyValuePair<string, string> entry in factorFileNames)
            {
                if (entry.Key != null)
                {
                    editor.SetCellValue(workSheet, row++, 1, entry.Key);
                    editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("File", resourceManager));
                    editor.SetCellValue(workSheet, row++, 2, entry.Value);
                    if (factorResultsUsed.ContainsKey(entry.Key))
                    {
                        if (factorResultsUsed[entry.Key] != null)
                        {
                            editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("Results", resourceManager));
                            // Replace removes every "_r" in the id, not only a trailing one.
                            editor.SetCellValue(workSheet, row++, 2, factorResultsUsed[entry.Key].Replace("_r", ""));
                            row++;
                        }
                    }
                }
            }
            return row;
        }

        /// <summary>
        /// Writes the factor at the report frequencies into the column of each finished position; a factor wrapper
        /// that takes a position id (DAFWrapper) gives each position its own values. Notes the factor's file.
        /// </summary>
        protected void WriteFactorData(GenericPlugin factor, object workSheet, Type factorWrapperType)
        {
            // A wrapper type with a (GenericPlugin, string) constructor is built once per position
            // with the position id; otherwise one wrapper is built and shared by all columns.
            bool perPosition = factorWrapperType.GetConstructor(new Type[] { typeof(GenericPlugin), typeof(string) }) != null;
            FactorsWrapper wrapper = perPosition ? null : CreateFactorsWrapper(factorWrapperType, factor);
            WriteFrequencies(workSheet);
            int col = 2;
            foreach (DataRow positionDataRow in ((DataSet)pluginSettings.Data).Tables["Positions"].Rows)
            {
                string positionId = (string)positionDataRow["id"];
                if (positionId == "dir")
                    continue;
                if ((bool)positionDataRow["finished"])
                    WriteFactorValues(perPosition ? CreateFactorsWrapper(factorWrapperType, factor, positionId) : wrapper, workSheet, PosIdToNumber(positionId, col));
                col++;
            }
            // Recorded only after all values are written, so if a wrapper constructor throws the
            // factor is not listed.
            AddFactorFileName(factor);
        }

        /// <summary>
        /// Writes the factor, the same for every position, at the report frequencies into column B. Notes the factor's file.
        /// </summary>
        protected void WriteFactorDataInvariant(GenericPlugin factor, object workSheet, Type factorWrapperType)
        {
            WriteFrequencies(workSheet);
            // One column, B, holds the values for all positions.
            WriteFactorValues(CreateFactorsWrapper(factorWrapperType, factor), workSheet, 2);
            AddFactorFileName(factor);
        }

        private void WriteFactorValues(FactorsWrapper wrapper, object workSheet, int col)
        {
            if (frequencies == null)
                return;

            int row = 2;
            foreach (double frequency in frequencies)
                editor.SetCellValue(workSheet, row++, col, wrapper.GetValueForFrequency(frequency));
        }

        private void AddFactorFileName(GenericPlugin factor)
        {
            string name = Daltalix.Common.Utility.LocalizeString(factor.getName(), resourceManager);
            // Keyed by localized name, so writing the same factor again, or two factors with the
            // same localized name, overwrites the earlier entry in both dictionaries.
            factorFileNames[name] = factor.getRecentSaveFile();
            factorResultsUsed[name] = factor.Settings.DefaultResultId;
        }

        private static FactorsWrapper CreateFactorsWrapper(Type factorWrapperType, params object[] args)
        {
            try
            {
                // Activator picks the constructor matching the argument types; an exception thrown
                // inside that constructor arrives wrapped in a TargetInvocationException.
                return (FactorsWrapper)Activator.CreateInstance(factorWrapperType, args);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw ex.InnerException;    // the wrapper's own message (e.g. factor position missing) for the report error box
            }
        }
        #endregion
    }

}
