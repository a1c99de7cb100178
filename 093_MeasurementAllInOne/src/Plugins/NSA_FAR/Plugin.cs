/*
 * Computes normalized site attenuation results and their deviations for one measurement position,
 * using a direct reference trace stored in the "dir" table of the shared DataSet. StartMeasurement
 * picks the trace number and calls Init, which rebuilds the frequency range, the antenna factor
 * tables and the theoretical and ideal curves. It then configures and starts the measurement logic
 * object. ComputeResults later combines each measured row with the direct trace and the factors,
 * according to the selected standard, and writes rounded values into the position's "_r" and
 * "_dsa" tables. Init must run before ComputeResults, because ComputeResults reads the lists and
 * wrappers that Init fills.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Resources;


using Daltalix.Hardware.Common;
using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Base;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.MsmntLogic;


namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    public class MeasurementWorker : MeasurementWorkerNSA
    {
        /// <summary>
        /// Site reference factor table, left null when the setting's custom name is "None". The
        /// Site Reference and ARC branches read it without a null check, so those standards need a
        /// real factor selected.
        /// </summary>
        private AFWrapper siteReferenceFactorData;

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


        /// <summary>
        /// A missing settings object passes the check. Otherwise the result is whatever
        /// CheckFactorFiles(false) returns.
        /// </summary>
        protected override bool CheckSettings()
        {
            if (measurementSettings == null)
                return true;
            if (!measurementSettings.CheckFactorFiles(false))
                return false;
            return true;
        }


        /// <summary>
        /// The curve lists are replaced on every call, so a repeated start does not append to old
        /// data. Non-direct positions load the antenna factors and the direct data before the
        /// curves are generated. GenerateIdealData must follow GenerateTheoreticalData because its
        /// NSA branch looks up theoretical values. The direct position only loads the protective
        /// attenuator factor.
        /// </summary>
        public override void Init(string positionID)
        {
            currentPositionID = positionID;

            // Instantiate the results data structures
            theoreticalXData = new List<double>();
            theoreticalYData = new List<double>();
            idealXData = new List<double>();
            idealYData = new List<double>();

            frequencyRangeData = new FrequencyRangeWrapper(measurementSettings.FrequencyRange);

            SettingsGroupWrapper standardInfo = new SettingsGroupWrapper(measurementSettings.ScanNorm);
            // This standard name selects the formulas in ComputeResultValue, ComputeDsaValue and
            // GenerateIdealData. A name outside their listed cases yields NaN in results and zero
            // in the ideal curve.
            measurementStandard = standardInfo.GetParameter("Standard").Value.ToString();

            if (positionID != "dir")
            {
                InitAntennaFactors();
                directMeasurementData = new MeasurementPositionWrapper("dir", data);
                GenerateTheoreticalData();
                GenerateIdealData();
            }
            else
            {
                if (measurementSettings.ProtectiveAttenuator.getCustomName() != "None")
                    protectiveAttenuatorFactorData = new ProtectiveAttenuatorWrapper(measurementSettings.ProtectiveAttenuator.getData());
                else
                    protectiveAttenuatorFactorData = null;
            }
        }


        /// <summary>
        /// Each factor is reset to null first, so a factor switched to "None" since the last run
        /// does not keep its old table.
        /// </summary>
        private void InitAntennaFactors()
        {
            siteReferenceFactorData = null;
            if (measurementSettings.SiteReferenceFreeSpaceFactor.getCustomName() != "None")
                siteReferenceFactorData = new AFWrapper(measurementSettings.SiteReferenceFreeSpaceFactor);

            transmitAntennaFactorData = null;
            if (measurementSettings.TransmitAntennaFactor.getCustomName() != "None")
                transmitAntennaFactorData = new AFWrapper(measurementSettings.TransmitAntennaFactor);

            receiveAntennaFactorData = null;
            if (measurementSettings.ReceiveAntennaFactor.getCustomName() != "None")
                receiveAntennaFactorData = new AFWrapper(measurementSettings.ReceiveAntennaFactor);
        }


        public override void StartMeasurement(string positionID)
        {
            DataSet dataset = data;
            if (dataset == null)
                return;

            // The measurement table holds an "x" column plus one column per trace. With "x", "1"
            // and "2", Count is 3, which becomes the next trace number.
            if (dataset.Tables.Contains(positionID)) {
                // Get the trace number if this is a repeat measurement
                currentTrace = dataset.Tables[positionID].Columns.Count;
            } else {
                currentTrace = 1;
            }

            bool computeResults = true;
            // The direct position proceeds only when isDirMsmntFinished returns true. Any other
            // position always proceeds.
            if (positionID == "dir")
            {
                computeResults = isDirMsmntFinished();
            }

            if (computeResults)
            {
                Init(positionID);

                try
                {
                    // The measurement logic object is built once and reused. Its settings are
                    // copied again on every start, so changes made between runs take effect.
                    if (msmntPerformer == null)
                    {
                        msmntPerformer = CreateMeasurementLogicInstance(
                            Data, DriverPool);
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
                catch (Exception ex)
                {
                    // Errors are shown and logged but not rethrown, and no completion event is
                    // raised from this method in that case.
                    Messages.Error(ex.Message);
                    Log.Error(ex.StackTrace, ex);
                }

                return;
            }

            Messages.Info(resourceManager.GetString("errReferenceMeasurementFirst"));
            // The event carries currentPositionID, which Init has not updated on this path, so it
            // still names the position from the previous start.
            OnMeasurementCompleted(new MeasurementCompletedEventArgs(currentPositionID, MeasurementStatus.COMPLETED_OK, null));
        }


        public override void ComputeResults(string position_name, int traceNumber)
        {
            if (position_name == null) {
                return;
            }

            if (String.Equals(position_name, "dir") == true) {
                return;
            }

            DataSet dataset = data;
            if (dataset == null) {
                return;
            }

            // Metadata is stored under currentPositionID rather than position_name.
            StoreResultsMetadata(currentPositionID, traceNumber);

            DataTable results = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(position_name + "_r", dataset);
            DataTable dsaResults = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(position_name + "_dsa", dataset);

            // Only the _r table is checked for the trace column, and the _dsa column is added in
            // the same step. Both tables therefore gain trace columns together.
            if (!results.Columns.Contains(traceNumber.ToString()))
            {
                DataColumn newColumn = new DataColumn(traceNumber.ToString(), typeof(double));
                newColumn.DefaultValue = null;
                results.Columns.Add(newColumn);

                newColumn = new DataColumn(traceNumber.ToString(), typeof(double));
                newColumn.DefaultValue = null;
                dsaResults.Columns.Add(newColumn);
            }

            DataTable measurementResults = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(position_name, dataset);
            string traceColumn = traceNumber.ToString();
            int cycleFreqIndex = 0;
            MeasurementPositionWrapper measurementPositionData = GetProperDirectMeasurement(position_name, traceNumber);

            foreach (DataRow measurementRow in measurementResults.Rows)
            {
                double freqInColumn = (double)measurementRow["x"];
                // Lookups start from the number of rows computed so far. Because i is passed by
                // ref, the _dsa lookup starts wherever the _r lookup leaves it.
                int i = cycleFreqIndex;

                DataRow resultsRow = Daltalix.Measurement.Settings.Data.GetRowFromDataTable(ref i, results, freqInColumn);
                DataRow dsaResultsRow = Daltalix.Measurement.Settings.Data.GetRowFromDataTable(ref i, dsaResults, freqInColumn);

                // if frequency is outside the frequency range
                if (freqInColumn < frequencyRangeData.Start || freqInColumn > frequencyRangeData.Stop)
                {
                    // The int indexer addresses column position, not name. It hits the column
                    // named after the trace only while each table has one leading column followed
                    // by the trace columns in number order. Out-of-range rows do not advance
                    // cycleFreqIndex.
                    resultsRow[traceNumber] = double.NaN;
                    dsaResultsRow[traceNumber] = double.NaN;
                    continue;
                }

                // An empty measured cell ends the whole loop. Later rows of this trace keep their
                // default values.
                if (measurementRow[traceColumn].Equals(DBNull.Value))
                {
                    return;
                }

                double measuredVal = (double)measurementRow[traceColumn];
                cycleFreqIndex++;

                double computedVal = ComputeResultValue(freqInColumn, measuredVal, measurementPositionData);
                // Stored with three decimals, e.g. 15.12345 becomes 15.123.
                resultsRow[traceNumber] =
                    Math.Round(computedVal, 3);

                double dsaVal = ComputeDsaValue(freqInColumn, measuredVal, computedVal, measurementPositionData);
                dsaResultsRow[traceNumber] =
                    Math.Round(dsaVal, 3);
            }
        }

        /// <summary>
        /// Only the NSA standards produce a value: direct minus measured minus the summed antenna
        /// factors. For example, direct -20, measured -60 and factor sum 25 give -20 + 60 - 25 =
        /// 15. Site Reference and ARC standards get NaN here and fill only the _dsa table.
        /// </summary>
        private double ComputeResultValue(double frequency, double measuredVal, MeasurementPositionWrapper measurementPositionData)
        {
            double result = double.NaN;
            double directVal = measurementPositionData.GetValueForFrequency(frequency);

            switch (this.measurementStandard)
            {
                case "CISPR 16-1-4 (NSA method)":
                case "CISPR 16-1-4 ed.2-2007 (NSA method)":
                    double antFactorValue = GetAntennaFactorSum(measurementStandard, frequency);
                    result = directVal - measuredVal - antFactorValue;
                    break;
                default:
                    result = double.NaN;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Site Reference and ARC standards use direct minus measured minus the site reference
        /// factor. NSA standards subtract the theoretical value from the ComputeResultValue result,
        /// e.g. 15 minus 13.5 gives 1.5.
        /// </summary>
        private double ComputeDsaValue(double freqInColumn, double measuredVal, double resultVal, MeasurementPositionWrapper measurementPositionData)
        {
            double result = double.NaN;
            switch (measurementStandard)
            {
                case "CISPR 16-1-4 (Site Reference)":
                case "CISPR 16-1-4 ed.2-2007 (Site Reference)":
                case "ARC Transmission Loss Method":
                    double directVal = measurementPositionData.GetValueForFrequency(freqInColumn);
                    double siteReferenceVal = siteReferenceFactorData.GetValueForFrequency(freqInColumn);
                    result = directVal - measuredVal - siteReferenceVal;
                    break;
                case "CISPR 16-1-4 (NSA method)":
                case "CISPR 16-1-4 ed.2-2007 (NSA method)":
                    // IndexOf needs an exact double match against the theoretical grid. A
                    // frequency missing from it gives -1, and the list indexer then throws
                    // ArgumentOutOfRangeException.
                    double theoreticalVal = theoreticalYData[theoreticalXData.IndexOf(freqInColumn)];
                    result = resultVal - theoreticalVal;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns the transmit plus receive antenna factor for NSA standards, counting an absent
        /// factor as zero. Every other standard gets zero.
        /// </summary>
        private double GetAntennaFactorSum(string measurementStandard, double frequency)
        {
            double result = 0d;

            if (String.Equals(measurementStandard, "CISPR 16-1-4 (NSA method)")
                || String.Equals(measurementStandard, "CISPR 16-1-4 ed.2-2007 (NSA method)"))
            {
                double txAntValue = 0d;
                double antFactorValue = 0d;

                if (transmitAntennaFactorData != null)
                {
                    txAntValue = transmitAntennaFactorData.GetValueForFrequency(frequency);
                }

                if (receiveAntennaFactorData != null)
                {
                    antFactorValue = receiveAntennaFactorData.GetValueForFrequency(frequency);
                }

                result = txAntValue + antFactorValue;
            }

            return result;
        }


        /// <summary>
        /// Compute the theoretical NSA values for every frequency
        /// </summary>
        private void GenerateTheoreticalData()
        {
            // The configured distance is divided by 100 before it is used as the separation
            // distance.
            double separationDistance = new MeasurementDistanceWrapper(measurementSettings.MeasurementDistance).Distance / 100.0;

            FrequenciesWrapper frequencies = new FrequenciesWrapper(measurementSettings.FrequencyStep,
                                                frequencyRangeData.Start, frequencyRangeData.Stop);

            // Only the first two characters of the position ID are passed on. An ID shorter than
            // two characters throws here.
            string position_name = currentPositionID.Substring(0, 2);

            foreach (double freq in frequencies.Values)
            {
                // The theoretical value also depends on the DataSet contents for this position
                // prefix, not only on frequency and distance.
                double computedVal = NSAComputationsFAR.ComputeNSATheo(data, position_name, freq, separationDistance);

                theoreticalXData.Add(freq);
                theoreticalYData.Add(computedVal);
            }
        }

        /// <summary>
        /// Site Reference method and NSA method
        /// </summary>
        private void GenerateIdealData()
        {
            FrequenciesWrapper frequencies = new FrequenciesWrapper(measurementSettings.FrequencyStep,
                                                                    frequencyRangeData.Start, frequencyRangeData.Stop);

            // The grid is built from the same step and range as in GenerateTheoreticalData, so
            // every frequency here is found by IndexOf in theoreticalXData.
            foreach (double freq in frequencies.Values)
            {
                double idealVal = 0d;

                if (String.Equals(measurementStandard, "CISPR 16-1-4 (Site Reference)") ||
                    String.Equals(measurementStandard, "CISPR 16-1-4 ed.2-2007 (Site Reference)") ||
                    String.Equals(measurementStandard, "ARC Transmission Loss Method"))
                {
                    double siteReferenceVal = siteReferenceFactorData.GetValueForFrequency(freq);
                    idealVal = directMeasurementData.GetValueForFrequency(freq) - siteReferenceVal;
                }
                else if (String.Equals(measurementStandard, "CISPR 16-1-4 (NSA method)") ||
                         String.Equals(measurementStandard, "CISPR 16-1-4 ed.2-2007 (NSA method)"))
                {
                    double antfactor = GetAntennaFactorSum(measurementStandard, freq);
                    // Example: direct -20, theoretical 13.5 and factor sum 25 give -20 - 13.5 - 25
                    // = -58.5. Standards matching neither branch keep an ideal value of zero.
                    idealVal = directMeasurementData.GetValueForFrequency(freq) - theoreticalYData[theoreticalXData.IndexOf(freq)] - antfactor;
                }

                idealXData.Add(freq);
                idealYData.Add(idealVal);
            }
        }

        /// <summary>
        /// Get plot colour based on measurement position.
        /// </summary>
        /// <param name="positionName"></param>
        /// <returns></returns>
        protected override int GetPositionColor(string positionName)
        {
            Color color;

            // Suffixes are tested in the order f, r, l, c, b, and anything else falls back to
            // black. A null positionName throws.
            if (positionName.EndsWith("f"))
                color = Color.Red;
            else if (positionName.EndsWith("r"))
                color = Color.Blue;
            else if (positionName.EndsWith("l"))
                color = Color.Violet;
            else if (positionName.EndsWith("c"))
                color = Color.Black;
            else if (positionName.EndsWith("b"))
                color = Color.Green;
            else
                color = Color.Black;

            // The color is returned as a packed ARGB integer.
            return color.ToArgb();
        }
    }
}
