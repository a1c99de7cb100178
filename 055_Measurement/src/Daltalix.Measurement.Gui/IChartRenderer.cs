/*
 * Smaller renderer contract with only chart drawing and the Y data unit.
 */
namespace Daltalix.Measurement.Gui
{
    public interface IChartRenderer
    {
        void DrawChart();

        string YDataUnit { get; }
    }
}
