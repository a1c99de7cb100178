/*
 * Manages trace data for measurement positions kept in a DataSet. Each position has a table named
 * by its ID, holding an x column followed by y columns named 1, 2, 3 and so on, and each trace may
 * have a height scan table whose name comes from CreateHeightScanDataTableName.
 * CopyTraceWithHeightScanData reads one trace's points, units and comment into a copy object and
 * attaches its height scan table. RemoveTraceData drops traces and their height scan tables, then
 * renumbers the remaining columns and tables so numbering stays contiguous. The other methods
 * trim, delete or test for height scan tables by the same naming rule.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

using System.ComponentModel;
using Daltalix.Common;

using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.MsmntLogic
{
    /// <summary>
    /// All members are static and keep no state; they read and change only the DataSet passed in.
    /// </summary>
    public class MeasurementWorkerHeightScan
    {

        #region Height scan methods

        /// <summary>
        /// Returns null when dataset or positionID is null or the position has no table. Otherwise
        /// it returns a copy, even when that copy holds no points.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TraceCopyObject CopyTraceWithHeightScanData(string positionID, int traceNumber, DataSet dataset)
        {
            String positionIDCopy;
            HightScanTraceCopyObject copyObj;

            if (dataset != null && positionID != null)
            {
                positionIDCopy = positionID;

                copyObj = new HightScanTraceCopyObject();
                String[] traceUnits = (String[])Daltalix.Measurement.Settings.Data.getTraceUnits(dataset, "Traces", positionID, traceNumber);

                // getTraceUnits is read as the x unit at index 0 and the y unit at index 1; when
                // it returns null, both units stay unset.
                if (traceUnits != null)
                {
                    copyObj.XDataUnit = traceUnits[0];
                    copyObj.YDataUnit = traceUnits[1];
                }

                // For trace 2 the comment becomes "<position name> - Trace 2", and ":
                // <description>" is appended when a trace description exists.
                copyObj.Comment = String.Format("{0} - Trace {1}", MeasurementWorker.GetPositionName(positionID, dataset), traceNumber);

                //add trace description
                String traceComment = (String)Daltalix.Measurement.Settings.Data.getTraceComment(dataset, positionID, traceNumber);
                if (!String.IsNullOrEmpty(traceComment))
                    copyObj.Comment = copyObj.Comment + ": " + traceComment;

                copyObj.TraceNumber = traceNumber;

                if (dataset.Tables.Contains(positionIDCopy))
                {
                    DataTable positionTable = dataset.Tables[positionIDCopy];

                    // Points are copied only when both the trace column and the x column exist;
                    // otherwise the copy carries units and comment but no points.
                    if (positionTable.Columns.Contains(traceNumber.ToString()) && positionTable.Columns.Contains("x"))
                    {
                        foreach (DataRow row in positionTable.Rows)
                        {
                            double x = (double)row["x"];
                            // row[traceNumber] indexes by column position, not by name. With x at
                            // position 0 and traces numbered contiguously from 1, as
                            // RemoveTraceData keeps them, position 2 is the column named "2".
                            // Cells must hold doubles or the casts throw.
                            double y = (double)row[traceNumber];
                            copyObj.Add(x, y);
                        }
                    }

                    // The same DataTable instance is attached, and it also stays in the dataset.
                    String heighScanDataTableName = CreateHeightScanDataTableName(positionID, traceNumber);
                    if (dataset.Tables.Contains(heighScanDataTableName))
                        copyObj.HeightScanDataTable = dataset.Tables[heighScanDataTableName];

                    return copyObj;
                }

            }

            return null;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveTraceData(string positionID, List<int> traceNumbers, DataSet dataset)
        {
            // A null or empty trace list, a null dataset or a null ID leaves the dataset
            // untouched.
            if (dataset != null && positionID != null && traceNumbers != null && traceNumbers.Count > 0)
            {
                String positionIDCopy = positionID;

                if (dataset.Tables.Contains(positionIDCopy))
                {
                    DataTable positionTable = dataset.Tables[positionIDCopy];

                    foreach (Int32 traceNumber in traceNumbers)
                    {
                        // A trace number with no matching column is skipped for column removal,
                        // but any height scan table under that number is still discarded.
                        if (positionTable.Columns.Contains(traceNumber.ToString()))
                        {
                            positionTable.Columns.Remove(traceNumber.ToString());
                        }

                        //discard any height scan data that is available
                        DiscardHeightScanData(dataset, positionID, traceNumber);
                        
                    }

                    //restructure remaining traces, as needed

                    //Position table contains x column, and y traces
                    //If y traces are not numbered in sequence, renumber them

                    //more than just x column available in this position
                    if (positionTable.Columns.Count > 1)
                    {
                        // Example: with traces 1, 2 and 3, removing 2 leaves columns x, 1, 3. At
                        // col 2, tn is 3 and the expected number is 2, so column "3" becomes "2"
                        // and table P_hs3 becomes P_hs2. This assumes column 0 is x and every
                        // other column has an integer name, or Int32.Parse throws.
                        int expectedTraceNumber = 1;

                        //start at 1 for first y trace
                        for (int col = 1; col < positionTable.Columns.Count; col++)
                        {
                            //Convert numerical column name to number, make sure it is a number in right sequence
                            int tn = Int32.Parse(positionTable.Columns[col].ColumnName);
                            if (tn != expectedTraceNumber)
                            {
                                positionTable.Columns[col].ColumnName = expectedTraceNumber.ToString();

                                //update height scan data table, if available
                                String hsTableName = CreateHeightScanDataTableName(positionID, tn);
                                // The height scan table is renamed together with its column, so
                                // the trace number keeps linking the two.
                                if (dataset.Tables.Contains(hsTableName))
                                {
                                    dataset.Tables[hsTableName].TableName = CreateHeightScanDataTableName(positionID, expectedTraceNumber);
                                }
                                
                            }

                            expectedTraceNumber++;
                        }
                    }
                    else
                    {
                        //x columns only, nothing else
                        dataset.Tables.Remove(positionTable);
                    }

                }

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String CreateHeightScanDataTableName(String positionID, int traceNumber)
        {
            // Example: position "P1" with trace 3 gives "P1_hs3", and a null ID gives null.
            // ConsolidateHeightScanData and DiscardHeightScanData build this same name inline.
            return positionID == null ? null : positionID + "_hs" + traceNumber;
        }

        /// <summary>
        /// Consolidate and trim (where needed) height scan data actually used in this resuilt.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ConsolidateHeightScanData(DataSet data, string currentPositionID, int currentTraceNo)
        {
            // A null dataset or a null position ID throws ArgumentNullException; a missing height
            // scan table is simply left alone.
            if (data != null)
            {
                if (currentPositionID != null)
                {

                    string heightScanDataTableName = currentPositionID + "_hs" + currentTraceNo;

                    if (data.Tables.Contains(heightScanDataTableName))
                    {
                        // The local reference stays usable after DiscardHeightScanData removes the
                        // table from the dataset, so the scan below still runs on it.
                        DataTable heightScanTable = data.Tables[heightScanDataTableName];
                        //verify that at least two data columns were used
                        if (heightScanTable.Columns.Count < 2)
                        {
                            //throw away cropped h. scan data table
                            DiscardHeightScanData(data, currentPositionID, currentTraceNo);

                        }

                        //remove the first column holding a default value
                        foreach (DataColumn column in heightScanTable.Columns)
                        {
                            // The first column with any row equal to its DefaultValue is removed.
                            // The method then returns at once, so each call removes at most one
                            // column, and the enumeration of the Columns collection it just
                            // changed goes no further.
                            foreach (DataRow row in heightScanTable.Rows)
                            {
                                if (object.Equals(row[column], column.DefaultValue))
                                {
                                    heightScanTable.Columns.Remove(column);
                                    //throw away the table if fewer than two data columns remain
                                    if (heightScanTable.Columns.Count < 2)
                                        DiscardHeightScanData(data, currentPositionID, currentTraceNo);
                                    return;
                                }
                            }
                        }
                    }


                }
                else
                    throw new ArgumentNullException("CommandFactory.ConsolidateHeightScanData method allows no null parameters");

            }
            else
                throw new ArgumentNullException("CommandFactory.ConsolidateHeightScanData method allows no null parameters");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DiscardHeightScanData(DataSet data, string currentPositionID, int currentTraceNo)
        {
            // Removing a table that is not present is not an error; only null arguments throw.
            if (data != null)
            {
                if (currentPositionID != null)
                {

                    string heightScanDataTableName = currentPositionID + "_hs" + currentTraceNo;

                    if (data.Tables.Contains(heightScanDataTableName))
                    {
                        data.Tables.Remove(heightScanDataTableName);
                    }


                }
                else
                    throw new ArgumentNullException("CommandFactory.DiscardHeightScanData method allows no null parameters");

            }
            else
                throw new ArgumentNullException("CommandFactory.DiscardHeightScanData method allows no null parameters");

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckIfHeightScanPerformed(DataSet data, string positionID)
        {
            if (data != null)
            {
                if (positionID != null)
                {
                    // Only trace 1's height scan table is checked, so a position counts as scanned
                    // exactly when that table exists, whatever later traces hold.
                    string heightScanDataTableName = CreateHeightScanDataTableName(positionID, 1);
                    return (data.Tables.Contains(heightScanDataTableName));
                }
                else
                  throw new ArgumentNullException("CommandFactory.CheckIfHeightScanPerformed method allows no null parameters");
            }
            else
              throw new ArgumentNullException("CommandFactory.CheckIfHeightScanPerformed method allows no null parameters");

        }
        #endregion

    }

}
