namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public partial class pMeasurementSettings
    {
        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "pMeasurementSettings";
            ResumeLayout(false);
        }
    }
}
