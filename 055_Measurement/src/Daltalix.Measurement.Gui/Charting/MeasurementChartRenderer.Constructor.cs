namespace Daltalix.Measurement.Gui.Charting
{
    public partial class MeasurementChartRenderer
    {
        /// <param name="sourceMetaDataTableName">meta data table of the traces to draw (e.g. "Traces", "Results")</param>
        /// <param name="positionIdPrefix">only positions whose id starts with one of these are drawn (null: all)</param>
        public MeasurementChartRenderer(string sourceMetaDataTableName, string[] positionIdPrefix)
        {
            metaDataTableName = sourceMetaDataTableName;
            PositionIDPrefix = positionIdPrefix;
        }
    }
}
