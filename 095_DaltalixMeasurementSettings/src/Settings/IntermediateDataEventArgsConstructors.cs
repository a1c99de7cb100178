namespace Daltalix.Measurement.Settings
{
    public partial class IntermediateDataEventArgs
    {
        public IntermediateDataEventArgs()
        {
        }

        // a device's console or status message (Generic)
        public IntermediateDataEventArgs(SOURCETYPE source, DeviceDescriptionWrapper data)
        {
            DataSource = source;
            DeviceData = data;
        }
    }
}
