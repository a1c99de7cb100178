/*
 * Hosts the NSA_SAC measurement plugin's window. It ties the chart, the measurement settings, the
 * transmitter, receiver and mast hardware panels and the start control to a single PluginSettings
 * object. That object holds the measurement settings, the result data set and the saved splitter
 * layout. After settings are loaded, InitData points the child panels at this form and hands each
 * hardware panel its settings node and the driver pool. Results are computed by one
 * MeasurementWorker that runs over every known position ID that has a table in the data set. Host
 * commands arrive as XML elements and are dispatched by name in requestAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;
using Daltalix.Plugins;
using Daltalix.Common;
using Daltalix.Measurement.Common;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    [Measurement]
    public partial class frmNSA_SAC : BasicMeasurementGUILayout
    {
        #region Constructor
        /// <summary>
        /// Subscribe runs right after the designer setup. The calculate button then gets a
        /// one-image list made from the form icon, with white drawn as transparent.
        /// </summary>
        public frmNSA_SAC()
        {

            InitializeComponent();
            Subscribe();

            BtnCalculate.ImageList = new ImageList();
            BtnCalculate.ImageList.ImageSize = new Size(16, 16);
            BtnCalculate.ImageList.TransparentColor = Color.White;
            BtnCalculate.ImageList.Images.Add(Icon.ToBitmap());
            BtnCalculate.ImageIndex = 0;

        }
        #endregion

        /// <summary>
        /// After the base handling, an edit to the parameter named "Standard" is copied onto the
        /// "Standard" parameter of the measurement info group. It is skipped when that group has no
        /// such parameter. Other parameters get only the base handling.
        /// </summary>
        protected override void pMsmntSettings_ParameterEdited(object sender, ParameterChangedEventArgs args)
        {
            base.pMsmntSettings_ParameterEdited(sender, args);
            SettingsParameterWrapper p;
            if (args != null && args.Parameter != null && args.Parameter.Name.Equals("Standard"))
            {
                p = new SettingsGroupWrapper(getMeasurementInfo()).GetParameter("Standard");
                if (p != null)
                    p.Value = args.Parameter.Value;
            }
        }

        #region settings
        /// <summary>
        /// Backing field for Settings. LoadFromXml replaces it, and the getter creates it on first
        /// use.
        /// </summary>
        private PluginSettings pSettings;
        /// <summary>
        /// The getter never returns null: a missing instance is replaced by a new PluginSettings
        /// built with null application properties.
        /// </summary>
        public PluginSettings Settings
        {
            set { pSettings = value; }
            get
            {
                if (pSettings == null)
                    pSettings = new PluginSettings((BaseApplicationProperties)null);
                return pSettings;
            }
        }
        #endregion

        /// <summary>
        /// Lets all four settings panels ignore their field locks. It is called by InitData in
        /// advanced mode and by the UNLOCKSETTINGS action.
        /// </summary>
        private void UnlockSettings()
        {
            pMsmntSettings.IgnoreFieldsLock = true;
            pTransmitterSettings.IgnoreFieldsLock = true;
            pReceiverSettings.IgnoreFieldsLock = true;
            pMastSettings.IgnoreFieldsLock = true;
        }

        #region Plugin logic methods
        /// <summary>
        /// Advanced mode is asked of PluginBase under the key "NSA_SAC" on every read, so nothing
        /// is cached here.
        /// </summary>
        public static bool AdvancedMode
        {
            get { return PluginBase.IsInAdvancedMode("NSA_SAC"); }
        }


        public override void ComputeResults()
        {
            ComputeResults((XDataSet)Settings.Data);
        }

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
            // Remembers the tab page that was active before the monitor chart took over, so
            // SwitchToLastChart can bring it back. The two methods are meant to be called in that
            // order.
            chartTabActiveBeforeMeasurementStarted = (TabPage)pChartDisplay.SwitchToMonitorChart();
        }

        public void SwitchToLastChart()
        {
            // Restores the remembered chart tab, then refreshes the mast and measurement settings
            // panels.
            pChartDisplay.SetActiveTabPage(chartTabActiveBeforeMeasurementStarted);
            pMastSettings.UpdateUI();
            pMsmntSettings.UpdateUI();
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Does nothing until the form is attached to a host application. It runs from LoadFromXml
        /// after Settings has been replaced, so every panel is rebound to the freshly loaded
        /// settings objects.
        /// </summary>
        private void InitData()
        {
            if (baseApplication == null)
                return;

            ((pChart)pChartDisplay).PluginRoot = this;
            pMeasurementControl.PluginRoot = this;
            pMsmntSettings.PluginRoot = this;

            if (AdvancedMode)
                UnlockSettings();

            this.pTransmitterSettings.SetData(
                this.Settings.MeasurementSettings.Transmitter,
                this.DriverPool,
                "Transmitter");
            this.pReceiverSettings.SetData(
                this.Settings.MeasurementSettings.Receiver,
                this.DriverPool,
                "Receiver");
            this.pMastSettings.SetData(
                this.Settings.MeasurementSettings.Mast,
                this.DriverPool,
                "Mast");
        }

        /// <summary>
        /// Designer-style layout. The chart, the settings panel and the start control go into split
        /// containers from the base layout, and the mast panel goes into the base devices panel.
        /// The label text set here is replaced by a resource string in updateUI.
        /// </summary>
        private void InitializeComponent()
        {
            this.pChartDisplay = new pChart();
            this.pMsmntSettings = new pMeasurementSettings();
            this.pMastSettings = new Daltalix.Measurement.Gui.pHWSettings();
            this.lMast = new System.Windows.Forms.Label();
            this.pMeasurementControl = new pStartMeasurement();
            // 
            // splitMain.Panel2
            // 
            this.splitMain.Panel2.Controls.Add(this.pMeasurementControl);
            // 
            // splitLeft.Panel1
            // 
            this.splitLeft.Panel1.Controls.Add(this.pChartDisplay);
            // 
            // splitLeft.Panel2
            // 
            this.splitLeft.Panel2.Controls.Add(this.pMsmntSettings);
            // 
            // pChartDisplay
            // 
            this.pChartDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pChartDisplay.Location = new System.Drawing.Point(0, 0);
            this.pChartDisplay.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.pChartDisplay.Name = "pChartDisplay";
            this.pChartDisplay.Size = new System.Drawing.Size(631, 493);
            this.pChartDisplay.TabIndex = 1;
            // 
            // pMsmntSettings
            // 
            this.pMsmntSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.pMsmntSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pMsmntSettings.ForeColor = System.Drawing.SystemColors.WindowText;
            this.pMsmntSettings.IgnoreFieldsLock = false;
            this.pMsmntSettings.Location = new System.Drawing.Point(0, 0);
            this.pMsmntSettings.Margin = new System.Windows.Forms.Padding(4);
            this.pMsmntSettings.MinimumSize = new System.Drawing.Size(248, 150);
            this.pMsmntSettings.Name = "pMsmntSettings";
            this.pMsmntSettings.PluginRoot = null;
            this.pMsmntSettings.Size = new System.Drawing.Size(265, 223);
            this.pMsmntSettings.TabIndex = 16;
            this.pMsmntSettings.BringToFront();
            // 
            // pDevices
            // 
            this.pDevices.Controls.Add(this.pMastSettings);
            this.pDevices.Location = new System.Drawing.Point(276, 18);
            this.pDevices.Name = "pDevices";
            this.pDevices.Size = new System.Drawing.Size(361, 206);
            this.pDevices.TabIndex = 14;
            // 
            // pMastSettings
            // 
            this.pMastSettings.AutoSize = true;
            this.pMastSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pMastSettings.IgnoredParameters = null;
            this.pMastSettings.IgnoreFieldsLock = false;
            this.pMastSettings.Location = new System.Drawing.Point(492, 0);
            this.pMastSettings.MinimumSize = new System.Drawing.Size(240, 0);
            this.pMastSettings.Name = "pMastSettings";
            this.pMastSettings.Size = new System.Drawing.Size(240, 1330);
            this.pMastSettings.TabIndex = 8;
            // 
            // pSettingsNames
            // 
            this.pSettingsNames.Controls.Add(this.lMast);
            this.pSettingsNames.Location = new System.Drawing.Point(276, -1);
            this.pSettingsNames.Name = "pSettingsNames";
            this.pSettingsNames.Size = new System.Drawing.Size(750, 25);
            this.pSettingsNames.TabIndex = 8;
            // 
            // lMast
            // 
            this.lMast.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lMast.Location = new System.Drawing.Point(492, 1);
            this.lMast.Name = "lMast";
            this.lMast.Size = new System.Drawing.Size(235, 18);
            this.lMast.TabIndex = 6;
            this.lMast.Text = "Trans****";
            this.lMast.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pMeasurementControl
            // 
            this.pMeasurementControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pMeasurementControl.Location = new System.Drawing.Point(2, 3);
            this.pMeasurementControl.Name = "pMeasurementControl";
            this.pMeasurementControl.PluginRoot = null;
            this.pMeasurementControl.Size = new System.Drawing.Size(301, 731);
            this.pMeasurementControl.TabIndex = 0;
            // 
            // frmNSA_SAC
            // 
            this.Name = "frmNSA_SAC";
        }
        #endregion

        /// <summary>
        /// Reads the public licence key as text from an embedded resource of this assembly. It
        /// returns an empty string when no resource name is set or the resource is not found.
        /// </summary>
        protected override string GetLicencePublicKey()
        {
            string key;
            Stream str = null;
            if (publicLicenceKeyResourceName != null)
            {
                str = Assembly.GetExecutingAssembly().GetManifestResourceStream(publicLicenceKeyResourceName);
            }
            if (str != null)
            {
                using (StreamReader rdr = new StreamReader(str))
                {
                    key = rdr.ReadToEnd();
                    rdr.Close();
                }
            }
            else
            {
                key = String.Empty;
            }
            return key;
        }

        #region Set GUI panels positions
        /// <summary>
        /// Stored splitter distances are measured from the far edge, which keeps the bottom or
        /// right pane the same size whatever the window size. For example, with splitLeft 700
        /// pixels high and a stored value of 223, SplitterDistance becomes 477.
        /// </summary>
        protected override void ApplyGUIPanelsPositions()
        {
            splitLeft.SplitterDistance = splitLeft.Height - this.Settings.SplitLeftSplitterDistance;
            splitMain.SplitterDistance = splitMain.Width - this.Settings.SplitMainSplitterDistance;
            pChartDisplay.SpliterPanel.SplitterDistance = pChartDisplay.SpliterPanel.Width
                - this.Settings.SplitChartSplitterDistance;

            splitLeft.Panel2Collapsed = this.Settings.SplitLeftCollapsed;
            splitMain.Panel2Collapsed = this.Settings.SplitMainCollapsed;
            pChartDisplay.SpliterPanel.Panel2Collapsed = this.Settings.SplitChartCollapsed;
        }
        #endregion

        #region Store GUI panels positions
        /// <summary>
        /// The inverse of ApplyGUIPanelsPositions: it stores each splitter as the pane size left
        /// beyond it, plus each pane's collapsed flag. SaveToXml calls it so the layout is written
        /// with the settings.
        /// </summary>
        protected void StoreGUIPanelsPositions()
        {
            this.Settings.SplitLeftSplitterDistance = splitLeft.Height - splitLeft.SplitterDistance;
            this.Settings.SplitMainSplitterDistance = splitMain.Width - splitMain.SplitterDistance;
            this.Settings.SplitChartSplitterDistance = pChartDisplay.SpliterPanel.Width
                - pChartDisplay.SpliterPanel.SplitterDistance;
            this.Settings.SplitLeftCollapsed = splitLeft.Panel2Collapsed;
            this.Settings.SplitMainCollapsed = splitMain.Panel2Collapsed;
            this.Settings.SplitChartCollapsed = pChartDisplay.SpliterPanel.Panel2Collapsed;
        }
        #endregion

        #region Actions
        /// <summary>
        /// Toggles the control pane. The button shows image 0 when the pane is collapsed and image
        /// 1 when it is visible.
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
        /// Same toggle for the settings pane, with the same image convention.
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
        /// Selecting a NetworkAnalyzer driver clears the transmitter driver to "[None]" and
        /// disables the transmitter panel. A failure while clearing is logged and shown, but the
        /// panel is disabled anyway. Any other driver type re-enables the panel.
        /// </summary>
        private void OnDriverSelected(DriverSelectedEventArgs e)
        {
            if (e.DriverType == "NetworkAnalyzer")
            {
                try
                {
                    this.pTransmitterSettings.SetDriver("[None]", null, null, null);
                }
                catch (Exception ex)
                {
                    Log.Error("Error on creating selected driver instance", ex);
                    Messages.Error(ex.Message);
                }
                this.pTransmitterSettings.Enabled = false;
                return;
            }
            this.pTransmitterSettings.Enabled = true;
        }

        /// <summary>
        /// No report is written when the measurement settings fail their check. Otherwise the Excel
        /// report is built from Settings and saved under the proposed report file name.
        /// </summary>
        private void ExportToExcel()
        {
            ReportExcelNSA_SAC report = new ReportExcelNSA_SAC();
            if (!Settings.MeasurementSettings.CheckSettings())
                return;
            report.Create(Settings);
            report.SaveAndClose(ProposeReportFileName());
        }

        private void ExportHeightscanData()
        {
            // A null file name is passed to SaveAndClose.
            new HeightScanDataExport(GetGenericSettings()).SaveAndClose(null);
        }

        public override GenericSettings GetGenericSettings()
        {
            return Settings;
        }

        /// <summary>
        /// Measurement description getter
        /// </summary>
        public override string getDescription()
        {
            return (string)resourceManager.GetString("NSA_description");
        }

        /// <summary>
        /// When probe is true, a recognised action name returns a supported response without
        /// running the action. Unknown names and a null action return not supported. An exception
        /// thrown by an action is shown and logged, and the method still returns a supported
        /// response.
        /// </summary>
        public override System.Xml.XmlElement requestAction(XmlElement action, bool probe)
        {
            if (action != null)
            {
                try
                {
                    if (action.Name.Equals("REPORTACTION"))
                    {
                        if (probe) return Actions.SupportedResponse();
                        ExportToExcel();
                    }
                    else if (action.Name.Equals("SHOWMSMNTINFO"))
                    {
                        if (probe) return Actions.SupportedResponse();
                        ShowMeasurementInfo(Settings);
                    }
                    else if (action.Name.Equals("DETECTEDEVICESACTION"))
                    {
                        if (probe) return Actions.SupportedResponse();
                        DetectDevices();
                    }
                    else if (action.Name.Equals("UNLOCKSETTINGS"))
                    {
                        if (probe) return Actions.SupportedResponse();
                        UnlockSettings();
                    }
                    else if (action.Name.Equals("RECALCULATERESULTS"))
                    {
                        if (probe) return Actions.SupportedResponse();
                        ComputeResults((XDataSet)Settings.Data);
                    }
                    else if (action.Name.Equals("SAVEASACTIVETRACESONLYACTION"))
                    {
                        if (probe) return Actions.SupportedResponse();
                        SaveAs(true);
                    }
                    else if (action.Name.Equals("EXPORTHEIGHTSCANDATA"))
                    {
                        if (probe) return Actions.SupportedResponse();
                        ExportHeightscanData();
                    }
                    else
                    {
                        return Actions.NotSupportedResponse();
                    }
                }
                catch (Exception ex)
                {
                    Messages.Error(ex.Message);
                    Log.Error("Reques Action Error", ex);
                }
                return Actions.SupportedResponse();
            }
            return Actions.NotSupportedResponse();
        }
        #endregion
        
        #region Plugin generic methods
        /// <summary>
        /// Does the work only when the factor file check (called with false) passes. Then it drops
        /// any existing "Theoretical" table, creates one worker for the data set, and calls Init
        /// and then ComputeResults for each position ID whose table exists. The data set is then
        /// stored back into Settings. The UI is refreshed even when the check fails. Errors are
        /// shown with a localised prefix and logged.
        /// </summary>
        public void ComputeResults(XDataSet dataset)
        {
            try
            {
                if (Settings.MeasurementSettings.CheckFactorFiles(false))
                {
                    if ((dataset.Tables.Contains("Theoretical")))
                        dataset.Tables.Remove("Theoretical");

                    MeasurementWorker worker = new MeasurementWorker(
                        dataset, Settings.MeasurementSettings, DriverPool);
                    foreach (string posID in Constants.getPositionIDs())
                    {
                        if (dataset.Tables.Contains(posID))
                        {
                            worker.Init(posID);
                            worker.ComputeResults(posID);
                        }
                    }
                    Settings.Data = dataset;
                }
                updateUI();
            }
            catch (Exception ex)
            {
                Messages.Error(this.resourceManager.GetString("errComputeResults") + "\n" + ex.Message);
                Log.Error("Error occured during results computation", ex);
            }
        }

        protected override Daltalix.Measurement.Settings.FrequencyRangeWrapper GetFrequencyRange()
        {
            return new Daltalix.Measurement.Settings.FrequencyRangeWrapper(
                Settings.MeasurementSettings.FrequencyRange);
        }

        protected override Daltalix.Measurement.Settings.Params GetFrequencyStep()
        {
            return (Daltalix.Measurement.Settings.Params)Settings.MeasurementSettings.FrequencyStep;
        }

        /// <summary>
        /// Create measurement worker on basis of XML settings file and execute measurement 
        /// </summary>
        public override MeasurementWorker CreateWorkerInstance()
        {
            try
            {
                return new MeasurementWorker((DataSet)Settings.Data,
                    Settings.MeasurementSettings, DriverPool);
            }
            catch (Exception ex)
            {
                Messages.Error("Can't create MeasurementWorkerInstance\n" + ex.Message);
                Log.Error("", ex);
            }
            return null;
        }

        /// <summary>
        ///     Returns <see cref="MeasurementWorker"/> object used during measurement.
        /// </summary>
        /// <returns>
        ///     <see cref="MeasurementWorker"/> object used during measurement.
        /// </returns>
        /// <remarks>
        ///     Can return null if measurement is not yet running.
        /// </remarks>
        public override MeasurementWorker GetMeasurementWorker()
        {
            return (MeasurementWorker)pMeasurementControl.MeasurementWorker;
        }

        public override DataSet getData()
        {
            return (DataSet)Settings.Data;
        }

        /// <summary>
        /// Update plugins instances UIs
        /// </summary>
        public override void updateUI()
        {
            base.updateUI();
            lTransmitter.Text = resourceManager.GetString("Transmitter");
            lTransmitter.BackColor = GUIColors.TableHeaderColor;
            lReceiver.Text = resourceManager.GetString("Receiver");
            lReceiver.BackColor = GUIColors.TableHeaderColor;
            lMast.Text = resourceManager.GetString("Mast");
            lMast.BackColor = GUIColors.TableHeaderColor;
            pChartDisplay.UpdateUI();
            pMeasurementControl.UpdateUI();
            pMsmntSettings.UpdateUI();
            pTransmitterSettings.UpdateUI();
            pReceiverSettings.UpdateUI();
            pMastSettings.UpdateUI();
        }


        /// <summary>
        /// Save plugin instance data to file
        /// </summary>
        public override byte SaveToXml(string file)
        {
            bool locked;
            base.SaveToXml(file);
            StoreGUIPanelsPositions();
            XDataSet data = (XDataSet)Settings.Data;
            string recentSaveFile = getRecentSaveFile();
            locked = false;
            try
            {
                Settings.Data = (XDataSet)Settings.CreateDefaultDataSet();
                setRecentSaveFile(String.Empty);
                locked = false;
                if (Settings.MeasurementSettings.Locked)
                {
                    locked = true;
                    Settings.MeasurementSettings.LockFields(false);
                }
                Utils.SaveToXml(Paths.SESSION_DIR + this.getName() + ".tpl", Settings, typeof(PluginSettings));
            }
            finally
            {
                if (locked)
                {
                    Settings.MeasurementSettings.LockFields(true);
                }
                Settings.Data = data;
                setRecentSaveFile(recentSaveFile);
            }
            if (!IsLicenceValid())
                return 1;
            Utils.SaveToXml(file, Settings, typeof(PluginSettings));
            return 0;
        }

        /// <summary>
        /// Load plugin instance data from XML file
        /// </summary>
        public override void LoadFromXml(string file)
        {
            PluginSettings settings = (PluginSettings)Utils.LoadFromXml(file, typeof(PluginSettings));
            SettingsGroupWrapper commons = new SettingsGroupWrapper(this.Settings.MeasurementSettings.ReceiveAntenna);
            commons.SetEqual(settings.MeasurementSettings.ReceiveAntenna);
            settings.MeasurementSettings.ReceiveAntenna = (XmlElement)commons.WrappedElement;
            Settings = settings;
            UpgradeMeasurementDescription();
            InitData();
            isModified = false;
        }

        /// <summary>
        /// With a null or empty path, the user is asked to choose a file, and an empty choice ends
        /// the import. The file is parsed into a default data set, and a null result also ends it.
        /// The frequency range and step settings are taken from the imported data. The data set is
        /// computed, and through ComputeResults stored into Settings, only if the settings check
        /// passes.
        /// </summary>
        public override void ImportFromFile(string file)
        {
            bool setStandardFreq = true;

            OpenFileDialog dlgOpen;
            if (file == null || file == String.Empty)
            {
                dlgOpen = new OpenFileDialog();
                dlgOpen.Filter = "All files (*.*)|*.*|" +
                                 resourceManager.GetString("TextFiles") +
                                 " (*.txt)|*.txt";

                dlgOpen.ShowDialog();
                if (dlgOpen.FileName == String.Empty)
                    setStandardFreq = false;
                else
                    file = dlgOpen.FileName;
            }
            if (!setStandardFreq)
                return;

            XDataSet dataset;
            MeasurementImporter importer = new MeasurementImporter(new MeasurementParser());
            dataset = (XDataSet)importer.ImportMeasurementDataSet(
                file, (XDataSet)Settings.CreateDefaultDataSet());
            if (dataset == null)
                return;

            ValuesPair startStopFreq = importer.GetFrequencyRangeFromDataset(dataset);
            FrequencyRangeWrapper freqRange = new FrequencyRangeWrapper(
                Settings.MeasurementSettings.FrequencyRange);
            // Start and stop are passed as text, each value joined directly to its unit.
            freqRange.SetStartFreq(startStopFreq.A + startStopFreq.UnitA);
            freqRange.SetStopFreq(startStopFreq.B + startStopFreq.UnitB);

            List<ValuesPair> freqSteps = importer.GetFrequencyStepFromDataset(dataset);
            SettingsFactory factory = new SettingsFactory();
            // The imported step list replaces the whole FrequencyStep settings node.
            Settings.MeasurementSettings.FrequencyStep = factory.getFrequencyStepSettings(freqSteps);

            if (!Settings.MeasurementSettings.CheckSettings())
                return;
            ComputeResults(dataset);
        }

        /// <summary>
        /// Instance form of the static AdvancedMode check, for callers that work through the base
        /// class.
        /// </summary>
        public override bool IsInAdvancedMode()
        {
            return AdvancedMode;
        }
        #endregion
    }
}
