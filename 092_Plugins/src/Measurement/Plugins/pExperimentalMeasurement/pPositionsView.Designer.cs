namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public partial class pPositionsView
    {
        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "pPositionsView";
            ResumeLayout(false);
        }
    }
}
