using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Daltalix.Measurement.Common;
using System.Xml;
using Daltalix.Common;
using Daltalix.Hardware.Communication;
using System.IO;
using System.Resources;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Data;
using CopyProtectorLib;
using Messages = Daltalix.Common.Messages;
using Daltalix.Hardware.Common;
using log4net;
using Daltalix.Measurement.Settings;

namespace Daltalix.Plugins
{
    [Measurement]
    public partial class PluginBase : UserControl, IMeasurement
    {
        /// <summary>
        /// Names of plugins that are in advanced mode
        /// </summary>
        private static readonly List<string> advancedMode = new List<string>();

        protected IBaseApplication baseApplication;
        protected bool isMeasurementModified;

        /// <summary>
        /// Daltalix License
        /// </summary>
        protected Licence licence;
        protected bool licenceValid;
        protected string publicLicenceKeyResourceName;
        protected ResourceManager resourceManager;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PluginBase()
        {
            InitializeComponent();
            resourceManager = Loader.getLanguageResource();
            KeyDown += new KeyEventHandler(KeyDownHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected IBaseApplication getBaseApplication()
        {
            return baseApplication;
        }

        public IBaseApplication BaseApplication
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return baseApplication; }
        }

        public DeviceDriverPool DriverPool
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return BaseApplication.GetAvailableDrivers();
            }
        }

        /// <summary>
        /// Measurement modified flag
        /// </summary>
        public bool isModified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isMeasurementModified; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { isMeasurementModified = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected List<DeviceInfo> DetectDevices()
        {
            frmDevicesNew f = new frmDevicesNew();
            try
            {
                SplashProgress.StartSplash(resourceManager.GetString("DetectingDevices") + " ...");
                SplashProgress.SetProgressIndetermined(true);
                if (f.DetectDevices().Count == 0)
                {
                    SplashProgress.SetProgressIndetermined(false);
                    SplashProgress.CloseSplash();
                    Messages.Info(resourceManager.GetString("NoInstrumentsFound"));
                    return new List<DeviceInfo>();
                }


                SplashProgress.SetProgressIndetermined(false);
                SplashProgress.CloseSplash();
                f.ShowDialog(this);

                return f.Devices;
            }
            catch (Exception ex)
            {
                SplashProgress.SetProgressIndetermined(false);
                SplashProgress.CloseSplash();
                Log.Error("Error occured during device detection", ex);
                Messages.Error(ex.Message);
            }

            return new List<DeviceInfo>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string getName()
        {
            return GetGenericSettings().Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void setName(string name)
        {
            GetGenericSettings().Name = name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void setRecentSaveFile(string file)
        {
            GetGenericSettings().RecentFileName = file;

            UpdateTitle();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string getRecentSaveFile()
        {
            return GetGenericSettings().RecentFileName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void setCustomName(string name)
        {
            GetGenericSettings().CustomName = name;

            UpdateTitle();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string getCustomName()
        {
            return GetGenericSettings().CustomName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string getVersion()
        {
            return Daltalix.Measurement.Settings.Utility.GetPluginVersion(getMeasurementInfo());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string getDescription()
        {
            return string.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual GenericSettings GetGenericSettings()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual XmlElement getMeasurementInfo()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PluginBase));
            SuspendLayout();
            // 
            // frmPlugin
            // 
            ClientSize = new System.Drawing.Size(292, 266);
            Name = "frmPlugin";
            ResumeLayout(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateTitle()
        {
            string title = getCustomName();
            string recentFile = Path.GetFileName(getRecentSaveFile());
            if (recentFile != string.Empty)
            {
                title = Path.GetFileNameWithoutExtension(recentFile);
            }

            if (licence == null)
            {
                title = string.Format("{0} [{1}]", title, Licence.DEMO_FEATURESET);
            }
            else if (licence.FeatureSet != Licence.FULL_FEATURESET)
            {
                title = string.Format("{0} [{1}]", title, licence.FeatureSet);
            }

            Text = title;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual string GetLicencePublicKey()
        {
            return string.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void ApplyGUIPanelsPositions()
        {
        }

        // Event Handlers
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void KeyDownHandler(object sender, KeyEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual XmlElement requestAction(XmlElement action, bool probe)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual DataSet getData()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void updateUI()
        {
            UpdateTitle();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void register(IBaseApplication parent)
        {
            baseApplication = parent;
            if (parent != null)
            {
                parent.registerPlugin(this);
                updateUI();
                try
                {
                    ApplyGUIPanelsPositions();
                }
                catch
                {
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void unregister()
        {
            if (baseApplication != null)
            {
                baseApplication.unregisterPlugin(this);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual byte SaveToXml(string file)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void LoadFromXml(string file)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetAdditionalDataFiles(string[] files)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string[] GetAdditionalDataFiles()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ImportFromFile(string file)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool IsLicenceValid()
        {
            try
            {
                bool checkLicence = false;
                if (!licenceValid)
                {
                    checkLicence = true;
                }
                else if (new Random().Next(1, 3) == 1)
                {
                    checkLicence = true;
                }

                if (checkLicence)
                {
                    licence = Utils.GetValidLicence(GetLicencePublicKey());
                    if (licence != null)
                    {
                        licenceValid = true;
                        if (licence.FeatureSet == Licence.ADVANCED_FEATURESET)
                        {
                            AddToAdvancedModeList(getName());
                        }
                    }
                    else
                    {
                        licenceValid = false;
                    }
                }
            }
            catch (Exception)
            {
                licenceValid = false;
            }
            return licenceValid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Licence getLicence()
        {
            return licence;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Configure(bool force)
        {
            GetGenericSettings().Configured = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool IsLicenceValid1()
        {
            AddToAdvancedModeList(getName());
            return true;
        }

        /// <summary>
        /// Adds pluginName to list of plugins that are in advancedMode.
        /// </summary>
        /// <param name="pluginName">Plugin Name</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static void AddToAdvancedModeList(string pluginName)
        {
            // add plugin name to advanced list
            if (!advancedMode.Contains(pluginName))
            {
                advancedMode.Add(pluginName);
            }
        }

        /// <summary>
        /// Check if plugin is in advancedMode
        /// </summary>
        /// <param name="pluginName">Plugin Name</param>
        /// <returns>True is plugin is in AdvancedMode</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static bool IsInAdvancedMode(string pluginName)
        {
            if (advancedMode.Contains(pluginName))
            {
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string ProposeReportFileName()
        {
            string fileName = getCustomName();
            if (getRecentSaveFile() != string.Empty)
            {
                fileName = Path.GetFileNameWithoutExtension(getRecentSaveFile());
            }
            return fileName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveAs()
        {
            return SaveAs(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveAs(bool activeTracesOnly)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = resourceManager.GetString("MSMNTFiles") + " cmf|*.cmf";
            dlg.OverwritePrompt = true;
            dlg.FileName = getCustomName();
            if (!dlg.FileName.EndsWith(".cmf"))
            {
                dlg.FileName = dlg.FileName + ".cmf";
            }

            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return false;
            }

            string file = Path.GetFileNameWithoutExtension(dlg.FileName);
            List<string> notAllowedNames = BaseApplication.GetListOfNotAllowedMeasurementNames();
            if (notAllowedNames != null && notAllowedNames.Contains(file) && getCustomName() != file)
            {
                Messages.Info(string.Format(resourceManager.GetString("errMeasurementLoadWithTheSameName"), file));
                return false;
            }

            try
            {
                return SaveToFile(dlg.FileName, activeTracesOnly);
            }
            catch (Exception ex)
            {
                Messages.Error(resourceManager.GetString("errSaveMeasurement") + "\n" + ex.Message, MessageBoxButtons.OK);
                Log.log.Error("Error saving measurement. ", ex);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveToFile(string file)
        {
            return SaveToFile(file, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveToFile(string file, bool activeTracesOnly)
        {
            string oldCustomName = getCustomName();
            try
            {
                string version = BaseApplication.GetVersion();
                GetGenericSettings().DaltalixVersion = version;
                XDataSet tmpData = GetGenericSettings().Data;
                string customName = getCustomName();

                if (activeTracesOnly)
                {
                    XDataSet data = Daltalix.Common.Utility.DeepCloneXml<XDataSet>(GetGenericSettings().Data);
                    RemoveNotActiveTraces(data);
                    GetGenericSettings().Data = data;
                }
                else
                {
                    setRecentSaveFile(file);
                }

                setCustomName(Path.GetFileNameWithoutExtension(file));
                byte res = Utils.SavePluginToZipFile(this, file);
                if (res == 1)
                {
                    Messages.Error(string.Format(resourceManager.GetString("errLicenceMissing"), getName()));
                    return false;
                }

                if (activeTracesOnly)
                {
                    GetGenericSettings().Data = tmpData;
                    setCustomName(customName);
                }
                else
                {
                    isModified = false;
                    string newfile = Path.Combine(Paths.RECENTLYSAVED_DIR, Path.GetFileName(getRecentSaveFile()));
                    GetGenericSettings().SessionDate = File.GetLastWriteTimeUtc(getRecentSaveFile());
                    Utils.SavePluginToZipFile(this, newfile);
                }
            }
            catch (Exception)
            {
                setRecentSaveFile(string.Empty);
                setCustomName(oldCustomName);
                throw;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RemoveNotActiveTraces(XDataSet data)
        {
            Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
            Dictionary<string, string> orders = new Dictionary<string, string>();

            foreach (DataTable table in data.Tables)
            {
                if (table.Columns.Contains("default"))
                {
                    List<DataRow> rows = new List<DataRow>(table.Rows.Count);

                    foreach (DataRow row in table.Rows)
                    {
                        rows.Add(row);
                    }

                    foreach (DataRow row in rows)
                    {
                        string tableName = (string)row["id"];
                        if ((bool)row["default"])
                        {
                            orders.Add(tableName, row["no"].ToString());
                            row["no"] = 1;
                            if (table.Columns.Contains("comment"))
                            {
                                row["comment"] = "";
                            }
                        }
                        else
                        {
                            int rowNo = (int)row["no"];
                            List<string> tableList = null;
                            dict.TryGetValue(tableName, out tableList);
                            if (tableList == null)
                            {
                                tableList = new List<string>();
                                dict.Add(tableName, tableList);
                            }
                            tableList.Add(rowNo.ToString());
                            table.Rows.Remove(row);
                        }
                    }
                }
            }

            foreach (KeyValuePair<string, List<string>> item in dict)
            {
                foreach (string row in item.Value)
                {
                    data.Tables[item.Key].Columns.Remove(row);
                }
            }

            foreach (KeyValuePair<string, string> item in orders)
            {
                data.Tables[item.Key].Columns[item.Value].ColumnName = "1";
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveMeasurementIfModified()
        {
            if (isModified || getRecentSaveFile() == string.Empty)
            {
                DialogResult res = Messages.Info(string.Format(resourceManager.GetString("infoClose"), getCustomName()), MessageBoxButtons.YesNoCancel);
                if (res == DialogResult.Yes)
                {
                    if (getRecentSaveFile() != string.Empty)
                    {
                        return SaveToFile(getRecentSaveFile());
                    }
                    return SaveAs();
                }
                if (res == DialogResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }

   }
}
