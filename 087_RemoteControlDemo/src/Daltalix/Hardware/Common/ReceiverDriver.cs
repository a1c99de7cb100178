/*
 * Gives receiver drivers a helper that smooths, in place, the Y values of a slice of points,
 * passing them to Smoothing.Smooth with the sweep's start, stop, step and smoothing factor.
 */
using System.Collections.Generic;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Common.Algorithms;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Common
{
	/// <summary>
    /// Abstract type for Receiver class.
	/// </summary>
	public abstract class ReceiverDriver : DeviceDriver
	{
        protected void smoothData(List<SettingsParameterWrapper> data, int start, int end, double startFreq, double stopFreq, double step, double smoothingFactor)
        {
            List<double> values = new List<double>();
            for (int i = start; i < end; i++)
            {
                values.Add( data[i].Y );
            }

            values = Smoothing.Smooth(values, startFreq, stopFreq, step, smoothingFactor);

            int j = 0;
            for (int i = start; i < end; i++)
            {
                // Results are written back by position: start 2 and end 5 copy indexes 2, 3 and 4,
                // then store values[0..2] over them.
                data[i].Y = values[j++];
            }
        }
	}
}
