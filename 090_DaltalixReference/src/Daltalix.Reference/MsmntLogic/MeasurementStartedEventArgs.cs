/*
 * Event data naming the position a measurement has started for; the position can be reassigned
 * later.
 */
using System;

namespace Daltalix.Measurement.MsmntLogic
{
  public class MeasurementStartedEventArgs : EventArgs
  {
    private string positionID;

    public MeasurementStartedEventArgs(string positionID)
    {
      this.positionID = positionID;
    }

    public string PositionID
    {
      get => this.positionID;
      set => this.positionID = value;
    }
  }
}
