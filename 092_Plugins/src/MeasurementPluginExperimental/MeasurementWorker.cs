/*
 * Measures a position and derives two tables from its raw trace: a results table (position plus
 * "_r") holding the reference trace minus the measured trace, and a field-strength table (position
 * plus "_fieldstrength") built from antenna and cable-loss factors. Init records the current
 * position and whether the Reference is finished, and builds the frequency-range and factor
 * wrappers from measurementSettings. StartMeasurement calls Init, then hands the settings to a
 * reused measurement performer. ComputeResults relies on the fields Init sets, so Init must run
 * first for the current settings. The remove methods clear both derived tables and their metadata
 * together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public partial class MeasurementWorker : MeasurementWorkerDirHeightScan
    {
        /// <summary>
        /// Holds the settings that Init, InitFactors and StartMeasurement read; assigning a new
        /// value changes no wrapper until Init runs again.
        /// </summary>
        public MeasurementSettings MeasurementSettings
        {
        	get
        	{
        		return this.measurementSettings;
        	}
        	set
        	{
        		this.measurementSettings = value;
        	}
        }

        /// <summary>
        /// Must run before ComputeResults: CanComputeResults reads currentPositionID and
        /// referenceMeasured, and ComputeFieldStrength reads the factor wrappers set here. The
        /// Reference wrapper is built only for a position other than Reference, and only once the
        /// Reference measurement is finished.
        /// </summary>
        public override void Init(string positionID)
        {
            currentPositionID = positionID;
            referenceMeasured = isMsmntFinished("Reference");

            frequencyRangeData = new FrequencyRangeWrapper(measurementSettings.FrequencyRange);

            InitFactors(positionID);

            if (currentPositionID != "Reference" && referenceMeasured)
            {
                directMeasurementData = new MeasurementPositionWrapper("Reference", data);
            }
        }

        /// <summary>
        /// Runs Init only when CheckSettings passes and returns that outcome, so on false the
        /// fields from the previous Init stay as they were.
        /// </summary>
        public override bool InitWithSettingsCheck(string positionID)
        {
            bool result;
            result = CheckSettings();
            if (result)
            {
            	Init(positionID);
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the factor wrappers; a setting whose custom name is "None" leaves its wrapper
        /// null. The protective attenuator is used only for the Reference position, so for any
        /// other position its wrapper stays null.
        /// </summary>
        private void InitFactors(string positionID)
        {
            protectiveAttenuatorFactorData = null;
            if (positionID == "Reference")
            {
                if (((GenericPlugin)measurementSettings.ProtectiveAttenuator).getCustomName() != "None")
                {
                    protectiveAttenuatorFactorData = new ProtectiveAttenuatorWrapper((GenericPlugin)measurementSettings.ProtectiveAttenuator);
                }
            }

            if (((GenericPlugin)measurementSettings.CableLossFactor).getCustomName() != "None")
            {
                cableLossFactor = new AFWrapper((GenericPlugin)measurementSettings.CableLossFactor);
            }
            else
            {
                cableLossFactor = null;
            }

            receiveAntennaFactorData = null;
            if (((GenericPlugin)measurementSettings.ReceiveAntennaFactor).getCustomName() != "None")
            {
            	receiveAntennaFactorData = new AFWrapper((GenericPlugin)measurementSettings.ReceiveAntennaFactor);
            }
        }

        /// <summary>
        /// Returns the value unchanged for every frequency, so no factor is applied here;
        /// field-strength factors are added separately in ComputeFieldStrength.
        /// </summary>
        protected  override double addFactor(double val, double freq)
        {
            return val;
        }

        public override void StartMeasurement(string positionID)
        {
            DataSet localData = data;
            if (localData == null)
            {
                return;
            }

            // The next trace number is the column count of the position's table, e.g. a table with
            // 3 columns gives 3; a position without a table starts at 1.
            if (localData.Tables.Contains(positionID) == true)
            {
            	currentTrace = localData.Tables[positionID].Columns.Count;
            }
            else
            {
                currentTrace = 1;
            }

            Init(positionID);

            try
            {
                // The performer is created once and then reused; the settings below are copied on
                // every start so edits made between runs take effect.
                if (msmntPerformer == null)
                {
                	msmntPerformer = (Daltalix.Measurement.MsmntLogic.Generic)CreateMeasurementLogicInstance(Data, DriverPool);
                }

                msmntPerformer.ProtectiveAttenuator = (GenericPlugin)measurementSettings.ProtectiveAttenuator;
                msmntPerformer.FrequencyStep = measurementSettings.FrequencyStep;
                msmntPerformer.FrequencyRange = measurementSettings.FrequencyRange;
                msmntPerformer.ReceiveAntenna = measurementSettings.ReceiveAntenna;
                msmntPerformer.Transmitter = measurementSettings.Transmitter;
                msmntPerformer.Receiver = measurementSettings.Receiver;
                msmntPerformer.Mast = measurementSettings.Mast;

                msmntPerformer.StartMeasurement(positionID);
            }
            catch (Exception exc)
            {
                // The error is shown to the user and logged, then rethrown so the caller still
                // sees the failure.
                Messages.Error(exc.Message);
                Log.Error(exc.StackTrace, exc);
                throw;
            }
        }

        /// <summary>
        /// Clears the given traces from the results table, then from the field-strength table, then
        /// the metadata of both; a null position does nothing.
        /// </summary>
        public override void RemoveResultsData(string positionID, List<int> traceNumbers)
        {
            if (positionID != null)
            {
                string resultsTableName = positionID + "_r";
                Daltalix.Measurement.Settings.Data.RemoveTraceData(data, resultsTableName, traceNumbers);
                RemoveFieldStrengthData(positionID, traceNumbers);
                RemoveResultsMetadata(positionID, traceNumbers);
            }
        }

        private void RemoveFieldStrengthData(string positionID, List<int> traceNumbers)
        {
            if (positionID != null)
            {
                string fTableName = positionID + "_fieldstrength";
                Daltalix.Measurement.Settings.Data.RemoveTraceData(data, fTableName, traceNumbers);
            }
        }

        public override void RemoveResultsMetadata(string positionID, List<int> traceNumbers)
        {
            if (positionID != null)
            {
                Daltalix.Measurement.Settings.Data.RemoveTraceMetadata(data, "Results", positionID + "_r", traceNumbers);
                RemoveFieldStrengthMetadata(positionID, traceNumbers);
            }
        }

        private void RemoveFieldStrengthMetadata(string positionID, List<int> traceNumbers)
        {
            if (positionID != null)
            {
                // Field-strength metadata rows live in the "_fieldstrength" table under the id
                // position plus "_fieldstrength".
                Daltalix.Measurement.Settings.Data.RemoveTraceMetadata(data, "_fieldstrength", positionID + "_fieldstrength", traceNumbers);
            }
        }

        /// <summary>
        /// No results metadata is written for the Reference position; every other position goes to
        /// the base implementation.
        /// </summary>
        public override void StoreResultsMetadata(string positionID, int traceNo)
        {
            if (positionID != "Reference")
            {
                base.StoreResultsMetadata(positionID, traceNo);
            }
        }

        /// <summary>
        /// Adds one metadata row per trace and makes it the only default and selected
        /// field-strength trace of its position; if a row for this trace already exists, nothing
        /// changes.
        /// </summary>
        private void StoreFieldStrengthMetadata(string positionID, int traceNo)
        {
            DataSet dataset = data;
            DataTable resultsInfo = dataset.Tables["_fieldstrength"];
            string traceName = positionID + "_fieldstrength";
            DataRow newRow;

            if (Daltalix.Measurement.Settings.Data.ExistsMetadataTableRow(dataset, "_fieldstrength", traceName, traceNo) != null)
            {
                return;
            }

            newRow = resultsInfo.NewRow();
            newRow["id"] = traceName;
            newRow["no"] = traceNo;
            resultsInfo.Rows.Add(newRow);

            // This loop also clears the row just added, which is why default and selected are set
            // to true only after it.
            foreach (DataRow currentRow in resultsInfo.Rows)
            {
                if (currentRow["id"].Equals(traceName))
                {
                    currentRow["default"] = false;
                    currentRow["selected"] = false;
                }
            }

            newRow["default"] = true;
            newRow["selected"] = true;
            newRow["color"] = GetPositionColor(positionID);
        }

        /// <summary>
        /// Uses the position's default trace number.
        /// </summary>
        public override void ComputeResults(string positionID)
        {
        	ComputeResults(positionID, MeasurementPositionWrapper.GetDefaultTraceNumber(positionID, data));
        }

        /// <summary>
        /// For each frequency row, writes reference minus measured into the results table and the
        /// field strength into the field-strength table, each only when its CanCompute check allows
        /// it.
        /// </summary>
        public override void ComputeResults(string positionID, int traceNumber)
        {
            if (positionID == null)
            {
                return;
            }
            DataSet localData;
            localData = data;
            if (localData == null)
            {
                return;
            }

            bool hasResults = CanComputeResults(positionID, traceNumber);
            bool hasFieldStrength = CanComputeFieldStrength(positionID, traceNumber);
            string traceNo = traceNumber.ToString();

            DataTable resultsDataTable = null;
            MeasurementPositionWrapper pwrapper = null;

            if (hasResults)
            {
                StoreResultsMetadata(positionID, traceNumber);
                resultsDataTable = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(positionID + "_r", localData);
                Daltalix.Measurement.Settings.Data.CreateColumnIfNeeded(resultsDataTable, traceNo, typeof(double));
                pwrapper = GetProperDirectMeasurement(positionID, traceNumber, "Reference");
            }

            DataTable fsResultsDataTable = null;

            if (hasFieldStrength)
            {
                StoreFieldStrengthMetadata(positionID, traceNumber);
                fsResultsDataTable = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(positionID + "_fieldstrength", localData);
                Daltalix.Measurement.Settings.Data.CreateColumnIfNeeded(fsResultsDataTable, traceNo, typeof(double));
            }
            else
            {
                // Without field strength for this trace, any field-strength data and metadata
                // stored earlier for it is removed, e.g. after the antenna factor was set to
                // "None". This runs before the early return below, so it happens even when nothing
                // is computed.
                List<int> traceNumbers = new List<int>(new int[] { traceNumber });
                RemoveFieldStrengthMetadata(positionID, traceNumbers);
                RemoveFieldStrengthData(positionID, traceNumbers);
            }

            if (!hasResults && !hasFieldStrength)
            {
                return;
            }

            int positionNo = 0;
            DataTable measurementTable = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(positionID, data);

            foreach (DataRow rowData in measurementTable.Rows)
            {
                double freq = (double)rowData["x"];
                int rowIndex = positionNo;

                // The first row without a value for this trace ends the whole computation, so
                // later rows are left as they were.
                if (rowData[traceNo].Equals(DBNull.Value))
                {
                    return;
                }

                double METvalue = (double)rowData[traceNo];
                positionNo++;

                if (hasResults)
                {
                    // rowIndex is a copy of positionNo and is passed by reference to both lookups,
                    // so any change the first lookup makes is what the second receives.
                    DataRow resultsFactorRow = Daltalix.Measurement.Settings.Data.GetRowFromDataTable(ref rowIndex, resultsDataTable, freq);
                    // Example: reference -20.1234 and measured -45.5 give 25.3766, stored as
                    // 25.377.
                    double resultValue = pwrapper.GetValueForFrequency(freq) - METvalue;
                    resultsFactorRow[traceNo] = Math.Round(resultValue, 3);
                }

                if (hasFieldStrength)
                {
                    DataRow fieldStrengthRow = Daltalix.Measurement.Settings.Data.GetRowFromDataTable(ref rowIndex, fsResultsDataTable, freq);
                    double FSValue = ComputeFieldStrength(freq, METvalue);
                    // A NaN field strength, which arises when no antenna factor exists for this
                    // frequency, is stored as NaN.
                    fieldStrengthRow[traceNo] = !double.IsNaN(FSValue) ? Math.Round(FSValue, 3) : FSValue;
                }
            }
        }

        /// <summary>
        /// Adds 107, the receive antenna factor and the cable loss to the measured value; e.g. -50
        /// measured, antenna factor 12 and cable loss 2 give 71. A missing cable loss counts as 0,
        /// while a missing antenna factor makes the result NaN. Needs receiveAntennaFactorData,
        /// which CanComputeFieldStrength checks before this is reached.
        /// </summary>
        private double ComputeFieldStrength(double freq, double value)
        {
            double result;
            double cableLossValue;
            double raValue;

            raValue = receiveAntennaFactorData.GetValueForFrequency(freq);

            if (cableLossFactor != null)
            {
                cableLossValue = cableLossFactor.GetValueForFrequency(freq);
                if (double.IsNaN(cableLossValue))
                {
                    cableLossValue = 0.0;
                }
            }
            else
            {
                cableLossValue = 0.0;
            }

            if (!double.IsNaN(raValue))
            {
                result = value + 107 + raValue + cableLossValue;
            }
            else
            {
                result = double.NaN;
            }
            return result;
        }

        /// <summary>
        /// Results need a finished Reference, a current position other than Reference, and a trace
        /// unit that equals the Reference's default trace unit and is dB or dBm. The Reference
        /// check uses currentPositionID from Init, not the positionID argument.
        /// </summary>
        private bool CanComputeResults(string positionID, int traceNo)
        {
            if (currentPositionID == "Reference" || !referenceMeasured || positionID == null)
            {
                return false;
            }

            PositionTraceWrapper referenceTraces = new PositionTraceWrapper("Reference", "Traces", Data);
            // The second unit entry is compared, matching the entry taken from the trace's own
            // units below.
            string referenceUnit = (string)((object[])referenceTraces.GetDefaultTraceUnits())[1];
            string[] traceUnits = (string[])Daltalix.Measurement.Settings.Data.getTraceUnits(Data, "Traces", positionID, traceNo);
            string msmntUnit;

            if (traceUnits != null && traceUnits.Length > 1)
            {
                msmntUnit = traceUnits[1];
            }
            else
            {
                // Without unit metadata for the trace, the performer's data unit is used; with
                // neither, no results are computed.
                if (msmntPerformer == null)
                {
                    return false;
                }
                msmntUnit = (string)msmntPerformer.MeasurementDataUnit;
            }

            if (referenceUnit != msmntUnit)
            {
                return false;
            }

            return msmntUnit == "dBm" || msmntUnit == "dB";
        }

        /// <summary>
        /// Field strength needs a configured receive antenna factor and a trace in dBm, its unit
        /// taken from trace metadata or, failing that, from the performer.
        /// </summary>
        private bool CanComputeFieldStrength(string positionID, int traceNo)
        {
            if (receiveAntennaFactorData == null)
            {
                return false;
            }

            if (positionID == null)
            {
                return false;
            }

            string[] traceUnits = (string[])Daltalix.Measurement.Settings.Data.getTraceUnits(Data, "Traces", positionID, traceNo);

            if (traceUnits != null && traceUnits.Length > 1)
            {
                return traceUnits[1] == "dBm";
            }

            if (msmntPerformer == null)
            {
                return false;
            }

            return (string)msmntPerformer.MeasurementDataUnit == "dBm";
        }

        /// <summary>
        /// Answers whether a trace is in dBm with the same unit lookup as CanComputeFieldStrength,
        /// but without requiring an antenna factor.
        /// </summary>
        private bool IsDbmTrace(string positionID, int traceNo)
        {
            string[] traceUnits;

            if (positionID == null) return false;

            traceUnits = (string[])Daltalix.Measurement.Settings.Data.getTraceUnits(Data, "Traces", positionID, traceNo);

            if (traceUnits != null && traceUnits.Length > 1)
            {
                if (traceUnits[1] == "dBm")
                {
                    return true;
                }
            }
            else
            {
                if (msmntPerformer != null)
                {
                    if ((string)msmntPerformer.MeasurementDataUnit == "dBm")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Names ending in "r" get red and all others blue, returned as an ARGB integer; e.g.
        /// "Reference" ends in "e" and gets blue.
        /// </summary>
        protected override int GetPositionColor(string positionName)
        {
            Color color;

            if (!positionName.EndsWith("r"))
            {
                color = Color.Blue;
            }
            else
            {
                color = Color.Red;
            }
            return color.ToArgb();
        }
    }
}
