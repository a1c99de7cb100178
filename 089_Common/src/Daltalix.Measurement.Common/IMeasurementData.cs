/*
 * Describes a data set as settable X and Y lists of doubles with a read-only point count.
 */
using System.Collections.Generic;

namespace Daltalix.Measurement.Common
{
    public interface IMeasurementData
    {
        List<double> XData { get; set; }
        List<double> YData { get; set; }
        long Count { get; }
    }
}
