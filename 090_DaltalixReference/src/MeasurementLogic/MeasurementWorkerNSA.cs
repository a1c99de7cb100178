/*
 * Handles the results bookkeeping for one kind of measurement built on the direct-measurement
 * worker. Each position has two result trace sets, keyed positionID + "_r" in the "Results" table
 * and positionID + "_dsa" in the "_dsa" table. These are stored, removed and selected together.
 * Positioner intermediate data is enriched with ideal curve points before being passed on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using Daltalix.Common;
using Daltalix.Measurement;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using Daltalix.Hardware.Common;

namespace Daltalix.Measurement.MsmntLogic
{
    public class MeasurementWorkerNSA : MeasurementWorkerDir
    {
        /// <summary>
        /// Ideal curve points attached to positioner events exactly as they stand, including null
        /// if they were never assigned.
        /// </summary>
        protected List<double> idealXData;
        protected List<double> idealYData;
        protected List<double> theoreticalXData;
        protected List<double> theoreticalYData;

        protected AFWrapper transmitAntennaFactorData;
        protected AFWrapper receiveAntennaFactorData;

        protected string measurementStandard;

        public MeasurementWorkerNSA(DataSet data, DeviceDriverPool drivers)
            : base(data, drivers)
        {
        }

        /// <summary>
        /// Only positioner events get the ideal curves. Events from any source are then raised
        /// through OnDataChanged.
        /// </summary>
        public override void msmntPerformer_IntermediateDataAvailable(object sender, IntermediateDataEventArgs e)
        {
            if (e.DataSource == IntermediateDataEventArgs.SOURCETYPE.POSITIONER)
            {
                e.IdealMeasurementXData = idealXData;
                e.IdealMeasurementYData = idealYData;
            }

            OnDataChanged(e);
        }

        public override void RemoveResultsData(string positionID, List<int> traceNumbers)
        {
            // A null position ID does nothing. Otherwise both trace sets lose the given traces
            // before their metadata rows are dropped.
            if (positionID != null)
            {
                string rString = positionID + "_r";
                string rTCLString = positionID + "_dsa";

                Daltalix.Measurement.Settings.Data.RemoveTraceData(data, rString, traceNumbers);
                Daltalix.Measurement.Settings.Data.RemoveTraceData(data, rTCLString, traceNumbers);

                RemoveResultsMetadata(positionID, traceNumbers);
            }
        }

        public override void RemoveResultsMetadata(string positionID, List<int> traceNumbers)
        {
            if (positionID != null)
            {
                Daltalix.Measurement.Settings.Data.RemoveTraceMetadata(data, "Results", positionID + "_r", traceNumbers);
                // The "_r" rows live in the "Results" table, while "_dsa" rows use a table named
                // after their suffix, as StoreResultsMetadata does.
                Daltalix.Measurement.Settings.Data.RemoveTraceMetadata(data, "_dsa", positionID + "_dsa", traceNumbers);
            }
        }

        public override void StoreResultsMetadata(string positionID, int traceNo)
        {
            // Position "dir" never gets results metadata.
            if (positionID == "dir")
                return;

            string id1 = positionID + "_r";
            DataTable table = data.Tables["Results"];

            // A row is added only when none exists for this id and trace number, so storing the
            // same trace twice leaves the selection unchanged.
            if (Daltalix.Measurement.Settings.Data.ExistsMetadataTableRow(data, "Results", id1, traceNo) == null)
            {

                DataRow row = table.NewRow();

                row["no"] = traceNo;
                row["id"] = id1;
                // Ties this result to the direct measurement's current default trace number.
                row["reference"] = directMeasurementData.DefaultTraceNumber;
                table.Rows.Add(row);

                // deselect any other results for this position
                foreach (DataRow r in table.Rows)
                {
                    if (!r["id"].Equals(id1))
                        continue;
                    r["default"] = false;
                    r["selected"] = false;
                }

                // The loop above also cleared the row just added, because it is already in the
                // table. Setting these flags afterwards leaves exactly this row default and
                // selected for the id.
                row["default"] = true;
                row["selected"] = true;
                row["color"] = GetPositionColor(positionID);

            }

            string id2 = positionID + "_dsa";

            if (Daltalix.Measurement.Settings.Data.ExistsMetadataTableRow(data, "_dsa", id2, traceNo) == null)
            {
                table = data.Tables["_dsa"];
                // Unlike the "Results" row, this row gets no reference value.
                DataRow row = table.NewRow();

                row["no"] = traceNo;
                row["id"] = id2;
                table.Rows.Add(row);

                // deselect any other results for this position
                foreach (DataRow r in table.Rows)
                {
                    if (!r["id"].Equals(id2))
                        continue;
                    r["default"] = false;
                    r["selected"] = false;
                }

                row["default"] = true;
                row["selected"] = true;
                row["color"] = GetPositionColor(positionID);
            }
        }
    }

}
