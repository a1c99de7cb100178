using System.Data;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    /// <summary>
    /// The worker's constructor and the state Init keeps: settings, whether the reference is measured, the factors
    /// </summary>
    public partial class MeasurementWorker
    {
        private MeasurementSettings measurementSettings;
        private bool referenceMeasured;
        private AFWrapper cableLossFactor;
        private AFWrapper receiveAntennaFactorData;

        public MeasurementWorker(DataSet data, MeasurementSettings settings, DeviceDriverPool drivers)
            : base(data, drivers)
        {
            measurementSettings = settings;
        }
    }
}
