/*
 * Runs the cable-loss measurement plugin form: it holds the lazily created PluginSettings, wires
 * the chart, start-measurement, measurement-settings and transmitter/receiver hardware panels to
 * those settings, and turns the stored dataset into results per position. Loading replaces
 * Settings and then rebinds the panels, while saving writes a stripped template to the session
 * directory before writing the full settings file. Host actions arrive as XML elements through
 * requestAction, and each one is either only probed for support or also carried out. Most property
 * and method access goes through the static helper methods of this partial class.
 */
#region Using directives

using System;
using System.Collections;
using System.Data;
using Daltalix.Measurement.Settings;
using Daltalix.Common;
using Daltalix.Measurement.MsmntLogic;
using System.Xml;
using System.Drawing;
using Daltalix.Plugins;
using System.Windows.Forms;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Gui;
using System.IO;
using Daltalix.Measurement.Report;
using System.Collections.Generic;

#endregion

namespace Daltalix.Measurement.Plugins.CableLoss
{
    [MeasurementAttribute]
    public partial class frmCableLoss : Daltalix.Measurement.Gui.BasicMeasurementGUILayout
    {
        public PluginSettings Settings
        {
            // Creates an empty PluginSettings on first read, and again after null has been
            // assigned, so callers of the getter never receive null.
            get
            {
                if (settings == null)
                {
                    settings = new PluginSettings(null);
                }
                return settings;
            }
            set
            {
                settings = value;
            }
        }

        /// <summary>
        /// Sets IgnoreFieldsLock on the measurement-settings panel and both hardware panels. It is
        /// used on the advanced-mode path in BindSettingsPanels and by the UNLOCKSETTINGS action.
        /// </summary>
        private void UnlockSettingsFields()
        {
            SetMeasurementIgnoreFieldsLock(HQcqFWDDA, true);
            SetHardwareIgnoreFieldsLock(pTransmitterSettings, true);
            SetHardwareIgnoreFieldsLock(pReceiverSettings, true);
        }

        public static bool AdvancedMode => IsAdvancedModeEnabled("CableLoss");

        public override void ComputeResults()
        {
            ComputeResults((XDataSet)GetSettingsData(Settings));
        }

        public void DrawChart(string specific_posid, ArrayList posIDs)
        {
            DrawChartForPosition(pChartDisplay, specific_posid, posIDs);
        }

        public void DrawChartMonitor(IntermediateDataEventArgs ar)
        {
            DrawMonitorChart(pChartDisplay, ar);
        }

        /// <summary>
        /// Keeps the tab page that the chart returns when it switches to the monitor view, so
        /// SwitchToLastChart can bring that page back after the measurement.
        /// </summary>
        public void SwitchToMonitorChart()
        {
            chartTabActiveBeforeMeasurementStarted = (TabPage)SwitchChartToMonitor(pChartDisplay);
        }

        public void SwitchToLastChart()
        {
            SetChartActiveTabPage(pChartDisplay, chartTabActiveBeforeMeasurementStarted);
        }

        /// <summary>
        /// Does nothing until baseApplication is set. Otherwise it points the three child panels at
        /// this form and hands each hardware panel its device settings from Settings, the shared
        /// driver pool, and a role string.
        /// </summary>
        private void BindSettingsPanels()
        {
            if (baseApplication == null)
            {
                return;
            }
            SetChartPluginRoot(pChartDisplay, this);
            SetStartMeasurementPluginRoot(XR4iAHKmW, this);
            SetMeasurementSettingsPluginRoot(HQcqFWDDA, this);
            if (IsInAdvancedModeStatic())
            {
                UnlockSettingsFields();
            }
            SetHardwareSettingsData(pTransmitterSettings, GetTransmitter(GetMeasurementSettings(Settings)), GetDriverPool(this), "Transmitter");
            SetHardwareSettingsData(pReceiverSettings, GetReceiver(GetMeasurementSettings(Settings)), GetDriverPool(this), "Receiver");
        }

        /// <summary>
        /// Reads the public licence key as text from an embedded resource of this assembly. It
        /// returns an empty string when no resource name is configured or when the named resource
        /// is absent.
        /// </summary>
        protected override string GetLicencePublicKey()
        {
            string result = string.Empty;
            if (publicLicenceKeyResourceName == null)
            {
                return result;
            }
            Stream manifestResourceStream = (Stream)GetManifestResourceStream2(GetExecutingAssembly(), publicLicenceKeyResourceName);
            if (manifestResourceStream == null)
            {
                return result;
            }
            StreamReader streamReader = new StreamReader(manifestResourceStream);
            try
            {
                result = (string)ReadToEndOfReader(streamReader);
                CloseReader(streamReader);
            }
            finally
            {
                if (streamReader != null)
                {
                    // The reader is disposed even when ReadToEnd throws, and closing it first on
                    // the success path does no harm.
                    DisposeObject(streamReader);
                }
            }
            return result;
        }

        /// <summary>
        /// Computes results for each row of the dataset's "Positions" table whose "id" also names a
        /// table in the same dataset. Rows without such a table are skipped, so a dataset with an
        /// empty Positions table still gets stored.
        /// </summary>
        public void ComputeResults(XDataSet dataset)
        {
            try
            {
                MeasurementWorker measurementWorker = new MeasurementWorker(dataset, (MeasurementSettings)GetMeasurementSettings(Settings), (Daltalix.Hardware.Common.DeviceDriverPool)GetDriverPool(this));
                // The enumerator is walked by hand, which is why the finally block below disposes
                // it when it is IDisposable.
                IEnumerator enumerator = (IEnumerator)GetRowsEnumerator(GetTableRows(GetPositionsTable("Positions", dataset)));
                try
                {
                    while (MoveNextEnumerator(enumerator))
                    {
                        string text = (string)GetRowValue((DataRow)GetCurrentRow(enumerator), "id");
                        if (ContainsTable(GetDataSetTables(dataset), text))
                        {
                            InitMeasurementWorker(measurementWorker, text);
                            ComputeWorkerResults(measurementWorker, text);
                        }
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        DisposeObject(disposable);
                    }
                }
                // The dataset becomes Settings.Data only after every position has been computed.
                // If an exception occurs part way, the previous data stays in place.
                SetSettingsData(Settings, dataset);
                UpdatePluginUI(this);
            }
            catch (Exception value)
            {
                // The message combines the localized "errComputeResults" text, a newline and the
                // exception message, and the same exception is also written to the log.
                ShowError(ConcatThreeStrings(GetResourceString(resourceManager, "errComputeResults"), "\n", GetExceptionMessage(value)));
                LogError("Error occured during results computation", value);
            }
        }

        protected override FrequencyRangeWrapper GetFrequencyRange()
        {
            return new FrequencyRangeWrapper((XmlElement)GetFrequencyRangeValue(GetMeasurementSettings(Settings)));
        }

        protected override Params GetFrequencyStep()
        {
            return (Params)GetFrequencyStepValue(GetMeasurementSettings(Settings));
        }

        /// <summary>
        /// Builds a new worker over the current settings data, measurement settings and driver
        /// pool. If construction throws, it shows the error and returns null, so callers must
        /// handle a null worker.
        /// </summary>
        public override Daltalix.Measurement.MsmntLogic.MeasurementWorker CreateWorkerInstance()
        {
            try
            {
                return new MeasurementWorker((DataSet)GetSettingsData(Settings), (MeasurementSettings)GetMeasurementSettings(Settings), (Daltalix.Hardware.Common.DeviceDriverPool)GetDriverPool(this));
            }
            catch (Exception value)
            {
                ShowError(ConcatTwoStrings("Can't create MeasurementWorkerInstance\n", GetExceptionMessage(value)));
                LogError("", value);
            }
            return null;
        }

        /// <summary>
        /// Returns the worker held by the XR4iAHKmW panel, which InitializeChildComponents creates
        /// as a pStartMeasurement. No new worker is built here.
        /// </summary>
        public override Daltalix.Measurement.MsmntLogic.MeasurementWorker GetMeasurementWorker()
        {
            return (Daltalix.Measurement.MsmntLogic.MeasurementWorker)GetStartMeasurementWorker(XR4iAHKmW);
        }

        /// <summary>
        /// The stored distances are measured from the far edge of each split container, so the
        /// layout holds when the window size changes. For example, a stored left distance of 150 in
        /// a 500-pixel-high splitLeft puts the splitter at 350.
        /// </summary>
        protected override void ApplyGUIPanelsPositions()
        {
            SetSplitterDistance(splitLeft, GetControlHeight(splitLeft) - GetSplitLeftDistance(Settings));
            SetSplitterDistance(splitMain, GetControlWidth(splitMain) - GetSplitMainDistance(Settings));
            SetSplitterDistance(GetSplitterPanel(pChartDisplay), GetControlWidth(GetSplitterPanel(pChartDisplay)) - GetSplitChartDistance(Settings));
            SetPanel2Collapsed(splitLeft, GetSplitLeftCollapsed(Settings));
            SetPanel2Collapsed(splitMain, GetSplitMainCollapsed(Settings));
            SetPanel2Collapsed(GetSplitterPanel(pChartDisplay), GetSplitChartCollapsed(Settings));
        }

        /// <summary>
        /// Does the inverse of ApplyGUIPanelsPositions: a 500-pixel-high splitLeft with its
        /// splitter at 350 stores 150. The collapsed state of each Panel2 is stored as well.
        /// </summary>
        protected void StoreGUIPanelsPositions()
        {
            SetSplitLeftDistance(Settings, GetControlHeight(splitLeft) - GetSplitterDistance(splitLeft));
            SetSplitMainDistance(Settings, GetControlWidth(splitMain) - GetSplitterDistance(splitMain));
            SetSplitChartDistance(Settings, GetControlWidth(GetSplitterPanel(pChartDisplay)) - GetSplitterDistance(GetSplitterPanel(pChartDisplay)));
            SetSplitLeftCollapsed(Settings, GetPanel2Collapsed(splitLeft));
            SetSplitMainCollapsed(Settings, GetPanel2Collapsed(splitMain));
            SetSplitChartCollapsed(Settings, GetPanel2Collapsed(GetSplitterPanel(pChartDisplay)));
        }

        /// <summary>
        /// Writes an Excel report only when the measurement settings pass CheckSettings. The file
        /// name comes from ProposeReportFileName.
        /// </summary>
        private void CreateReport()
        {
            ReportExcelCableLoss reportExcelCableLoss = new ReportExcelCableLoss();
            if (CheckMeasurementSettings(GetMeasurementSettings(Settings)))
            {
                CreateExcelReport(reportExcelCableLoss, Settings);
                SaveAndCloseReport(reportExcelCableLoss, ProposeReportName(this));
            }
        }

        /// <summary>
        /// Any driver type other than "NetworkAnalyzer" re-enables the transmitter panel. A network
        /// analyzer instead gets the transmitter driver reset to "[None]", and the panel is
        /// disabled.
        /// </summary>
        private void OnDriverSelected(DriverSelectedEventArgs e)
        {
            if (!StringEquals(GetDriverType(e), "NetworkAnalyzer"))
            {
                SetControlEnabled(pTransmitterSettings, true);
                return;
            }
            try
            {
                SetDriver2(pTransmitterSettings, "[None]", null, null, null);
            }
            catch (Exception value)
            {
                LogError("Error on creating selected driver instance", value);
                ShowError(GetExceptionMessage(value));
            }
            // The panel is disabled even when resetting the driver threw, after the error has been
            // logged and shown.
            SetControlEnabled(pTransmitterSettings, false);
        }

        public override GenericSettings GetGenericSettings()
        {
            return Settings;
        }

        public override string getDescription()
        {
            return (string)GetResourceString(resourceManager, "CableLoss_description");
        }

        /// <summary>
        /// A null action and any unknown element name both get the not-supported response. For a
        /// known name, a probe call only reports support, and a non-probe call also runs the
        /// action.
        /// </summary>
        public override XmlElement requestAction(XmlElement action, bool probe)
        {
            if (action == null)
            {
                return (XmlElement)GetNotSupportedResponse();
            }
            if (NameEquals(GetXmlNodeName(action), "REPORTACTION"))
            {
                if (!probe)
                {
                    CreateReport();
                }
                return (XmlElement)GetSupportedResponse();
            }
            if (NameEquals(GetXmlNodeName(action), "SAVEASACTIVETRACESONLYACTION"))
            {
                if (!probe)
                {
                    // The true argument is passed through to SaveAs for the
                    // save-active-traces-only action.
                    SaveAsPlugin(this, true);
                }
                return (XmlElement)GetSupportedResponse();
            }
            if (NameEquals(GetXmlNodeName(action), "DETECTEDEVICESACTION"))
            {
                if (!probe)
                {
                    DetectDevices2(this);
                }
                return (XmlElement)GetSupportedResponse();
            }
            if (NameEquals(GetXmlNodeName(action), "SHOWMSMNTINFO"))
            {
                if (!probe)
                {
                    ShowMeasurementInfo2(this, Settings);
                }
                return (XmlElement)GetSupportedResponse();
            }
            if (NameEquals(GetXmlNodeName(action), "RECALCULATERESULTS"))
            {
                if (!probe)
                {
                    ComputeResults((XDataSet)GetSettingsData(Settings));
                }
                return (XmlElement)GetSupportedResponse();
            }
            if (NameEquals(GetXmlNodeName(action), "UNLOCKSETTINGS"))
            {
                if (!probe)
                {
                    UnlockSettingsFields();
                }
                return (XmlElement)GetSupportedResponse();
            }
            return (XmlElement)GetNotSupportedResponse();
        }

        public override DataSet getData()
        {
            return (DataSet)GetSettingsData(Settings);
        }

        /// <summary>
        /// Base UI is refreshed first. The localized transmitter and receiver labels get the
        /// table-header colour, and then every child panel refreshes itself.
        /// </summary>
        public override void updateUI()
        {
            base.updateUI();
            SetControlText(lTransmitter, GetResourceString(resourceManager, "Transmitter"));
            SetControlBackColor(lTransmitter, GetTableHeaderColor());
            SetControlText(lReceiver, GetResourceString(resourceManager, "Receiver"));
            SetControlBackColor(lReceiver, GetTableHeaderColor());
            UpdateChartUI(pChartDisplay);
            UpdateStartMeasurementUI(XR4iAHKmW);
            UpdateMeasurementSettingsUI(HQcqFWDDA);
            UpdateHardwareSettingsUI(pTransmitterSettings);
            UpdateHardwareSettingsUI(pReceiverSettings);
        }

        /// <summary>
        /// Writes a template copy of the settings to the session directory as the plugin name plus
        /// ".tpl", for example SESSION_DIR + "CableLoss.tpl" if getName returns "CableLoss". The
        /// template carries a default dataset, an empty recent-save file, no grid status, and
        /// unlocked fields.
        /// </summary>
        public override byte SaveToXml(string file)
        {
            base.SaveToXml(file);
            // Panel positions are stored before serialising, so both the template and the full
            // file hold the current layout.
            StoreGUIPanelsPositions();
            XDataSet xDataSet = (XDataSet)GetSettingsData(Settings);
            string text = (string)GetRecentSaveFile(this);
            SetSettingsData(Settings, CreateDefaultDataSet2(Settings));
            SetRecentSaveFile(this, string.Empty);
            StandardMeasurementGridStatus standardMeasurementGridStatus = (StandardMeasurementGridStatus)GetMeasurementGridStatus(Settings);
            SetMeasurementGridStatus(Settings, null);
            bool flag = false;
            if (IsLocked(GetMeasurementSettings(Settings)))
            {
                flag = true;
                // Fields are unlocked only for writing the template. The flag re-locks them
                // afterwards only if they were locked at the start.
                LockFields2(GetMeasurementSettings(Settings), false);
            }
            SaveSettingsToXml(ConcatThreeStrings(Daltalix.Common.Paths.SESSION_DIR, GetPluginName(this), ".tpl"), Settings, GetTypeFromHandle(typeof(PluginSettings).TypeHandle));
            if (flag)
            {
                LockFields2(GetMeasurementSettings(Settings), true);
            }
            // The measurement data, the recent-save path and the grid status are restored before
            // the full save, so the file written below keeps them.
            SetSettingsData(Settings, xDataSet);
            SetRecentSaveFile(this, text);
            SetMeasurementGridStatus(Settings, standardMeasurementGridStatus);
            // An invalid licence returns 1 after the template has been written but without writing
            // the requested file. A successful save returns 0.
            if (!IsLicenceValidFor(this))
            {
                return 1;
            }
            SaveSettingsToXml(file, Settings, GetTypeFromHandle(typeof(PluginSettings).TypeHandle));
            return 0;
        }

        /// <summary>
        /// Settings are replaced first so that the description upgrade and the panel binding work
        /// on the loaded object. The form is then marked unmodified.
        /// </summary>
        public override void LoadFromXml(string file)
        {
            Settings = (PluginSettings)LoadSettingsFromXml(file, GetTypeFromHandle(typeof(PluginSettings).TypeHandle));
            UpgradeMeasurementDescription2(this);
            BindSettingsPanels();
            SetIsModified(this, false);
        }

        /// <summary>
        /// A null or empty file name opens a file dialog. The dialog result is not checked, so an
        /// empty FileName is what causes the import to be abandoned.
        /// </summary>
        public override void ImportFromFile(string file)
        {
            bool flag = true;
            if (file == null || StringEquals(file, string.Empty))
            {
                OpenFileDialog dialogFile = new OpenFileDialog();
                SetFileDialogFilter(dialogFile, ConcatThreeStrings("All files (*.*)|*.*|", GetResourceString(resourceManager, "TextFiles"), " (*.txt)|*.txt"));
                ShowFileDialog(dialogFile);
                if (StringEquals(GetFileName(dialogFile), string.Empty))
                {
                    flag = false;
                }
                else
                {
                    file = (string)GetFileName(dialogFile);
                }
            }
            if (!flag)
            {
                return;
            }
            MeasurementImporter measurementImporter = new MeasurementImporter(new MeasurementParser());
            // Parsed data goes into a fresh default dataset, and a null result ends the import
            // with no change to the settings.
            XDataSet dataSet = (XDataSet)ImportMeasurementDataSet2(measurementImporter, file, CreateDefaultDataSet2(Settings));
            if (dataSet == null)
            {
                return;
            }
            ValuesPair parametersOut = (ValuesPair)GetFrequencyRangeFromDataset2(measurementImporter, dataSet);
            FrequencyRangeWrapper frequencyRangeWrapper = new FrequencyRangeWrapper((XmlElement)GetFrequencyRangeValue(GetMeasurementSettings(Settings)));
            // Each bound is built by joining a value with its unit, for example A = 1 and UnitA
            // "GHz" gives "1GHz". The start frequency uses A and UnitA, and the stop frequency
            // uses B and UnitB.
            SetStartFrequency(frequencyRangeWrapper, ConcatObjects(GetValuesPairA(parametersOut), GetValuesPairUnitA(parametersOut)));
            SetStopFrequency(frequencyRangeWrapper, ConcatObjects(GetValuesPairB(parametersOut), GetValuesPairUnitB(parametersOut)));
            List<ValuesPair> frequencySteps = measurementImporter.GetFrequencyStepFromDataset(dataSet);
            SettingsFactory settingsFactory = new SettingsFactory();
            // The frequency step is rebuilt from the steps found in the imported data by a
            // SettingsFactory.
            SetFrequencyStep(GetMeasurementSettings(Settings), settingsFactory.getFrequencyStepSettings(frequencySteps));
            // Results are computed and stored only when the updated settings pass their check.
            // Otherwise the frequency changes stay in place but the imported data is discarded.
            if (CheckMeasurementSettings(GetMeasurementSettings(Settings)))
            {
                ComputeResults(dataSet);
            }
        }

        public override bool IsInAdvancedMode()
        {
            return IsInAdvancedModeStatic();
        }

        /// <summary>
        /// Creates the chart, measurement-settings and start-measurement panels and places them in
        /// splitLeft Panel1, splitLeft Panel2 and splitMain Panel2. Their plugin roots start as
        /// null until BindSettingsPanels sets them.
        /// </summary>
        private void InitializeChildComponents()
        {
            pChartDisplay = new pChart();
            HQcqFWDDA = new pMeasurementSettings();
            XR4iAHKmW = new pStartMeasurement();
            AddControl(GetControls(GetSplitPanel2(splitMain)), XR4iAHKmW);
            AddControl(GetControls(GetSplitPanel1(splitLeft)), pChartDisplay);
            AddControl(GetControls(GetSplitPanel2(splitLeft)), HQcqFWDDA);

            SetAnchor(pChartDisplay, AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            SetLocation(pChartDisplay, new Point(0, 0));
            SetMargin(pChartDisplay, new Padding(2, 2, 2, 2));
            SetControlName(pChartDisplay, "pChartDisplay");
            SetSize(pChartDisplay, new Size(631, 493));
            SetTabIndex(pChartDisplay, 1);

            SetAnchor(HQcqFWDDA, AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
            SetAutoSizeMode(HQcqFWDDA, AutoSizeMode.GrowAndShrink);
            SetForeColor(HQcqFWDDA, GetForeColor());
            // Fields start respecting the lock. Only advanced mode or the UNLOCKSETTINGS action
            // switches this off later.
            SetMeasurementIgnoreFieldsLock(HQcqFWDDA, false);
            SetLocation(HQcqFWDDA, new Point(0, 0));
            SetMargin(HQcqFWDDA, new Padding(4));
            SetMinimumSize(HQcqFWDDA, new Size(248, 150));
            SetControlName(HQcqFWDDA, "pMsmntSettings");
            SetMeasurementSettingsPluginRoot(HQcqFWDDA, null);
            SetSize(HQcqFWDDA, new Size(265, 223));
            SetTabIndex(HQcqFWDDA, 16);
            BringControlToFront(HQcqFWDDA);

            SetAnchor(XR4iAHKmW, AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            SetLocation(XR4iAHKmW, new Point(2, 3));
            SetControlName(XR4iAHKmW, "pMeasurementControl");
            SetStartMeasurementPluginRoot(XR4iAHKmW, null);
            SetSize(XR4iAHKmW, new Size(301, 731));
            SetTabIndex(XR4iAHKmW, 0);

            SetFormName(this, "frmCableLoss");
        }
    }
}
