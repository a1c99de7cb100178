using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    /// <summary>
    /// The plug-in's constructor (PluginsPool creates the form with the main application) and the panels it lays out
    /// </summary>
    public partial class frmExperimentalMeasurement
    {
        private PluginSettings settings;
        private pMeasurementSettings pMsmntSettings;
        private pStartMeasurement pMeasurementControl;

        public frmExperimentalMeasurement(IBaseApplication parent) : base(parent)
        {
            layoutPlugin();

            Settings.Name = "ExperimentalMeasurement";
            Settings.CustomName = resourceManager.GetString("ExperimentalMeasurement");
            publicLicenceKeyResourceName = "Daltalix.Measurement.Plugins.ExperimentalMeasurement.licence.key";

            pReceiverSettings.DriverChangedEvent += OnDriverSelected;
            pMsmntSettings.ParameterEdited += pMsmntSettings_ParameterEdited;
            pTransmitterSettings.ParameterEdited += pMsmntSettings_ParameterEdited;
            pReceiverSettings.ParameterEdited += pMsmntSettings_ParameterEdited;
            pMastSettings.ParameterEdited += pMsmntSettings_ParameterEdited;

            Analyze();
        }
    }
}
