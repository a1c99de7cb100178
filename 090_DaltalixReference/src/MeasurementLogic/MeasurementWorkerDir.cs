/*
 * Specializes the measurement worker for positions measured against the "dir" reference position.
 * Any other position can be initialized only after "dir" has finished, and each trace is written
 * as a column of the position's data table, with rows keyed by X value. On completion, a
 * successful trace gets its metadata stored and results computed. A failed or canceled trace has
 * its trace and results data removed, and the completion event is raised either way. Results rows
 * record which "dir" trace they were computed against, and GetProperDirectMeasurement follows that
 * link to choose the reference data.
 */
using System;
using System.Resources;
using System.Collections.Generic;
using System.Data;

using Daltalix;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using log4net;

namespace Daltalix.Measurement.MsmntLogic
{
    /// <summary>
    /// Performs direct measurements.
    /// </summary>
    public class MeasurementWorkerDir : MeasurementWorker
    {
        #region Fields

        /// <summary>
        /// Measurement data of reference position ("dir").
        /// </summary>
        protected MeasurementPositionWrapper directMeasurementData;

        protected FrequencyRangeWrapper frequencyRangeData;
        /// <summary>
        /// When null, addProtectiveAttenuatorFactor returns every value unchanged.
        /// </summary>
        protected ProtectiveAttenuatorWrapper protectiveAttenuatorFactorData;

        /// <summary>
        /// When true, the attenuator correction applies to every position, not only "dir" and
        /// "Reference".
        /// </summary>
        protected bool forceAddPA;
        #endregion

        #region Constructors

        public MeasurementWorkerDir(System.Data.DataSet data, DeviceDriverPool drivers)
            : base(data, drivers)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// "dir" itself can always go on to the base settings check; any other position is refused
        /// with an info message until "dir" has finished.
        /// </summary>
        public override bool InitWithSettingsCheck(string positionID)
        {
            bool condition = true;

            if (positionID != "dir")
                condition = isDirMsmntFinished();

            if (condition)
                return base.InitWithSettingsCheck(positionID);
            else
            {
                Daltalix.Common.Messages.Info(resourceManager.GetString("errReferenceMeasurementFirst"));
                return false;
            }
        }

        protected bool isDirMsmntFinished()
        {
            return isMsmntFinished("dir");
        }

        public override void msmntPerformer_MeasurementCompleted(object sender, MeasurementCompletedEventArgs ar)
        {
            string message = string.Empty;
            bool success = true;
            List<int> traceNoList;

            // Cleared before any handling below, so the worker counts as idle whatever the
            // outcome.
            measurementRunning = false;

            if (ar.Exception != null)
            {
                message = ar.Exception.Message;

                // Detail stored under the "Exception" key of the exception's Data dictionary is
                // localized and appended on a new line.
                if (ar.Exception.Data.Contains("Exception"))
                    message = message + ": " + Environment.NewLine + LocalizeString(ar.Exception.Data["Exception"].ToString());

                Daltalix.Common.Messages.Error(message);
                success = false;
            }

            // A cancel counts as failure even without an exception, so the partial trace is
            // discarded below.
            if (ar.Status == MeasurementStatus.CANCELED)
                success = false;

            if (success)
            {
                try
                {
                    //mark for user that measurement has finished
                    try
                    {
                        // Any failure of the beep is swallowed so it cannot stop the metadata and
                        // results from being stored.
                        Daltalix.Common.Sound.PlayBeepAsync();
                    }
                    catch
                    {
                    }

                    //direct measurement store measurement metadata
                    StoreTraceMetadata(currentPositionID, currentTrace, ar.XDataUnit, ar.YDataUnit);
                    ComputeResults(currentPositionID, currentTrace);

                }
                catch (Exception exc)
                {
                    Daltalix.Common.Messages.Error(exc.Message);
                    Daltalix.Common.Log.Error("Error occured during measurement metadata storing", exc);
                }
            }
            else
            {
                //remove data
                traceNoList = new List<int>() { currentTrace };
                // Only the current trace number is removed, from both the trace data and the
                // results data.
                RemoveTraceData(currentPositionID, traceNoList);
                RemoveResultsData(currentPositionID, traceNoList);
            }

            // Raised on success and on failure alike, after storing or cleanup is done.
            OnMeasurementCompleted(ar);
        }

        protected override int StoreTraceData(string positionID, int traceNumber, IMeasurementData measurementData)
        {
            string positionId = string.Empty;
            DataSet myData = null;
            DataTable myTable = null;
            DataRow row;
            int rowIndex;

            if (positionID == null || measurementData == null)
                return traceNumber;

            positionId = positionID;
            myData = data;

            if (myData == null)
                return traceNumber;

            myTable = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(positionId, myData);

            // -1 means append: a table with three columns gets the new trace column "3".
            if (traceNumber == -1)
                traceNumber = myTable.Columns.Count;

            Daltalix.Measurement.Settings.Data.CreateColumnIfNeeded(myTable, traceNumber.ToString(), typeof(double));
            // Starts at -2 so the first increment gives -1, which looks up the row where this
            // trace continues; after that it advances by one per sample, and GetRowFromDataTable
            // may adjust it through ref.
            rowIndex = -2;

            for (int i = 0; i < measurementData.Count; i++)
            {
                double tempX = measurementData.XData[i];
                double tempY = measurementData.YData[i];

                rowIndex++;
                if (rowIndex == -1)
                    rowIndex = Daltalix.Measurement.Settings.Data.GetRowIndexToContinue(myTable, traceNumber.ToString());

                row = Daltalix.Measurement.Settings.Data.GetRowFromDataTable(ref rowIndex, myTable, tempX);

                // The attenuator value is added only for "dir", "Reference" or when forceAddPA is
                // set, and only when the performer reports "dB" or "dBm".
                if (positionID == "dir" || positionID == "Reference" || forceAddPA)
                {
                    if (msmntPerformer != null && (msmntPerformer.MeasurementDataUnit == "dBm" || msmntPerformer.MeasurementDataUnit == "dB"))
                        row[traceNumber] = addProtectiveAttenuatorFactor(tempY, tempX);
                    else
                        row[traceNumber] = tempY;
                }
                else
                    row[traceNumber] = tempY;

                // addFactor reads back the value just stored, so it is applied after any
                // attenuator correction.
                row[traceNumber] = addFactor((double)row[traceNumber], tempX);
            }

            // Results and the status event follow each stored trace, pasted traces included.
            ComputeResults(positionId, traceNumber);
            OnStatusChanged();

            return traceNumber;
        }

        /// <summary>
        /// "dir" traces get no results row. For other positions, a row under positionID + "_r" is
        /// added if none exists yet for this trace and linked to the current default "dir" trace.
        /// </summary>
        public virtual void StoreResultsMetadata(string positionID, int traceNo)
        {
            if (positionID == "dir")
                return;

            DataTable table = data.Tables["Results"];
            string positionId = positionID + "_r";

            //Check existence
            if (Daltalix.Measurement.Settings.Data.ExistsMetadataTableRow(data, "Results", positionId, traceNo) == null)
            {
                DataRow newRow = table.NewRow();
                newRow["id"] = positionId;
                newRow["no"] = traceNo;
                newRow["reference"] = directMeasurementData.DefaultTraceNumber;

                table.Rows.Add(newRow);

                // The new row is already in the table, so this loop clears it too; it is set back
                // to default and selected just below, leaving it the only such row for this id.
                foreach (DataRow oldRow in table.Rows)
                {
                    if (oldRow["id"].Equals(positionId))
                    {
                        oldRow["default"] = false;
                        oldRow["selected"] = false;
                    }
                }

                newRow["default"] = true;
                newRow["selected"] = true;
                newRow["color"] = GetPositionColor(positionID);
            }
        }

        #endregion
        #region OVERRIDEN

        public override void PasteTrace(string positionID, TraceCopyObject traceCopyObject)
        {
            if (traceCopyObject == null || positionID == null || data == null)
                return;

            // -1 appends the pasted trace as a new column, and the number it returns is used for
            // the metadata.
            int traceNo = StoreTraceData(positionID, -1, traceCopyObject);
            StoreTraceMetadata(positionID, traceNo, traceCopyObject.XDataUnit, traceCopyObject.YDataUnit, traceCopyObject.Comment);
        }

        #endregion

        protected double addProtectiveAttenuatorFactor(double val, double freq)
        {
            decimal pa;

            // NaN is passed through, since decimal cannot hold NaN.
            if (protectiveAttenuatorFactorData == null || Double.IsNaN(val))
                return val;

            pa = new decimal(protectiveAttenuatorFactorData.GetValueForFrequency(freq));

            // The sum is done in decimal, so -20.5 plus an attenuator value of 10 gives exactly
            // -10.5.
            return decimal.ToDouble(decimal.Add(new decimal(val), pa));
        }

        protected virtual double addFactor(double val, double freq)
        {
            return val;
        }

        protected MeasurementPositionWrapper GetProperDirectMeasurement(string positionID, int traceNumber)
        {
            return GetProperDirectMeasurement(positionID, traceNumber, "dir");
        }

        protected MeasurementPositionWrapper GetProperDirectMeasurement(string positionID, int traceNumber, string referencePosition)
        {
            int refPosition;
            DataTable dt;
            string selectionString;
            DataRow[] rows;

            // Default trace number of the reference position; -1 means there is no default trace
            // and null is returned.
            refPosition = Daltalix.Measurement.Settings.MeasurementPositionWrapper.GetDefaultTraceNumber(referencePosition, data);

            if (positionID != null)
            {
                if (refPosition > -1)
                {
                    dt = (DataTable)data.Tables["Results"];
                    // Single quotes are doubled so the ID stays a valid string literal in the
                    // DataTable.Select filter.
                    selectionString = string.Format("{0} = '{1}' AND {2} = '{3}'", "id", (positionID + "_r").Replace("'", "''"), "no", traceNumber);
                    rows = dt.Select(selectionString);

                    if (rows.Length == 0)
                    {
                        // With no results row for this trace yet, the current direct measurement
                        // data is used.
                        return directMeasurementData;
                    }
                    else
                    {
                        int reference = (int)rows[0]["reference"];

                        // Results computed against a "dir" trace other than the current default
                        // get a wrapper built for that trace instead.
                        if (refPosition != reference)
                            return new MeasurementPositionWrapper(referencePosition, data, reference);
                        else
                            return directMeasurementData;
                    }
                }
            }

            // Reached when positionID is null or the reference position has no default trace.
            return null;
        }
    }
}
