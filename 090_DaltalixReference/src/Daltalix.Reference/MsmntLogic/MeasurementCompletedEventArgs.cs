/*
 * Carries the outcome of a finished measurement to event handlers: the position it ran for, its
 * status, any exception, and the units of its x and y data.
 */
using System;

namespace Daltalix.Measurement.MsmntLogic
{
  public class MeasurementCompletedEventArgs : EventArgs
  {
    /// <summary>
    /// Only the exception is fixed at construction; every other value has a setter.
    /// </summary>
    private readonly Exception exception;
    private MeasurementStatus status;
    /// <summary>
    /// Both units start as MHz because the constructor never sets them.
    /// </summary>
    private string yDataUnit = "MHz";
    private string xDataUnit = "MHz";
    private string positionID;

    public MeasurementCompletedEventArgs(
      string positionID,
      MeasurementStatus status,
      Exception e)
    {
      this.positionID = positionID;
      this.status = status;
      this.exception = e;
    }

    public MeasurementStatus Status
    {
      get => this.status;
      set => this.status = value;
    }

    public Exception Exception => this.exception;

    public string YDataUnit
    {
      get => this.yDataUnit;
      set => this.yDataUnit = value;
    }

    public string XDataUnit
    {
      get => this.xDataUnit;
      set => this.xDataUnit = value;
    }

    public string PositionID
    {
      get => this.positionID;
      set => this.positionID = value;
    }
  }
}
