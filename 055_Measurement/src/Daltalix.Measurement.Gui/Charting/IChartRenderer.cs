/*
 * Renderer contract: draw or clear a pChart, report the Y data unit.
 */
namespace Daltalix.Measurement.Gui.Charting
{
    public interface IChartRenderer
    {
        void DrawChart();
        void ClearChart();

        string YDataUnit { get; }

        pChart Chart { get; set; }
    }
}
