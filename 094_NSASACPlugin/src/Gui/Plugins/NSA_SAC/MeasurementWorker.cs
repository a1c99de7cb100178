/*
 * Computes site-attenuation results for a measurement plugin. On each non-reference position it
 * loads optional correction-factor tables, builds a theoretical curve for each frequency and an
 * ideal curve from the reference ("dir") scan, then turns each recorded trace into a measured
 * value and a deviation, written to the position's "_r" and "_dsa" tables. StartMeasurement
 * requires a finished "dir" reference before any other position, calls Init, then passes the
 * settings to a reusable measurement-logic performer. The standard string read in Init picks the
 * formula in getCorrection, ComputeMeasuredNSA and ComputeDeviation. The theoretical list is
 * filled by Init and read by ComputeIdealData and ComputeDeviation, so Init must run for a
 * position before its results are computed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Settings;
using System.Resources;
using SettingsData = Daltalix.Measurement.Settings.Data;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    /// <summary>
    /// Worker for one site-attenuation run; the data set, frequency range, reference scan, transmit
    /// and receive antenna factors and curve lists it uses are fields shared with the
    /// MeasurementWorkerNSA base.
    /// </summary>
    public class MeasurementWorker : MeasurementWorkerNSA
    {
        /// <summary>
        /// May be null; CheckSettings then reports success, but Init dereferences it without a
        /// check.
        /// </summary>
        private MeasurementSettings measurementSettings;
        /// <summary>
        /// The wrappers below are rebuilt from the current settings on each Init, so they always
        /// describe the position last initialised.
        /// </summary>
        private MeasurementDistanceWrapper measurementDistanceData;
        private ReceiveAntennaWrapper receiveAntennaData;
        private TransmittAntennaPositionWrapper transmitAntennaPositionData;
        /// <summary>
        /// A null factor field means "None" was selected for that factor.
        /// </summary>
        private DAFWrapper dualAntennaFactorData;
        private DAFWrapper gscFactorData;
        /// <summary>
        /// Site Reference Method paths read this field without a null check, so that standard needs
        /// a factor other than "None".
        /// </summary>
        private DAFWrapper siteReferenceFactorData;

        public MeasurementWorker(DataSet data, MeasurementSettings settings, DeviceDriverPool drivers)
            : base(data, drivers)
        {
            measurementSettings = settings;
        }

        public MeasurementSettings MeasurementSettings
        {
            get { return measurementSettings; }
            set { measurementSettings = value; }
        }

        /// <summary>
        /// Passes when there are no settings or when CheckFactorFiles(false) returns true;
        /// otherwise fails.
        /// </summary>
        protected override bool CheckSettings()
        {
            if (measurementSettings == null || measurementSettings.CheckFactorFiles(false))
                return true;

            return false;
        }

        /// <summary>
        /// Clears all four curve lists on each call, so points from an earlier position never mix
        /// with the new ones.
        /// </summary>
        public override void Init(string positionID)
        {
            currentPositionID = positionID;

            theoreticalXData = new List<double>();
            theoreticalYData = new List<double>();
            idealXData = new List<double>();
            idealYData = new List<double>();

            measurementDistanceData = new MeasurementDistanceWrapper(measurementSettings.MeasurementDistance);
            receiveAntennaData = new ReceiveAntennaWrapper(measurementSettings.ReceiveAntenna);
            transmitAntennaPositionData = new TransmittAntennaPositionWrapper(measurementSettings.TransmitAntenna, positionID);
            frequencyRangeData = new FrequencyRangeWrapper(measurementSettings.FrequencyRange);

            SettingsGroupWrapper sg = new SettingsGroupWrapper(measurementSettings.ScanNorm);
            // The parameter value is kept as text and later compared verbatim against the standard
            // names in every switch below; any other name falls to a NaN branch.
            measurementStandard = ((SettingsParameterWrapper)sg.GetParameter("Standard")).Value.ToString();

            // Order matters here: factors are loaded before ComputeIdealData calls getCorrection,
            // the "dir" wrapper must exist before the ideal curve reads it, and the theoretical
            // curve must be complete because the ideal curve looks up its values by frequency.
            if (positionID != "dir")
            {
                InitFactors();
                directMeasurementData = new MeasurementPositionWrapper("dir", data);
                ComputeTheoreticalData();
                ComputeIdealData();
            }
            else
            {
                // The reference scan only needs the protective attenuator table; a "None" name
                // stores null.
                if (measurementSettings.ProtectiveAttenuator.getCustomName() != "None")
                {
                    protectiveAttenuatorFactorData = new ProtectiveAttenuatorWrapper(measurementSettings.ProtectiveAttenuator.getData());
                }
                else
                {
                    protectiveAttenuatorFactorData = null;
                }
            }
        }

        /// <summary>
        /// load correction factors
        /// </summary>
        private void InitFactors()
        {
            // Each factor follows the same rule: a custom name of "None" stores null, which also
            // drops any table left from a previous position.
            if (measurementSettings.DualAntennaFactor.getCustomName() != "None")
            {
                dualAntennaFactorData = new DAFWrapper(measurementSettings.DualAntennaFactor.getData(), currentPositionID);
            }
            else
            {
                dualAntennaFactorData = null;
            }

            if (measurementSettings.GSCFactor.getCustomName() != "None")
            {
                gscFactorData = new DAFWrapper(measurementSettings.GSCFactor.getData(), currentPositionID);
            }
            else
            {
                gscFactorData = null;
            }

            if (measurementSettings.SiteReferenceFactor.getCustomName() != "None")
            {
                siteReferenceFactorData = new DAFWrapper(measurementSettings.SiteReferenceFactor, currentPositionID);
            }
            else
            {
                siteReferenceFactorData = null;
            }

            // Transmit and receive antenna factors are not tied to the position ID, unlike the
            // three tables above.
            if (measurementSettings.TransmitAntennaFactor.getCustomName() != "None")
            {
                transmitAntennaFactorData = new AFWrapper(measurementSettings.TransmitAntennaFactor);
            }
            else
            {
                transmitAntennaFactorData = null;
            }

            if (measurementSettings.ReceiveAntennaFactor.getCustomName() != "None")
            {
                receiveAntennaFactorData = new AFWrapper(measurementSettings.ReceiveAntennaFactor);
            }
            else
            {
                receiveAntennaFactorData = null;
            }
        }

        /// <summary>
        /// evaluate theoretical curve
        /// </summary>
        private void ComputeTheoreticalData()
        {
            ReceiveAntennaWrapper receiveAntennaTemporary = receiveAntennaData;

            // With "Standard" theory a default receive antenna from SettingsFactory, heights 100
            // to 400, is used for this computation only; receiveAntennaData keeps the configured
            // antenna.
            if (receiveAntennaTemporary.Theory == "Standard")
            {
                receiveAntennaTemporary = new ReceiveAntennaWrapper(new SettingsFactory().getReceiveAntennaSettings());
                receiveAntennaTemporary.Min = 100;
                receiveAntennaTemporary.Max = 400;
            }

            double stepSize = 0.01;
            // Each setting is divided by 100 before the computation, e.g. Min 100 gives 1.0, Max
            // 400 gives 4.0 and a distance of 300 gives 3.0.
            double receiveAntennaMinHeightStep = receiveAntennaTemporary.Min / 100;
            double receiveAntennaMaxHeightStep = receiveAntennaTemporary.Max / 100;
            double transmitAntennaMinHeightStep = transmitAntennaPositionData.Height / 100;
            string positionType = transmitAntennaPositionData.PositionType;
            double measurementDistance = measurementDistanceData.Distance / 100;
            byte polarisation = transmitAntennaPositionData.Polarisation;

            // Without a height scan the receive minimum and the transmit height are both passed as
            // 0, while the receive maximum keeps its value.
            if (!receiveAntennaTemporary.Heightscan)
            {
                receiveAntennaMinHeightStep = 0;
                transmitAntennaMinHeightStep = 0;
            }

            // One theoretical point per generated frequency; X and Y lists stay parallel so an
            // index found in X locates the matching Y.
            foreach (double frequency in new FrequenciesWrapper(measurementSettings.FrequencyStep, frequencyRangeData.Start, frequencyRangeData.Stop).Values)
            {
                double theory = NSAComputationsSAC.ComputeNSATheo(data, positionType, frequency, measurementDistance, transmitAntennaMinHeightStep,
                    receiveAntennaMinHeightStep, receiveAntennaMaxHeightStep, stepSize, polarisation);

                theoreticalXData.Add(frequency);
                theoreticalYData.Add(theory);
            }
        }

        /// <summary>
        /// evaluate ideal curve
        /// </summary>
        private void ComputeIdealData()
        {
            // Ideal value is the direct scan minus theory minus correction, e.g. -20 - 30 - 12 =
            // -62; for Site Reference Method the theory term is left out.
            double theory = 0;
            double correction = 0;
            foreach (double frequency in new FrequenciesWrapper(measurementSettings.FrequencyStep, frequencyRangeData.Start, frequencyRangeData.Stop).Values)
            {
                // The frequency list here comes from the same step and range as
                // ComputeTheoreticalData, so IndexOf finds an exact match; a missing frequency
                // would give -1 and the list indexer would throw.
                correction = getCorrection(measurementStandard, frequency);

                if (measurementStandard == "Site Reference Method")
                    theory = directMeasurementData.GetValueForFrequency(frequency) - correction;
                else
                    theory = directMeasurementData.GetValueForFrequency(frequency) - theoreticalYData[theoreticalXData.IndexOf(frequency)] - correction;

                idealXData.Add(frequency);
                idealYData.Add(theory);
            }
        }

        /// <summary>
        /// Measured value is reference reading minus site reading minus correction, e.g. -10 -
        /// (-40) - 15 = 15; Site Reference Method and unknown standards return NaN.
        /// </summary>
        private double ComputeMeasuredNSA(double frequency, double measurementSiteValue, MeasurementPositionWrapper referenceScanData)
        {
            double measurement = 0;
            double theory = double.NaN;

            measurement = referenceScanData.GetValueForFrequency(frequency);

            switch (measurementStandard)
            {
                case "ARC Dual Antenna Factor Method":
                case "CISPR 16-1-4 (clause 5.7.1)":
                case "CISPR 16-1-4 ed.2-2007 (clause 5.7.1)":
                case "ANSI C63.4 (swept frequency)":
                case "ANSI C63.4-2003 (swept frequency)":
                case "EN 50147-2":
                case "EN 50147-2, 1996":
                case "ANSI C63.5 (GSCF)":
                case "ANSI C63.5-2005 (GSCF)":
                    theory = measurement - measurementSiteValue - getCorrection(measurementStandard, frequency);
                    break;

                case "Site Reference Method":
                    theory = double.NaN;
                    break;

                default:
                    theory = double.NaN;
                    break;
            }

            return theory;
        }

        /// <summary>
        /// Sign depends on the standard: with theory 14 and measured 15, ARC gives +1 while the
        /// CISPR, ANSI and EN group gives -1. Site Reference Method ignores the measured value and
        /// recomputes from the raw readings.
        /// </summary>
        private double ComputeDeviation(double measurementSiteFrequency, double measurementSiteValue, double measuredNSA, MeasurementPositionWrapper referenceScanData)
        {
            // This lookup runs before the switch, so every standard, including the NaN default,
            // needs the frequency in the theoretical list.
            double theory = theoreticalYData[theoreticalXData.IndexOf(measurementSiteFrequency)];

            switch (measurementStandard)
            {
                case "ARC Dual Antenna Factor Method":
                    return measuredNSA - theory;

                case "CISPR 16-1-4 (clause 5.7.1)":
                case "CISPR 16-1-4 ed.2-2007 (clause 5.7.1)":
                case "ANSI C63.4 (swept frequency)":
                case "ANSI C63.4-2003 (swept frequency)":
                case "EN 50147-2":
                case "EN 50147-2, 1996":
                case "ANSI C63.5 (GSCF)":
                case "ANSI C63.5-2005 (GSCF)":
                    return theory - measuredNSA;

                case "Site Reference Method":
                    double measurement = referenceScanData.GetValueForFrequency(measurementSiteFrequency);
                    double siteReference = siteReferenceFactorData.GetValueForFrequency(measurementSiteFrequency);
                    // E.g. reference -10, site -40 and site reference factor 27 give -10 + 40 - 27
                    // = 3.
                    return measurement - measurementSiteValue - siteReference;

                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Correction per standard: ARC uses the dual antenna factor alone; the CISPR, ANSI C63.4
        /// and EN group adds transmit and receive factors; the GSCF group also adds the GSC factor;
        /// unknown standards give NaN.
        /// </summary>
        private double getCorrection(string standard, double frequency)
        {
            double dA = 0;
            double rA = 0;
            double gscf = 0;

            switch (standard)
            {
                case "ARC Dual Antenna Factor Method":
                    return dualAntennaFactorData.GetValueForFrequency(frequency);

                case "CISPR 16-1-4 (clause 5.7.1)":
                case "CISPR 16-1-4 ed.2-2007 (clause 5.7.1)":
                case "ANSI C63.4 (swept frequency)":
                case "ANSI C63.4-2003 (swept frequency)":
                case "EN 50147-2":
                case "EN 50147-2, 1996":
                    double transmitAntennaFactor = 0;
                    double receiveAntennaFactor = 0;

                    // A transmit or receive factor set to "None" counts as 0, e.g. only a receive
                    // factor of 12 gives a correction of 12.
                    if (transmitAntennaFactorData != null)
                        transmitAntennaFactor = transmitAntennaFactorData.GetValueForFrequency(frequency);

                    if (receiveAntennaFactorData != null)
                        receiveAntennaFactor = receiveAntennaFactorData.GetValueForFrequency(frequency);

                    return transmitAntennaFactor + receiveAntennaFactor;

                case "ANSI C63.5 (GSCF)":
                case "ANSI C63.5-2005 (GSCF)":
                    if (transmitAntennaFactorData != null)
                        dA = transmitAntennaFactorData.GetValueForFrequency(frequency);

                    if (receiveAntennaFactorData != null)
                        rA = receiveAntennaFactorData.GetValueForFrequency(frequency);

                    // Unlike the antenna factors, this table is read without a null check, so the
                    // GSCF standards need a GSC factor selected.
                    gscf = gscFactorData.GetValueForFrequency(frequency);

                    return dA + rA + gscf;

                case "Site Reference Method":
                    return siteReferenceFactorData.GetValueForFrequency(frequency);

                default:
                    return double.NaN;
            }
        }

        #region control methods

        /// <summary>
        /// Nothing happens, and no completion event fires, when the data set is null.
        /// </summary>
        public override void StartMeasurement(string positionID)
        {
            DataSet dataset = data;
            if (dataset != null)
            {
                // The next trace number is the existing table's column count, or 1 when this
                // position has no table yet.
                if (dataset.Tables.Contains(positionID))
                    currentTrace = dataset.Tables[positionID].Columns.Count;
                else
                    currentTrace = 1;

                bool referenceFinished = true;
                // The "dir" reference needs no prerequisite; any other position starts only once
                // isDirMsmntFinished reports the reference complete.
                if (positionID != "dir")
                    referenceFinished = isDirMsmntFinished();

                if (referenceFinished)
                {
                    Init(positionID);
                    try
                    {
                        // The performer is created once and reused, but the settings are copied
                        // onto it on every start so changes made between runs take effect.
                        if (msmntPerformer == null)
                            msmntPerformer = (Generic)CreateMeasurementLogicInstance(Data, DriverPool);

                        msmntPerformer.ProtectiveAttenuator = measurementSettings.ProtectiveAttenuator;
                        msmntPerformer.FrequencyStep = measurementSettings.FrequencyStep;
                        msmntPerformer.Limit = measurementSettings.Limit;
                        msmntPerformer.TransmitAntenna = measurementSettings.TransmitAntenna;
                        msmntPerformer.ReceiveAntenna = measurementSettings.ReceiveAntenna;
                        msmntPerformer.FrequencyRange = measurementSettings.FrequencyRange;
                        msmntPerformer.Transmitter = measurementSettings.Transmitter;
                        msmntPerformer.Receiver = measurementSettings.Receiver;
                        msmntPerformer.Mast = measurementSettings.Mast;

                        msmntPerformer.StartMeasurement(positionID);

                    }
                    catch (Exception ex)
                    {
                        // On failure the message is shown, the stack trace logged and the
                        // completion event still raised with Error status and no result.
                        Messages.Error(ex.Message);
                        Log.Error(ex.StackTrace, ex);
                        OnMeasurementCompleted(new MeasurementCompletedEventArgs(currentPositionID, MeasurementStatus.Error, null));
                    }
                }
                else
                {
                    // Without a finished reference the user is told to measure it first and the
                    // run completes with Error status.
                    Messages.Info(resourceManager.GetString("errReferenceMeasurementFirst"));
                    OnMeasurementCompleted(new MeasurementCompletedEventArgs(currentPositionID, MeasurementStatus.Error, null));
                }
            }
        }

        public override TraceCopyObject CopyTrace(string positionID, int traceNumber)
        {
            // Trace copying and removal are delegated to the shared height-scan helpers working on
            // the same data set.
            return MeasurementWorkerHeightScan.CopyTraceWithHeightScanData(positionID, traceNumber, data);
        }

        protected override void RemoveTraceData(string positionID, List<int> traceNumbers)
        {
            MeasurementWorkerHeightScan.RemoveTraceData(positionID, traceNumbers, data);
        }

        /// <summary>
        /// adjust trace data to CAL factors
        /// </summary>
        /// <param name="position_name">position name</param>
        /// <param name="traceNumber">trace number</param>
        public override void ComputeResults(string position_name, int traceNumber)
        {
            // The reference position produces no results; results always need a reference scan to
            // compare against.
            if (position_name == null || position_name == "dir") return;

            DataSet dataset = data;
            if (dataset == null) return;

            // Metadata is stored under currentPositionID, which Init sets, not under
            // position_name.
            StoreResultsMetadata(currentPositionID, traceNumber);

            DataTable tab = SettingsData.GetDataTableFromDataset(position_name + "_r", dataset);
            DataTable dsaTable = SettingsData.GetDataTableFromDataset(position_name + "_dsa", dataset);
            DataColumn col;

            // Both result tables get the trace column together; only the "_r" table is checked, so
            // the "_dsa" table is expected to mirror it.
            if (!tab.Columns.Contains(traceNumber.ToString()))
            {
                col = new DataColumn(traceNumber.ToString(), typeof(double));
                col.DefaultValue = null;
                tab.Columns.Add(col);

                col = new DataColumn(traceNumber.ToString(), typeof(double));
                col.DefaultValue = null;
                dsaTable.Columns.Add(col);
            }

            DataTable dirTable = SettingsData.GetDataTableFromDataset(position_name, dataset);
            string traceColumn = traceNumber.ToString();
            int row = 0;
            // The reference readings used for this trace are chosen per position and trace number
            // by the base class.
            MeasurementPositionWrapper referenceScanData = GetProperDirectMeasurement(position_name, traceNumber);

            foreach (DataRow drDir in dirTable.Rows)
            {
                double frequency = (double)drDir["x"];

                // The row counter serves as the starting hint for both lookups and advances only
                // for in-range frequencies that have data.
                int rowPosition = row;
                DataRow dr = SettingsData.GetRowFromDataTable(ref rowPosition, tab, frequency);
                DataRow drDsa = SettingsData.GetRowFromDataTable(ref rowPosition, dsaTable, frequency);

                // Frequencies outside the configured range get NaN in both tables and do not
                // advance the counter.
                if (!(frequency >= frequencyRangeData.Start && frequency <= frequencyRangeData.Stop))
                {
                    dr[traceNumber] = double.NaN;
                    drDsa[traceNumber] = double.NaN;
                    continue;
                }

                // The first empty site reading ends the whole loop, leaving the remaining rows as
                // they were.
                if (drDir[traceColumn].Equals(DBNull.Value))
                    return;

                double measurementSiteValue = (double)drDir[traceColumn];
                row++;

                double measuredNSA = ComputeMeasuredNSA(frequency, measurementSiteValue, referenceScanData);
                // Rounded to three decimals, e.g. 1.23456 becomes 1.235; NaN stays NaN.
                dr[traceNumber] = Math.Round(measuredNSA, 3);

                double deviation = ComputeDeviation(frequency, measurementSiteValue, measuredNSA, referenceScanData);
                drDsa[traceNumber] = Math.Round(deviation, 3);
            }
        }

        /// <summary>
        /// get position color for graph
        /// </summary>
        /// <param name="positionName"></param>
        /// <returns></returns>
        protected override int GetPositionColor(string positionName)
        {
            // Colour is chosen from the last letter of the position name; any other ending gets
            // black, the same as "c".
            Color color;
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
            // Packed as a 32-bit ARGB integer for the graph.
            return color.ToArgb();
        }

        #endregion
    }
}
