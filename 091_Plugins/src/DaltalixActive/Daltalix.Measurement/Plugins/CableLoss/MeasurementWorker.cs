/*
 * Measures cable loss by treating the "dir" position as the reference, which must be finished
 * before any other position may start. StartMeasurement takes the next trace number from the
 * position table's columns, calls Init to load the frequency range and the reference or attenuator
 * data, then passes the current settings to a reused Generic logic object and starts it.
 * ComputeResults subtracts each in-range measured value from the reference value at the same
 * frequency and writes the rounded difference into the position's "_r" table, or NaN outside the
 * range. Trace colours are chosen from the last letter of the position name.
 */
namespace Daltalix.Measurement.Plugins.CableLoss
{
    using System;
    using System.Data;
    using System.Xml;
    using System.Windows.Forms;
    using System.Collections;
    using Daltalix.Common;
    using Daltalix.Hardware.Common;
    using Daltalix.Measurement.Settings;
    using Daltalix.Measurement.Gui;
    using Daltalix.Measurement.MsmntLogic;

    public class MeasurementWorker : MeasurementWorkerDir
    {
        private MeasurementSettings measurementSettings;

        public MeasurementWorker(DataSet data, MeasurementSettings measurementSettings, DeviceDriverPool drivers)
            : base(data, drivers)
        {
            this.measurementSettings = measurementSettings;
        }

        public MeasurementSettings MeasurementSettings
        {
            set
            {
                measurementSettings = value;
            }
            get
            {
                return measurementSettings;
            }
        }

        /// <summary>
        /// A non-reference position only wraps the stored "dir" data for later comparison and
        /// returns early. Only "dir" loads protective attenuator factors, and an attenuator named
        /// "None" leaves them null.
        /// </summary>
        public override void Init(string positionID)
        {
            currentPositionID = positionID;

            frequencyRangeData = new FrequencyRangeWrapper((XmlElement)measurementSettings.FrequencyRange);

            if (positionID != "dir")
            {
                directMeasurementData = new MeasurementPositionWrapper("dir", data);
                return;
            }

            if (measurementSettings.ProtectiveAttenuator.getCustomName() != "None")
                protectiveAttenuatorFactorData = new ProtectiveAttenuatorWrapper(
                    (DataSet)measurementSettings.ProtectiveAttenuator.getData());
            else
                protectiveAttenuatorFactorData = null;
        }

        public override void StartMeasurement(string positionID)
        {
            DataSet d = data;

            if (d == null)
                return;

            // A position without a table starts at trace 1; otherwise the column count is the next
            // trace, e.g. a table with columns x, 1 and 2 gives trace 3.
            if (!d.Tables.Contains(positionID))
            {
                currentTrace = 1;
            }
            else
            {
                currentTrace = d.Tables[positionID].Columns.Count;
            }

            if (positionID != "dir")
            {
                // Without a finished reference the user is informed and completion is raised with
                // Finished status. The event carries currentPositionID, which still holds the
                // earlier position because Init has not run yet.
                if (isMsmntFinished("dir") == false)
                {
                    string msg = resourceManager.GetString( "errReferenceMeasurementFirst" );
                    Messages.Info(msg);
                    OnMeasurementCompleted( new MeasurementCompletedEventArgs( currentPositionID, MeasurementStatus.Finished, null ) );
                    return;
                }
            }

            Init(positionID);

            try
            {
                // The logic object is created once and reused, so the settings are reapplied on
                // every start and later changes to measurementSettings take effect.
                if (msmntPerformer == null)
                    msmntPerformer = (Generic)CreateMeasurementLogicInstance(this.Data, this.DriverPool);

                msmntPerformer.ProtectiveAttenuator = measurementSettings.ProtectiveAttenuator;
                msmntPerformer.FrequencyStep = measurementSettings.FrequencyStep;
                msmntPerformer.FrequencyRange = measurementSettings.FrequencyRange;
                msmntPerformer.Transmitter = measurementSettings.Transmitter;
                msmntPerformer.Receiver = measurementSettings.Receiver;
                msmntPerformer.StartMeasurement(positionID);
            }
            catch (Exception ex)
            {
                Messages.Error(ex.Message);
                Log.Error(ex.StackTrace, ex);
                // After the error is shown and logged it is rethrown, so the caller still sees the
                // failure.
                throw;
            }
        }

        public override void ComputeResults(string positionID, int traceNumber)
        {
            DataSet d;
            DataTable resultTable;
            DataTable positionTable;
            string resultColumnName;
            int rowIndex;
            int searchIndex;
            MeasurementPositionWrapper measResult;
            IEnumerator ienum;

            // Check the name of the position.
            if (positionID == null)
            {
                return;
            }
            else
            {
                // The directional position is the reference and has no result.
                if (positionID == "dir")
                {
                    return;
                }
            }

            d = data;

            if (d == null)
                return;

            StoreResultsMetadata(currentPositionID, traceNumber);

            // Retrieve the result table.
            resultTable = (DataTable)Settings.Data.GetDataTableFromDataset(positionID + "_r", d);

            // Create the name of the column for results.
            resultColumnName = traceNumber.ToString();
            Settings.Data.CreateColumnIfNeeded(resultTable, resultColumnName, typeof(double));

            // Store the results into a result table.
            positionTable = (DataTable)Settings.Data.GetDataTableFromDataset(positionID, data);
            rowIndex = 0;
            measResult = (MeasurementPositionWrapper)GetProperDirectMeasurement(positionID, traceNumber);

            ienum = positionTable.Rows.GetEnumerator();

            try
            {
                while (ienum.MoveNext())
                {
                    DataRow row = (DataRow)ienum.Current;

                    double frequency = (double)row["x"];

                    // The copy keeps the ref call from altering rowIndex, which counts only
                    // in-range rows that were processed.
                    searchIndex = rowIndex;
                    DataRow resultRow = Settings.Data.GetRowFromDataTable(ref searchIndex, resultTable, frequency);

                    // The bounds are inclusive. With Start 30 and Stop 1000, a row at 1000 is
                    // computed and a row at 1001 gets NaN.
                    if (frequency >= frequencyRangeData.Start && frequency <= frequencyRangeData.Stop)
                    {
                        // The first in-range row without a value for this trace ends the whole
                        // computation, so later rows stay unwritten.
                        if (row[resultColumnName].Equals(DBNull.Value))
                            return;

                        double value = (double)row[resultColumnName];
                        rowIndex++;
                        // Loss is reference minus measured, rounded to three decimals. For
                        // example, a reference of -10.0 and a measurement of -12.3456 give 2.346.
                        resultRow[traceNumber] = Math.Round(measResult.GetValueForFrequency(frequency) - value, 3);
                    }
                    else
                    {
                        resultRow[traceNumber] = double.NaN;
                    }
                }
            }
            finally
            {
                // The enumerator is disposed only if it implements IDisposable, matching what
                // foreach does.
                IDisposable disposable = ienum as IDisposable;

                if (disposable != null)
                    disposable.Dispose();
            }
        }

        protected override int GetPositionColor(string positionName)
        {
            System.Drawing.Color positionColor;

            // Suffixes are tested in the order l, c, b, r, f and the first match wins, so "pos_r"
            // is blue. Any other ending is black, the same as "c".
            if (positionName.EndsWith("l"))
            {
                positionColor = System.Drawing.Color.Violet;
                return positionColor.ToArgb();
            }

            if (positionName.EndsWith("c"))
            {
                positionColor = System.Drawing.Color.Black;
                return positionColor.ToArgb();
            }

            if (positionName.EndsWith("b"))
            {
                positionColor = System.Drawing.Color.Green;
                return positionColor.ToArgb();
            }

            if (positionName.EndsWith("r"))
            {
                positionColor = System.Drawing.Color.Blue;
                return positionColor.ToArgb();
            }

            if (positionName.EndsWith("f"))
            {
                positionColor = System.Drawing.Color.Red;
                return positionColor.ToArgb();
            }
            else
            {
                positionColor = System.Drawing.Color.Black;
                return positionColor.ToArgb();
            }
        }
    }
}
