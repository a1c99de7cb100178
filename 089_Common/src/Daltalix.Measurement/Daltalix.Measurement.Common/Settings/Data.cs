/*
 * Builds and edits an in-memory measurement DataSet made of a Positions table, a Traces metadata
 * table, a Results metadata table and per-position data tables. Each data table is named by a
 * position ID; its column "x" holds x values and its further columns hold trace values named by
 * trace number. CreateDataSet assembles the schema from the three table builders. Data is then
 * written through GetDataTableFromDataset, GetRowIndexToContinue and GetRowFromDataTable, and
 * traces are removed with RemoveTraceData and RemoveTraceMetadata, which renumber what remains
 * from 1 upward. Metadata rows are matched by id and number through DataTable.Select filter
 * strings, and the class keeps no state beyond its constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using Daltalix.Common;

#pragma warning disable 1591

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// Methods and definitions to use for measurement traitment.
    /// </summary>
    /// 
    /// <example>
    /// This sample shows how to call the <see cref="Data.CreateDataSet"/> method.
    /// <code>
    /// static void Main()
    /// {
    ///     XDataSet dataset = Daltalix.Measurement.Settings.Data.CreateDataSet();
    /// }
    /// </code>
    /// </example>
    public class Data
    {
        /// <summary>
        /// Name given to the XDataSet built by CreateDataSet.
        /// </summary>
        private const string MEASUREMENT_DATASET = "MeasurementDataset";

        public const string DSA_TABLE = "_dsa";
        public const string FIELDSTRENGTH_TABLE = "_fieldstrength";
        public const string MSMNTDATA_TABLE_X_COLUMN = "x";
        /// <summary>
        /// These suffixes begin with an underscore, so CutDataSuffix and GetDataSuffix, which split
        /// at the first underscore, separate them from the position ID they are appended to.
        /// </summary>
        public const string PosID_HeightScan_Sufix = "_hs";
        public const string PosID_Results_Sufix = "_r";
        public const string PosID_SiteReferenceResults_Sufix = "_aprcispr1614";
        
        /// <summary>
        /// Column names of the Positions table built by CreatePositionsTable; "id" is also the id
        /// column name of both metadata tables, which is why metadata filters are built with
        /// POSITIONS_TABLE_ID_COLUMN.
        /// </summary>
        public const string POSITIONS_TABLE = "Positions";
        public const string EXTRA_POSITIONS_TABLE = "ExtraPositions";
        public const string POSITIONS_TABLE_FINISHED_COLUMN = "finished";
        public const string POSITIONS_TABLE_ID_COLUMN = "id";
        public const string POSITIONS_TABLE_POSITION_COLUMN = "position";

        /// <summary>
        /// The Results and Traces column constants share the same strings, so code that applies
        /// RESULTS_ names to the Traces table, as RemoveTraceMetadata and ExistsMetadataTableRow
        /// do, addresses the same columns.
        /// </summary>
        public const string RESULTS_TABLE = "Results";
        public const string RESULTS_TABLE_COLOR_COLUMN = "color";
        public const string RESULTS_TABLE_DEFAULT_COLUMN = "default";
        public const string RESULTS_TABLE_ID_COLUMN = "id";
        public const string RESULTS_TABLE_NUMBER_COLUMN = "no";
        public const string RESULTS_TABLE_PATTERN_COLUMN = "pattern";
        public const string RESULTS_TABLE_REFERENCE_COLUMN = "reference";
        public const string RESULTS_TABLE_SELECTED_COLUMN = "selected";
        public const string RESULTS_TABLE_STROKE_COLUMN = "stroke";
        public const string RESULTS_TABLE_XUNIT_COLUMN = "xunit";
        public const string RESULTS_TABLE_YUNIT_COLUMN = "yunit";

        public const string TRACES_TABLE = "Traces";
        /// <summary>
        /// Holds "default", the same string as RESULTS_TABLE_DEFAULT_COLUMN, so the literal
        /// "default" in GetDefaultTraceNumber and setDefaultTrace works on either metadata table.
        /// </summary>
        public const string TRACES_TABLE_ACTIVE_COLUMN = "default";
        public const string TRACES_TABLE_COLOR_COLUMN = "color";
        public const string TRACES_TABLE_COMMENT_COLUMN = "comment";
        public const string TRACES_TABLE_ID_COLUMN = "id";
        public const string TRACES_TABLE_NUMBER_COLUMN = "no";
        public const string TRACES_TABLE_PATTERN_COLUMN = "pattern";
        public const string TRACES_TABLE_SELECTED_COLUMN = "selected";
        public const string TRACES_TABLE_STROKE_COLUMN = "stroke";
        public const string TRACES_TABLE_XUNIT_COLUMN = "xunit";
        public const string TRACES_TABLE_YUNIT_COLUMN = "yunit";

        public static readonly System.Drawing.Color DEFAULT_MSMNT_COLOR = System.Drawing.Color.Red;
        /// <summary>
        /// Both metadata table builders store this color as its ARGB int in the default value of
        /// their integer color column.
        /// </summary>
        public static readonly System.Drawing.Color DEFAULT_RESULTS_COLOR = System.Drawing.Color.Green;

        /// <summary>
        /// Creates a measurement dataset.
        /// </summary>
        /// 
        /// <returns>
        /// New <see cref="XDataSet"/> formatted as measurement dataset.
        /// </returns>
        /// 
        /// <remarks>
        /// This method creates a measurement dataset, containing Positions,
        /// traces and results tables.
        /// </remarks>
        public static XDataSet CreateDataSet()
        {
            // The three tables are added in the order Positions, Traces, Results, and both
            // metadata tables default their units to "MHz" for x and "dB" for y.
            XDataSet dataset = new XDataSet(MEASUREMENT_DATASET);
            dataset.Tables.Add(CreatePositionsTable());
            dataset.Tables.Add(CreateMeasurementMetaDataTable(TRACES_TABLE, "MHz","dB"));
            dataset.Tables.Add(CreateResultsMetaDataTable(RESULTS_TABLE, "MHz","dB"));
            return dataset;
        }

        public static DataTable CreatePositionsTable()
        {
            // Builds the Positions schema: id and position use the DataColumn default type of
            // string, and finished is a bool.
            DataTable table = new DataTable(POSITIONS_TABLE);
            DataColumn id = new DataColumn(POSITIONS_TABLE_ID_COLUMN);
            DataColumn position = new DataColumn(POSITIONS_TABLE_POSITION_COLUMN);
            DataColumn finished = new DataColumn(POSITIONS_TABLE_FINISHED_COLUMN, typeof(bool));
            // Because the default is false, a newly added position reads as unfinished in
            // isMsmntFinished until its finished cell is set to true.
            finished.DefaultValue = false;

            table.Columns.Add(id);
            table.Columns.Add(position);
            table.Columns.Add(finished);
            return table;
        }

        /// <summary>
        /// Builds a Traces-style metadata schema with one row per trace, keyed by id plus the
        /// integer "no". New rows get number 0, default true, selected false, stroke and pattern 0,
        /// and the unit strings passed in.
        /// </summary>
        public static DataTable CreateMeasurementMetaDataTable(string tableName, string xunit, string yunit)
        {
            DataTable metaDataTable = new DataTable(tableName);
            DataColumn id = new DataColumn(TRACES_TABLE_ID_COLUMN);
            DataColumn number = new DataColumn(TRACES_TABLE_NUMBER_COLUMN , typeof(int));
            number.DefaultValue = 0;
            DataColumn comment = new DataColumn(TRACES_TABLE_COMMENT_COLUMN);
            DataColumn selected = new DataColumn(TRACES_TABLE_SELECTED_COLUMN, typeof(bool));
            selected.DefaultValue = false;
            DataColumn defaultTrace = new DataColumn(TRACES_TABLE_ACTIVE_COLUMN, typeof(bool));
            defaultTrace.DefaultValue = true;
            DataColumn color = new DataColumn(TRACES_TABLE_COLOR_COLUMN, typeof(int));
            color.DefaultValue = DEFAULT_RESULTS_COLOR.ToArgb();
            DataColumn stroke = new DataColumn(TRACES_TABLE_STROKE_COLUMN, typeof(int));
            stroke.DefaultValue = 0;
            DataColumn pattern = new DataColumn(TRACES_TABLE_PATTERN_COLUMN, typeof(int));
            pattern.DefaultValue = 0;
            DataColumn xUnit = new DataColumn(TRACES_TABLE_XUNIT_COLUMN, typeof(string));
            xUnit.DefaultValue = xunit;
            DataColumn yUnit = new DataColumn(TRACES_TABLE_YUNIT_COLUMN, typeof(string));
            yUnit.DefaultValue = yunit;

            // Columns are added in a different order from their creation: "default" comes before
            // "selected", giving id, no, comment, default, selected, color, stroke, pattern,
            // xunit, yunit.
            metaDataTable.Columns.Add(id);
            metaDataTable.Columns.Add(number);
            metaDataTable.Columns.Add(comment);
            metaDataTable.Columns.Add(defaultTrace);
            metaDataTable.Columns.Add(selected);
            metaDataTable.Columns.Add(color);
            metaDataTable.Columns.Add(stroke);
            metaDataTable.Columns.Add(pattern);
            metaDataTable.Columns.Add(xUnit);
            metaDataTable.Columns.Add(yUnit);
            return metaDataTable;
        }

        /// <summary>
        /// Builds a Results-style metadata schema that matches the trace schema except that it has
        /// no comment column and has an integer "reference" column defaulting to 1.
        /// </summary>
        public static DataTable CreateResultsMetaDataTable(string tableName, string xunit, string yunit)
        {
            DataTable metaDataTable = new DataTable(tableName);
            DataColumn id = new DataColumn(RESULTS_TABLE_ID_COLUMN);
            DataColumn number = new DataColumn(RESULTS_TABLE_NUMBER_COLUMN, typeof(int));
            number.DefaultValue = 0;
            DataColumn selected = new DataColumn(RESULTS_TABLE_SELECTED_COLUMN, typeof(bool));
            selected.DefaultValue = false;
            DataColumn defaultTrace = new DataColumn(RESULTS_TABLE_DEFAULT_COLUMN, typeof(bool));
            defaultTrace.DefaultValue = true;
            DataColumn color = new DataColumn(RESULTS_TABLE_COLOR_COLUMN, typeof(int));
            color.DefaultValue = DEFAULT_RESULTS_COLOR.ToArgb();
            DataColumn stroke = new DataColumn(RESULTS_TABLE_STROKE_COLUMN, typeof(int));
            stroke.DefaultValue = 0;
            DataColumn pattern = new DataColumn(RESULTS_TABLE_PATTERN_COLUMN, typeof(int));
            pattern.DefaultValue = 0;
            DataColumn reference = new DataColumn(RESULTS_TABLE_REFERENCE_COLUMN, typeof(int));
            reference.DefaultValue = 1;
            DataColumn xUnit = new DataColumn(RESULTS_TABLE_XUNIT_COLUMN, typeof(string));
            xUnit.DefaultValue = xunit;
            DataColumn yUnit = new DataColumn(RESULTS_TABLE_YUNIT_COLUMN, typeof(string));
            yUnit.DefaultValue = yunit;

            // The add order is id, no, default, selected, color, stroke, pattern, reference,
            // xunit, yunit.
            metaDataTable.Columns.Add(id);
            metaDataTable.Columns.Add(number);
            metaDataTable.Columns.Add(defaultTrace);
            metaDataTable.Columns.Add(selected);
            metaDataTable.Columns.Add(color);
            metaDataTable.Columns.Add(stroke);
            metaDataTable.Columns.Add(pattern);
            metaDataTable.Columns.Add(reference);
            metaDataTable.Columns.Add(xUnit);
            metaDataTable.Columns.Add(yUnit);
            return metaDataTable;
        }

        /// <summary>
        /// Returns the part of a name before its first underscore. For example, "pos1_hs_r" gives
        /// "pos1", a name without an underscore comes back unchanged, and null gives an empty
        /// string.
        /// </summary>
        public static string CutDataSuffix(string tracename)
        {
            if (tracename == null)
                return string.Empty;

            int index = tracename.IndexOf("_");
            if (index != -1)
                return tracename.Substring(0, index);

            return tracename;
        }

        /// <summary>
        /// Returns the part from the first underscore on, underscore included: "pos1_hs_r" gives
        /// "_hs_r". A name without an underscore comes back whole rather than empty, and null gives
        /// an empty string.
        /// </summary>
        public static string GetDataSuffix(string tracename)
        {
            if (tracename == null)
                return string.Empty;

            int index = tracename.IndexOf("_");
            if (index != -1)
                return tracename.Substring(index);

            return tracename;
        }

        /// <summary>
        /// Finds where filling of a column should resume: the index of the first row whose cell in
        /// columnName is DBNull. If every cell holds a value the result is Rows.Count, and a null
        /// argument gives -1. For example, values in rows 0 and 1 and DBNull in row 2 give 2.
        /// </summary>
        public static int GetRowIndexToContinue(DataTable dataTable, string columnName)
        {
            if (dataTable != null && columnName != null)
            {
                int firstNullCell = 0;
                while (firstNullCell < dataTable.Rows.Count)
                {
                    if (dataTable.Rows[firstNullCell][columnName] != DBNull.Value)
                        firstNullCell++;
                    else
                        break;
                }

                return firstNullCell;
            }

            return -1;
        }

        /// <summary>
        /// Does the same as the string overload but takes a DataColumn. The -1 marker stays only
        /// when an argument is null; otherwise it becomes Rows.Count when no DBNull cell is found.
        /// </summary>
        public static int GetRowIndexToContinue(DataTable dataTable, DataColumn column)
        {
            int index = -1;
            if (dataTable != null && column != null)
            {
                int i = 0;
                while (i < dataTable.Rows.Count)
                {
                    if (dataTable.Rows[i][column] != DBNull.Value)
                        i++;
                    else
                    {
                        index = i;
                        break;
                    }
                }

                if (index == -1)
                    index = dataTable.Rows.Count;
            }
            return index;
        }

        /// <summary>
        /// Returns the row that a value at x position xval should go into, so callers can walk a
        /// table row by row. A negative rowIndex is clamped to 0. An index at or past the end
        /// appends a new row with its x set and moves rowIndex to that row's position. An index
        /// inside the table returns the existing row only if its x matches xval.
        /// </summary>
        public static DataRow GetRowFromDataTable(ref int rowIndex, DataTable dataTable, double xval)
        {
            DataRow row;
            if (rowIndex < 0)
                rowIndex = 0;

            if (rowIndex >= dataTable.Rows.Count)
            {
                row = dataTable.NewRow();
                // Read before Rows.Add, so Rows.Count here equals the index the new row receives.
                rowIndex = dataTable.Rows.Count;
                row[MSMNTDATA_TABLE_X_COLUMN] = xval;
            }
            else
            {
                row = dataTable.Rows[rowIndex];
                int frequencyDigits = 5; // Adjust the accuracy to the extent of offset caused during step intervals
                // Both x values are rounded to five decimals before comparing. For example,
                // 30.000001 and 30.000004 both become 30.00000 and match, while 30.00001 and
                // 30.00002 differ and cause the exception, which stops values from different steps
                // landing in one row.
                if (Math.Round((double)row[MSMNTDATA_TABLE_X_COLUMN], frequencyDigits) != Math.Round(xval, frequencyDigits))
                {
                    throw new Exception("Unable to store data because frequencies (step) doesn't match.");
                }
                return row;
            }

            // NewRow only creates a detached row, so it joins the table only here; the
            // existing-row branch has already returned.
            dataTable.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// Removes the selected rows from the given table
        /// </summary>
        /// 
        /// <param name="rows"> A list of DataRows to remove from the given table</param>
        /// <param name="table"> The DataTable to remove DataRows from</param>
        /// 
        /// <returns>A true statement if successfully removed rows from the table. 
        /// A false statement if an empty list was passed in as the DataRows to remove,
        /// or if the DataRow list or the DataTable is null</returns>
        public static bool RemoveRowsFromTable(List<DataRow> rows, DataTable table)
        {
            if (table != null && rows != null && rows.Count > 0)
            {
                foreach(DataRow row in rows)
                {
                    // Every listed row is removed from the table.
                    table.Rows.Remove(row);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the existing column whenever the name is present, without comparing its type to
        /// columnValueType. A new column is added first and its DefaultValue is set afterwards.
        /// table must not be null, because table.Columns is read without a check.
        /// </summary>
        public static DataColumn CreateColumnIfNeeded(DataTable table, string columnName, Type columnValueType)
        {
            DataColumn column = null;
            if (table.Columns.Contains(columnName))
                return table.Columns[columnName];

            column = new DataColumn(columnName, columnValueType);
            table.Columns.Add(column);
            column.DefaultValue = null;
            return column;
        }

        /// <summary>
        /// Looks up a data table by name and creates it when absent, with only a double "x" column.
        /// The new table is added to the DataSet, so later calls with the same name return the same
        /// instance. A null name or DataSet gives null.
        /// </summary>
        public static DataTable GetDataTableFromDataset(string tableName, DataSet data)
        {
            if (tableName != null && data != null)
            {
                if (!data.Tables.Contains(tableName))
                {
                    DataTable table = new DataTable(tableName);
                    DataColumn column = new DataColumn(MSMNTDATA_TABLE_X_COLUMN, typeof(double));
                    column.DefaultValue = null;
                    table.Columns.Add(column);
                    data.Tables.Add(table);
                    return table;
                }
                else
                    return data.Tables[tableName];
            }
            return null;
        }

        /// <summary>
        /// Removes every row whose id starts with the given id, so a position ID also takes its
        /// suffixed entries: "pos1" removes "pos1", "pos1_hs" and also "pos10".
        /// </summary>
        public static void RemoveRowsLikeID(DataTable table, string id)
        {
            List<DataRow> rows = new List<DataRow>();

            if (table != null && id != null && table.Columns.Contains("id"))
            {
                // Matching rows are only collected here and removed in the second loop, because
                // removing from Rows while enumerating it would make the enumerator throw.
                foreach (DataRow row in table.Rows)
                {
                    string rowID = (string)row["id"];
                    if (rowID.StartsWith(id))
                        rows.Add(row);
                }
            }

            foreach (DataRow row in rows)
            {
                table.Rows.Remove(row);
            }
        }

        /// <summary>
        /// Removes trace columns from the data table named positionID. Each entry in traceNumbers
        /// is removed as the column named by that number, if present, and the remaining columns
        /// after "x" at index 0 are then renamed 1, 2, 3 in order.
        /// </summary>
        public static void RemoveTraceData(DataSet data, string positionID, List<int> traceNumbers)
        {
            if (data != null && positionID != null && traceNumbers != null && traceNumbers.Count > 0)
            {
                string id = positionID;
                if (data.Tables.Contains(id))
                {
                    DataTable table = data.Tables[id];
                    foreach (int traceNumber in traceNumbers)
                    {
                        if (table.Columns.Contains(Convert.ToString(traceNumber)))
                            table.Columns.Remove(Convert.ToString(traceNumber));
                    }

                    // For example, columns x, 1, 2, 3 with trace 2 removed become x, 1, 3 and then
                    // x, 1, 2. If only "x" is left, the whole table is dropped from the DataSet.
                    if (table.Columns.Count > 1)  // Update Column Headings
                    {
                        int columnNumber = 1;
                        for (int index = 1; index < table.Columns.Count; index++)
                        {
                            table.Columns[index].ColumnName = Convert.ToString(columnNumber);
                            columnNumber++;
                        }
                    }
                    else // remove table if no trace columns held
                        data.Tables.Remove(table);
                }
            }
        }

        /// <summary>
        /// Deletes metadata rows for the given position and trace numbers, then renumbers the
        /// position's remaining rows from 1, just as RemoveTraceData renumbers data columns. It
        /// returns how many rows remain for the position, or 0 when arguments are missing, the
        /// table is absent or nothing is left.
        /// </summary>
        public static int RemoveTraceMetadata(DataSet data, string tableName, string positionID, List<int> traceNumbers)
        {
            if (data != null && positionID != null && traceNumbers != null && traceNumbers.Count > 0)
            {
                if (data.Tables.Contains(tableName))
                {
                    DataTable table = data.Tables[tableName];

                    // Correction of wrong Defaulttrace value
                    bool deletedTraceIsDefault = false;

                    string filter;
                    DataRow[] rows;
                    foreach (int traceNumber in traceNumbers)
                    {
                        // Builds a filter such as "id = 'pos1' AND no = '3'" from the shared
                        // column names; only the first matching row is removed for each number.
                        filter = string.Format("{0} = '{1}' AND {2} = '{3}'", POSITIONS_TABLE_ID_COLUMN, positionID,
                            RESULTS_TABLE_NUMBER_COLUMN, traceNumber);

                        rows = table.Select(filter);
                        if (rows.Length > 0)
                        {
                            DataRow row = rows[0];
                            // Correction of wrong Defaulttrace value
                            deletedTraceIsDefault |= (bool)row[RESULTS_TABLE_DEFAULT_COLUMN];

                            table.Rows.Remove(row);
                        }
                    }

                    // Update the Row values
                    filter = string.Format("{0} = '{1}'", POSITIONS_TABLE_ID_COLUMN, positionID);
                    rows = table.Select(filter);
                    if (rows.Length > 0)
                    {
                        int traceNumber = 1; // Baseline = 0; Traces > 0; Results < 0
                        foreach (DataRow row in rows)
                        {
                            // Numbers are assigned in the order Select returns the rows. For
                            // example, traces 1, 2 and 3 with 2 deleted leave the rows formerly
                            // numbered 1 and 3, now numbered 1 and 2.
                            row[RESULTS_TABLE_NUMBER_COLUMN] = traceNumber++;
                        }
                        // Correction of wrong Defaulttrace value
                        if (deletedTraceIsDefault)
                        {
                            // When the default trace was deleted, the last remaining row becomes
                            // both default and selected, so the position keeps a default for
                            // GetDefaultTraceNumber.
                            DataRow row = rows[rows.Length - 1];
                            row[RESULTS_TABLE_DEFAULT_COLUMN] = true;
                            row[RESULTS_TABLE_SELECTED_COLUMN] = true;
                        }

                        return rows.Length;
                    }
                }
            }

            return 0;
        }

        public static DataRow ExistsMetadataTableRow(DataSet data, string tableName, string recordID, int traceNumber)
        {
            // Looks up the table by name only after Contains has confirmed it exists, so
            // GetDataTableFromDataset never creates an empty table here. A trace number of 0 or
            // less returns null, so the baseline number 0 is never matched.
            if (data != null && traceNumber > 0 && data.Tables.Contains(tableName) && recordID != null)
                return ExistsMetadataTableRow(GetDataTableFromDataset(tableName,data), recordID, traceNumber);
            return null;
        }

        /// <summary>
        /// Returns the first metadata row whose id equals recordID exactly and whose "no" equals
        /// traceNumber. It gives null when no row matches, when traceNumber is not positive, or
        /// when an argument is null.
        /// </summary>
        public static DataRow ExistsMetadataTableRow(DataTable metaDataTable, string recordID, int traceNumber)
        {
            string filter;
            if (metaDataTable != null && traceNumber > 0 && recordID != null)
            {
                filter = string.Format("{0} = '{1}' AND {2} = '{3}'", POSITIONS_TABLE_ID_COLUMN, recordID,
                        RESULTS_TABLE_NUMBER_COLUMN, traceNumber);

                DataRow[] rows = metaDataTable.Select(filter);
                if (rows.Length > 0)
                    return rows[0];
            }

            return null;
        }

        public static bool ExistsResult(DataSet dataset, string resultId)
        {
            DataTable resultsTable;

            // The DataTableCollection indexer returns null for a missing table, so a DataSet
            // without a Results table yields false.
            resultsTable = dataset.Tables[RESULTS_TABLE];

            if (resultsTable != null)
            {
                foreach (DataRow row in resultsTable.Rows)
                {
                    string id = (string)row[POSITIONS_TABLE_ID_COLUMN];
                    // The test is a suffix match, so a resultId such as "_r" is found in an id
                    // such as "pos1_r".
                    if (id != null && id.EndsWith(resultId))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the xunit and yunit strings of the matching metadata row, in that order, or null
        /// when ExistsMetadataTableRow finds no row.
        /// </summary>
        public static string[] getTraceUnits(DataSet data, string tableName, string recordID, int traceNumber)
        {
            DataRow row = ExistsMetadataTableRow(data, tableName, recordID, traceNumber);
            if (row != null)
                return new string[2] { (string)row[RESULTS_TABLE_XUNIT_COLUMN], (string)row[RESULTS_TABLE_YUNIT_COLUMN] };

            return null;
        }

        public static string getTraceComment(DataSet data, string recordID, int traceNumber)
        {
            // Always reads the Traces table, because the Results schema has no comment column. A
            // DBNull comment is returned as null, the same as a missing row.
            DataRow row = ExistsMetadataTableRow(data, TRACES_TABLE, recordID, traceNumber);
            if (row != null)
            {
                if ((row[TRACES_TABLE_COMMENT_COLUMN] is DBNull))
                    return null;
                else
                    return (string)row[TRACES_TABLE_COMMENT_COLUMN];
            }

            return null;
        }

        /// <summary>
        /// Writes both unit strings into the matching metadata row; when no row is found, nothing
        /// changes and no error is raised.
        /// </summary>
        public static void setTraceUnits(string xunit, string yunit, DataSet data, string tableName, string recordID, int traceNumber)
        {
            DataRow row = ExistsMetadataTableRow(data, tableName, recordID, traceNumber);
            if (row != null)
            {
                row[RESULTS_TABLE_XUNIT_COLUMN] = xunit;
                row[RESULTS_TABLE_YUNIT_COLUMN] = yunit;

            }
        }

        /// <summary>
        /// Get used tracenumbers for a measurement.
        /// </summary>
        /// 
        /// <param name="data">A <see cref="T:DataSet"/> containing DataTables to retrieve number from.</param>
        /// <param name="positionID">Id of the measurement</param>
        /// 
        /// <returns>A <see cref="T:List<int>"/> with the tracenumbers. (List is empty if nothing found)</returns>
        /// 
        /// <remarks>
        /// This method gets used tracenumbers for the specified position. Search range is the traces table.
        /// </remarks>
        public static List<int> GetTraceNumbersForPosition(DataSet data, string positionID)
        {
            List<int> traceNumberList = new List<int>();

            if (data != null && positionID != null)
            {
                // Matches the id exactly, unlike the prefix and suffix matches used elsewhere, so
                // suffixed entries of the position are not included.
                DataTable metaDataTable = data.Tables[TRACES_TABLE];

                string filter = string.Format("{0} = '{1}'", POSITIONS_TABLE_ID_COLUMN, positionID);

                foreach (DataRow row in metaDataTable.Select(filter))
                {
                    // Numbers are returned in the order Select yields them, unsorted.
                    traceNumberList.Add((int)row[RESULTS_TABLE_NUMBER_COLUMN]);
                }
            }

            return traceNumberList;
        }

        public static int GetDefaultTraceNumber(string positionID, DataSet dataset, string metaDataTableName)
        {
            // Only a null table name throws. A null position or DataSet returns -1 instead.
            if (metaDataTableName == null)
                throw new ArgumentNullException("metaDataTableName");

            if (positionID != null && dataset != null)
            {
                DataRow[] rows = dataset.Tables[metaDataTableName].Select("id = '" + positionID + "' AND default = True");

                // Exactly one row may be flagged default for the position. Zero rows, or more than
                // one, raise the exception rather than return a number.
                if (rows.Length == 1)
                {
                    return (int)rows[0]["no"];
                }
                else
                    throw new Exception("Position measurement doesn't contains default trace! [MeasurtementPositionWrapper.GetDefaultTraceNumber]");
            }

            return -1;
        }

        /// <summary>
        /// Makes traceNumber the only default and selected row for the position: its row gets both
        /// flags set to true and every other row with the same id gets both set to false. A null
        /// DataSet, table name or position, or a number below 1, returns with nothing changed.
        /// </summary>
        public static void setDefaultTrace(string positionID, int traceNumber, DataSet dataset, string metaDataTableName)
        {
            if (dataset != null)
            {
                if (metaDataTableName == null)
                    return;

                if ((traceNumber < 1) || (positionID == null))
                    return;

                foreach (DataRow row in dataset.Tables[metaDataTableName].Rows)
                {
                    // Equals on the boxed cell value requires an exact string match. A DBNull id
                    // never equals the position and is skipped.
                    if (!row["id"].Equals(positionID))
                        continue;

                    // The boxed int in "no" equals the int argument only when the values are the
                    // same, because the column is typed int.
                    if (row["no"].Equals(traceNumber))
                    {
                        row["default"] = true;
                        row["selected"] = true;
                    }
                    else
                    {
                        row["default"] = false;
                        row["selected"] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether the first Positions row with exactly this id has finished equal to true.
        /// A missing table, a missing id, a DBNull cell or false all give false, and any later rows
        /// with the same id are not checked.
        /// </summary>
        public static bool isMsmntFinished(string measurementID, DataSet data)
        {
            bool finished = false;

            if (measurementID != null && data != null)
            {
                DataTable positionsTable = (DataTable)data.Tables[POSITIONS_TABLE];
                if (positionsTable != null)
                {
                    foreach (DataRow row in positionsTable.Rows)
                    {
                        if (row[POSITIONS_TABLE_ID_COLUMN].Equals(measurementID))
                        {
                            if (!row[POSITIONS_TABLE_FINISHED_COLUMN].Equals(true))
                                break;
                            finished = true;
                            break;
                        }
                    }
                }
            }

            return finished;
        }

        /// <summary>
        /// Get all measurement trace identifiers
        /// </summary>
        /// 
        /// <param name="metadataTable">Metadata table to extract the trace IDs from</param>
        /// <param name="measurementID">Id of the measurement identifiers to fetch</param>
        /// 
        /// <returns>A List of Strings, containing all the measurement trace identifiers</returns>
        public static List<string> GetTraceIDsForMeasurement(DataTable metadataTable, string measurementID)
        {
            // Keeps duplicate ids, passing false for uniqueIdsOnly.
            return GetTraceIDsForMeasurement(metadataTable, measurementID, false);
        }

        /// <summary>
        /// Get all measurement trace identifiers
        /// </summary>
        /// 
        /// <param name="metadataTable">Metadata table to extract the trace IDs from</param>
        /// <param name="measurementID">Id of the measurement identifiers to fetch</param>
        /// <param name="uniqueIdsOnly">Get only unique Ids</param>
        /// 
        /// <returns>A List of Strings, containing all the measurement trace identifiers</returns>
        public static List<string> GetTraceIDsForMeasurement(DataTable metadataTable, string measurementID, bool uniqueIdsOnly)
        {
            List<string> retList = new List<string>();

            if (metadataTable != null && measurementID != null)
            {
                foreach (DataRow row in metadataTable.Rows)
                {
                    string ID = (string)row[POSITIONS_TABLE_ID_COLUMN];

                    // Uses a prefix match, so suffixed ids such as "pos1_hs" count as belonging to
                    // "pos1". Rows are visited in table order, and with uniqueIdsOnly each id is
                    // kept only at its first occurrence, found by a linear Contains check.
                    if (ID.StartsWith(measurementID))
                    {
                        if (uniqueIdsOnly)
                        {
                            if (!retList.Contains(ID))
                                retList.Add(ID);
                        }
                        else
                            retList.Add(ID);
                    }
                }
            }

            return retList;
        }
    }
}
