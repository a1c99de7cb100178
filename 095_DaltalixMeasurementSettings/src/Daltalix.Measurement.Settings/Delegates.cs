/*
 * Declares the callback signatures that the settings code uses for position, intermediate and
 * result data, parameter and status changes, UI refresh and driver selection.
 */
using Daltalix.Plugins;

namespace Daltalix.Measurement.Settings
{
    public delegate void DataChangedEventHandler(object sender, PositionChangedEventArgs ar);
    /// <summary>
    /// Takes only its event args and no sender.
    /// </summary>
    public delegate void DriverSelected(DriverSelectedEventArgs args);
    public delegate void IntermediateDataEventHandler(object sender, IntermediateDataEventArgs args);
    public delegate void ParameterChangedEventHandler(object sender, ParameterChangedEventArgs args);
    public delegate void ResultDataEventHandler(object sender, ResultDataEventArgs args);
    public delegate void StatusChangedEventHandler(object sender);
    public delegate void UpdateUIEventHandler(object sender);

    /// <summary>
    /// Takes a plugin and returns a bool instead of taking a sender.
    /// </summary>
    public delegate bool FSettingsSynchronizer(GenericPlugin msmnt);
}
