/*
 * A Windows Forms measurement plugin for "NSA_FAR" that ties a chart panel, a start-measurement
 * panel, a measurement-settings panel and the transmitter and receiver settings panels to one
 * lazily created PluginSettings object. The constructor builds the child panels, subscribes to
 * driver and parameter changes, and then InternalStart gives the panels their plugin root and the
 * transmitter and receiver settings. Results are computed by a MeasurementWorker for each position
 * ID that has a table in the dataset, stored back into Settings.Data, and then the UI is
 * refreshed. Host commands arrive through requestAction, which either only probes for support or
 * also runs the command.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.Reflection;
using System.Resources;

using Daltalix.Hardware.Common;
using Daltalix.Plugins;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Base;
using Daltalix.Measurement.Gui;
using Daltalix.Common;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Settings;


namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    [Measurement]
    public class frmNSA_FAR:BasicMeasurementGUILayout
    {
        /// <summary>
        /// Created in InitializeComponent; its PluginRoot stays null until InternalStart runs.
        /// </summary>
        private pMeasurementSettings pMsmntSettings;
        private pStartMeasurement pStartMeasurement;

        /// <summary>
        /// Backing field that stays null until the Settings getter first creates a default
        /// instance.
        /// </summary>
        private PluginSettings settings = null;

        /// <summary>
        /// InitializeComponent must run before the event subscriptions, because pMsmntSettings does
        /// not exist until it has run.
        /// </summary>
        public frmNSA_FAR(IBaseApplication parent) : base(parent)
        {
            InitializeComponent();
            Settings.Name = "NSA_FAR";
            Settings.CustomName = "NSA_FAR";
            pReceiverSettings.DriverChangedEvent += pReceiverSettings_DriverChanged;
            pMsmntSettings.ParameterEdited += pMsmntSettings_ParameterEdited;
            InternalStart();
        }

        /// <summary>
        /// Assigning null is allowed: the next get then creates a fresh default PluginSettings.
        /// </summary>
        public PluginSettings Settings
        {
            get
            {
                if (settings == null) settings = new PluginSettings();
                return settings;
            }
            set
            {
                settings = value;
            }
        }

		/// <summary>
		/// lets the settings panels ignore the lock of their fields
		/// </summary>
		private void UpdateAdvancedModePossibilities()
		{
			pMsmntSettings.IgnoreFieldsLock = true;
			pTransmitterSettings.IgnoreFieldsLock = true;
			pReceiverSettings.IgnoreFieldsLock = true;
		}
 
        /// <summary>
        /// Queried by the plugin name "NSA_FAR" rather than per instance, so every instance of this
        /// form sees the same value.
        /// </summary>
        public static bool AdvancedMode
        {
            get
            {
                return PluginBase.IsInAdvancedMode("NSA_FAR");
            }
        }

		public override void ComputeResults()
		{
            // Recomputes using the data currently held in Settings.
            ComputeResults(Settings.Data);
		}
		
		public void DrawChart(string specific_posid, ArrayList posIDs)
		{
			pChartDisplay.DrawChart (specific_posid, posIDs);
		}
		
        public void DrawChartMonitor(IntermediateDataEventArgs ar)
        {
            pChartDisplay.DrawChartMonitor(ar);
        }
		
		/// <summary>
		/// Holds the tab that was active when SwitchToMonitorChart ran; it stays null until that
		/// method has been called once.
		/// </summary>
		TabPage chartTabActiveBeforeMeasurementStarted;
        public void SwitchToMonitorChart()
        {
            chartTabActiveBeforeMeasurementStarted = pChartDisplay.SwitchToMonitorChart();
        }
		
		public void SwitchToLastChart()
        {
            pChartDisplay.SetActiveTabPage(chartTabActiveBeforeMeasurementStarted);
        }

        private void InternalStart()
        {
            // Without a base application, none of the panels is wired and they keep a null
            // PluginRoot.
            if (baseApplication == null) return;

            ((pChart)pChartDisplay).PluginRoot = this;
            pStartMeasurement.PluginRoot = this;
            pMsmntSettings.PluginRoot = this;

            if (AdvancedMode)
            {
                UpdateAdvancedModePossibilities();
            }

            // Each panel gets its part of the measurement settings, the shared DriverPool and its
            // role label.
            pTransmitterSettings.SetData(Settings.MeasurementSettings.Transmitter, DriverPool, "Transmitter");
            pReceiverSettings.SetData(Settings.MeasurementSettings.Receiver, DriverPool, "Receiver");
        }

        /// <summary>
        /// Returns an empty string when no resource name is set or the embedded resource is not
        /// found; otherwise it returns the resource's whole text.
        /// </summary>
        protected override string GetLicencePublicKey()
        {
            string key = string.Empty;
            if (publicLicenceKeyResourceName == null) return key;

            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(publicLicenceKeyResourceName);
            if (stream == null) return key;

            using (StreamReader reader = new StreamReader(stream))
            {
                key = reader.ReadToEnd();
                reader.Close();
            }
            return key;
        }

        public void ComputeResults(Daltalix.Common.XDataSet dataset)
        {
            try
            {
                // When the factor-file check fails, nothing is computed and Settings.Data is left
                // as it was, but the UI is still refreshed.
                if (Settings.MeasurementSettings.CheckFactorFiles(false))
                {
                    if (dataset.Tables.Contains("Theoretical"))
                    {
                        // Removes any existing "Theoretical" table before recomputing, so a table
                        // from an earlier run does not stay in the dataset.
                        dataset.Tables.Remove("Theoretical");
                    }

                    MeasurementWorker worker = new MeasurementWorker(dataset, Settings.MeasurementSettings, DriverPool);
                    // Positions without a table in the dataset are skipped; for each one found,
                    // Init must come before ComputeResults.
                    foreach (string posID in Constants.getPositionIDs())
                    {
                        if (dataset.Tables.Contains(posID))
                        {
                            worker.Init(posID);
                            worker.ComputeResults(posID);
                        }
                    }
                    // Makes the given dataset the current data, which is how imported data
                    // replaces the measured data.
                    Settings.Data = dataset;
                }
                updateUI();
            }
            catch (Exception ex)
            {
                // Any failure in the check, the worker or the UI refresh is shown to the user and
                // logged. If it happens before the assignment above, Settings.Data is unchanged.
                Messages.Error(resourceManager.GetString("errComputeResults") + "\n" + ex.Message);
                Log.Error("Error occured during results computation", ex);
            }
        }

        protected override FrequencyRangeWrapper GetFrequencyRange()
        {
            return new FrequencyRangeWrapper((XmlElement)Settings.MeasurementSettings.FrequencyRange);
        }

        protected override Params GetFrequencyStep()
        {
            return Settings.MeasurementSettings.FrequencyStep;
        }

        /// <summary>
        /// Image index 0 is shown while the panel is collapsed and 1 while it is visible.
        /// </summary>
        private void bHidePanel2Control_Click(object sender, EventArgs e)
        {
            splitMain.Panel2Collapsed = !splitMain.Panel2Collapsed;
            if (splitMain.Panel2Collapsed)
                bHidePanel2Control.ImageIndex = 0;
            else
                bHidePanel2Control.ImageIndex = 1;
        }

        private void bHideSettingsPanel_Click(object sender, EventArgs e)
        {
            splitLeft.Panel2Collapsed = !splitLeft.Panel2Collapsed;
            if (splitLeft.Panel2Collapsed)
                bHideSettingsPanel.ImageIndex = 0;
            else
                bHideSettingsPanel.ImageIndex = 1;
        }

        /// <summary>
        /// Returns null after showing an error when the worker cannot be built, so callers must
        /// handle null.
        /// </summary>
        public override Daltalix.Measurement.MsmntLogic.MeasurementWorker CreateWorkerInstance()
        {
            try
            {
                return new MeasurementWorker(Settings.Data, Settings.MeasurementSettings, DriverPool);
            }
            catch (Exception ex)
            {
                Messages.Error("Can't create MeasurementWorkerInstance\n" + ex.Message);
                Log.Error("", ex);
                return null;
            }
        }

        public override Daltalix.Measurement.MsmntLogic.MeasurementWorker GetMeasurementWorker()
        {
            return pStartMeasurement.MeasurementWorker;
        }

        /// <summary>
        /// Stored distances are measured from the far edge. For example, a stored 200 with
        /// splitLeft 900 high puts the splitter at 700, so the second panel keeps its size when the
        /// form is resized.
        /// </summary>
        protected override void ApplyGUIPanelsPositions()
        {
            splitLeft.SplitterDistance = splitLeft.Height - Settings.SplitLeftSplitterDistance;
            splitMain.SplitterDistance = splitMain.Width - Settings.SplitMainSplitterDistance;
            pChartDisplay.SpliterPanel.SplitterDistance = pChartDisplay.SpliterPanel.Width - Settings.SplitChartSplitterDistance;

            splitLeft.Panel2Collapsed = Settings.SplitLeftCollapsed;
            splitMain.Panel2Collapsed = Settings.SplitMainCollapsed;
            pChartDisplay.SpliterPanel.Panel2Collapsed = Settings.SplitChartCollapsed;
        }

        /// <summary>
        /// The inverse of ApplyGUIPanelsPositions: a splitter at 500 in a 700-high splitLeft is
        /// stored as 200.
        /// </summary>
        protected void StoreGUIPanelsPositions()
        {
            Settings.SplitLeftSplitterDistance = splitLeft.Height - splitLeft.SplitterDistance;
            Settings.SplitMainSplitterDistance = splitMain.Width - splitMain.SplitterDistance;
            Settings.SplitChartSplitterDistance = pChartDisplay.SpliterPanel.Width - pChartDisplay.SpliterPanel.SplitterDistance;

            Settings.SplitLeftCollapsed = splitLeft.Panel2Collapsed;
            Settings.SplitMainCollapsed = splitMain.Panel2Collapsed;
            Settings.SplitChartCollapsed = pChartDisplay.SpliterPanel.Panel2Collapsed;
        }

        private void CreateReport()
        {
            ReportExcelNSA_FAR report = new ReportExcelNSA_FAR();
            // If the settings check fails, no report is created and no message is shown here.
            if (Settings.MeasurementSettings.CheckSettings())
            {
                report.Create(Settings);
                report.SaveAndClose(ProposeReportFileName());
            }
        }

        private void pReceiverSettings_DriverChanged(DriverSelectedEventArgs e)
        {
            // A network analyzer on the receiver side clears the transmitter to "[None]" and
            // disables that panel. The panel is disabled even if clearing it threw.
            if (e.DriverType == "NetworkAnalyzer")
            {
                try
                {
                    pTransmitterSettings.SetDriver("[None]", null, null, null);
                }
                catch (Exception ex)
                {
                    Log.Error("Error on creating selected driver instance", ex);
                    Messages.Error(ex.Message);
                }
                pTransmitterSettings.Enabled = false;
            }
            else
            {
                pTransmitterSettings.Enabled = true;
            }
        }

        public override GenericSettings GetGenericSettings()
        {
            return Settings;
        }

        public override string getDescription()
        {
            return resourceManager.GetString("NSA_description");
        }

        public override XmlElement requestAction(XmlElement action, bool probe)
        {
            // A null action and any unknown name are answered as not supported; names are matched
            // case-sensitively.
            if (action == null) return Actions.NotSupportedResponse();

            if (action.Name.Equals("REPORTACTION"))
            {
                // With probe set, each branch only reports support and runs nothing.
                if (!probe) CreateReport();
                return Actions.SupportedResponse();
            }
            if (action.Name.Equals("SAVEASACTIVETRACESONLYACTION"))
            {
                if (!probe) SaveAs(true);
                return Actions.SupportedResponse();
            }
            if (action.Name.Equals("DETECTEDEVICESACTION"))
            {
                if (!probe) DetectDevices();
                return Actions.SupportedResponse();
            }
            if (action.Name.Equals("SHOWMSMNTINFO"))
            {
                if (!probe) ShowMeasurementInfo(Settings);
                return Actions.SupportedResponse();
            }
            if (action.Name.Equals("RECALCULATERESULTS"))
            {
                if (!probe) ComputeResults(Settings.Data);
                return Actions.SupportedResponse();
            }
            if (action.Name.Equals("UNLOCKSETTINGS"))
            {
                if (!probe) UpdateAdvancedModePossibilities();
                return Actions.SupportedResponse();
            }
            // Import is offered only in advanced mode; otherwise it falls through to not
            // supported.
            if (action.Name.Equals("IMPORTMEASUREMENT") && IsInAdvancedMode())
            {
                if (!probe) ImportFromFile(null);
                return Actions.SupportedResponse();
            }
            return Actions.NotSupportedResponse();
        }

        public override System.Data.DataSet getData()
        {
            return Settings.Data;
        }

        public override void updateUI()
        {
            base.updateUI();

            // Labels are reloaded from resources so a language change takes effect; the child
            // panels are refreshed afterwards.
            lTransmitter.Text = resourceManager.GetString("Transmitter");
            lTransmitter.BackColor = GUIColors.TableHeaderColor;
            lReceiver.Text = resourceManager.GetString("Receiver");
            lReceiver.BackColor = GUIColors.TableHeaderColor;

            pChartDisplay.UpdateUI();
            pStartMeasurement.UpdateUI();
            pMsmntSettings.UpdateUI();
            pTransmitterSettings.UpdateUI();
            pReceiverSettings.UpdateUI();
        }

        public override byte SaveToXml(string file)
        {
            base.SaveToXml(file);
            // Panel positions are copied into Settings first so both the template and the full
            // file contain them.
            StoreGUIPanelsPositions();

            Daltalix.Common.XDataSet data = Settings.Data;
            string recentSaveFile = getRecentSaveFile();
            // The measured data and recent-file entry are swapped out so the session template
            // holds only settings.
            Settings.Data = Settings.CreateDefaultDataSet();
            setRecentSaveFile(string.Empty);

            bool wasLocked = false;
            try
            {
                if (Settings.MeasurementSettings.Locked)
                {
                    wasLocked = true;
                    // Fields are unlocked only for writing the template; the finally block relocks
                    // them and restores the data and recent file even if writing throws.
                    Settings.MeasurementSettings.LockFields(false);
                }

                // The template is written to the session directory under the plugin name with a
                // ".tpl" extension.
                Daltalix.Plugins.Utils.SaveToXml(Paths.SESSION_DIR + getName() + ".tpl", Settings, typeof(PluginSettings));
            }
            finally
            {
                if (wasLocked)
                {
                    Settings.MeasurementSettings.LockFields(true);
                }

                Settings.Data = data;
                setRecentSaveFile(recentSaveFile);
            }

            // With an invalid licence the template is still written, but the requested file is
            // not, and 1 is returned; 0 means both files were written.
            if (!IsLicenceValid()) return 1;

            Daltalix.Plugins.Utils.SaveToXml(file, Settings, typeof(PluginSettings));
            return 0;
        }

        public override void LoadFromXml(string file)
        {
            // Replaces the whole settings object, so InternalStart must run again to hand the
            // panels the newly loaded settings.
            this.Settings = (PluginSettings)Daltalix.Plugins.Utils.LoadFromXml(file, typeof(PluginSettings));
            UpgradeMeasurementDescription();
            InternalStart();
            // A freshly loaded file counts as unmodified.
            isModified = false;
        }

        public override void ImportFromFile(String file)
        {
            Daltalix.Common.XDataSet ds;
			ValuesPair newFrequencyRange;
            List<ValuesPair> fsList;
            bool IsDsNull = false;

            // A null or empty path opens a file dialog; if no file is chosen, the method returns
            // without changing anything.
            if (file == null || file.Equals(string.Empty))
            {
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                openFileDialog1.Filter = "All files (*.*)|*.*" +
                                         "|" + this.resourceManager.GetString("TextFiles") + " (*.txt)|*.txt";
                openFileDialog1.ShowDialog();
                if (openFileDialog1.FileName == string.Empty)
                {
                    IsDsNull = true;
                }
                else file = openFileDialog1.FileName;
            }

            if (IsDsNull == false)
            {
                var mi = new MeasurementImporter(new MeasurementParser());

                // The file is parsed into a new default dataset; a null result leaves the settings
                // untouched.
                ds = mi.ImportMeasurementDataSet(file, Settings.CreateDefaultDataSet());
                if (ds != null)
                {
                    // we have imported something as frequency range
                    newFrequencyRange = mi.GetFrequencyRangeFromDataset(ds);
					
					Daltalix.Measurement.Settings.FrequencyRangeWrapper settings_frange = new Daltalix.Measurement.Settings.FrequencyRangeWrapper((XmlElement)Settings.MeasurementSettings.FrequencyRange);
					// Each value is concatenated with its unit as a string before being set as the
					// start or stop frequency.
					settings_frange.SetStartFreq(newFrequencyRange.A + newFrequencyRange.UnitA);
					settings_frange.SetStopFreq(newFrequencyRange.B + newFrequencyRange.UnitB);

                    // and we have imported something as frequency step
                    fsList = mi.GetFrequencyStepFromDataset(ds);
                    SettingsFactory settings = new SettingsFactory();
                    // The imported frequency steps replace the current FrequencyStep settings.
                    Settings.MeasurementSettings.FrequencyStep = settings.getFrequencyStepSettings(fsList);

                    // Only when the updated settings pass the check are results computed, and
                    // ComputeResults then makes the imported dataset the current data.
                    if (Settings.MeasurementSettings.CheckSettings())
                    {
                        ComputeResults(ds);
                    }
                }
            }
        }

        public override bool IsInAdvancedMode()
        {
            return AdvancedMode;
        }


        protected override void pMsmntSettings_ParameterEdited(object sender, ParameterChangedEventArgs args)
        {
            base.pMsmntSettings_ParameterEdited(sender, args);

            // An edit to the "Standard" parameter is mirrored into the "Standard" parameter of the
            // measurement info; if the info has no such parameter, nothing is copied.
            if (args != null && args.Parameter != null && args.Parameter.Name.Equals("Standard"))
            {
                SettingsParameterWrapper parameter = new SettingsGroupWrapper((XmlElement)getMeasurementInfo()).GetParameter("Standard");
                if (parameter != null)
                {
                    parameter.Value = args.Parameter.Value;
                }
            }
        }

        /// <summary>
        /// Creates the three panels and places them: the chart in the top pane of splitLeft, the
        /// settings in its bottom pane, and measurement control in the second pane of splitMain.
        /// </summary>
        private void InitializeComponent()
        {
            this.pChartDisplay = new pChart();
            this.pMsmntSettings = new pMeasurementSettings();
            this.pStartMeasurement = new pStartMeasurement();
            this.splitMain.Panel2.Controls.Add(this.pStartMeasurement);
            this.splitLeft.Panel1.Controls.Add(this.pChartDisplay);
            this.splitLeft.Panel2.Controls.Add(this.pMsmntSettings);
            // 
            // pChartDisplay
            // 
            this.pChartDisplay.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pChartDisplay.Location = new Point(0, 0);
            this.pChartDisplay.Margin = new Padding(2, 2, 2, 2);
            this.pChartDisplay.Name = "pChartDisplay";
            this.pChartDisplay.Size = new Size(631, 493);
            this.pChartDisplay.TabIndex = 1;
            // 
            // pMsmntSettings
            // 
            this.pMsmntSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.pMsmntSettings.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.pMsmntSettings.ForeColor = SystemColors.WindowText;
            this.pMsmntSettings.IgnoreFieldsLock = false;
            this.pMsmntSettings.Location = new Point(0, 0);
            this.pMsmntSettings.Margin = new Padding(4);
            this.pMsmntSettings.MinimumSize = new Size(248, 150);
            this.pMsmntSettings.Name = "pMsmntSettings";
            this.pMsmntSettings.PluginRoot = null;
            this.pMsmntSettings.Size = new Size(265, 223);
            this.pMsmntSettings.TabIndex = 16;
            this.pMsmntSettings.BringToFront();
            // 
            // pMeasurementControl
            // 
            this.pStartMeasurement.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pStartMeasurement.Location = new Point(2, 3);
            this.pStartMeasurement.Name = "pMeasurementControl";
            this.pStartMeasurement.PluginRoot = null;
            this.pStartMeasurement.Size = new Size(301, 731);
            this.pStartMeasurement.TabIndex = 0;
            // 
            // frmNSA_FAR
            // 
            this.Name = "frmNSA_FAR";
        }
    }
}
