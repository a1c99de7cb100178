/*
 * Contract for computing one double value from an x and y pair.
 */
namespace Daltalix.Measurement.Common
{
    public interface IResultsCalculator
    {
        double compute(double x, double y);
    }
}
