/*
 * Enumerates the areas that can report progress, and declares the handler signature for progress
 * notifications carrying ProgressEventArgs.
 */
namespace Daltalix.Common
{
    public enum ProgressComponent
    {
        DriverLoad,
        PluginLoad,
        SessionLoad,
        Oscilloscope,
        Glucose,
        Plugins,
        Device,
        ApplicationStartup,
        DevicesPool,
        Other
    }

    public delegate void ProgressEvent(object sender, ProgressEventArgs ar);
}
