/*
 * Records the largest y added for each x; x keys match only by exact double equality, and GetValue
 * yields NaN for an x never added.
 */
using System.Collections.Generic;

namespace Daltalix.Measurement.MsmntLogic
{
  public class MaxholdHolder
  {
    private Dictionary<double, double> maxValues;

    public MaxholdHolder()
    {
      this.maxValues = new Dictionary<double, double>();
    }

    public void AddPoint(double x, double y)
    {
      if (this.maxValues.ContainsKey(x))
      {
        if (this.maxValues[x] < y)
          this.maxValues[x] = y;
      }
      else
        this.maxValues.Add(x, y);
    }

    public double GetValue(double x) => this.maxValues.ContainsKey(x) ? this.maxValues[x] : double.NaN;
  }
}
