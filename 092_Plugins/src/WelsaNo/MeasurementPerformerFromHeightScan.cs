/*
 * Runs and evaluates measurement positions against a stored "Reference" position, writing derived
 * traces into the shared DataSet. StartMeasurement sets the trace counter and calls Init, which
 * builds factor wrappers from MeasurementSettings; it then configures and starts a reused Generic
 * performer. ComputeResults reads a position's raw trace table and, for each frequency row, fills
 * a "_r" table with reference minus measured and a "_fieldstrength" table with measured plus
 * fixed, antenna and cable terms. Which tables are filled depends on trace units and on whether
 * Reference is finished. The store and remove methods keep each derived table's metadata in step
 * with its data.
 */
using System;
using System.Collections.Generic;
using Daltalix.Measurement.MsmntLogic;
using System.Data;
using Daltalix.Measurement.Settings;
using log4net;
using System.Drawing;
using Daltalix.Common;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public class MeasurementWorker : MeasurementWorkerDirHeightScan
    {
        /// <summary>
        /// Must be assigned before Init or StartMeasurement, since both read it without a null
        /// check.
        /// </summary>
        private MeasurementSettings measurementSettings = null;
        /// <summary>
        /// Set in Init; gates whether the direct "_r" result can be computed for a non-Reference
        /// position.
        /// </summary>
        private bool isReferenceMeasured = false;
        public MeasurementSettings MeasurementSettings
        {
            get
            {
                return measurementSettings;
            }
            set
            {
                measurementSettings = value;
            }
        }
        public override void Init(string positionID)
        {
            // The current position must be set first, because the Reference check below and the
            // later computability checks read it.
            base.currentPositionID = positionID;

            isReferenceMeasured = isMsmntFinished("Reference");

            base.frequencyRangeData = new FrequencyRangeWrapper(measurementSettings.FrequencyRange);

            createWrappers(positionID);

            // Only a non-Reference position gets the Reference trace as its direct comparison
            // data, and only once Reference has finished.
            if (currentPositionID != "Reference" && isReferenceMeasured)
            {
                base.directMeasurementData = new MeasurementPositionWrapper("Reference", data);
            }
        }
        public override bool InitWithSettingsCheck(string positionID)
        {
            bool isInputDataOK = CheckSettings();
            if (isInputDataOK)
            {
                Init(positionID);
            }
            return isInputDataOK;
        }
        private void createWrappers(string positionID)
        {
            // Each wrapper is cleared before it is rebuilt, so a wrapper from an earlier position
            // does not survive when the setting is now "None".
            protectiveAttenuatorFactorData = null;
            if (positionID == "Reference")
            {
                // The protective attenuator wrapper is built only for the Reference position.
                if (measurementSettings.ProtectiveAttenuator.getCustomName() != "None")
                    protectiveAttenuatorFactorData = new ProtectiveAttenuatorWrapper(
                        measurementSettings.ProtectiveAttenuator);
            }

            cableLossFactor = null;
            if (measurementSettings.CableLossFactor.getCustomName() != "None")
                cableLossFactor = new AFWrapper(measurementSettings.CableLossFactor);

            // Left null when set to "None"; isFieldStrengthComputable then returns false and no
            // field strength trace is made.
            receiveAntennaFactorData = null;
            if (measurementSettings.ReceiveAntennaFactor.getCustomName() != "None")
            {
                receiveAntennaFactorData = new AFWrapper(
                    measurementSettings.ReceiveAntennaFactor);
            }
        }

        /// <summary>
        /// Returns the value as given and ignores the frequency, so no factor is added here.
        /// </summary>
        protected override double addFactor(double val, double freq)
        {
            return val;
        }


        public override void StartMeasurement(string positionID)
        {
            DataSet ds = data;
            // Without a DataSet nothing is started and no exception is raised.
            if (ds == null)
            {
                return;
            }
            else if (ds.Tables.Contains(positionID))
            {
                currentTrace = ds.Tables[positionID].Columns.Count;
            }
            else
            {
                currentTrace = 1;
            }
            this.Init(positionID);
            try
            {
                // The performer is created once and reused; its settings below are copied again on
                // every start, so later changes to MeasurementSettings take effect.
                if (msmntPerformer == null)
                {
                    msmntPerformer = (Generic)CreateMeasurementLogicInstance(Data, DriverPool);
                }
                msmntPerformer.ProtectiveAttenuator = measurementSettings.ProtectiveAttenuator;


                msmntPerformer.FrequencyStep = measurementSettings.FrequencyStep;
                msmntPerformer.FrequencyRange = measurementSettings.FrequencyRange;
                msmntPerformer.ReceiveAntenna = measurementSettings.ReceiveAntenna;
                msmntPerformer.Transmitter = measurementSettings.Transmitter;
                msmntPerformer.Receiver = measurementSettings.Receiver;
                msmntPerformer.Mast = measurementSettings.Mast;
                msmntPerformer.StartMeasurement(positionID);
            }
            catch (Exception e)
            {
                // The error is shown to the user and logged, then rethrown so the caller still
                // sees the failure.
                Messages.Error(e.Message);
                Log.Error(e.StackTrace, e);
                throw;
            }
        }
        public override void RemoveResultsData(string positionID, List<int> traceNumbers)
        {
            if (positionID != null)
            {
                // Derived traces for a position live in a table named with the "_r" suffix.
                string resultsPositionId = positionID + "_r";

                // remove the traces data
                Daltalix.Measurement.Settings.Data.RemoveTraceData(data, resultsPositionId, traceNumbers);

                // Field strength traces and all related metadata are removed with the direct
                // traces, so no derived table keeps orphaned entries.
                removeFieldStrengthData(positionID, traceNumbers);
                RemoveResultsMetadata(positionID, traceNumbers);
            }
        }

        private void removeFieldStrengthData(string positionID, List<int> traceNumbers)
        {
            if (positionID != null)
            {
                string resultsPositionId = positionID + "_fieldstrength";

                // remove the traces data
                Daltalix.Measurement.Settings.Data.RemoveTraceData(data, resultsPositionId, traceNumbers);
            }
        }

        public override void RemoveResultsMetadata(string positionID, List<int> traceNumbers)
        {
            if (positionID != null)
            {
                // remove the traces data
                Daltalix.Measurement.Settings.Data.RemoveTraceMetadata(data, "Results", positionID + "_r", traceNumbers);

                removeFieldStrengthMetadata(positionID, traceNumbers);
            }
        }

        private void removeFieldStrengthMetadata(string positionID, List<int> traceNumbers)
        {
            if (positionID != null)
            {
                string resultsPositionId = positionID + "_fieldstrength";

                // remove the traces data
                Daltalix.Measurement.Settings.Data.RemoveTraceMetadata(data, "_fieldstrength", resultsPositionId, traceNumbers);
            }
        }

        public override void StoreResultsMetadata(string positionID, int traceNo)
        {
            // Reference gets no direct result, so no results metadata is stored for it.
            if (positionID != "Reference")
            {
                base.StoreResultsMetadata(positionID, traceNo);
            }
        }

        private void storeFieldStrengthMetadata(string positionID, int traceNo)
        {
            DataSet ds = data;
            DataTable dt = (DataTable)ds.Tables["_fieldstrength"];
            string resultsPositionId = positionID + "_fieldstrength";

            // An existing metadata row for this trace makes the call a no-op, so recomputing does
            // not add duplicates.
            if (Daltalix.Measurement.Settings.Data.ExistsMetadataTableRow(ds, "_fieldstrength", resultsPositionId, traceNo) != null)
            {
                return;
            }

            DataRow row = dt.NewRow();
            row["id"] = resultsPositionId;
            row["no"] = traceNo;
            dt.Rows.Add(row);

            // Every row for this id, the new one included, is cleared first; the new trace then
            // becomes the only default and selected one.
            foreach (DataRow r in dt.Rows)
            {
                if (r["id"].Equals(resultsPositionId))
                {
                    r["default"] = false;
                    r["selected"] = false;
                }
            }

            row["default"] = true;
            row["selected"] = true;
            // The colour comes from the plain position name, not the suffixed id.
            row["color"] = GetPositionColor(positionID);
        }
        public override void ComputeResults(string positionID)
        {
            // With no trace given, the position's default trace is evaluated.
            ComputeResults(positionID, MeasurementPositionWrapper.GetDefaultTraceNumber(positionID, data));
        }
        public override void ComputeResults(string positionID, int traceNumber)
        {
            if (positionID == null)
            {
                return;
            }

            DataSet ds = data;
            if (ds == null)
            {
                return;
            }

            bool isDirect = isDirectResultComputable(positionID, traceNumber);
            bool isFieldStrength = isFieldStrengthComputable(positionID, traceNumber);

            // Result columns are named by trace number, so trace 3 writes column "3" in each
            // derived table.
            string columnName = traceNumber.ToString();
            DataTable ftm = null;
            MeasurementPositionWrapper directInput = null;

            if (isDirect)
            {
                StoreResultsMetadata(positionID, traceNumber);
                ftm = (DataTable)Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(positionID + "_r", ds);
                Daltalix.Measurement.Settings.Data.CreateColumnIfNeeded(ftm, columnName, typeof(double));
                directInput = (MeasurementPositionWrapper)GetProperDirectMeasurement(positionID, traceNumber, "Reference");
            }

            DataTable fsm = null;
            if (isFieldStrength)
            {
                storeFieldStrengthMetadata(positionID, traceNumber);
                fsm = (DataTable)Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(positionID + "_fieldstrength", ds);
                Daltalix.Measurement.Settings.Data.CreateColumnIfNeeded(fsm, columnName, typeof(double));
            }
            else
            {
                // When field strength cannot be computed, any earlier field strength data and
                // metadata for this trace are removed.
                List<int> traceNumbers = new List<int> { traceNumber };
                removeFieldStrengthMetadata(positionID, traceNumbers);
                removeFieldStrengthData(positionID, traceNumbers);
            }

            if (!isDirect && !isFieldStrength)
            {
                return;
            }

            // The raw measured table supplies the frequency "x" and the value for this trace in
            // each row.
            DataTable measured = (DataTable)Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(positionID, data);
            int rowNumber = 0;
            foreach (DataRow r in measured.Rows)
            {
                double x = (double)r["x"];
                int index = rowNumber;
                // The loop ends at the first row with no value for this trace; rows already
                // processed keep their results.
                if (r[columnName].Equals(DBNull.Value))
                    return;
                double measuredValue = (double)r[columnName];
                rowNumber++;

                if (isDirect)
                {
                    // index starts at the measured row's position and is passed by reference; the
                    // same variable is used for both lookups, so any change from this call carries
                    // over to the field strength lookup.
                    DataRow ftRow = Daltalix.Measurement.Settings.Data.GetRowFromDataTable(ref index, ftm, x);
                    // Reference value at this frequency minus measured value; a reference of -20
                    // and a measured -35 give 15, rounded to 3 decimals.
                    double dbuvm = directInput.GetValueForFrequency(x) - measuredValue;
                    ftRow[columnName] = Math.Round(dbuvm, 3);
                }

                if (isFieldStrength)
                {
                    // curve #3, field strength
                    DataRow fieldStrengthRow = Daltalix.Measurement.Settings.Data.GetRowFromDataTable(ref index, fsm, x);
                    double currentCorrection = getFactorFieldStrengthCompute(x, measuredValue);
                    fieldStrengthRow[columnName] = currentCorrection != double.NaN ? Math.Round(currentCorrection, 3) : currentCorrection;
                }
            }
        }

        /// <summary>
        /// Sums the measured level, the constant 107, the receive antenna factor and the cable
        /// loss; with -60 measured, factor 12 and loss 2 the result is 61. Callers must ensure
        /// receiveAntennaFactorData is not null.
        /// </summary>
        private double getFactorFieldStrengthCompute(double frequency, double fieldStrengthdBm)
        {
            double attCompensationValue = double.NaN;
            double receiveFactorValue = receiveAntennaFactorData.GetValueForFrequency(frequency);
            // A missing cable loss wrapper adds 0.
            double cableLossFactorValue = 0;

            if (this.cableLossFactor != null)
            {
                cableLossFactorValue = cableLossFactor.GetValueForFrequency(frequency);
            }

            if (receiveFactorValue == double.NaN)
                return attCompensationValue;

            {
                double compensationFactor = 107;

                attCompensationValue = fieldStrengthdBm +
                    compensationFactor + receiveFactorValue + cableLossFactorValue;

            }

            return attCompensationValue;
        }

        /// <summary>
        /// Direct results need a finished Reference, a current position other than Reference, and a
        /// trace unit of dBm or dB that matches the unit of Reference's default trace.
        /// </summary>
        private bool isDirectResultComputable(string positionId, int traceNumber)
        {
            if (currentPositionID == "Reference")
                return false;
            if (!isReferenceMeasured)
                return false;
            if (positionId == null)
                return false;

            // Index 1 of the unit array is the unit compared here, for both the Reference trace
            // and this trace.
            string referenceUnit = new PositionTraceWrapper("Reference", "Traces", Data).GetDefaultTraceUnits()[1];
            string[] units = Daltalix.Measurement.Settings.Data.getTraceUnits(Data, "Traces", positionId, traceNumber);
            if (units != null && units.Length > 1)
            {
                string unit = units[1];
                if (referenceUnit != unit)
                    return false;
                return unit == "dBm" || unit == "dB";
            }

            // When the trace has no stored units, the performer's current data unit is used
            // instead.
            if (msmntPerformer == null)
                return false;
            string performerUnit = msmntPerformer.MeasurementDataUnit;
            if (performerUnit != "dBm" && performerUnit != "dB")
                return false;
            return referenceUnit == performerUnit;
        }

        /// <summary>
        /// Field strength needs a receive antenna factor and a trace measured in dBm; dB traces are
        /// rejected.
        /// </summary>
        private bool isFieldStrengthComputable(string positionId, int traceNumber)
        {
            if (receiveAntennaFactorData == null)
                return false;
            if (positionId == null)
                return false;

            string[] units = Daltalix.Measurement.Settings.Data.getTraceUnits(Data, "Traces", positionId, traceNumber);
            if (units != null && units.Length > 1)
            {
                return units[1] == "dBm";
            }

            if (msmntPerformer == null)
                return false;
            return msmntPerformer.MeasurementDataUnit == "dBm";
        }


        /// <summary>
        /// Blue by default; any name ending in "r" gets red. The colour is returned as a packed
        /// ARGB integer.
        /// </summary>
        protected override int GetPositionColor(string positionName)
        {
            Color color;
            color = Color.Blue;

            if (positionName.EndsWith("r"))
            {
                color = Color.Red;
            }
            return color.ToArgb();


        }
    }
}
