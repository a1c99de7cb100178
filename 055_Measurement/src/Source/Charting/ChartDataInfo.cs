/*
 * Holds the display name, the drawing object and the metadata DataRow for one chart trace. The
 * position ID and trace number are not stored: they are read from the row's "id" and "no" columns
 * on each access. Without a row, PosID is null and TraceNo is -1.
 */
using System.Data;

namespace Daltalix.Measurement.Gui.Charting
{
    public class ChartDataInfo
    {

        public string PosID
        {
            get
            {
                // The cast expects "id" to hold a string; a DBNull value would throw
                // InvalidCastException.
                if (metaDataTableRow != null) return (string)metaDataTableRow["id"];
                return null;
            }
        }
        public string PosName
        {
            get
            {
                return posName;
            }
            set
            {
                posName = value;
            }
        }

        public int TraceNo
        {
            get
            {
                // This is read live from the row, so assigning a new MetaDataTableRow changes the
                // result; -1 means no row is attached.
                if (metaDataTableRow != null) return (int)metaDataTableRow["no"];
                return -1;
            }
        }

        public object DrawTool
        {
            get
            {
                return drawTool;
            }
            set
            {
                drawTool = value;
            }
        }
        public DataRow MetaDataTableRow
        {
            get { return metaDataTableRow; }
            set { metaDataTableRow = value; }
        }

        private object drawTool;
        private string posName;
        private DataRow metaDataTableRow;

        public ChartDataInfo(string posname, DataRow metaDataTableRow, object drawtool)
        {
            this.posName = posname;
            this.metaDataTableRow = metaDataTableRow;
            this.drawTool = drawtool;
        }
    }
}
