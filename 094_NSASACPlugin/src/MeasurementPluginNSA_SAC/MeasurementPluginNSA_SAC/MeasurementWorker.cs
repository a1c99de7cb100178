/*
 * Runs the NSA measurement workflow for this plugin and turns the raw traces into corrected
 * results. StartMeasurement refuses any position other than "dir" until the direct reference
 * measurement is finished. It then calls Init to load the settings wrappers and correction
 * factors, and hands the device and antenna settings to a reused measurement logic instance. For
 * non-reference positions, Init also fills the theoretical and ideal curves over the configured
 * frequency grid. ComputeResults later looks values up in those curves, so Init for the same
 * position must run first. The results are written, rounded, into the position's "_r" and "_dsa"
 * tables.
 */
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Xml;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    public class MeasurementWorker : MeasurementWorkerNSA
    {
        /// <summary>
        /// Settings wrappers rebuilt on every Init call from the current measurement settings; the
        /// theoretical curve reads geometry and polarisation from them.
        /// </summary>
        private ReceiveAntennaWrapper receiveAntennaData;
        private MeasurementDistanceWrapper measurementDistanceData;
        private TransmittAntennaPositionWrapper transmitAntennaPositionData;
        /// <summary>
        /// The three DAF factors stay null whenever their setting's custom name is "None".
        /// correction_factor and corrected_value_SAC read some of them without a null check, so the
        /// selected standard decides which ones must be configured.
        /// </summary>
        private DAFWrapper RelativeReceiveAntennaFactorData;
        private DAFWrapper IdealFreeSpaceData;
        private DAFWrapper SiteReferenceData;

        /// <summary>
        /// Exposes the base-class settings field directly; CheckSettings and Init both cast or read
        /// through it, so assigning null here makes CheckSettings pass trivially.
        /// </summary>
        public MeasurementSettings MeasurementSettings
        {
            get { return this.measurementSettings; }
            set { this.measurementSettings = value; }
        }

        #region MeasurementWorker Member Functions

        /// <summary>
        /// Settings count as valid when none are assigned. Otherwise the result is whatever
        /// CheckFactorFiles(false) reports for the factor files.
        /// </summary>
        protected override bool CheckSettings()
        {
            if (this.measurementSettings != null)
                return ((MeasurementSettings)this.measurementSettings).CheckFactorFiles(false);
            else
                return true;
        }

        /// <summary>
        /// Resets all four curve lists so a repeated Init does not append to the previous
        /// position's data. The "dir" reference position only needs the protective attenuator.
        /// Every other position needs factors, the direct reference wrapper and both curves.
        /// </summary>
        public override void Init(string positionID)
        {
            SettingsGroupWrapper settingsGroup;

            // currentPositionID must be set before CreateFactors, because the DAF wrappers are
            // built for this position ID.
            this.currentPositionID = positionID;
            this.theoreticalXData = new List<double>();
            this.theoreticalYData = new List<double>();
            this.idealXData = new List<double>();
            this.idealYData = new List<double>();
            this.measurementDistanceData = new MeasurementDistanceWrapper((XmlElement)this.measurementSettings.MeasurementDistance);
            this.receiveAntennaData = new ReceiveAntennaWrapper((XmlElement)this.measurementSettings.ReceiveAntenna);
            this.transmitAntennaPositionData = new TransmittAntennaPositionWrapper((System.Xml.XmlElement)this.measurementSettings.TransmitAntenna, positionID);
            this.frequencyRangeData = new FrequencyRangeWrapper((XmlElement)this.measurementSettings.FrequencyRange);
            settingsGroup = new SettingsGroupWrapper((XmlElement)this.measurementSettings.ScanNorm);
            // The measurement standard string read here selects every branch in the SAC
            // calculation methods below. A value matching no branch yields NaN results.
            this.measurementStandard = ((SettingsParameterWrapper)settingsGroup.GetParameter("Standard")).Value.ToString();

            if (positionID != "dir")
            {
                // Order matters: CreateIdealData reads directMeasurementData and the theoretical
                // lists, so those must be filled before it runs.
                this.CreateFactors();
                this.directMeasurementData = new MeasurementPositionWrapper("dir", this.data);
                this.CreateTheoreticalData();
                this.CreateIdealData();
            }
            else
            {
                if (this.measurementSettings.ProtectiveAttenuator.getCustomName() != "None")
                    this.protectiveAttenuatorFactorData = new ProtectiveAttenuatorWrapper((DataSet)this.measurementSettings.ProtectiveAttenuator.getData());
                else
                    this.protectiveAttenuatorFactorData = null;
            }
        }

        /// <summary>
        /// Builds each factor wrapper only when its setting has a custom name other than "None",
        /// and otherwise clears the field to null. This keeps no factor left over from a previous
        /// Init.
        /// </summary>
        private void CreateFactors()
        {
            if (this.measurementSettings.DualAntennaFactor.getCustomName() != "None")
                this.RelativeReceiveAntennaFactorData = new DAFWrapper((DataSet)this.measurementSettings.DualAntennaFactor.getData(), this.currentPositionID);
            else
                this.RelativeReceiveAntennaFactorData = null;

            if (this.measurementSettings.GSCFactor.getCustomName() != "None")
                this.IdealFreeSpaceData = new DAFWrapper((DataSet)this.measurementSettings.GSCFactor.getData(), this.currentPositionID);
            else
                this.IdealFreeSpaceData = null;

            // Unlike the other two DAF wrappers, this one receives the setting object itself
            // rather than its getData() DataSet.
            if (this.measurementSettings.SiteReferenceFactor.getCustomName() != "None")
                this.SiteReferenceData = new DAFWrapper(this.measurementSettings.SiteReferenceFactor, this.currentPositionID);
            else
                this.SiteReferenceData = null;

            if (this.measurementSettings.TransmitAntennaFactor.getCustomName() != "None")
                this.transmitAntennaFactorData = new AFWrapper(this.measurementSettings.TransmitAntennaFactor);
            else
                this.transmitAntennaFactorData = null;

            if (this.measurementSettings.ReceiveAntennaFactor.getCustomName() != "None")
                this.receiveAntennaFactorData = new AFWrapper(this.measurementSettings.ReceiveAntennaFactor);
            else
                this.receiveAntennaFactorData = null;
        }

        /// <summary>
        /// Fills theoreticalXData/theoreticalYData with one ComputeNSATheo value per frequency in
        /// the configured frequency grid. ComputeResults and CreateIdealData later find these
        /// entries by exact frequency match.
        /// </summary>
        private void CreateTheoreticalData()
        {
            ReceiveAntennaWrapper receiveAntenna = this.receiveAntennaData;

            // With "Standard" theory, the default receive antenna settings are used with a fixed
            // 100 to 400 scan range instead of the configured one. After the division by 100 this
            // becomes min 1.0 and max 4.0.
            if (receiveAntenna.Theory == "Standard")
            {
                receiveAntenna = new ReceiveAntennaWrapper((XmlElement)new SettingsFactory().getReceiveAntennaSettings());
                receiveAntenna.Min = 100.0;
                receiveAntenna.Max = 400.0;
            }

            // Receive heights, transmit height and distance are all divided by 100 before the
            // computation. For example, a distance of 300 is passed as 3.0.
            double f = 0.01;
            double min = receiveAntenna.Min / 100;
            double max = receiveAntenna.Max / 100;
            double height = this.transmitAntennaPositionData.Height / 100;
            string positionType = (string)this.transmitAntennaPositionData.PositionType;
            double distance = this.measurementDistanceData.Distance / 100;
            byte polarisation = this.transmitAntennaPositionData.Polarisation;

            // Without a height scan, both the scan minimum and the transmit height are passed as
            // 0.0, while max keeps its scaled value.
            if (!receiveAntenna.Heightscan)
            {
                min = 0.0;
                height = 0.0;
            }

            foreach (double frequency in new FrequenciesWrapper((Params)this.measurementSettings.FrequencyStep, this.frequencyRangeData.Start, this.frequencyRangeData.Stop).Values)
            {
                double nsaTheo;
                nsaTheo = NSAComputationsSAC.ComputeNSATheo(this.data, positionType, frequency, distance, height, min, max, f, polarisation);
                theoreticalXData.Add(frequency);
                theoreticalYData.Add(nsaTheo);
            }
        }

        /// <summary>
        /// Produces one ideal value per frequency in the same frequency grid as the theoretical
        /// curve. Example for a standard other than Site Reference: direct 10, theoretical 25,
        /// factor 20 gives 10 - 25 - 20 = -35.
        /// </summary>
        private void CreateIdealData()
        {
            foreach (double frequency in new FrequenciesWrapper((Params)this.measurementSettings.FrequencyStep, this.frequencyRangeData.Start, this.frequencyRangeData.Stop).Values)
            {
                double factor = correction_factor(measurementStandard, frequency);
                double idealValue;

                // Site Reference Method leaves the theoretical curve out and subtracts only the
                // site reference factor.
                if (measurementStandard == "Site Reference Method")
                    idealValue = this.directMeasurementData.GetValueForFrequency(frequency) - factor;
                else
                    idealValue = this.directMeasurementData.GetValueForFrequency(frequency) - theoreticalYData[theoreticalXData.IndexOf(frequency)] - factor;

                idealXData.Add(frequency);
                idealYData.Add(idealValue);
            }
        }

        /// <summary>
        /// Returns silently when no data set exists. When the reference is missing, it reports
        /// completion as Simulated with null data instead of measuring, and Init is not called.
        /// </summary>
        public override void StartMeasurement(string positionID)
        {
            DataSet dataSet = this.data;
            bool isRefsFinished;

            if (dataSet == null)
                return;

            // The next trace number is taken from the column count. If the table holds the x
            // column plus traces 1 and 2, that is 3 columns, so currentTrace becomes 3. A new
            // position starts at 1.
            if (dataSet.Tables.Contains(positionID))
                this.currentTrace = dataSet.Tables[positionID].Columns.Count;
            else
                this.currentTrace = 1;

            isRefsFinished = true;
            if (positionID != "dir")
                isRefsFinished = this.isDirMsmntFinished();

            if (!isRefsFinished)
            {
                Messages.Info(resourceManager.GetString("errReferenceMeasurementFirst"));
                this.OnMeasurementCompleted(new MeasurementCompletedEventArgs(this.currentPositionID, MeasurementStatus.Simulated, null));
                return;
            }

            // Init runs only after the reference check, so a refused start leaves the fields from
            // the previous Init untouched.
            this.Init(positionID);

            try
            {
                // The measurement logic instance is created once and reused. All settings are
                // reassigned on every start, so edits made between runs take effect.
                if (msmntPerformer == null)
                    this.msmntPerformer = (Generic)CreateMeasurementLogicInstance(this.Data, this.DriverPool);

                this.msmntPerformer.ProtectiveAttenuator = (GenericPlugin)this.measurementSettings.ProtectiveAttenuator;
                this.msmntPerformer.FrequencyStep = (Params)this.measurementSettings.FrequencyStep;
                this.msmntPerformer.Limit = (Params)this.measurementSettings.Limit;
                this.msmntPerformer.TransmitAntenna = (XmlElement)this.measurementSettings.TransmitAntenna;
                this.msmntPerformer.ReceiveAntenna = (XmlElement)this.measurementSettings.ReceiveAntenna;
                this.msmntPerformer.FrequencyRange = (XmlElement)this.measurementSettings.FrequencyRange;
                this.msmntPerformer.Transmitter = (DeviceSettings)this.measurementSettings.Transmitter;
                this.msmntPerformer.Receiver = (DeviceSettings)this.measurementSettings.Receiver;
                this.msmntPerformer.Mast = (DeviceSettings)this.measurementSettings.Mast;

                msmntPerformer.StartMeasurement(positionID);
            }
            catch (Exception ex)
            {
                Messages.Error(ex.Message);
                Log.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Copying and removing traces are delegated to the shared height-scan helpers, which
        /// operate on this worker's data set.
        /// </summary>
        public override TraceCopyObject CopyTrace(string positionID, int traceNumber)
        {
            TraceCopyObject traceCopyObject;

            traceCopyObject = MeasurementWorkerHeightScan.CopyTraceWithHeightScanData(positionID, traceNumber, this.data);

            return traceCopyObject;
        }

        protected override void RemoveTraceData(string positionID, List<int> traceNumbers)
        {
            MeasurementWorkerHeightScan.RemoveTraceData(positionID, traceNumbers, this.data);
        }

        /// <summary>
        /// Skips null names and the "dir" reference position, since the reference is the input for
        /// the other positions rather than a corrected result.
        /// </summary>
        public override void ComputeResults(string position_name, int traceNumber)
        {
            DataTable positionDataTable, theoriticalDataTable, heightScanDataTable;
            string columnName;
            int i = 0;
            MeasurementPositionWrapper measurementPositionData;

            DataSet dataset;
            DataColumn dataColumn;

            if (position_name == null)
                return;

            if (position_name == "dir")
                return;

            dataset = this.data;
            if (dataset == null)
                return;

            this.StoreResultsMetadata(this.currentPositionID, traceNumber);

            theoriticalDataTable = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(position_name + "_r", dataset);
            heightScanDataTable = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(position_name + "_dsa", dataset);

            // The existence check looks only at the "_r" table, yet the column is added to both
            // tables. The two tables are assumed to gain trace columns together.
            if (!theoriticalDataTable.Columns.Contains(traceNumber.ToString()))
            {
                dataColumn = new DataColumn(traceNumber.ToString(), typeof(double));
                dataColumn.DefaultValue = null;
                theoriticalDataTable.Columns.Add(dataColumn);

                dataColumn = new DataColumn(traceNumber.ToString(), typeof(double));
                dataColumn.DefaultValue = null;
                heightScanDataTable.Columns.Add(dataColumn);
            }

            positionDataTable = Daltalix.Measurement.Settings.Data.GetDataTableFromDataset(position_name, dataset);
            columnName = traceNumber.ToString();

            measurementPositionData = this.GetProperDirectMeasurement(position_name, traceNumber);

            // i counts rows that were actually processed. It is copied into rowIndex and passed by
            // ref to both lookups, so the "_dsa" lookup starts from whatever index the "_r" lookup
            // left.
            foreach (DataRow row in positionDataTable.Rows)
            {
                double frequency, resultDS, resultNSA, resultDSA;
                DataRow theoreticalNsaRow, heightScanDsaRow;
                int rowIndex;

                frequency = (double)row["x"];

                rowIndex = i;
                theoreticalNsaRow = Daltalix.Measurement.Settings.Data.GetRowFromDataTable(ref rowIndex, theoriticalDataTable, frequency);
                heightScanDsaRow = Daltalix.Measurement.Settings.Data.GetRowFromDataTable(ref rowIndex, heightScanDataTable, frequency);

                // Frequencies outside the configured start/stop range are marked NaN in both
                // result tables and skipped, so they also do not advance i.
                if (!(frequency >= this.frequencyRangeData.Start && frequency <= this.frequencyRangeData.Stop))
                {
                    theoreticalNsaRow[traceNumber] = double.NaN;
                    heightScanDsaRow[traceNumber] = double.NaN;
                    continue;
                }

                // The first empty cell in this trace column ends the whole computation. Later rows
                // keep whatever values they already had.
                if (row[columnName].Equals(DBNull.Value))
                    return;

                resultDS = (double)row[columnName];
                i++;

                // The first value is direct minus measured minus correction factor, and the second
                // is derived from it. Both are rounded to three decimals, so 12.34567 is stored as
                // 12.346.
                resultNSA = corrected_value_SAC_dsa(frequency, resultDS, measurementPositionData);
                theoreticalNsaRow[traceNumber] = Math.Round(resultNSA, 3);

                resultDSA = corrected_value_SAC(frequency, resultDS, resultNSA, measurementPositionData);
                heightScanDsaRow[traceNumber] = Math.Round(resultDSA, 3);
            }
        }

        #region Calculation of SAC

        /// <summary>
        /// Every listed standard except Site Reference Method uses direct - resultDS -
        /// correction_factor. For example, direct 10, measured 40 and factor 20 give -50. Site
        /// Reference Method and unknown standards return NaN.
        /// </summary>
        private double corrected_value_SAC_dsa(double frequency, double resultDS, MeasurementPositionWrapper measurementPositionData)
        {
            double result;
            double directValue = measurementPositionData.GetValueForFrequency(frequency);

            if (measurementStandard == "EN 50147-2, 1996")
            {
                result = directValue - resultDS - correction_factor(measurementStandard, frequency);
            }
            else if (measurementStandard == "ANSI C63.4-2003 (swept frequency)")
            {
                result = directValue - resultDS - correction_factor(measurementStandard, frequency);
            }
            else if (measurementStandard == "CISPR 16-1-4 (clause 5.7.1)")
            {
                result = directValue - resultDS - correction_factor(measurementStandard, frequency);
            }
            else if (measurementStandard == "CISPR 16-1-4 ed.2-2007 (clause 5.7.1)")
            {
                result = directValue - resultDS - correction_factor(measurementStandard, frequency);
            }
            else if (measurementStandard == "ANSI C63.5 (GSCF)")
            {
                result = directValue - resultDS - correction_factor(measurementStandard, frequency);
            }
            else if (measurementStandard == "EN 50147-2")
            {
                result = directValue - resultDS - correction_factor(measurementStandard, frequency);
            }
            else if (measurementStandard == "ANSI C63.5-2005 (GSCF)")
            {
                result = directValue - resultDS - correction_factor(measurementStandard, frequency);
            }
            else if (measurementStandard == "ARC Dual Antenna Factor Method")
            {
                result = directValue - resultDS - correction_factor(measurementStandard, frequency);
            }
            else if (measurementStandard == "Site Reference Method")
            {
                result = double.NaN;
            }
            else if (measurementStandard == "ANSI C63.4 (swept frequency)")
            {
                result = directValue - resultDS - correction_factor(measurementStandard, frequency);
            }
            else
            {
                result = double.NaN;
            }
            return result;
        }

        /// <summary>
        /// The theoretical value is looked up before any branch, so even Site Reference Method
        /// needs an exact frequency match in theoreticalXData. Most standards return theoretical
        /// minus resultNSA, and the ARC method flips the sign.
        /// </summary>
        private double corrected_value_SAC(double frequency, double resultDS, double resultNSA, MeasurementPositionWrapper measurementPositionData)
        {
            double result;
            double theoreticalValue = theoreticalYData[theoreticalXData.IndexOf(frequency)];

            if (measurementStandard == "EN 50147-2, 1996")
            {
                result = theoreticalValue - resultNSA;
            }
            else if (measurementStandard == "ANSI C63.4-2003 (swept frequency)")
            {
                result = theoreticalValue - resultNSA;
            }
            else if (measurementStandard == "CISPR 16-1-4 (clause 5.7.1)")
            {
                result = theoreticalValue - resultNSA;
            }
            else if (measurementStandard == "CISPR 16-1-4 ed.2-2007 (clause 5.7.1)")
            {
                result = theoreticalValue - resultNSA;
            }
            else if (measurementStandard == "ANSI C63.5 (GSCF)")
            {
                result = theoreticalValue - resultNSA;
            }
            else if (measurementStandard == "EN 50147-2")
            {
                result = theoreticalValue - resultNSA;
            }
            else if (measurementStandard == "ANSI C63.5-2005 (GSCF)")
            {
                result = theoreticalValue - resultNSA;
            }
            else if (measurementStandard == "ARC Dual Antenna Factor Method")
            {
                result = resultNSA - theoreticalValue;
            }
            else if (measurementStandard == "Site Reference Method")
            {
                // Site Reference Method ignores resultNSA, which is NaN for this standard, and
                // computes its value from the direct and measured values. SiteReferenceData must
                // be configured.
                result = measurementPositionData.GetValueForFrequency(frequency) - resultDS - SiteReferenceData.GetValueForFrequency(frequency);
            }
            else if (measurementStandard == "ANSI C63.4 (swept frequency)")
            {
                result = theoreticalValue - resultNSA;
            }
            else
            {
                result = double.NaN;
            }
            return result;
        }

        /// <summary>
        /// Returns the correction term for a standard. For example, transmit factor 12.5 and
        /// receive factor 14.0 give 26.5 under the CISPR, EN and C63.4 group. A free-space value of
        /// 3 added under GSCF gives 29.5. Unknown standards give NaN.
        /// </summary>
        private double correction_factor(string _standard, double frequency)
        {
            double ta_antenna_factor = 0.0;
            double ra_antenna_factor = 0.0;
            double isfs_antenna_factor = 0.0;

            // The ARC method and Site Reference Method read their DAF wrapper without a null
            // check, so that factor must be set for the standard.
            if (_standard == "ARC Dual Antenna Factor Method")
            {
                return this.RelativeReceiveAntennaFactorData.GetValueForFrequency(frequency);
            }
            if ((_standard == "CISPR 16-1-4 (clause 5.7.1)")
                || (_standard == "CISPR 16-1-4 ed.2-2007 (clause 5.7.1)")
                || (_standard == "ANSI C63.4 (swept frequency)")
                || (_standard == "ANSI C63.4-2003 (swept frequency)")
                || (_standard == "EN 50147-2")
                || (_standard == "EN 50147-2, 1996"))
            {
                // A missing transmit or receive antenna factor counts as 0.0 instead of failing,
                // so the sum uses only the factors that are configured.
                if (this.transmitAntennaFactorData != null)
                    ta_antenna_factor = this.transmitAntennaFactorData.GetValueForFrequency(frequency);
                if (this.receiveAntennaFactorData != null)
                    ra_antenna_factor = this.receiveAntennaFactorData.GetValueForFrequency(frequency);
                return ta_antenna_factor + ra_antenna_factor;
            }
            if ((_standard == "ANSI C63.5 (GSCF)") || (_standard == "ANSI C63.5-2005 (GSCF)"))
            {
                if (this.transmitAntennaFactorData != null)
                    ta_antenna_factor = this.transmitAntennaFactorData.GetValueForFrequency(frequency);
                if (this.receiveAntennaFactorData != null)
                    ra_antenna_factor = this.receiveAntennaFactorData.GetValueForFrequency(frequency);
                // IdealFreeSpaceData is required for the GSCF standards. Only the antenna factors
                // default to zero.
                isfs_antenna_factor = this.IdealFreeSpaceData.GetValueForFrequency(frequency);
                return ta_antenna_factor + ra_antenna_factor + isfs_antenna_factor;
            }
            if (_standard == "Site Reference Method")
            {
                return this.SiteReferenceData.GetValueForFrequency(frequency);
            }
            return double.NaN;
        }

        #endregion

        /// <summary>
        /// Picks a trace colour from the position name's last character, checking f, r, l, c and b
        /// in that order. For example, "x_r" ends in r and draws blue. Names ending in c and all
        /// unmatched names share black.
        /// </summary>
        protected override int GetPositionColor(string positionName)
        {
            Color color;

            if (positionName.EndsWith("f"))
            {
                color = Color.Red;
            }
            else if (positionName.EndsWith("r"))
            {
                color = Color.Blue;
            }
            else if (positionName.EndsWith("l"))
            {
                color = Color.Violet;
            }
            else if (positionName.EndsWith("c"))
            {
                color = Color.Black;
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
