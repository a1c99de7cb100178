namespace Daltalix.Common
{
    public enum ProgressComponent
    {
        DriverLoad,
        PluginLoad,
        SessionLoad,
        Other
    }

    public delegate void ProgressEvent(object sender, ProgressEventArgs ar);
}
