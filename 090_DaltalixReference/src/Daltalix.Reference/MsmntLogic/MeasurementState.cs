/*
 * Holds one exception, set only at construction and readable through Exception.
 */
using System;

namespace Daltalix.Measurement.MsmntLogic
{
   public class MeasurementState
   {
      private readonly Exception exception;

      public MeasurementState(Exception e)
      {
         this.exception = e;
      }

      public Exception Exception => this.exception;
   }
}
