/*
 * Holds the descriptive data for one chart trace: a position ID and name, a trace number, a type
 * byte and a drawing object. The constructor fills every field, and the properties read or replace
 * them later.
 */
namespace Daltalix.Measurement.Gui
{
    public class ChartDataInfo
    {
        string _posID;
        string _posName;
        int _traceNo;
        /// <summary>
        /// Typed as object, so callers must cast it back to whatever type they stored.
        /// </summary>
        object _drawTool;
        byte _type;

        /// <summary>
        /// Stores the arguments exactly as given, without null checks or range validation.
        /// </summary>
        public ChartDataInfo(string posid, string posname, int traceno, byte type, object drawtool)
        {
            _posID = posid;
            _posName = posname;
            _traceNo = traceno;
            _type = type;
            _drawTool = drawtool;
        }

        public string PosID
        {
            get
            {
                return _posID;
            }
            set
            {
                _posID = value;
            }
        }

        public string PosName
        {
            get
            {
                return _posName;
            }
            set
            {
                _posName = value;
            }
        }

        public int TraceNo
        {
            get
            {
                return _traceNo;
            }
            set
            {
                _traceNo = value;
            }
        }

        public object DrawTool
        {
            get
            {
                return _drawTool;
            }
            set
            {
                _drawTool = value;
            }
        }
    }
}
