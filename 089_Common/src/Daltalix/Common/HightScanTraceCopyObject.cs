/*
 * Extends the trace copy with a DataTable slot for height scan data, which stays null until it is
 * assigned through the property.
 */
using System.Data;

namespace Daltalix.Measurement.Common
{
    public class HightScanTraceCopyObject : TraceCopyObject
    {
        private DataTable heightScanDataTable;

        public HightScanTraceCopyObject()
        {
        }

        public DataTable HeightScanDataTable
        {
            get { return heightScanDataTable; }
            set { heightScanDataTable = value; }
        }
    }
}
