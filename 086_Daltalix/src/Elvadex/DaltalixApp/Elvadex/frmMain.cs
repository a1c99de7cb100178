/*
 * Hosts the measurement plugins on the main form. It creates and removes their tab pages, gives
 * plugins the driver pool, plugin pool, version, properties and a shared copy slot, and handles
 * menu commands. To load a measurement archive, it unpacks it with ElvadexLoad and reads the first
 * file as a GenericPlugin to get the wrapped class name. It then finds the matching entry in
 * MeasurementDescriptions, loads that plugin's DLL and restores the plugin's state from the same
 * XML file. registerPlugin and unregisterPlugin keep LoadedMeasurements and the tab control in
 * step.
 */
using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Hardware.Common;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Daltalix.Measurement.Common;
using SingleInstancing;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Linq;

namespace Daltalix
{
    public partial class frmMain : Form, IBaseApplication, ISingleInstanceEnforcer
    {
        private void OnLaunchQsToolClick(object sender, EventArgs e)
        {
            // The working directory is the application's startup folder, not the qs subfolder that
            // holds the executable.
            String path = Application.StartupPath + Path.DirectorySeparatorChar;
            String exe = path + "qs/TalvotroLaboratoriesQS.exe";

            if (File.Exists(exe))
            {
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(exe);
                info.WorkingDirectory = path;
                System.Diagnostics.Process.Start(info);
            }
            else
            {
                // When the tool is missing, nothing is started; the localized error is shown with
                // the full path that was tried.
                MessageBox.Show(resourceManager.GetString("errFileNotFound") + " : " + exe);
            }
        }

        private void OnUnlockSettingsClick(object sender, EventArgs e)
        {
            var frm = GetActiveMeasurement();

            // Does nothing when no measurement is active, or when the user does not answer Yes to
            // the confirmation.
            if (frm == null)
            { return; }

            if (ShowInfoWithButtons(resourceManager.GetString("infoUnlockSettings"), MessageBoxButtons.YesNo) != DialogResult.Yes)
            { return; }

            RequestMeasurementAction(frm, GetUnlockSettings(), false);
            // The measurement UI is refreshed after the unlock request so the form shows the new
            // settings state.
            UpdateMeasurementUI(frm);
        }
        
        public void registerPlugin(IMeasurement plugin)
        {
            try
            {
                // The plugin is added to LoadedMeasurements before its tab is built.
                LoadedMeasurements.Add(plugin);
                TabPagePlugin pg;

                // The cast needs the plugin to derive from PluginBase; otherwise
                // InvalidCastException is thrown, logged by the catch and shown in a message box
                // rather than rethrown.
                pg = new TabPagePlugin((PluginBase)plugin);

                tabControl.TabPages.Add(pg);
                tabControl.SelectedTab = pg;
            }
            catch (Exception x)
            {
                LogErrorWithException("Fatal plugin load error", x);
                MessageBox.Show("Fatal plugin load error occured, inspect the log file");
            }
        }

        /// <summary>
        /// Pages are matched by reference to the plugin, and only TabPagePlugin pages are checked.
        /// The plugin is removed from LoadedMeasurements whether or not a page matched.
        /// </summary>
        public void unregisterPlugin(IMeasurement plugin)
        {
            foreach (TabPage page in tabControl.TabPages)
            {
                if (typeof(TabPagePlugin).IsAssignableFrom(page.GetType()))
                {
                    if (GetTabPagePlugin((TabPagePlugin)page) == (object)plugin)
                    {
                        tabControl.TabPages.Remove(page);
                    }
                }
            }
            LoadedMeasurements.Remove(plugin);
        }

        public Hardware.Common.DeviceDriverPool GetAvailableDrivers()
        {
            return DriverPool;
        }

        public PluginsPool GetAvailablePlugins()
        {
            return pluginsPool;
        }

        public string GetVersion()
        {
            return AppConstants.VERSION;
        }

        public BaseApplicationProperties GetProperties()
        {
            return applicationProperties;
        }

        /// <summary>
        /// Returns the serial number from the licence of the first plugin in PluginList that has
        /// one. Returns null when the pool or its list is null or no plugin is licensed.
        /// </summary>
        public string GetSerialNumber()
        {
            PluginsPool plugins = GetAvailablePlugins();
            if (plugins == null || plugins.PluginList == null) { return null; }

            foreach (PluginDescription plugg in plugins.PluginList)
            {
                if (GetLicence(plugg) != null)
                {
                    return (string)GetLicenceSerialNumber(GetLicence(plugg));
                }
            }

            return null;
        }

        public void UpdateUI()
        {
            // Every menu caption is read again from resourceManager, so the strings come from
            // whatever resources it currently resolves.
            MainMenuItem06.Text = resourceManager.GetString("CreateReport");
            MainMenuItem20.Text = resourceManager.GetString("ReportError");
            MainMenuItem10.Text = resourceManager.GetString("Exit");
            MainMenuItem36.Text = resourceManager.GetString("ResetApplicationSettings");
            MainMenuItem21.Text = resourceManager.GetString("Save");
            MainMenuItem02.Text = resourceManager.GetString("File");
            HelpMenuItem.Text = resourceManager.GetString("Help");
            MainMenuItem37.Text = resourceManager.GetString("SaveAsActiveTracesOnly");
            MainMenuItem12.Text = resourceManager.GetString("Institute");
            RegisterMenuItem.Text = resourceManager.GetString("Register");
            MainMenuItem14.Text = resourceManager.GetString("Load");
            SaveAsMenuItem.Text = resourceManager.GetString("SaveAs");
            MainMenuItem35.Text = resourceManager.GetString("RemoteSupport");
            MainMenuItem29.Text = resourceManager.GetString("UnlockSettings");
            EnglishMenuItem.Text = resourceManager.GetString("German");
            MainMenuItem30.Text = resourceManager.GetString("Updates");
            GermanMenuItem.Text = resourceManager.GetString("English");
            NewMenuItem.Text = resourceManager.GetString("New");
            MainMenuItem13.Text = resourceManager.GetString("Language");
            MainMenuItem28.Text = resourceManager.GetString("Settings");
            MainMenuItem08.Text = resourceManager.GetString("DetectGPIBDevices");
            MainMenuItem05.Text = resourceManager.GetString("About");
        }

        public void SetMeasurementDataCopyObject(MeasurementDataCopyObject data)
        {
            // A single shared slot: each call replaces the previously stored object, and the
            // getter returns the last one set.
            measurementDataCopy = data;
        }

        public MeasurementDataCopyObject GetMeasurementDataCopyObject()
        {
            return measurementDataCopy;
        }

        private IMeasurement LoadPluginArchive(string fileName)
        {
            return ReadPluginArchive(fileName, true);
        }

        /// <summary>
        /// Returns a configured measurement, or null on failure. registerandshow decides whether it
        /// is also registered with this application.
        /// </summary>
        private IMeasurement ReadPluginArchive(string fileName, bool registerandshow)
        {
            IMeasurement tmp = null;
            string output = "";

            try
            {
                string[] files = DaltalixHelpers.ElvadexLoad(fileName);
                // An archive that unpacks to no files is logged and yields null.
                if (files.Length > 0)
                {
                    GenericPlugin pg = new GenericPlugin();
                    pg.FromFile(files[0]);
                    // The first file's wrapped class name selects the plugin description to use.
                    output = pg.WrappedObject;

                    foreach (PluginDescription w in MeasurementDescriptions)
                    {
                        if (!DaltalixHelpers.IsSameClassname(w.Classname, output))
                        {
                            continue;
                        }

                        // The DLL is loaded with registration off, so registration happens at most
                        // once, below, when registerandshow is set.
                        tmp = LoadPluginFromFile((string)GetPluginDllPath(w), false);
                        if (tmp == null)
                        {
                            return null;
                        }

                        LoadMeasurementFromXml(tmp, files[0]);
                        string fileVersion = (string)GetLastFileFormatVersion(FetchGenericSettings((PluginBase)tmp));
                        // A file saved by a newer format version is refused. For example, file
                        // version 3.2 against application version 3.1 makes CompareVersions
                        // positive, so a message is shown and null is returned.
                        if (CompareVersions(fileVersion, AppConstants.VERSION) > 0)
                        {
                            ShowInfoMessage(string.Format(resourceManager.GetString("NewFileVersion"), fileVersion, AppConstants.VERSION));
                            return null;
                        }

                        // All files after the first are data files. For unpacked [state, d1, d2],
                        // args becomes [d1, d2] (length 3 − 1 = 2).
                        if (files.Length > 1)
                        {
                            string[] args = new string[files.Length - 1];
                            Array.Copy(files, 1, args, 0, files.Length - 1);
                            SetMeasurementDataFiles(tmp, args);
                        }
                        // A measurement that is not yet configured has its settings unlocked so
                        // the user can set it up.
                        if (!IsConfigured(FetchGenericSettings((PluginBase)tmp)))
                        {
                            SetSettingsLocked(FetchGenericSettings((PluginBase)tmp), false);
                        }
                        if (registerandshow)
                        {
                            RegisterApplication(tmp, this);
                        }
                        ConfigureMeasurement(tmp, false);
                        return tmp;
                    }
                }
                else
                {
                    Log.log.Error("Zip file was empty", null);
                    return null;
                }
            }
            catch (ElvadexLoadException er)
            {
                // ElvadexLoadException reaches the caller; any other exception is logged and
                // turned into null.
                throw er;
            }
            catch (Exception x1)
            {
                Log.log.Error("Plugin load failed", x1);
                return null;
            }

            // Reached only when no description matches the wrapped class name. It sits outside the
            // try, so this exception reaches the caller with the class name as its message.
            throw new NotSupportedException(output);
        }

        public GenericPlugin LoadGenericPlugin(string file)
        {
            string[] files = DaltalixHelpers.ElvadexLoad(file);
            if (files.Length > 0)
            {
                GenericPlugin pg = new GenericPlugin();
                pg.FromFile(files[0]);
                return pg;
            }
            // Unlike ReadPluginArchive, an empty archive here throws instead of returning null.
            throw new InvalidDataException("Zip file was empty");
        }

        public IMeasurement LoadPluginFromFile(string dllFileName)
        {
            return LoadPluginFromFile(dllFileName, true);
        }

        /// <summary>
        /// Any failure, or a null result from creation, ends in null; exceptions are logged rather
        /// than thrown.
        /// </summary>
        public IMeasurement LoadPluginFromFile(string dllFileName, bool registerandshow)
        {
            try
            {
                IMeasurement tmp = (IMeasurement)CreateMeasurementFromFile(pluginsPool, dllFileName, this);
                if (tmp == null)
                {
                    return null;
                }
                if (registerandshow)
                {
                    RegisterApplication(tmp, this);
                }
                return tmp;
            }
            catch (Exception x)
            {
                LogErrorWithException("Error loading plugin from type", x);
                return null;
            }
        }
    
        public List<string> GetListOfNotAllowedMeasurementNames()
        {
            List<string> retVal = new List<string>();
            // Collects the custom name of each entry in measurementList in list order, keeping
            // duplicates.
            foreach (var plugin in measurementList)
            {
                retVal.Add(plugin.getCustomName());
            }
            return retVal;
        }
        
        private void OnNewMeasurementClick(object sender, EventArgs e)
        {
            // The wait cursor covers the licence check and stays until the modal dialog closes.
            Cursor = Cursors.WaitCursor;
            CheckLicences();

            new frmNewMeasurement(this).ShowDialog(this);
            Cursor = Cursors.Default;
        }

        private void OnMenuItemClick(object sender, EventArgs e)
        {
            // Only items whose exact type is MenuItem are handled. The item's caption is passed to
            // LoadMeasurement as the file to open.
            if (sender.GetType() == typeof(MenuItem))
            {
                MenuItem m = (MenuItem)sender;
                LoadMeasurement(m.Text);
            }
        }

        private void OnOpenMeasurementFileClick(object sender, EventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();
            // Only .cmf files are offered, and the chosen path goes to the same LoadMeasurement
            // path as the menu items.
            op.Filter = resourceManager.GetString("MSMNTFiles") + " (*.cmf)|*.cmf";

            if (op.ShowDialog() == DialogResult.OK)
            {
                LoadMeasurement(op.FileName);
            }
        }
    }
}
