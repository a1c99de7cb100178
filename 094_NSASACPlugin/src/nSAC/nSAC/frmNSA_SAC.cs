/*
 * Window of a measurement plugin that ties a chart panel, a measurement-settings panel, hardware
 * panels and a measurement-control panel to one lazily created PluginSettings object holding the
 * measurement settings and the dataset. The constructor must build the panels, then subscribe to
 * their events, then bind them to the settings, because each step uses what the one before it
 * created. Results are computed by a MeasurementWorker run over each position table in the
 * dataset, and the updated dataset is stored back into Settings. Menu commands arrive as XML
 * elements in requestAction, where a probe call only reports support. Saving writes a data-free
 * session template first and then, with a valid licence, the full settings file.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.Data;
using System.Collections.Generic;

using Daltalix.Plugins;
using Daltalix.Measurement.Gui;
using Daltalix.Hardware.Common;
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Report;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    [Daltalix.Plugins.Measurement]
    public partial class frmNSA_SAC : Daltalix.Measurement.Gui.BasicMeasurementGUILayout
    {
        /// <summary>
        /// Created in BuildSettingsUI, so it is null until the constructor has run that method;
        /// Subscribe and SetSettingsToUI dereference it.
        /// </summary>
        private pMeasurementSettings pMsmntSettings;
        /// <summary>
        /// Owns the running measurement's worker, which GetMeasurementWorker returns.
        /// </summary>
        private pStartMeasurement pMeasurementControl;

        /// <summary>
        /// The order matters: Subscribe attaches to pMsmntSettings, which only exists after
        /// BuildSettingsUI, and SetSettingsToUI sets PluginRoot on the panels built there.
        /// </summary>
        public frmNSA_SAC(IBaseApplication parent) : base(parent)
        {
            // Read by GetLicencePublicKey as an embedded resource of this assembly.
            publicLicenceKeyResourceName = "Daltalix.Measurement.Plugins.NSA_SAC.publicKey.xml";
            BuildSettingsUI();
            Subscribe();
            SetSettingsToUI();
        }

        /// <summary>
        /// Wires the panel events to this window's handlers.
        /// </summary>
        void Subscribe()
        {
            // Edits in the settings panel reach the override below, which calls the base handler
            // first.
            pMsmntSettings.ParameterEdited += new ParameterChangedEventHandler(pMsmntSettings_ParameterEdited);
            // Driver changes on the receiver panel are routed to the handler that enables or
            // disables pTransmitterSettings.
            pReceiverSettings.DriverChangedEvent += new DriverSelected(pTransmitterSettings_DriverChangedEvent);
        }

        /// <summary>
        /// Backing field for Settings; stays null until the getter first runs.
        /// </summary>
        private PluginSettings settings = null;

        /// <summary>
        /// The getter creates an empty PluginSettings on first use, and assigning null makes the
        /// next read create a fresh one, so reads never return null.
        /// </summary>
        public PluginSettings Settings
        {
            get
            {
                if (settings == null)
                {
                    settings = new PluginSettings();
                }
                return settings;
            }
            set { settings = value; }
        }

        /// <summary>
        /// Lets the four settings panels edit locked fields. It runs from SetSettingsToUI in
        /// advanced mode and from the UNLOCKSETTINGS action, and nothing here sets the flags back
        /// except the false values BuildSettingsUI gives two of the panels at construction.
        /// </summary>
        void test()
        {
            pMsmntSettings.IgnoreFieldsLock = true;
            pTransmitterSettings.IgnoreFieldsLock = true;
            pReceiverSettings.IgnoreFieldsLock = true;
            pMastSettings.IgnoreFieldsLock = true;
        }

        /// <summary>
        /// True only if plugin is in Advanced Mode
        /// </summary>
        public static bool AdvancedMode
        {
            // Static, so it can be checked before any instance exists; the lookup is keyed by the
            // literal plugin name "NSA_SAC".
            get { return Daltalix.Plugins.PluginBase.IsInAdvancedMode("NSA_SAC"); }
        }

        public override void ComputeResults()
        {
            ComputeResults((Daltalix.Common.XDataSet)Settings.Data);
        }

        /// <summary>
        /// Recomputes every position present in the given dataset and then makes that dataset the
        /// plugin's current data.
        /// </summary>
        public void ComputeResults(Daltalix.Common.XDataSet dataset)
        {
            try
            {
                // If the factor-file check fails, nothing is computed and Settings.Data is left
                // unchanged, but the UI is still refreshed below.
                if (Settings.MeasurementSettings.CheckFactorFiles(false))
                {
                    // Any Theoretical table left from an earlier run is dropped before the worker
                    // runs.
                    if (dataset.Tables.Contains("Theoretical"))
                    {
                        dataset.Tables.Remove("Theoretical");
                    }
                    // One worker serves all positions; for each position Init must run before
                    // ComputeResults, and positions whose table is absent from the dataset are
                    // skipped.
                    MeasurementWorker worker = new MeasurementWorker(dataset, Settings.MeasurementSettings, DriverPool);
                    foreach (string posId in Constants.getPositionIDs())
                    {
                        if (dataset.Tables.Contains(posId))
                        {
                            worker.Init(posId);
                            worker.ComputeResults(posId);
                        }
                    }
                    // For an imported dataset this replaces the previous measurement data as a
                    // whole.
                    Settings.Data = dataset;
                }
                updateUI();
            }
            catch (Exception excep)
            {
                // Errors are reported and logged, not rethrown. Settings.Data keeps its old
                // reference, but when the dataset is Settings.Data itself, tables removed or
                // computed before the failure stay changed.
                Messages.Error(resourceManager.GetString("errComputeResults") + "\n" + excep.Message);
                Log.Error("Error occured during results computation", excep);
            }
        }

        public void DrawChart(String specific_posid, ArrayList posIDs)
        {
            pChartDisplay.DrawChart(specific_posid, posIDs);
        }

        public void DrawChartMonitor(Daltalix.Measurement.Settings.IntermediateDataEventArgs ar)
        {
            pChartDisplay.DrawChartMonitor(ar);
        }

        /// <summary>
        /// Remembers the tab shown before the measurement so SwitchToLastChart can return to it; it
        /// has to be called before SwitchToLastChart.
        /// </summary>
        public void SwitchToMonitorChart()
        {
            chartTabActiveBeforeMeasurementStarted = pChartDisplay.SwitchToMonitorChart();
        }

        public void SwitchToLastChart()
        {
            pChartDisplay.SetActiveTabPage(chartTabActiveBeforeMeasurementStarted);
            pMastSettings.UpdateUI();
            pMsmntSettings.UpdateUI();
        }

        /// <summary>
        /// Binds the plugin panels to the current settings.
        /// </summary>
        void SetSettingsToUI()
        {
            // Without a host application the panels are left unbound.
            if (baseApplication == null)
                return;
            ((pChart)pChartDisplay).PluginRoot = this;
            pMeasurementControl.PluginRoot = this;
            pMsmntSettings.PluginRoot = this;
            // In advanced mode every panel ignores field locks.
            if (AdvancedMode)
                test();
            // Each hardware panel gets its own section of the measurement settings plus the shared
            // DriverPool. LoadFromXml calls this again after replacing Settings, so the panels
            // bind to the new objects.
            pTransmitterSettings.SetData(Settings.MeasurementSettings.Transmitter, DriverPool, "Transmitter");
            pReceiverSettings.SetData(Settings.MeasurementSettings.Receiver, DriverPool, "Receiver");
            pMastSettings.SetData(Settings.MeasurementSettings.Mast, DriverPool, "Mast");
        }

        /// <summary>
        /// Returns the text of the embedded key resource, or an empty string when no resource name
        /// is set or the resource is not found.
        /// </summary>
        protected override string GetLicencePublicKey()
        {
            string key = string.Empty;
            if (publicLicenceKeyResourceName != null)
            {
                Stream stream = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(publicLicenceKeyResourceName);
                if (stream != null)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        key = reader.ReadToEnd();
                        reader.Close();
                    }
                }
            }
            return key;
        }

        /// <summary>
        /// The report is only written when CheckSettings passes; otherwise the method returns
        /// without writing anything or telling the user.
        /// </summary>
        private void SaveReport()
        {
            ReportExcelNSA_SAC report = new ReportExcelNSA_SAC();
            if (Settings.MeasurementSettings.CheckSettings())
            {
                report.Create(Settings);
                report.SaveAndClose(ProposeReportFileName());
            }
        }

        private void ExportHeightScanData()
        {
            new HeightScanDataExport(GetGenericSettings()).SaveAndClose(null);
        }

        protected override FrequencyRangeWrapper GetFrequencyRange()
        {
            return new FrequencyRangeWrapper(Settings.MeasurementSettings.FrequencyRange);
        }

        protected override Params GetFrequencyStep()
        {
            return Settings.MeasurementSettings.FrequencyStep;
        }

        /// <summary>
        /// Toggles the right-hand panel; image 0 marks it collapsed and image 1 marks it expanded.
        /// </summary>
        private void bHidePanel2Control_Click(object sender, EventArgs e)
        {
            splitMain.Panel2Collapsed = !splitMain.Panel2Collapsed;
            if (splitMain.Panel2Collapsed)
                bHidePanel2Control.ImageIndex = 0;
            else
                bHidePanel2Control.ImageIndex = 1;
        }

        /// <summary>
        /// The same toggle for the settings panel under the chart, with the same image convention.
        /// </summary>
        private void bHideSettingsPanel_Click(object sender, EventArgs e)
        {
            splitLeft.Panel2Collapsed = !splitLeft.Panel2Collapsed;
            if (splitLeft.Panel2Collapsed)
                bHideSettingsPanel.ImageIndex = 0;
            else
                bHideSettingsPanel.ImageIndex = 1;
        }

        /// <summary>
        /// On failure the error is shown and logged and null is returned, so callers must be ready
        /// for a null worker.
        /// </summary>
        public override Daltalix.Measurement.MsmntLogic.MeasurementWorker CreateWorkerInstance()
        {
            try
            {
                return new MeasurementWorker((DataSet)Settings.Data, Settings.MeasurementSettings, DriverPool);
            }
            catch (Exception excep)
            {
                Messages.Error("Can't create MeasurementWorkerInstance\n" + excep.Message);
                Log.Error("", excep);
                return null;
            }
        }

        /// <summary>
        /// Returns whatever worker the measurement-control panel currently holds, which need not be
        /// one made by CreateWorkerInstance.
        /// </summary>
        public override Daltalix.Measurement.MsmntLogic.MeasurementWorker GetMeasurementWorker()
        {
            return pMeasurementControl.MeasurementWorker;
        }

        /// <summary>
        /// Stored distances count from the far edge, so the second panel keeps its size when the
        /// window size differs. For example, a stored 300 in a 1200-wide splitMain puts the
        /// splitter at 900, leaving the right panel 300 wide.
        /// </summary>
        protected override void ApplyGUIPanelsPositions()
        {
            splitLeft.SplitterDistance = splitLeft.Height - Settings.SplitLeftSplitterDistance;
            splitMain.SplitterDistance = splitMain.Width - Settings.SplitMainSplitterDistance;
            pChartDisplay.SpliterPanel.SplitterDistance =
                pChartDisplay.SpliterPanel.Width - Settings.SplitChartSplitterDistance;
            splitLeft.Panel2Collapsed = Settings.SplitLeftCollapsed;
            splitMain.Panel2Collapsed = Settings.SplitMainCollapsed;
            pChartDisplay.SpliterPanel.Panel2Collapsed = Settings.SplitChartCollapsed;
        }

        /// <summary>
        /// Inverse of ApplyGUIPanelsPositions: a splitter at 700 in a 1000-wide splitMain is stored
        /// as 300.
        /// </summary>
        protected void StoreGUIPanelsPositions()
        {
            Settings.SplitLeftSplitterDistance = splitLeft.Height - splitLeft.SplitterDistance;
            Settings.SplitMainSplitterDistance = splitMain.Width - splitMain.SplitterDistance;
            Settings.SplitChartSplitterDistance =
                pChartDisplay.SpliterPanel.Width - pChartDisplay.SpliterPanel.SplitterDistance;
            Settings.SplitLeftCollapsed = splitLeft.Panel2Collapsed;
            Settings.SplitMainCollapsed = splitMain.Panel2Collapsed;
            Settings.SplitChartCollapsed = pChartDisplay.SpliterPanel.Panel2Collapsed;
        }
        
        #region update UI fom Settings
        /// <summary>
        /// Creates and lays out the plugin panels.
        /// </summary>
        void BuildSettingsUI()
        { 
            // Only these panels and the label are created here; splitMain, splitLeft, pDevices and
            // pSettingsNames already exist on the base layout.
            pChartDisplay = new pChart();
            pMsmntSettings = new pMeasurementSettings();
            pMastSettings = new pHWSettings();
            lMast = new System.Windows.Forms.Label();
            pMeasurementControl = new pStartMeasurement();
            // Measurement control goes on the right, the chart on the upper left and the
            // measurement settings on the lower left.
            splitMain.Panel2.Controls.Add(pMeasurementControl);
            splitLeft.Panel1.Controls.Add(pChartDisplay);
            splitLeft.Panel2.Controls.Add(pMsmntSettings);

            /////////////////////////
            // Create pChart
            /////////////////////////
            pChartDisplay.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            pChartDisplay.Location = new System.Drawing.Point(0, 0);
            pChartDisplay.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            pChartDisplay.Name = "pChartDisplay";
            pChartDisplay.Size = new System.Drawing.Size(631, 493);
            pChartDisplay.TabIndex = 1;

            /////////////////////////
            // Panel My Settings (pMsmntSettings)
            /////////////////////////
            pMsmntSettings.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            pMsmntSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            pMsmntSettings.ForeColor = System.Drawing.SystemColors.WindowText;
            pMsmntSettings.IgnoreFieldsLock = false;
            pMsmntSettings.Location = new System.Drawing.Point(0, 0);
            pMsmntSettings.Margin = new System.Windows.Forms.Padding(4);
            pMsmntSettings.MinimumSize = new System.Drawing.Size(248, 150);
            pMsmntSettings.Name = "pMsmntSettings";
            pMsmntSettings.PluginRoot = null;
            pMsmntSettings.Size = new System.Drawing.Size(265, 223);
            pMsmntSettings.TabIndex = 16;
            // Keeps the settings panel above other controls in the same splitter panel.
            pMsmntSettings.BringToFront();

            /////////////////////////
            // Panel Devices (pDevices)
            /////////////////////////
            pDevices.Controls.Add(pMastSettings);
            pDevices.Location = new System.Drawing.Point(276, 18);
            pDevices.Name = "pDevices";
            pDevices.Size = new System.Drawing.Size(361, 206);
            pDevices.TabIndex = 14;

            /////////////////////////
            // Panel Mast Settings (pMastSettings)
            /////////////////////////
            pMastSettings.AutoSize = true;
            pMastSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            pMastSettings.IgnoredParameters = null;
            pMastSettings.IgnoreFieldsLock = false;
            // The x position 492 lines the mast panel up under lMast, which sits at the same x in
            // pSettingsNames.
            pMastSettings.Location = new System.Drawing.Point(492, 0);
            pMastSettings.MinimumSize = new System.Drawing.Size(240, 0);
            pMastSettings.Name = "pMastSettings";
            pMastSettings.Size = new System.Drawing.Size(240, 1330);
            pMastSettings.TabIndex = 8;

            /////////////////////////
            // Panel Left Panel (pSettingsNames)
            /////////////////////////
            pSettingsNames.Controls.Add(lMast);
            pSettingsNames.Location = new System.Drawing.Point(276, -1);
            pSettingsNames.Name = "pSettingsNames";
            pSettingsNames.Size = new System.Drawing.Size(750, 25);
            pSettingsNames.TabIndex = 8;

            /////////////////////////
            // Label Mast (lMast)
            /////////////////////////
            lMast.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lMast.Location = new System.Drawing.Point(492, 1);
            lMast.Name = "lMast";
            lMast.Size = new System.Drawing.Size(235, 18);
            lMast.TabIndex = 6;
            // Overwritten by updateUI with the localized Mast string.
            lMast.Text = "Trans****";
            lMast.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            /////////////////////////
            // Panel Measurement Control (pMeasurementControl)
            /////////////////////////
            pMeasurementControl.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            pMeasurementControl.Location = new System.Drawing.Point(2, 3);
            pMeasurementControl.Name = "pMeasurementControl";
            pMeasurementControl.PluginRoot = null;
            pMeasurementControl.Size = new System.Drawing.Size(301, 731);
            pMeasurementControl.TabIndex = 0;

            /////////////////////////
            // frmPlugin
            /////////////////////////
            this.Name = "frmNSA_SAC";
        }

        /// <summary>
        /// Besides the base handling, an edited Standard parameter is mirrored into the Standard
        /// parameter of the measurement info. Null args, a null parameter or a missing target
        /// parameter make this step do nothing.
        /// </summary>
        protected override void pMsmntSettings_ParameterEdited(object sender, Daltalix.Measurement.Settings.ParameterChangedEventArgs args)
        {
            base.pMsmntSettings_ParameterEdited(sender, args);
            if (args != null)
            {
                if (args.Parameter != null)
                {
                    if (args.Parameter.Name.Equals("Standard"))
                    {
                        Daltalix.Measurement.Settings.SettingsParameterWrapper standardParam =
                            new SettingsGroupWrapper(this.getMeasurementInfo()).GetParameter("Standard");
                        if (standardParam != null)
                            standardParam.Value = args.Parameter.Value;
                    }

                }
            }
        }
        #endregion

        /// <summary>
        /// Choosing a NetworkAnalyzer resets the transmitter driver to "[None]" and disables the
        /// transmitter panel. Any other driver type enables it again.
        /// </summary>
        private void pTransmitterSettings_DriverChangedEvent(DriverSelectedEventArgs e)
        {
            if (e.DriverType == "NetworkAnalyzer")
            {
                try
                {
                    pTransmitterSettings.SetDriver("[None]", null, null, null);
                }
                catch (Exception excep)
                {
                    // The panel is disabled even when resetting the driver fails.
                    Log.Error("Error on creating selected driver instance", excep);
                    Messages.Error(excep.Message);
                }
                pTransmitterSettings.Enabled = false;
                return;
            }
            pTransmitterSettings.Enabled = true;
        }

        #region Plugin Utility Methods
        /// <summary>
        /// Gives the base layout the same object as Settings, so changes made through either are
        /// shared.
        /// </summary>
        public override GenericSettings GetGenericSettings()
        {
            return Settings;
        }

        public override string getDescription()
        {
            return (string)resourceManager.GetString("NSA_description");
        }
        #endregion

        /// <summary>
        /// With probe true, a known action name only reports support and does nothing; with probe
        /// false it runs. For example, REPORTACTION with probe true returns a supported response
        /// without writing a report. Unknown names and a null action give a not-supported response.
        /// </summary>
        public override XmlElement requestAction(XmlElement action, bool probe)
        {
            if (action != null)
            {
                try
                {
                    if (action.Name.Equals("REPORTACTION"))
                    {
                        if (!probe)
                        {
                            SaveReport();
                        }
                    }
                    else if (action.Name.Equals("UNLOCKSETTINGS"))
                    {
                        if (!probe)
                        {
                            test();
                        }
                    }
                    else if (action.Name.Equals("SAVEASACTIVETRACESONLYACTION"))
                    {
                        if (!probe)
                        {
                            SaveAs(true);
                        }
                    }
                    else if (action.Name.Equals("EXPORTHEIGHTSCANDATA"))
                    {
                        if (!probe)
                        {
                            ExportHeightScanData();
                        }
                    }
                    else if (action.Name.Equals("RECALCULATERESULTS"))
                    {
                        if (!probe)
                        {
                            ComputeResults((Daltalix.Common.XDataSet)Settings.Data);
                            // Returns the same supported response as the common exit below, only
                            // earlier.
                            return Actions.SupportedResponse();
                        }
                    }
                    else if (action.Name.Equals("DETECTEDEVICESACTION"))
                    {
                        if (!probe)
                        {
                            DetectDevices();
                        }
                    }
                    else if (action.Name.Equals("SHOWMSMNTINFO"))
                    {
                        if (!probe)
                        {
                            ShowMeasurementInfo(Settings);
                        }
                    }
                    else
                    {
                        return Actions.NotSupportedResponse();
                    }
                }
                catch (Exception excep)
                {
                    // An exception inside any action is shown and logged, and the action is still
                    // reported as supported.
                    Messages.Error(excep.Message);
                    Log.Error("Reques Action Error", excep);
                }
                return Actions.SupportedResponse();
            }
            return Actions.NotSupportedResponse();
        }

        /// <summary>
        /// Exposes the current dataset; the cast assumes Settings.Data is a DataSet.
        /// </summary>
        public override DataSet getData()
        {
            return (DataSet)Settings.Data;
        }


        /// <summary>
        /// Re-reads the localized header texts and the header colour, then refreshes every panel in
        /// turn.
        /// </summary>
        public override void updateUI()
        {
            base.updateUI();
            lTransmitter.Text = resourceManager.GetString("Transmitter");
            lTransmitter.BackColor = Daltalix.Common.GUIColors.TableHeaderColor;
            lReceiver.Text = resourceManager.GetString("Receiver");
            lReceiver.BackColor = Daltalix.Common.GUIColors.TableHeaderColor;
            lMast.Text = resourceManager.GetString("Mast");
            lMast.BackColor = Daltalix.Common.GUIColors.TableHeaderColor;
            pChartDisplay.UpdateUI();
            pMeasurementControl.UpdateUI();
            pMsmntSettings.UpdateUI();
            pTransmitterSettings.UpdateUI();
            pReceiverSettings.UpdateUI();
            pMastSettings.UpdateUI();
        }


        /// <summary>
        /// Returns 1 when the licence is invalid and 0 after the full save. The base save's result
        /// is not used.
        /// </summary>
        public override byte SaveToXml(string file)
        {
            base.SaveToXml(file);
            // Runs first, so both the template and the full file carry the current splitter
            // layout.
            StoreGUIPanelsPositions();

            XDataSet tempDataSet = (XDataSet)Settings.Data;
            string currentOpenedFile = getRecentSaveFile();

            //save the session template without measured data
            Settings.Data = (XDataSet)Settings.CreateDefaultDataSet();
            setRecentSaveFile(string.Empty);
            bool wasLocked = false;
            // Fields are unlocked while the template is written and relocked afterwards only if
            // they were locked before.
            if (Settings.MeasurementSettings.Locked)
            {
                wasLocked = true;
                Settings.MeasurementSettings.LockFields(false);
            }
            try
            {
                // The template is written to the session directory as the plugin name plus ".tpl".
                Daltalix.Plugins.Utils.SaveToXml(Daltalix.Common.Paths.SESSION_DIR +
                            this.getName() + ".tpl",
                                this.Settings,
                                typeof(PluginSettings));
            }
            finally
            {
                if (wasLocked)
                {
                    Settings.MeasurementSettings.LockFields(true);
                }
                Settings.Data = tempDataSet;
                setRecentSaveFile(currentOpenedFile);
            }

            // The template has already been written by this point, but without a valid licence the
            // requested file is not written.
            if (!IsLicenceValid())
            {
                return 1;
            }
            Daltalix.Plugins.Utils.SaveToXml(file,
                            this.Settings,
                            typeof(PluginSettings));
            return 0;
        }

        /// <summary>
        /// Replaces the whole Settings object with the one loaded from the file, then rebinds the
        /// panels and clears the modified flag.
        /// </summary>
        public override void LoadFromXml(String file)
        {
            PluginSettings test = (PluginSettings)Daltalix.Plugins.Utils.LoadFromXml(
                                                file,
                                                typeof(PluginSettings));
            // SetEqual applies the loaded ReceiveAntenna to a wrapper around the current element,
            // and that wrapped element then replaces the loaded one.
            SettingsGroupWrapper grp =
                new SettingsGroupWrapper(this.Settings.MeasurementSettings.ReceiveAntenna);
            grp.SetEqual(test.MeasurementSettings.ReceiveAntenna);
            test.MeasurementSettings.ReceiveAntenna = (XmlElement)grp.WrappedElement;
            Settings = test;
            // Runs before SetSettingsToUI, so the panels bind to the upgraded settings.
            UpgradeMeasurementDescription();
            SetSettingsToUI();
            isModified = false;
        }

        /// <summary>
        /// A null or empty path opens a file dialog. Cancelling leaves FileName empty, and then
        /// nothing is imported; the dialog's return value itself is not checked.
        /// </summary>
        public override void ImportFromFile(string file)
        {
            bool fileSelected = true;
            if (file == null || file == string.Empty)
            {
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                openFileDialog1.Filter =
                    "All files (*.*)|*.*|" + resourceManager.GetString("TextFiles") + " (*.txt)|*.txt";
                openFileDialog1.ShowDialog();
                if (openFileDialog1.FileName == string.Empty)
                {
                    fileSelected = false;
                }
                else
                {
                    file = openFileDialog1.FileName;
                }
            }
            if (fileSelected)
            {
                MeasurementImporter mImp = new MeasurementImporter(new MeasurementParser());
                // The file is parsed into a fresh default dataset, so the current data is
                // untouched if parsing returns null.
                XDataSet tempDataSet =
                    (XDataSet)mImp.ImportMeasurementDataSet(file, (XDataSet)Settings.CreateDefaultDataSet());
                if (tempDataSet != null)
                {
                    ValuesPair fr = mImp.GetFrequencyRangeFromDataset(tempDataSet);
                    FrequencyRangeWrapper range = 
                        new FrequencyRangeWrapper(Settings.MeasurementSettings.FrequencyRange);
                    // Value and unit are joined into one string; a value of 30 with unit "MHz"
                    // gives "30MHz".
                    range.SetStartFreq(Convert.ToString(fr.A) + fr.UnitA);
                    range.SetStopFreq(Convert.ToString(fr.B) + fr.UnitB);
                    List<ValuesPair> steps = mImp.GetFrequencyStepFromDataset(tempDataSet);
                    SettingsFactory factory = new SettingsFactory();
                    // The frequency step settings are rebuilt from the list of steps found in the
                    // imported data.
                    Settings.MeasurementSettings.FrequencyStep = factory.getFrequencyStepSettings(steps);

                    // The range and step changes stay even if this check fails. When it passes,
                    // ComputeResults makes the imported dataset the current data, provided its
                    // factor-file check also passes.
                    if (Settings.MeasurementSettings.CheckSettings())
                    {
                        ComputeResults(tempDataSet);
                    }
                }
            }
        }

        /// <summary>
        /// Instance access to the static AdvancedMode flag, for use through the base type.
        /// </summary>
        public override bool IsInAdvancedMode()
        {
            return AdvancedMode;
        }
    }
}
