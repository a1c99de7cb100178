/*
 * Loads, saves and imports measurement plugins for the main window, switches UI language and
 * caches plugin and driver pools between runs. The fields behind the properties are created on
 * first read, and the loaded-measurement list is shared with PluginInfo. Loading checks for a
 * duplicate name, unpacks the archive, then records the save path, display name and recent-file
 * entry. Saving reuses the recorded path or falls back to a save-as prompt. Plugin and driver
 * pools are read from session files when present; otherwise they are built from their directories
 * and written back.
 */
using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Hardware.Common;
using SingleInstancing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Daltalix
{

    public partial class frmMain : Form, IBaseApplication, ISingleInstanceEnforcer
    {
        #region *** properties ***
        /// <summary>
        /// On first read with no pool assigned, a default PluginsPool is created, so callers get
        /// its PluginList rather than a null reference.
        /// </summary>
        public List<PluginDescription> MeasurementDescriptions
        {
            get
            {
                if (pluginsPool == null)
                    pluginsPool = new PluginsPool();

                return pluginsPool.PluginList;
            }
        }

        /// <summary>
        /// Creates a default DeviceDriverPool on first read; the setter has no body, so assigned
        /// values are not stored.
        /// </summary>
        public DeviceDriverPool DriverPool
        {
            get
            {
                if (driverPool == null)
                    driverPool = new DeviceDriverPool();

                return driverPool;
            }
            set { }
        }

        /// <summary>
        /// The first read creates an empty list and gives that same instance to
        /// PluginInfo.LoadedMeasurements, so both see later additions; the setter replaces only the
        /// field.
        /// </summary>
        public List<IMeasurement> LoadedMeasurements
        {
            get
            {
                if (measurementList == null)
                {
                    measurementList = new List<IMeasurement>();
                    PluginInfo.LoadedMeasurements = measurementList;
                }
                return measurementList;
            }
            set { measurementList = value; }
        }
        #endregion
        #region *** events ***
        /// <summary>
        /// Loading data from measurement file.
        /// </summary>
        /// <param name="fileName">Name of file</param>
        private void LoadMeasurement(string fileName)
        {
            // IsAlreadyLoaded shows its own message, so returning here needs no further notice.
            if (IsAlreadyLoaded(fileName))
                return;

            try
            {
                IMeasurement loadMeasurement = LoadPluginArchive(fileName);

                if (loadMeasurement != null)
                {
                    // Recording the path lets OnSaveMeasurement write back to this file without
                    // prompting.
                    SetMeasurementRecentSaveFile(loadMeasurement, fileName);

                    // The display name is the file's base name, for example "C:\runs\test1.dmx"
                    // gives "test1", which IsAlreadyLoaded compares against on later loads.
                    SetMeasurementCustomName(loadMeasurement, System.IO.Path.GetFileNameWithoutExtension(fileName));

                    AddRecentFile(fileName, applicationProperties);
                }
                else
                {
                    // A null result from LoadPluginArchive means the file could not be turned into
                    // a measurement.
                    ShowErrorWithButtons(resourceManager.GetString("errMeasurementLoad") + fileName, MessageBoxButtons.OK);
                    Log.log.Error("Error load the measurement from file: " + fileName);
                }
            }catch (ElvadexLoadException)
            {
                // Files from an older major version are answered with an informational message and
                // a download link rather than an error.
                ShowMessageWithLink("Info", "You are trying to open a file created by Daltalix 11, you can download it from", Paths.ELVADEX_DOWNLOAD_LINK, Paths.ELVADEX_DOWNLOAD_LINK);
            }catch (NotSupportedException nse)
            {
                // The three calibration type names get their own message; any other exception
                // message is treated as the missing plugin's name and placed into the
                // errPluginNotInstalled text.
                if (nse.Message == "AntennaCalibrationFreespace" ||
                    nse.Message == "AntennaPairCalibration" ||
                    nse.Message == "AntennaCalibrationSSM")
                {
                    ShowErrorWithButtons(resourceManager.GetString("errAntennaCalibrationLoad"), MessageBoxButtons.OK);
                }
                else
                    ShowErrorWithButtons(string.Format(resourceManager.GetString("errPluginNotInstalled"), nse.Message), MessageBoxButtons.OK);
            }
        }

        private bool IsAlreadyLoaded(string fileName)
        {
            string loadingMeasurementName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            // Only base names are compared, so two files with the same name in different folders
            // count as duplicates.
            foreach (IMeasurement m in measurementList)
            {
                if (GetMeasurementCustomName(m) == loadingMeasurementName)
                {
                    ShowInfoMessage(string.Format(resourceManager.GetString("errMeasurementLoadWithTheSameName"), loadingMeasurementName));
                    return true;
                }
            }
            return false;
        }

        private void OnSaveMeasurement(object sender, EventArgs e)
        {
            IMeasurement selectedMeasurement = GetActiveMeasurement();

            if (selectedMeasurement != null)
            {
                string fileName = GetMeasurementRecentSaveFile(selectedMeasurement);

                // No recorded path means the measurement was never saved or loaded, so the save-as
                // path in DisposePlugins is used instead.
                if (string.IsNullOrEmpty(fileName))
                {
                    DisposePlugins(sender, e);
                    return;
                }

                try{
                    // Any failure here, including a measurement that is not a PluginBase, is
                    // caught, shown and logged.
                    SavePluginToFile((PluginBase)selectedMeasurement, fileName);
                    AddRecentFile(fileName, applicationProperties);
                }catch (Exception ex){
                    ShowErrorWithButtons(resourceManager.GetString("errSaveMeasurement") + "\n" + ex.Message, MessageBoxButtons.OK);
                    Log.log.Error("Error saving measurement. " + ex.Message);
                }
            }
        }

        private void DisposePlugins(object sender, EventArgs e)
        {
            IMeasurement selectedMeasurement = GetActiveMeasurement();

            // The type check guards the cast in the next line, so non-PluginBase measurements are
            // skipped silently.
            if (selectedMeasurement != null && typeof(PluginBase).IsAssignableFrom(selectedMeasurement.GetType()))
            {
                SavePluginState((PluginBase)selectedMeasurement);
            }
        }

        private void SavePluginState(PluginBase plugin)
        {
            // The recent-file list is updated only when SavePluginAs returns true.
            if (plugin != null && SavePluginAs(plugin))
            {
                AddRecentFile(GetRecentSaveFileName(plugin), applicationProperties);
            }
        }


        private void OnImportMeasurement(object sender, EventArgs e)
        {
            IMeasurement selectedMeasurement = GetActiveMeasurement();

            if (selectedMeasurement != null)
            {
                try
                {
                    // Failures from the import are reported with the exception message only.
                    ImportMeasurementFromFile(selectedMeasurement, null);
                }
                catch (Exception f)
                {
                    ShowErrorMessage(f.Message);
                }
            }
            else
            {
                // An import needs an open measurement to receive the data.
                ShowInfoMessage("Create new measurement of type you want to import at first");
            }
        }

        private void OnFormShown(object sender, EventArgs e)
        {
            CloseForm(this);
        }

        private void OnSwitchToEnglish(object sender, EventArgs e)
        {
            SetLanguage("en-US");
        }

        private void OnSwitchToGermanAustria(object sender, EventArgs e)
        {
            SetLanguage("de-AT");
        }

        private void OnOpenInstitute(object sender, EventArgs e)
        {
            ShowDialogOwned(new frmInstitute(applicationProperties), this);
        }

        private void OnLanguageMenuOpening(object sender, EventArgs e)
        {
            Control menu = (Control)sender;
        }

        private void OnFormClosing(object sender, CancelEventArgs e)
        {
            // Closing proceeds only if SaveSession returns true; otherwise setting Cancel keeps
            // the form open.
            if (SaveSession())
                ExitApplication();
            else
                e.Cancel = true;
        }
        #endregion

        private PluginsPool LoadPlugins(string pluginDirectory)
        {
            PluginsPool plugins = null;
            // The pool is cached as a file named "plugins" in the session directory.
            string sessionFile = Path.Combine(Paths.SESSION_DIR, "plugins");

            if (File.Exists(sessionFile))
                plugins = (PluginsPool)LoadPluginsFromFile(sessionFile);

            // A cached pool that loads to a non-null value is returned without scanning the plugin
            // directory.
            if (plugins != null)
                return plugins;

            // The handler is registered before construction so scanning reports progress through
            // OnProgressChanged; the new pool is then written to the cache for the next start.
            AddPluginsProgressHandler(new ProgressEvent(OnProgressChanged));
            plugins = new PluginsPool(pluginDirectory, this);
            SavePluginsToFile(plugins, sessionFile);
            return plugins;
        }

        private DeviceDriverPool LoadDrivers(string driverDirectory)
        {
            DeviceDriverPool drivers = null;
            // Follows the same cache-or-build order as LoadPlugins, using a file named "drivers".
            string sessionFile = Path.Combine(Paths.SESSION_DIR, "drivers");

            if (File.Exists(sessionFile))
                drivers = (DeviceDriverPool)LoadDeviceDriversFromFile(sessionFile);

            if (drivers != null)
                return drivers;

            AddDeviceDriverProgressHandler(new ProgressEvent(OnProgressChanged));
            drivers = new DeviceDriverPool(driverDirectory);
            SaveDeviceDriversToFile(drivers, sessionFile);
            return drivers;
        }
    }
}
