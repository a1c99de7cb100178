/*
 * Cable-loss measurement plugin form that embeds a chart panel, a settings panel and a
 * start-measurement panel in the base layout's split containers, then binds the transmitter and
 * receiver settings panels to the current plugin settings and driver pool. All state lives in the
 * Settings object: measured data, measurement settings and splitter layout. InitPlugin must run
 * again whenever Settings is replaced, as LoadFromXml does, so the panels point at the new object.
 * Host commands arrive through requestAction and are dispatched to recompute, unlock, report and
 * save handlers. Results come from running a MeasurementWorker over every position table of a
 * dataset, which is then stored back into Settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Xml;

using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.CableLoss
{
    [Measurement()]
    public partial class frmCableLoss : BasicMeasurementGUILayout
    {
        #region Properties
        /// <summary>
        /// Created lazily, so reading Settings never returns null; assigning null only makes the
        /// next read create a fresh empty PluginSettings.
        /// </summary>
        public PluginSettings Settings
        {
            get
            {
                if (settings == null)
                    settings = new PluginSettings();

                return settings;
            }

            set
            {
                settings = value;
            }
        }
        #endregion

        private PluginSettings settings;
        /// <summary>
        /// Created in InitializeGUIComponents; the constructor subscribes to its ParameterEdited
        /// event, so it must exist before that subscription runs.
        /// </summary>
        private pMeasurementSettings m_pMeasurementSettings;
        private pStartMeasurement pMeasurementControl;

        #region Constructor(s)
        /// <summary>
        /// Order matters: the panels must be created before their events are hooked, and InitPlugin
        /// runs last so it can bind panels that already exist.
        /// </summary>
        public frmCableLoss(IBaseApplication parent) : base(parent)
        {
            InitializeGUIComponents();

            // The same "CableLoss" string is the key passed to IsInAdvancedMode in AdvancedMode.
            Settings.Name = "CableLoss";
            Settings.CustomName = resourceManager.GetString("CableLoss");
            // Manifest resource read by GetLicencePublicKey; if no resource with this name is
            // embedded, the key comes back empty.
            publicLicenceKeyResourceName = "Daltalix.Measurement.Plugins.CableLoss.licence.PublicKey.xml";

            // A driver choice on the receiver side decides whether the transmitter panel stays
            // usable (see OnDriverChanged).
            pReceiverSettings.DriverChangedEvent += new DriverSelected(OnDriverChanged);
            // The transmitter, receiver and measurement settings panels all report edits to one
            // shared handler.
            pTransmitterSettings.ParameterEdited += new ParameterChangedEventHandler(pMsmntSettings_ParameterEdited);
            pReceiverSettings.ParameterEdited += new ParameterChangedEventHandler(pMsmntSettings_ParameterEdited);
            m_pMeasurementSettings.ParameterEdited += new ParameterChangedEventHandler(pMsmntSettings_ParameterEdited);

            // collapse buttons: image 0 when the panel is collapsed, 1 when shown
            ImageList arrowsLeftRight = new ImageList();
            arrowsLeftRight.ImageSize = new Size(8, 16);
            arrowsLeftRight.TransparentColor = Color.White;
            arrowsLeftRight.Images.Add(Icons.ARROW_LEFT1);
            arrowsLeftRight.Images.Add(Icons.ARROW_RIGHT1);
            bHidePanel2Control.ImageList = arrowsLeftRight;
            bHidePanel2Control.ImageIndex = 1;
            ImageList arrowsUpDown = new ImageList();
            arrowsUpDown.ImageSize = new Size(16, 8);
            arrowsUpDown.TransparentColor = Color.White;
            arrowsUpDown.Images.Add(Icons.ARROW_UP1);
            arrowsUpDown.Images.Add(Icons.ARROW_DOWN1);
            bHideSettingsPanel.ImageList = arrowsUpDown;
            bHideSettingsPanel.ImageIndex = 1;

            InitPlugin();
        }

        /// <summary>
        /// The chart goes in the top part of the left splitter, the settings panel below it, and
        /// the start/stop control panel in the second pane of the main splitter.
        /// </summary>
        private void InitializeGUIComponents()
        {
            this.pChartDisplay = new pChart();
            this.m_pMeasurementSettings = new pMeasurementSettings();
            this.pMeasurementControl = new pStartMeasurement();

            this.splitMain.Panel2.Controls.Add(this.pMeasurementControl);

            this.splitLeft.Panel1.Controls.Add(this.pChartDisplay);

            this.splitLeft.Panel2.Controls.Add(this.m_pMeasurementSettings);

            // pChartDisplay - predveljena za prikazovanje grafov

            #region pChartDisplay

            this.pChartDisplay.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Top);
            this.pChartDisplay.Location = new System.Drawing.Point(0, 0);
            this.pChartDisplay.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.pChartDisplay.Name = "pChartDisplay";
            this.pChartDisplay.Size = new System.Drawing.Size(631, 493);
            this.pChartDisplay.TabIndex = 1;

            #endregion

            // pMsmntSettings

            #region pMsmntSettings

            this.m_pMeasurementSettings.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Top);
            this.m_pMeasurementSettings.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_pMeasurementSettings.ForeColor = SystemColors.WindowText;
            this.m_pMeasurementSettings.IgnoreFieldsLock = false;
            this.m_pMeasurementSettings.Location = new System.Drawing.Point(0, 0);
            this.m_pMeasurementSettings.Margin = new System.Windows.Forms.Padding(4);
            this.m_pMeasurementSettings.MinimumSize = new Size(248, 150);
            // The control name differs from the field name; code that looks controls up by Name
            // must use "pMsmntSettings".
            this.m_pMeasurementSettings.Name = "pMsmntSettings";
            // PluginRoot stays null until InitPlugin runs with a host application present.
            this.m_pMeasurementSettings.PluginRoot = null;
            this.m_pMeasurementSettings.Size = new Size(265, 223);
            this.m_pMeasurementSettings.TabIndex = 16;
            // Keeps the settings panel drawn above any sibling controls already in that splitter
            // pane.
            this.m_pMeasurementSettings.BringToFront();

            #endregion

            // Control panel

            #region Control panel

            this.pMeasurementControl.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Top);
            this.pMeasurementControl.Location = new System.Drawing.Point(2, 3);
            this.pMeasurementControl.Name = "pMeasurementControl";
            this.pMeasurementControl.PluginRoot = null;
            this.pMeasurementControl.Size = new System.Drawing.Size(301, 731);
            this.pMeasurementControl.TabIndex = 0;

            #endregion //Control panel

            this.Name = "frmCableLoss";
        }
        #endregion // Constructor

        #region Private methods
        /// <summary>
        /// Lets the three settings panels be edited even while fields are locked. Nothing in this
        /// form turns the flag back off. It is reached from advanced mode in InitPlugin and from
        /// the UNLOCKSETTINGS action.
        /// </summary>
        private void UnlockSettings()
        {
            m_pMeasurementSettings.IgnoreFieldsLock = true;
            pTransmitterSettings.IgnoreFieldsLock = true;
            pReceiverSettings.IgnoreFieldsLock = true;
        }

        /// <summary>
        /// Without a host application, nothing is bound and the panels keep a null PluginRoot.
        /// </summary>
        private void InitPlugin()
        {
            if (baseApplication == null)
            {
                return;
            }

            ((pChart)pChartDisplay).PluginRoot = this;
            pMeasurementControl.PluginRoot = this;
            m_pMeasurementSettings.PluginRoot = this;

            if (AdvancedMode)
            {
                UnlockSettings();
            }

            // Passes the sub-objects of the current Settings, so after Settings is replaced this
            // call must be repeated or the panels edit the old object.
            pTransmitterSettings.SetData(Settings.MeasurementSettings.Transmitter, DriverPool, "Transmitter");
            pReceiverSettings.SetData(Settings.MeasurementSettings.Receiver, DriverPool, "Receiver");
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Returns the full text of the embedded resource. It returns an empty string when no
        /// resource name is set or when the assembly has no resource of that name.
        /// </summary>
        protected override string GetLicencePublicKey()
        {
            string PublicKey = string.Empty;
            if (publicLicenceKeyResourceName == null)
            {
                return PublicKey;
            }

            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(publicLicenceKeyResourceName);
            if (stream == null)
            {
                return PublicKey;
            }

            // Disposing the reader also closes the resource stream.
            using (StreamReader sr = new StreamReader(stream))
            {
                PublicKey = sr.ReadToEnd();
                sr.Close();
            }
            return PublicKey;
        }

        protected override FrequencyRangeWrapper GetFrequencyRange()
        {
            // A new wrapper is built around the live FrequencyRange on each call, so changes made
            // through it reach the settings.
            return new FrequencyRangeWrapper(Settings.MeasurementSettings.FrequencyRange);
        }

        protected override Params GetFrequencyStep()
        {
            return Settings.MeasurementSettings.FrequencyStep;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Create measurementWorker instance
        /// </summary>
        /// <returns></returns>
        public override Daltalix.Measurement.MsmntLogic.MeasurementWorker CreateWorkerInstance()
        {
            // On any construction error the user and the log are told, and null is returned, so
            // callers must handle a null worker.
            try
            {
                return new MeasurementWorker(Settings.Data, Settings.MeasurementSettings, DriverPool);
            }
            catch (System.Exception ex)
            {
                Messages.Error("Can't create MeasurementWorkerInstance\n" + ex.Message);
                Log.Error("", ex);
                return null;
            }

        }

        public override Daltalix.Measurement.MsmntLogic.MeasurementWorker GetMeasurementWorker()
        {
            // This is the worker held by the control panel, not necessarily one made by
            // CreateWorkerInstance.
            return pMeasurementControl.MeasurementWorker;
        }
        #endregion // public methods

        #region Event handlers - form, buttons etc

        /// <summary>
        /// Stored distances are measured from the far edge, so panels keep their size when the
        /// window size changes. Example: splitLeft is 700 high and stores 223, so SplitterDistance
        /// becomes 477 and the settings pane stays 223 high.
        /// </summary>
        protected override void ApplyGUIPanelsPositions()
        {
            splitLeft.SplitterDistance = splitLeft.Height - Settings.SplitLeftSplitterDistance;
            splitMain.SplitterDistance = splitMain.Width - Settings.SplitMainSplitterDistance;
            pChartDisplay.SpliterPanel.SplitterDistance = pChartDisplay.SpliterPanel.Width - Settings.SplitChartSplitterDistance;
            this.splitLeft.Panel2Collapsed = this.Settings.SplitLeftCollapsed;
            this.splitMain.Panel2Collapsed = this.Settings.SplitMainCollapsed;
            this.pChartDisplay.SpliterPanel.Panel2Collapsed = this.Settings.SplitChartCollapsed;
        }

        /// <summary>
        /// Inverse of ApplyGUIPanelsPositions: with a height of 700 and a SplitterDistance of 477,
        /// it stores 223.
        /// </summary>
        protected void StoreGUIPanelsPositions()
        {
            Settings.SplitLeftSplitterDistance = splitLeft.Height - splitLeft.SplitterDistance;
            Settings.SplitMainSplitterDistance = splitMain.Width - splitMain.SplitterDistance;
            Settings.SplitChartSplitterDistance = pChartDisplay.SpliterPanel.Width - pChartDisplay.SpliterPanel.SplitterDistance;
            Settings.SplitLeftCollapsed = splitLeft.Panel2Collapsed;
            Settings.SplitMainCollapsed = splitMain.Panel2Collapsed;
            Settings.SplitChartCollapsed = this.pChartDisplay.SpliterPanel.Panel2Collapsed;
        }
        #endregion

        #region Report
        /// <summary>
        /// ReportExcelCableLoss GenerateReport
        /// </summary>
        private void bRaport_Click()
        {
            ReportExcelCableLoss rep = new ReportExcelCableLoss();
            // If the settings check fails, the report object is dropped and no file is written.
            if (!this.Settings.MeasurementSettings.CheckSettings())
            {
                return;
            }
            rep.Create(this.Settings);
            rep.SaveAndClose(this.ProposeReportFileName());
        }
        #endregion


        #region Events from nested GUI components
        /// <summary>
        /// set if parameters edit is disabled for monitored driver
        /// </summary>
        /// <param name="e"></param>
        private void OnDriverChanged(DriverSelectedEventArgs e)
        {
            // Case-sensitive exact match. Any other driver type re-enables the transmitter panel.
            if (e.DriverType == "NetworkAnalyzer")
            {
                // network analyzer select
                try
                {
                    // A network analyzer drives both ports, so the transmitter driver is cleared
                    // to the "[None]" entry.
                    pTransmitterSettings.SetDriver("[None]", null, null, null);
                }
                catch (System.Exception ex)
                {
                    Log.Error("Error on creating selected driver instance", ex);
                    Messages.Error(ex.Message);
                }
                // Outside the try, so the transmitter panel is disabled even if clearing its
                // driver failed.
                pTransmitterSettings.Enabled = false;
            }
            else
            {
                pTransmitterSettings.Enabled = true;
            }
        }
        #endregion

        #region public methods | Actions
        /// <summary>
        /// When probe is true, this only reports whether the action is supported and runs nothing.
        /// Names are compared case-sensitively, and a null or unknown action is reported as not
        /// supported.
        /// </summary>
        public override XmlElement requestAction(XmlElement action, bool probe)
        {
            if (action == null)
            {
                return Actions.NotSupportedResponse();
            }
            if (action.Name.Equals("RECALCULATERESULTS"))
            {
                if (!probe)
                {
                    ComputeResults();
                }
                return Actions.SupportedResponse();
            }
            if (action.Name.Equals("UNLOCKSETTINGS"))
            {
                if (!probe)
                {
                    this.UnlockSettings();
                }
                return Actions.SupportedResponse();
            }
            if (action.Name.Equals("SHOWMSMNTINFO"))
            {
                if (!probe)
                {
                    this.ShowMeasurementInfo(this.Settings);
                }
                return Actions.SupportedResponse();
            }
            if (action.Name.Equals("DETECTEDEVICESACTION"))
            {
                if (!probe)
                {
                    this.DetectDevices();
                }
                return Actions.SupportedResponse();
            }
            if (action.Name.Equals("REPORTACTION"))
            {
                if (!probe)
                {
                    this.bRaport_Click();
                }
                return Actions.SupportedResponse();
            }
            if (action.Name.Equals("SAVEASACTIVETRACESONLYACTION"))
            {
                if (!probe)
                {
                    this.SaveAs(true);
                }
                return Actions.SupportedResponse();
            }
            return Actions.NotSupportedResponse();
        }
        #endregion

        #region Save/Load

        public override Daltalix.Plugins.GenericSettings GetGenericSettings()
        {
            return this.Settings;
        }

        public override string getDescription()
        {
            return resourceManager.GetString("CableLoss_description");
        }

        public override DataSet getData()
        {
            // Settings.Data is cast, so it must hold a DataSet-derived object.
            return (DataSet)this.Settings.Data;
        }

        public override void updateUI()
        {
            // The base refresh runs first; labels and nested panels are then refreshed from
            // resource strings and colours.
            base.updateUI();

            //Transmitter
            lTransmitter.Text = resourceManager.GetString("Transmitter");
            lTransmitter.BackColor = GUIColors.TableHeaderColor;

            //Receiver - load from resource strings
            lReceiver.Text = resourceManager.GetString("Receiver");
            lReceiver.BackColor = GUIColors.TableHeaderColor;

            //chart
            pChartDisplay.UpdateUI();

            //control panel
            pMeasurementControl.UpdateUI();

            //settings panel
            m_pMeasurementSettings.UpdateUI();

            pTransmitterSettings.UpdateUI();
            pReceiverSettings.UpdateUI();
        }

        /// <summary>
        /// Writes two files. First comes a session template named after the plugin in SESSION_DIR,
        /// saved with empty default data, no recent file, no grid status and unlocked fields. Then
        /// the requested file is written with the full settings. It returns 1 and skips the
        /// requested file when the licence is invalid; otherwise it returns 0.
        /// </summary>
        public override byte SaveToXml(string file)
        {
            XDataSet tmpData;
            string name;
            StandardMeasurementGridStatus status;
            bool isDone = false;

            base.SaveToXml(file);
            // Done before both writes, so the template and the file both carry the current panel
            // layout.
            StoreGUIPanelsPositions();

            tmpData = (XDataSet)Settings.Data;
            name = getRecentSaveFile();
            Settings.Data = Settings.CreateDefaultDataSet();
            setRecentSaveFile(string.Empty);
            status = Settings.MeasurementGridStatus;
            Settings.MeasurementGridStatus = null;

            // isDone records whether fields were locked, so they are relocked only if they were
            // locked before.
            if (Settings.MeasurementSettings.Locked)
            {
                isDone = true;
                Settings.MeasurementSettings.LockFields(false);
            }

            try
            {
                Daltalix.Plugins.Utils.SaveToXml(Paths.SESSION_DIR + getName() + ".tpl", Settings, typeof(PluginSettings));
            }
            finally
            {
                if (isDone)
                {
                    Settings.MeasurementSettings.LockFields(true);
                }

                Settings.Data = tmpData;
                setRecentSaveFile(name);
                Settings.MeasurementGridStatus = status;
            }

            if (!IsLicenceValid())
            {
                return (byte)1;
            }

            Daltalix.Plugins.Utils.SaveToXml(file, Settings, typeof(PluginSettings));
            return (byte)0;
        }

        public override void LoadFromXml(string file)
        {
            // Replaces the whole settings object, so InitPlugin is needed afterwards to rebind the
            // panels. The form is then marked unmodified.
            Settings = (PluginSettings)Daltalix.Plugins.Utils.LoadFromXml(file, typeof(PluginSettings));
            UpgradeMeasurementDescription();
            InitPlugin();
            isModified = false;
        }

        public override void ImportFromFile(string file)
        {
            bool loadDefaultSettingsFromParser = true;
            OpenFileDialog openFileDialog;
            MeasurementImporter importer;
            XDataSet dataset;
            ValuesPair freqrange;
            List<ValuesPair> filesteps;
            SettingsFactory factory;

            // With no file given, the user picks one. The dialog result is not checked; an empty
            // FileName is treated as a cancel.
            if (file == null || file == string.Empty)
            {
                openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "All files (*.*)|*.*|" + resourceManager.GetString("TextFiles") + " (*.txt)|*.txt";
                openFileDialog.ShowDialog();
                if (openFileDialog.FileName == string.Empty)
                {
                    loadDefaultSettingsFromParser = false;
                }
                else
                {
                    file = openFileDialog.FileName;
                }
            }

            if (!loadDefaultSettingsFromParser)
            {
                return;
            }

            importer = new MeasurementImporter(new MeasurementParser());
            // The file is parsed into a fresh default dataset. A null result stops the import with
            // settings untouched.
            dataset = (XDataSet)importer.ImportMeasurementDataSet(file, Settings.CreateDefaultDataSet());
            if (dataset == null)
            {
                return;
            }

            freqrange = importer.GetFrequencyRangeFromDataset(dataset);
            FrequencyRangeWrapper frwrap = new FrequencyRangeWrapper(this.Settings.MeasurementSettings.FrequencyRange);
            // The frequency text is the value followed directly by its unit, with no separator.
            frwrap.SetStartFreq(freqrange.A + freqrange.UnitA);
            frwrap.SetStopFreq(freqrange.B + freqrange.UnitB);

            filesteps = importer.GetFrequencyStepFromDataset(dataset);
            factory = new SettingsFactory();
            // The stepping is rebuilt from the list of steps found in the file, replacing the
            // previous FrequencyStep.
            this.Settings.MeasurementSettings.FrequencyStep = factory.getFrequencyStepSettings(filesteps);

            // Range and step have already been overwritten at this point; when the check fails,
            // only the data and results are left unchanged.
            if (Settings.MeasurementSettings.CheckSettings())
            {
                ComputeResults(dataset);
            }
        }

        #endregion

        #region Settings handling

        public static bool AdvancedMode
        {
            get
            {
                // Queried on every read, so a change in mode is seen without restarting the form.
                return Daltalix.Plugins.PluginBase.IsInAdvancedMode("CableLoss");
            }
        }

        public override bool IsInAdvancedMode()
        {
            return AdvancedMode;
        }
        #endregion //  Settings handling

        #region Compute results
        public override void ComputeResults()
        {
            // Recomputes from the data already held in Settings.
            ComputeResults((XDataSet)Settings.Data);
        }
        #endregion //  Compute results
        #region Chart methods

        public void DrawChart(string specific_posid, ArrayList posIDs)
        {
            pChartDisplay.DrawChart(specific_posid, posIDs);
        }

        public void DrawChartMonitor(IntermediateDataEventArgs ar)
        {
            pChartDisplay.DrawChartMonitor(ar);
        }

        public void SwitchToMonitorChart()
        {
            // Remembers the tab shown before monitoring so SwitchToLastChart can return to it;
            // calling that first restores whatever tab was stored last.
            chartTabActiveBeforeMeasurementStarted = pChartDisplay.SwitchToMonitorChart();
        }

        public void SwitchToLastChart()
        {
            pChartDisplay.SetActiveTabPage(chartTabActiveBeforeMeasurementStarted);
        }
        #endregion // Chart methods

        /// <summary>
        /// Every position listed in the "Positions" table that has a table of its own is
        /// initialised and computed in turn; positions without one are skipped. Any error is shown
        /// and logged. If it happens before the assignment below, Settings.Data keeps its old
        /// dataset.
        /// </summary>
        public void ComputeResults(XDataSet dataset)
        {
            try
            {
                MeasurementWorker worker = new MeasurementWorker(dataset, Settings.MeasurementSettings, DriverPool);

                foreach (DataRow pos in Daltalix.Measurement.Settings.Data.GetDataTableFromDataset("Positions", dataset).Rows)
                {
                    // A non-string id, such as a DBNull, throws here and ends the whole
                    // computation through the catch.
                    var id = (string)pos["id"];
                    if (!dataset.Tables.Contains(id))
                    {
                        continue;
                    }
                    worker.Init(id);
                    worker.ComputeResults(id);
                }
                // The computed dataset replaces the current data only after every position has
                // been processed.
                this.Settings.Data = dataset;

                this.updateUI();
            }
            catch (System.Exception ex)
            {
                Messages.Error(this.resourceManager.GetString("errComputeResults") + "\n" + ex.Message);
                Log.Error("Error occured during results computation", ex);
            }
        }
    }
}
