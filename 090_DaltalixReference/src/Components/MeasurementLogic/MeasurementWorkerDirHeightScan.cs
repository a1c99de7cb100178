/*
 * Copies, pastes and removes traces for a height-scan directory worker, keeping a height-scan
 * table per trace in the shared DataSet. Copying and removal go to static helpers on
 * MeasurementWorkerHeightScan. Pasting stores the trace and its metadata, then adds a cloned table
 * named from the position and the new trace number.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Plugins;
using Daltalix.Common;

namespace Daltalix.Measurement.MsmntLogic
{
    public class MeasurementWorkerDirHeightScan : MeasurementWorkerDir
    {
        public MeasurementWorkerDirHeightScan(DataSet data, DeviceDriverPool drivers)
            : base(data, drivers)
        { }

        public override TraceCopyObject CopyTrace(string positionID, int traceNumber)
        {
            return (MeasurementWorkerHeightScan.CopyTraceWithHeightScanData(positionID, traceNumber, data));
        }

        public override void PasteTrace(string positionID, TraceCopyObject traceCopyObject)
        {
            DataSet data = this.data;
            DataTable heightScanDataTable;
            int newTraceNumber;

            if (data != null && positionID != null && traceCopyObject != null)
            {
                // IsAssignableFrom also matches subclasses, so any
                // HightScanTraceCopyObject-derived object supplies a table.
                if (typeof(HightScanTraceCopyObject).IsAssignableFrom(traceCopyObject.GetType()))
                {
                    heightScanDataTable = ((HightScanTraceCopyObject)traceCopyObject).HeightScanDataTable;
                }
                else
                {
                    // A trace without height-scan data pasted into "dir" is refused with a message
                    // before anything is stored; other positions accept it without a table.
                    if (positionID == "dir")
                    {
                        Messages.Info(resourceManager.GetString("errHeightScanDataIsMissing"));
                        return;
                    }

                    heightScanDataTable = null;
                }

                // Insert into existing measurements at the 'New Position ID'
                newTraceNumber = StoreTraceData(positionID, -1, traceCopyObject);

                // The number returned by StoreTraceData keys both the metadata and the table name
                // below.
                StoreTraceMetadata(positionID, newTraceNumber, traceCopyObject.XDataUnit, traceCopyObject.YDataUnit, traceCopyObject.Comment);

                // If HeightScanDataTable exists, deep clone it and store
                if (heightScanDataTable != null)
                {
                    // A DataTable can belong to only one DataSet, so the copy object's table is
                    // cloned, which also allows pasting the same object repeatedly.
                    heightScanDataTable = Utility.DeepCloneXml<DataTable>(heightScanDataTable);
                    heightScanDataTable.TableName = MeasurementWorkerHeightScan.CreateHeightScanDataTableName(positionID, newTraceNumber);
                    data.Tables.Add(heightScanDataTable);
                }
            }
        }

        protected override void RemoveTraceData(string positionID, List<int> traceNumbers)
        {
            MeasurementWorkerHeightScan.RemoveTraceData(positionID, traceNumbers, data);
        }
    }
}
