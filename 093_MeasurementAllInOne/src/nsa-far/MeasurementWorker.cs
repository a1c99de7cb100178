/*
 * Runs one measurement position and turns its raw receiver readings into NSA and deviation tables.
 * StartMeasurement checks that the "dir" reference position has finished, calls Init, then
 * configures a shared Generic performer from the settings and starts it. For positions other than
 * "dir", Init loads the factor wrappers and the "dir" data and builds the theoretical and ideal
 * curves. ComputeResults later reads the position's table and fills the "_r" and "_dsa" tables for
 * one trace. Which formulas apply depends on the measurementStandard string that Init reads from
 * the scan norm settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Base;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    public partial class MeasurementWorker : MeasurementWorkerNSA
    {
        private MeasurementSettings measurementSettings;
        /// <summary>
        /// Site reference factor, set by RefreshMeasurementSettings. It is null when the setting's
        /// custom name is "None". It is read only in the Site Reference and ARC branches.
        /// </summary>
        private AFWrapper siteReferenceFactorData;

        public MeasurementWorker(DataSet data, MeasurementSettings measurementSettings, DeviceDriverPool drivers)
            : base(data, drivers)
        {
            this.measurementSettings = measurementSettings;
        }

        /// <summary>
        /// Gets or sets measurement settings.
        /// </summary>
        public MeasurementSettings MeasurementSettings
        {
            get { return measurementSettings; }
            set { measurementSettings = value; }
        }

        /// <summary>
        /// Checks if the measurement settings are valid for current measurement plugin.
        /// </summary>
        /// <returns>True if settings are valid, otherwise - false.</returns>
        protected override bool CheckSettings()
        {
            // With no settings there is nothing to check, so the settings count as valid.
            // Otherwise the result comes from CheckFactorFiles(false).
            if (measurementSettings != null)
                return MeasurementSettings.CheckFactorFiles(false);
            return true;
        }

        public override void Init(string positionID)
        {
            // The lists are recreated on each call, so the curves from a previous position never
            // mix with the new ones.
            currentPositionID = positionID;
            theoreticalXData = new List<double>();
            theoreticalYData = new List<double>();
            idealXData = new List<double>();
            idealYData = new List<double>();
            frequencyRangeData = new FrequencyRangeWrapper(measurementSettings.FrequencyRange);
            SettingsGroupWrapper standardData = new SettingsGroupWrapper(measurementSettings.ScanNorm);
            // The standard name is the "Standard" parameter of the ScanNorm group. Exact string
            // matches on it select the formula branches below.
            measurementStandard = standardData.GetParameter("Standard").Value.ToString();
            // "dir" is the reference position itself, so it only needs the protective attenuator.
            // Any other position needs the factors and the direct data before
            // ComputeTheoreticalData runs. ComputeIdealData must run after it, because it reads
            // theoreticalYData.
            if (positionID != "dir")
            {
                RefreshMeasurementSettings();
                directMeasurementData = new MeasurementPositionWrapper("dir", data);
                ComputeTheoreticalData();
                ComputeIdealData();
            }
            else
            {
                // A custom name of "None" means no attenuator is configured, so the wrapper is
                // left null.
                if (measurementSettings.ProtectiveAttenuator.getCustomName() == "None")
                {
                    protectiveAttenuatorFactorData = null;
                }
                else
                {
                    protectiveAttenuatorFactorData = new ProtectiveAttenuatorWrapper(measurementSettings.ProtectiveAttenuator.getData());
                }
            }
        }

        /// <summary>
        /// Each factor becomes null when its setting is named "None" and is wrapped otherwise.
        /// GetAntennaFactorsSum counts a null transmit or receive factor as 0.
        /// </summary>
        private void RefreshMeasurementSettings()
        {
            if (measurementSettings.SiteReferenceFreeSpaceFactor.getCustomName() == "None")
            {
                siteReferenceFactorData = null;
            }
            else
            {
                siteReferenceFactorData = new AFWrapper(measurementSettings.SiteReferenceFreeSpaceFactor);
            }
            if (measurementSettings.TransmitAntennaFactor.getCustomName() == "None")
            {
                transmitAntennaFactorData = null;
            }
            else
            {
                transmitAntennaFactorData = new AFWrapper(measurementSettings.TransmitAntennaFactor);
            }
            if (measurementSettings.ReceiveAntennaFactor.getCustomName() == "None")
            {
                receiveAntennaFactorData = null;
            }
            else
            {
                receiveAntennaFactorData = new AFWrapper(measurementSettings.ReceiveAntennaFactor);
            }
        }

        public override void StartMeasurement(string positionID)
        {
            DataSet dataSet = data;
            // With no dataset, the method returns without raising a completed event.
            if (dataSet == null)
            {
                return;
            }
            // The next trace number is the column count of the existing table. For example, a
            // table with columns "x" and "1" gives trace 2. A position with no table starts at
            // trace 1.
            if (dataSet.Tables.Contains(positionID))
            {
                currentTrace = dataSet.Tables[positionID].Columns.Count;
            }
            else
            {
                currentTrace = 1;
            }
            bool referenceMeasured = true;
            // Only non-reference positions depend on a finished "dir" measurement.
            if (positionID != "dir")
            {
                referenceMeasured = isDirMsmntFinished();
            }
            // Without the reference data, the user is informed and a Failed completion is raised.
            // currentPositionID at this point still holds the value from the previous Init.
            if (!referenceMeasured)
            {
                Messages.Info(resourceManager.GetString("errReferenceMeasurementFirst"));
                OnMeasurementCompleted(new MeasurementCompletedEventArgs(currentPositionID, MeasurementStatus.Failed, null));
                return;
            }
            Init(positionID);
            try
            {
                // The performer is created once and reused. Its settings are reassigned on every
                // start, so changes between runs take effect.
                if (msmntPerformer == null)
                {
                    msmntPerformer = (Generic)CreateMeasurementLogicInstance(Data, DriverPool);
                }
                msmntPerformer.ProtectiveAttenuator = measurementSettings.ProtectiveAttenuator;
                msmntPerformer.FrequencyStep = measurementSettings.FrequencyStep;
                msmntPerformer.Limit = measurementSettings.Limit;
                msmntPerformer.TransmitAntenna = measurementSettings.TransmitAntenna;
                msmntPerformer.FrequencyRange = measurementSettings.FrequencyRange;
                msmntPerformer.Transmitter = measurementSettings.Transmitter;
                msmntPerformer.Receiver = measurementSettings.Receiver;
                msmntPerformer.StartMeasurement(positionID);
            }
            catch (Exception e)
            {
                Messages.Error(e.Message);
                Log.Error(e.StackTrace, e);
                OnMeasurementCompleted(new MeasurementCompletedEventArgs(currentPositionID, MeasurementStatus.Failed, null));
            }
        }

        public override void ComputeResults(string position_name, int traceNumber)
        {
            // A null position and the "dir" reference position produce no results.
            if (position_name != null)
            {
                if (position_name != "dir")
                {
                    DataSet dataSet = data;

                    if (dataSet != null)
                    {
                        StoreResultsMetadata(currentPositionID, traceNumber);

                        DataTable nsaTable = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(position_name + "_r", dataSet);
                        DataTable deviationTable = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(position_name + "_dsa", dataSet);

                        // A column for the trace is added to both result tables only when the NSA
                        // table lacks it. This assumes both tables always gain their trace columns
                        // together.
                        if (!nsaTable.Columns.Contains(traceNumber.ToString()))
                        {
                            DataColumn head = new DataColumn(traceNumber.ToString(), typeof(double));
                            head.DefaultValue = null;
                            nsaTable.Columns.Add(head);
                            head = new DataColumn(traceNumber.ToString(), typeof(double));
                            head.DefaultValue = null;
                            deviationTable.Columns.Add(head);
                        }

                        DataTable tbl = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(position_name, dataSet);
                        // Raw values are read from the column named after the trace number, while
                        // "x" holds the frequency.
                        string availableColumns = traceNumber.ToString();
                        int validRows = 0;
                        MeasurementPositionWrapper positionData = (MeasurementPositionWrapper)GetProperDirectMeasurement(position_name, traceNumber);
                        foreach (DataRow row in tbl.Rows)
                        {
                            double freq = (double)(row["x"]);
                            // The lookup index starts at the count of rows processed so far. The
                            // same ref variable is passed to both lookups, so the deviation lookup
                            // starts from wherever the NSA lookup left it.
                            int branchIndex = validRows;
                            DataRow newRow = Daltalix.Measurement.Settings.Data.GetRowFromDataTable(ref branchIndex, nsaTable, freq);
                            DataRow deviationRow = Daltalix.Measurement.Settings.Data.GetRowFromDataTable(ref branchIndex, deviationTable, freq);

                            // Frequencies outside the configured range get NaN in both tables
                            // instead of a computed value.
                            if (freq >= frequencyRangeData.Start && freq <= frequencyRangeData.Stop)
                            {
                                // An empty reading ends the whole computation at once, so later
                                // rows of this trace are left unfilled.
                                if (row[availableColumns].Equals(DBNull.Value))
                                {
                                    return;
                                }
                                double y = (double)(row[availableColumns]);
                                validRows++;

                                double nsa = ComputeNsa(freq, y, positionData);
                                // Results are rounded to three decimals, for example 12.34567
                                // becomes 12.346.
                                newRow[traceNumber] = Math.Round(nsa, 3);
                                double deviation = ComputeDeviation(freq, y, nsa, positionData);
                                deviationRow[traceNumber] = Math.Round(deviation, 3);
                            }
                            else
                            {
                                newRow[traceNumber] = double.NaN;
                                deviationRow[traceNumber] = double.NaN;
                            }
                        }
                    }
                }
            }
        }

        #region General functions

        /// <summary>
        /// For the two NSA-method standards, the result is reference level minus receiver reading
        /// minus the sum of the transmit and receive antenna factors. For example, reference 10,
        /// reading 30 and factors 20 and 15 give 10 - 30 - 35 = -55. Site Reference, ARC and
        /// unknown standards give NaN.
        /// </summary>
        private double ComputeNsa(double freq, double receiver_value, MeasurementPositionWrapper positionData)
        {
            double nsa = double.NaN;
            double refValue = positionData.GetValueForFrequency(freq);
            if (measurementStandard == "CISPR 16-1-4 ed.2-2007 (Site Reference)" || measurementStandard == "CISPR 16-1-4 (Site Reference)" || measurementStandard == "ARC Transmission Loss Method")
            {
                nsa = double.NaN;
            }
            else if (measurementStandard == "CISPR 16-1-4 (NSA method)" || measurementStandard == "CISPR 16-1-4 ed.2-2007 (NSA method)")
            {
                double af = GetAntennaFactorsSum(measurementStandard, freq);
                nsa = refValue - receiver_value - af;
            }
            return nsa;
        }

        /// <summary>
        /// For the NSA methods, the deviation is the computed NSA minus the theoretical value at
        /// the same frequency. The frequency must exactly equal a generated one, or IndexOf returns
        /// -1 and the indexer throws. For Site Reference and ARC, it is reference level minus
        /// reading minus the site reference factor. Other standards give NaN.
        /// </summary>
        private double ComputeDeviation(double frequency, double receiver_value, double nsaOut, MeasurementPositionWrapper positionData)
        {
            double nsa = double.NaN;
            if (measurementStandard == "CISPR 16-1-4 (NSA method)" || measurementStandard == "CISPR 16-1-4 ed.2-2007 (NSA method)")
            {
                double op = theoreticalYData[theoreticalXData.IndexOf(frequency)];
                nsa = nsaOut - op;
            }
            else if (measurementStandard == "CISPR 16-1-4 ed.2-2007 (Site Reference)" || measurementStandard == "CISPR 16-1-4 (Site Reference)" || measurementStandard == "ARC Transmission Loss Method")
            {
                double refGain = positionData.GetValueForFrequency(frequency);
                double afGain = siteReferenceFactorData.GetValueForFrequency(frequency);
                nsa = refGain - receiver_value - afGain;
            }
            return nsa;
        }

        /// <summary>
        /// Only the two NSA-method standards add the antenna factors. Every other standard yields
        /// 0, and a missing factor adds 0.
        /// </summary>
        private double GetAntennaFactorsSum(string standard, double freq)
        {
            double af_tx = transmitAntennaFactorData == null ? 0.0 : transmitAntennaFactorData.GetValueForFrequency(freq);
            double af_rx = receiveAntennaFactorData == null ? 0.0 : receiveAntennaFactorData.GetValueForFrequency(freq);
            double result;

            if (standard == "CISPR 16-1-4 ed.2-2007 (NSA method)" || standard == "CISPR 16-1-4 (NSA method)")
            {
                result = af_tx + af_rx;
            }
            else if (standard == "ARC Transmission Loss Method" || standard == "CISPR 16-1-4 (Site Reference)")
            {
                result = 0.0;
            }
            else
            {
                result = 0.0;
            }
            return result;
        }

        #endregion

        #region Reference data
        private void ComputeTheoreticalData()
        {
            // The configured distance is divided by 100 before use, for example 300 becomes 3.0.
            double distToSA = (double)(new MeasurementDistanceWrapper(MeasurementSettings.MeasurementDistance).Distance) / 100;
            FrequenciesWrapper frequencies = new FrequenciesWrapper(measurementSettings.FrequencyStep, frequencyRangeData.Start, frequencyRangeData.Stop);
            // The theoretical value is looked up by the first two characters of the position ID,
            // so IDs shorter than two characters make Substring throw.
            string distPosName = currentPositionID.Substring(0, 2);
            // The frequency grid comes from the step and range. ComputeIdealData builds the same
            // grid, which is what lets its IndexOf lookups succeed.
            foreach (double freq in frequencies.Values)
            {
                double singleTheoryVal = Daltalix.Measurement.MsmntLogic.NSAComputationsFAR.ComputeNSATheo(data, distPosName, freq, distToSA);
                theoreticalXData.Add(freq);
                theoreticalYData.Add(singleTheoryVal);
            }
        }

        /// <summary>
        /// Builds the ideal curve on the same frequency grid. For Site Reference and ARC, the value
        /// is the direct level minus the site reference factor. For the NSA methods, it is the
        /// direct level minus the theoretical value minus the antenna factor sum. Any other
        /// standard leaves 0.
        /// </summary>
        private void ComputeIdealData()
        {
            foreach (double frequency in new FrequenciesWrapper(measurementSettings.FrequencyStep, frequencyRangeData.Start, frequencyRangeData.Stop).Values)
            {
                double ideal = 0.0, op = 0.0, af_tx = 0.0;
                if (measurementStandard == "CISPR 16-1-4 (Site Reference)" || measurementStandard == "CISPR 16-1-4 ed.2-2007 (Site Reference)" || measurementStandard == "ARC Transmission Loss Method")
                {
                    af_tx = siteReferenceFactorData.GetValueForFrequency(frequency);
                    ideal = directMeasurementData.GetValueForFrequency(frequency) - af_tx;
                }
                else if (measurementStandard == "CISPR 16-1-4 (NSA method)" || measurementStandard == "CISPR 16-1-4 ed.2-2007 (NSA method)")
                {
                    op = GetAntennaFactorsSum(measurementStandard, frequency);
                    ideal = directMeasurementData.GetValueForFrequency(frequency) - theoreticalYData[theoreticalXData.IndexOf(frequency)] - op;
                }
                idealXData.Add(frequency);
                idealYData.Add(ideal);
            }
        }
        #endregion

        #region Position colors
        /// <summary>
        /// Gets color of data for current position.
        /// </summary>
        /// <param name="positionName">Name of current position.</param>
        /// <returns>Color value of current position in ARGB format.</returns>
        protected override int GetPositionColor(string positionName)
        {
            // The last character of the position name picks the color, checked in the order f, c,
            // r, l, b. "c" and any unmatched ending both give black.
            Color color;
            if (positionName.EndsWith("f"))
            {
                color = Color.Red;
            }
            else if (positionName.EndsWith("c"))
            {
                color = Color.Black;
            }
            else if (positionName.EndsWith("r"))
            {
                color = Color.Blue;
            }
            else if (positionName.EndsWith("l"))
            {
                color = Color.Violet;
            }
            else if (positionName.EndsWith("b"))
            {
                color = Color.Green;
            }
            else
            {
                color = Color.Black;
            }
            return color.ToArgb();
        }


        #endregion
    }
}
