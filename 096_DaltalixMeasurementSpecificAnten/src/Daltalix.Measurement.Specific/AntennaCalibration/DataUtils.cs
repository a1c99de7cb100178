/*
 * Manages evaluation rows in an antenna-calibration positions DataTable and checks whether result
 * data for a measurement exists in a DataSet. CreateNewEvalMeasurement adds four rows per
 * evaluation (Direct, A1-A2, A1-A3, A2-A3), with IDs from Constants.CreateEvalPositionID.
 * GetEvalName strips those same suffixes off a position name to recover the evaluation name.
 * GetLastEvalNumber reads the evaluation number back from the table. ReportDataExists derives a
 * table name per measurement type and tests whether the dataset contains a table by that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Specific.AntennaCalibration
{
    public class DataUtils
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetLastEvalNumber(DataTable positionstable)
        {
            int number = 0;
            string evalID = null;
            if (positionstable != null)
            {
                // evalID is overwritten on every match, so the last matching row in table order
                // wins, not the highest number.
                foreach (DataRow dr in positionstable.Rows)
                {
                    if (dr["id"].ToString().StartsWith("MeasurementEval"))
                    {
                        evalID = dr["id"].ToString();
                    }
                }

                if (evalID != null)
                {
                    evalID = Constants.GetEvaluationIDFromPosID(evalID);
                    // Removing the prefix should leave only digits, and int.Parse throws if it
                    // does not; with a null table or no matching row the result stays 0.
                    number = int.Parse(evalID.Replace("MeasurementEval", ""));
                }
            }

            return number;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CreateNewEvalMeasurement(int evalNumber, string evalName, DataTable positionsTable)
        {
            if (positionsTable == null)
            {
                return null;
            }

            // Index 0 is the Direct position, and its ID also yields the evaluation ID returned to
            // the caller.
            string evalPosID = Constants.CreateEvalPositionID(evalNumber, 0);
            string evalID = Constants.GetEvaluationIDFromPosID(evalPosID);

            // A null evalName still gives a non-null name such as " Direct", because string
            // concatenation treats null as empty.
            FillRow(evalPosID, evalName + " Direct", positionsTable);
            FillRow(Constants.CreateEvalPositionID(evalNumber, 1), evalName + " A1-A2", positionsTable);
            FillRow(Constants.CreateEvalPositionID(evalNumber, 2), evalName + " A1-A3", positionsTable);
            FillRow(Constants.CreateEvalPositionID(evalNumber, 3), evalName + " A2-A3", positionsTable);

            return evalID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetEvalName(string positionName)
        {
            if (positionName == null)
            {
                return positionName;
            }

            // Each branch removes a known suffix plus trailing spaces, e.g. "Eval 2 A1-A3" becomes
            // "Eval 2"; names without a known suffix are returned unchanged.
            if (positionName.EndsWith("Direct"))
            {
                return positionName.Remove(positionName.Length - "Direct".Length).TrimEnd();
            }
            else if (positionName.EndsWith("A1-A2"))
            {
                return positionName.Remove(positionName.Length - "A1-A2".Length).TrimEnd();
            }
            else if (positionName.EndsWith("A1-A3"))
            {
                return positionName.Remove(positionName.Length - "A1-A3".Length).TrimEnd();
            }
            else if (positionName.EndsWith("A2-A3"))
            {
                return positionName.Remove(positionName.Length - "A2-A3".Length).TrimEnd();
            }

            return positionName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FillRow(string ID, string position, DataTable table)
        {
            DataRow dr = null;
            // Any null argument adds nothing and raises no error; the table must have id, position
            // and finished columns.
            if (ID != null && position != null && table != null)
            {
                dr = table.NewRow();
                dr["id"] = ID;
                dr["position"] = position;
                dr["finished"] = false;
                table.Rows.Add(dr);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ReportDataExists(DataSet dataset, MEASUREMENT_TYPE msmntType, int afNumber, int evalNumber)
        {
            DataTable positionsTable = null;
            string otaID = null, balunID = null, vswrID = null;
            string evalPos = null, evalBalunID = null;
            List<string> vswrIDs = null;

            // afNumber must be 1 to 3 because it is used as a 1-based list index, and for EVAL as
            // the position index, so the Direct position (index 0) is never checked here.
            if (dataset == null || afNumber <= 0 || afNumber >= 4)
            {
                return false;
            }

            positionsTable = (DataTable)dataset.Tables["Positions"];
            if (positionsTable == null)
            {
                return false;
            }

            switch (msmntType)
            {
                case MEASUREMENT_TYPE.AF:
                    // AF results are stored under the trace ID plus "_r"; indexing throws if fewer
                    // than afNumber AF traces exist.
                    otaID = Data.GetTraceIDsForMeasurement(positionsTable, "AF")[afNumber - 1];
                    return dataset.Tables.Contains(string.Format("{0}{1}", otaID, "_r"));
                case MEASUREMENT_TYPE.VSWR:
                    vswrIDs = Data.GetTraceIDsForMeasurement(positionsTable, "VSWR");
                    // An empty VSWR list skips indexing and ends in false.
                    if (vswrIDs.Count != 0)
                    {
                        vswrID = vswrIDs[afNumber - 1];
                        return dataset.Tables.Contains(vswrID);
                    }
                    break;
                case MEASUREMENT_TYPE.BALUN:
                    balunID = Constants.GetBalunResultIDs()[afNumber - 1];
                    return dataset.Tables.Contains(balunID);
                case MEASUREMENT_TYPE.EVAL:
                    evalPos = Constants.CreateEvalPositionID(evalNumber, afNumber);
                    // An evaluation's "_r" table is only looked for once Data.isMsmntFinished
                    // reports that position as finished.
                    if (Data.isMsmntFinished(evalPos, dataset))
                    {
                        evalBalunID = string.Format("{0}{1}", evalPos, "_r");
                        return dataset.Tables.Contains(evalBalunID);
                    }
                    break;
            }

            // Reached for an empty VSWR list, an unfinished evaluation position, or any other
            // measurement type.
            return false;
        }

    }
}
