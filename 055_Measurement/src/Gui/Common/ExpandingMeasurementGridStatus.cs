namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// There should be 1 instance of this class for each ExpandingMeasurementGrid object
    /// it makes the logic in Mainform and in the Grid very lightweight
    /// </summary>
    public class ExpandingMeasurementGridStatus : StandardMeasurementGridStatus
    {
        /// <summary>
        /// Defaults to 0 until set; the setter accepts any value, negative or beyond the grid's
        /// rows.
        /// </summary>
        int _curPosGridRowIndex;
        public int CurrentPositionGridRowIndex
        {
            get
            {
                return _curPosGridRowIndex;
            }
            set
            {
                _curPosGridRowIndex = value;
            }
        }

    }
}
