/*
 * Hosts an experimental measurement plugin form that builds its chart, settings, start and mast
 * panels, binds them to the plugin settings and driver pool, and answers host requests. Loading a
 * settings file replaces Settings, upgrades the description and calls Analyze, which wires each
 * panel back to this form and feeds transmitter, receiver and mast device settings from the
 * measurement settings. Results are recomputed per position by a MeasurementWorker over the
 * dataset and written back to Settings.Data before the UI refreshes. Saving writes a data-free
 * template to the session folder and then, only with a valid licence, the full settings to the
 * chosen file. Spreadsheet import turns worksheet columns into positions and pastes them through
 * the base application.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.GUI;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    /// <summary>
    /// Системный класс плагина
    /// </summary>
    [Daltalix.Plugins.Measurement]
    public partial class frmExperimentalMeasurement : BasicMeasurementGUILayout
    {
        #region private methods

        /// <summary>
        /// Creates the chart, measurement settings, start-control and mast settings panels plus the
        /// mast header label, and docks them: the start panel into the second pane of splitMain,
        /// chart and settings into the two panes of splitLeft, the mast panel into pDevices and its
        /// label into pSettingsNames.
        /// </summary>
        private void layoutPlugin()
        {
            this.pChartDisplay = new pChartExperimentalMeasurement();
            this.pMsmntSettings = new pMeasurementSettings();
            this.pMeasurementControl = new pStartMeasurement();
            this.pMastSettings = new Daltalix.Measurement.Gui.pHWSettings();
            this.lMast = new System.Windows.Forms.Label();
            this.splitMain.Panel2.Controls.Add(this.pMeasurementControl);
            this.splitLeft.Panel1.Controls.Add(this.pChartDisplay);
            this.splitLeft.Panel2.Controls.Add(this.pMsmntSettings);
            // 
            // pChartDisplay
            // 
            this.pChartDisplay.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.pChartDisplay.Location = new Point(0, 0);
            this.pChartDisplay.Margin = new Padding(2, 2, 2, 2);
            this.pChartDisplay.Name = "pChartDisplay";
            this.pChartDisplay.Size = new Size(631, 493);
            this.pChartDisplay.TabIndex = 1;
            // 
            // pMsmntSettings
            // 
            this.pMsmntSettings.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
            this.pMsmntSettings.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.pMsmntSettings.ForeColor = SystemColors.WindowText;
            this.pMsmntSettings.IgnoreFieldsLock = false;
            this.pMsmntSettings.Location = new Point(0, 0);
            this.pMsmntSettings.Margin = new Padding(4);
            this.pMsmntSettings.MinimumSize = new Size(248, 150);
            this.pMsmntSettings.Name = "pMsmntSettings";
            // Left null here; Analyze sets it to this form once a host application exists.
            this.pMsmntSettings.PluginRoot = null;
            this.pMsmntSettings.Size = new Size(265, 223);
            this.pMsmntSettings.TabIndex = 16;
            this.pMsmntSettings.BringToFront();
            // 
            // pDevices
            // 
            this.pDevices.Controls.Add(this.pMastSettings);
            this.pDevices.Location = new Point(276, 18);
            this.pDevices.Name = "pDevices";
            this.pDevices.Size = new Size(361, 206);
            this.pDevices.TabIndex = 14;
            // 
            // pMastSettings
            // 
            this.pMastSettings.AutoSize = true;
            this.pMastSettings.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.pMastSettings.IgnoredParameters = null;
            this.pMastSettings.IgnoreFieldsLock = false;
            // The mast panel and its header label share x = 492 inside containers that both start
            // at x = 276, so the label sits above its panel column; keep the two in step when
            // moving either.
            this.pMastSettings.Location = new Point(492, 0);
            this.pMastSettings.MinimumSize = new Size(240, 0);
            this.pMastSettings.Name = "pMastSettings";
            this.pMastSettings.Size = new Size(240, 1330);
            this.pMastSettings.TabIndex = 8;
            // 
            // pSettingsNames
            // 
            this.pSettingsNames.Controls.Add(this.lMast);
            this.pSettingsNames.Location = new Point(276, -1);
            this.pSettingsNames.Name = "pSettingsNames";
            this.pSettingsNames.Size = new Size(750, 25);
            this.pSettingsNames.TabIndex = 8;
            // 
            // lMast
            // 
            this.lMast.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lMast.Location = new Point(492, 1);
            this.lMast.Name = "lMast";
            this.lMast.Size = new System.Drawing.Size(235, 18);
            this.lMast.TabIndex = 6;
            this.lMast.Text = "Trans****";
            this.lMast.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // pMeasurementControl
            // 
            this.pMeasurementControl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.pMeasurementControl.Location = new System.Drawing.Point(2, 3);
            this.pMeasurementControl.Name = "pMeasurementControl";
            this.pMeasurementControl.PluginRoot = null;
            this.pMeasurementControl.Size = new System.Drawing.Size(301, 731);
            this.pMeasurementControl.TabIndex = 0;
            // 
            // frmExperimentalMeasurement
            // 
            this.Name = "frmCableLoss";
        }

        /// <summary>
        /// Снимает блокировку полей настроек измерения и устройств
        /// </summary>
        private void UnlockSettings()
        {
            // Called from Analyze in advanced mode and from the UNLOCKSETTINGS request; it only
            // sets the flag on the four settings panels and never clears it.
            pMsmntSettings.IgnoreFieldsLock = true;
            pTransmitterSettings.IgnoreFieldsLock = true;
            pReceiverSettings.IgnoreFieldsLock = true;
            pMastSettings.IgnoreFieldsLock = true;
        }
        #endregion

        #region  public

        #region static methods

        /// <summary>
        /// Метод из класса PluginBase, который проверяет режим работы (простой или расширенный)
        /// </summary>
        public static bool AdvancedMode
        {
            // Evaluated on each read; IsInAdvancedMode and the import paths go through this
            // property.
            get { return PluginBase.IsInAdvancedMode("ExperimentalMeasurement"); }
        }
        #endregion

        #region virtual
        /// <summary>
        /// Получение данных о настройках плагина
        /// </summary>
        public PluginSettings Settings
        {
            set { settings = value; }
            get
            {
                // Lazily creates default settings so callers never see null before LoadFromXml
                // assigns a loaded instance; assigning null through the setter just yields a new
                // default on the next read.
                if (settings == null)
                    settings = new PluginSettings();
                return settings;
            }
        }

        /// <summary>
        /// Построение сетки результатов
        /// </summary>
        public
        override void ComputeResults()
        {
            // Recomputes over the current Settings.Data; the overload below assigns the same
            // dataset back to Settings.Data when it finishes.
            ComputeResults(Settings.Data);
        }

        /// <summary>
        /// Отображение данных на графике
        /// </summary>
        /// <param name="specific_posid">ID позиции, которую необходимо отобразить, null - все выбранные</param>
        /// <param name="posIDs">Список id позиций, которые следует отобразить</param>
        public void DrawChart(string specific_posid, ArrayList posIDs)
        {
            pChartDisplay.DrawChart(specific_posid, posIDs);
        }

        /// <summary>
        /// Отображает стандартную форму построения графика измерения
        /// </summary>
        /// <param name="ar"> </param>
        public void DrawChartMonitor(IntermediateDataEventArgs ar)
        {
            pChartDisplay.DrawChartMonitor(ar);
        }

        /// <summary>
        /// Переключение на график процесса измерения
        /// </summary>
        public
        void SwitchToMonitorChart()
        {
            // Remembers which chart tab was active so SwitchToLastChart can restore it; call this
            // first, otherwise the restore uses whatever value the field already holds.
            chartTabActiveBeforeMeasurementStarted = pChartDisplay.SwitchToMonitorChart();
        }

        /// <summary>
        /// Возврат к графику, активному до начала измерения
        /// </summary>
        public
        void SwitchToLastChart()
        {
            // After restoring the remembered tab, the mast and measurement settings panels are
            // refreshed.
            pChartDisplay.SetActiveTabPage(chartTabActiveBeforeMeasurementStarted);
            pMastSettings.UpdateUI();

            pMsmntSettings.UpdateUI();
        }



        #endregion

        #endregion

        private void Analyze()
        {
            // Without a host application nothing is bound, so the panels keep a null PluginRoot
            // and receive no device data.
            if (baseApplication == null)
                return;

            ((pChartExperimentalMeasurement)pChartDisplay).PluginRoot = this;
            pMeasurementControl.PluginRoot = this;
            pMsmntSettings.PluginRoot = this;

            // In advanced mode the panels' field locks are ignored before their data is filled.
            if (AdvancedMode)
                UnlockSettings();

            // Each device panel gets its part of the measurement settings, the shared driver pool
            // and a role key; the keys match the resource names used for the header labels in
            // updateUI.
            pTransmitterSettings.SetData(Settings.MeasurementSettings.Transmitter,
                                                DriverPool, "Transmitter");
            pReceiverSettings.SetData(Settings.MeasurementSettings.Receiver,
                                                DriverPool, "Receiver");
            pMastSettings.SetData(Settings.MeasurementSettings.Mast,
                            DriverPool, "Mast");
        }

      
    
        #region PluginBase
        /// <summary>
        /// Переопределение - возвращает открытый ключ лицензии из ресурсов сборки
        /// </summary>
        /// <returns></returns>
        protected override string GetLicencePublicKey()
        {
            // Returns an empty string when no resource name is set or the embedded resource is not
            // found, so the caller always gets a non-null key.
            string key = string.Empty;
            if (publicLicenceKeyResourceName != null)
            {
                Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(publicLicenceKeyResourceName);
                if (str != null)
                {
                    using (StreamReader reader = new StreamReader(str))
                    {
                        key = reader.ReadToEnd();
                        reader.Close();
                    }
                }
            }

            return key;
        }
    

        
        /// <summary>
        /// Пересчёт результатов измерения для всех позиций
        /// </summary>
        /// <param name="dataset"></param>
        public void ComputeResults(XDataSet dataset)
        {
            try
            {

                // One worker, bound to the dataset, settings and driver pool, is reused for every
                // position; Init is called with each id before ComputeResults for that id.
                MeasurementWorker worker = new MeasurementWorker(dataset, Settings.MeasurementSettings, DriverPool);

                // Positions are listed in the dataset's Positions table; each row's id also names
                // that position's own data table.
                foreach (DataRow position_row in Data.GetDataTableFromDataset("Positions", dataset).Rows)
                {
                    string id = (string)position_row["id"];

                    if (!dataset.Tables.Contains(id))
                    {
                        //при быстром измерении, если для позиции не создана таблица данных,
                        //то эта таблица (контроля) не должна считаться, иначе при экспорте excel будет глюк
                        //т.к. будут рассчитаны результаты NETPlot - массива, который является общим для быстрого
                        //и контрольного измерения
                        continue;
                    }

                    worker.Init(id);

                    worker.ComputeResults(id);
                }

                // The dataset is assigned back only when every position succeeded; an exception
                // skips this and the UI refresh.
                Settings.Data = (XDataSet)dataset;
                updateUI();
            }
            catch (Exception e)
            {
                // Errors are shown and logged rather than rethrown, so callers such as the
                // RECALCULATERESULTS request do not see the failure.
                Messages.Error(resourceManager.GetString("errComputeResults") + "\n" + e.Message);
                Log.Error("Error occured during results computation", e);
            }
        }
        /// <summary>
        /// Загрузить частотный диапазон из настроек плагина
        /// </summary>
        /// <returns></returns>
        protected override FrequencyRangeWrapper GetFrequencyRange()
        {
            return new FrequencyRangeWrapper(Settings.MeasurementSettings.FrequencyRange);
        }

        protected override Params GetFrequencyStep()
        {
            return Settings.MeasurementSettings.FrequencyStep;
        }
        
        /// <summary>
        /// Создает объект MeasurementWorker с заполнением всех необходимых полей на основании данных из файла настроек плагина
        /// </summary>
        /// <returns></returns>
        public override Daltalix.Measurement.MsmntLogic.MeasurementWorker CreateWorkerInstance()
        {
            try
            {
                // The worker is built from Settings.Data; on failure the error is shown and logged
                // and null is returned, so callers must handle a null worker.
                return new MeasurementWorker(Settings.Data, Settings.MeasurementSettings, DriverPool);
            }
            catch (Exception e)
            {
                Messages.Error("Can't create MeasurementWorkerInstance\n" + e.Message);
                Log.Error("", e);
            }

            return null;
        }

        public override Daltalix.Measurement.MsmntLogic.MeasurementWorker GetMeasurementWorker()
        {
            // Returns the worker owned by the start-control panel, not a new one as
            // CreateWorkerInstance does.
            return pMeasurementControl.MeasurementWorker;
        }
        #region forms
        /// <summary>
        /// Применить настройки видимости для панелей плагина
        /// </summary>
        protected override void ApplyGUIPanelsPositions()
        {
            // Stored distances count from the bottom or right edge, so the second panes keep their
            // size when the window is resized; for a splitLeft height of 700 and a stored 223 the
            // splitter lands at 477.
            splitLeft.SplitterDistance = splitLeft.Height - Settings.SplitLeftSplitterDistance;
            splitMain.SplitterDistance = splitMain.Width - Settings.SplitMainSplitterDistance;
            pChartDisplay.SpliterPanel.SplitterDistance = pChartDisplay.SpliterPanel.Width - Settings.SplitChartSplitterDistance;

            splitLeft.Panel2Collapsed = Settings.SplitLeftCollapsed;
            splitMain.Panel2Collapsed = Settings.SplitMainCollapsed;
            pChartDisplay.SpliterPanel.Panel2Collapsed = Settings.SplitChartCollapsed;
        }

        protected void StoreGUIPanelsPositions()
        {
            // Inverse of ApplyGUIPanelsPositions: a splitter at 477 in a 700-high splitLeft is
            // stored as 223. Called from SaveToXml before the settings are written.
            Settings.SplitLeftSplitterDistance = splitLeft.Height - splitLeft.SplitterDistance;
            Settings.SplitMainSplitterDistance = splitMain.Width - splitMain.SplitterDistance;
            Settings.SplitChartSplitterDistance = pChartDisplay.SpliterPanel.Width - pChartDisplay.SpliterPanel.SplitterDistance;

            Settings.SplitLeftCollapsed = splitLeft.Panel2Collapsed;
            Settings.SplitMainCollapsed = splitMain.Panel2Collapsed;
            Settings.SplitChartCollapsed = pChartDisplay.SpliterPanel.Panel2Collapsed;
        }
        #endregion
        /// <summary>
        /// Формирует файл отчета 
        /// </summary>
        private void CreateXMLReport()
        {
            // The report object is created before the settings check; if CheckSettings fails the
            // method returns without filling or saving it.
            ReportExcelExperimentalMeasurement report = new ReportExcelExperimentalMeasurement();
            if (!Settings.MeasurementSettings.CheckSettings())
                return;
            report.Create(Settings);
            // The report is filled from the full settings and saved under the file name proposed
            // by the base form.
            report.SaveAndClose(this.ProposeReportFileName());
        }

        /// <summary>
        /// Экспортирует данные сканирования по высоте
        /// </summary>
        private void CreateHeightScanDataReport()
        {
            // The export works from the generic settings, which are the same object as Settings.
            HeightScanDataExport report = new HeightScanDataExport(this.GetGenericSettings());
            report.SaveAndClose(null);
        }

        private void OnDriverSelected( DriverSelectedEventArgs e)
        {
            // Any driver type other than the two analyzer types re-enables the transmitter panel
            // and leaves its driver untouched.
            if (e.DriverType != "NetworkAnalyzer" && e.DriverType != "ImpedanceAnalyzer")
            {
                pTransmitterSettings.Enabled = (true);
                return;
            }

            try
            {
                // For an analyzer the transmitter driver is set to the none entry; the panel is
                // disabled afterwards even when this throws, since the catch only reports.
                pTransmitterSettings.SetDriver("[None]", null, null, null);
            }
            catch (Exception ex)
            {
                Log.Error("Error on creating selected driver instance", ex);
                Messages.Error(ex.Message);
            }
            pTransmitterSettings.Enabled = (false);
        }

        public override GenericSettings GetGenericSettings()
        {
            return Settings;
        }

        public override string getDescription()
        {
            return resourceManager.GetString("ExperimentalMeasurement_description");
        }

        #region DLL Requests
        /// <summary>
        /// Request handler
        /// </summary>
        /// <param name="action"></param>
        /// <param name="probe"></param>
        /// <returns></returns>
        public
    override XmlElement requestAction(XmlElement action, bool probe)
        {
            // A null action is reported as not supported. When probe is true each case only
            // answers whether it is supported, without running it.
            if (action != null)
            {
                try
                {
                    switch (action.Name)
                    {
                        case ("DETECTEDEVICESACTION"):
                            if (!probe) DetectDevices();
                            return Daltalix.Plugins.Actions.SupportedResponse();
                        case ("UNLOCKSETTINGS"):
                            if (!probe) UnlockSettings();
                            return Daltalix.Plugins.Actions.SupportedResponse();
                        case ("SHOWMSMNTINFO"):
                            if (!probe) ShowMeasurementInfo(Settings);
                            return Daltalix.Plugins.Actions.SupportedResponse();
                        case ("RECALCULATERESULTS"):
                            if (!probe) ComputeResults(Settings.Data);
                            return Daltalix.Plugins.Actions.SupportedResponse();
                        case ("REPORTACTION"):
                            if (!probe) CreateXMLReport();
                            return Daltalix.Plugins.Actions.SupportedResponse();
                        case ("IMPORTMEASUREMENT"):
                            // Import is offered only in advanced mode; otherwise the host is told
                            // it is not supported, also when probing.
                            if (IsInAdvancedMode())
                            {
                                if (!probe) ImportFromFile(null);
                                return Daltalix.Plugins.Actions.SupportedResponse();
                            }
                            else
                            {
                                return Daltalix.Plugins.Actions.NotSupportedResponse();
                            }
                        case ("SAVEASACTIVETRACESONLYACTION"):
                            if (!probe) SaveAs(true);
                            return Daltalix.Plugins.Actions.SupportedResponse();
                        case ("EXPORTHEIGHTSCANDATA"):
                            if (!probe) CreateHeightScanDataReport();
                            return Daltalix.Plugins.Actions.SupportedResponse();
                        default:
                            return Daltalix.Plugins.Actions.NotSupportedResponse();
                    }


                }
                catch (Exception e)
                {
                    // An exception inside a handler is shown and logged, and the request is still
                    // answered as supported.
                    Messages.Error("Request action error");
                    Log.Error("Request action error", e);
                }
                return Daltalix.Plugins.Actions.SupportedResponse();
            }
            return Daltalix.Plugins.Actions.NotSupportedResponse();
        }
        #endregion
        #region Settings

        public override DataSet getData()
        {
            return Settings.Data;
        }

        public
            override void updateUI()
        {
            // The base UI is refreshed first, then the three header labels get localized text and
            // the table header colour, then every child panel refreshes.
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

        public
        override byte SaveToXml(string file)
        {
            base.SaveToXml(file);
            // Splitter positions are copied into Settings first so both files written below carry
            // the current layout.
            StoreGUIPanelsPositions();

            // Data, the recent save file and the grid status are detached so the session template
            // holds settings only; they are restored in the finally block even if the template
            // write throws.
            XDataSet oldData = Settings.Data;
            string recentSaveFile = getRecentSaveFile();

            Settings.Data = Settings.CreateDefaultDataSet();
            setRecentSaveFile(string.Empty);

            StandardMeasurementGridStatus gridStatus = Settings.MeasurementGridStatus;
            Settings.MeasurementGridStatus = null;

            // Locked settings are unlocked for the template write and relocked afterwards, so the
            // template is stored unlocked while the open settings keep their lock.
            bool locked = false;
            if (Settings.MeasurementSettings.Locked)
            {
                locked = true;
                Settings.MeasurementSettings.LockFields(false);
            }

            try
            {
                // The template goes to the session folder under the plugin name with a .tpl
                // extension.
                Daltalix.Plugins.Utils.SaveToXml(Paths.SESSION_DIR + getName() + ".tpl", Settings, typeof(PluginSettings));
            }
            finally
            {
                if (locked)
                    Settings.MeasurementSettings.LockFields(true);

                Settings.Data = oldData;
                setRecentSaveFile(recentSaveFile);
                Settings.MeasurementGridStatus = gridStatus;
            }

            // Without a valid licence the template is still written but the requested file is not,
            // and 1 is returned; 0 means the method reached the final write.
            if (!IsLicenceValid())
                return 1;

            Daltalix.Plugins.Utils.SaveToXml(file, Settings, typeof(PluginSettings));
            return 0;
        }

        /// <summary>
        /// Загрузка данных из настроечного файла
        /// </summary>
        /// <param name="file"></param>
        public
        override void LoadFromXml(string file)
        {
            // The loaded settings replace the current instance entirely; the description upgrade
            // runs before Analyze binds the panels to them.
            this.Settings = (PluginSettings)
                Daltalix.Plugins.Utils.LoadFromXml(file,
                                         typeof(PluginSettings));
            UpgradeMeasurementDescription();
            Analyze();

            // Cleared after loading and binding so the freshly loaded file starts unmodified.
            this.isModified = false;
        }
        #endregion

        #endregion

        #region Additional files

        /// <summary>
        /// Set list of additional data file names from where additional data will be loaded
        /// </summary>
        /// <param name="files">Array of strings with file paths</param>
        public override void SetAdditionalDataFiles(string[] files)
        {
            // Exactly one file is accepted; any other count, including zero, throws. If the start
            // panel does not exist yet the file is ignored.
            if (files.Length == 1)
            {
                if (pMeasurementControl != null)
                {
                    pMeasurementControl.PositionsView.MeasurementLayoutImages = MeasurementLayoutImages.LoadFromFile(files[0]);
                }
                return;
            }
            throw new Exception("Stored System check measurement must consist from one file");
        }

        /// <summary>
        /// Get list of additional data file paths. They will be loaded on client side as if they were loaded from server
        /// </summary>
        /// <returns>List of local paths</returns>
        public override string[] GetAdditionalDataFiles()
        {
            // Each call writes the layout images to a new temporary file and returns its path;
            // this method does not delete it.
            string imagePath = Path.GetTempFileName();
            pMeasurementControl.PositionsView.MeasurementLayoutImages.SaveToFile(imagePath);
            return new string[] { imagePath };
        }
        #endregion

        #region outdated
        /// <summary>
        /// Открытие диалога импорта файлов данных
        /// </summary>
        /// <param name="file"></param>
        public override
        void ImportFromFile(string file)
        {
            // Outside advanced mode the user only gets a not-implemented message.
            if (!IsInAdvancedMode())
            {
                Messages.Info(resourceManager.GetString("errFunctionNotImplemented"));
                return;
            }

            // A null file opens a spreadsheet file dialog; cancelling leaves file null and the
            // method returns.
            if (file == null)
            {
                OpenFileDialog dialog = new OpenFileDialog();

                dialog.Filter = resourceManager.GetString("ExcelFiles") + " (*.xls)|*.xls";
                if (dialog.ShowDialog() == DialogResult.OK)
                    file = dialog.FileName;
            }

            if (file == null)
                return;

            XLSEditorGemBox edit = new XLSEditorGemBox();
            edit.OpenFile(file);

            // Only the first worksheet is read; a workbook with no sheets ends the import
            // silently.
            string[] worksheet_names = edit.GetWorksheetNames();
            if (worksheet_names == null || worksheet_names.Length == 0)
                return;

            MeasurementDataCopyObject measurement = new MeasurementDataCopyObject();

            String ws_name = worksheet_names[0];

            Object w = edit.GetSheet(ws_name);

            List<double> xs = new List<double>();
            // Column 0 holds the x values below a header row, so row 0 is skipped; the values go
            // through double.Parse with the current culture, so a bad cell throws out of the
            // method.
            List<string> names = edit.GetColumnRows(0, ws_name);
            for (int i = 1; i < names.Count; i++)
            {
                xs.Add(double.Parse(names[i]));
            }

            Object uc;
            // Data columns are read from column 1 on, stopping at the first column whose header
            // cell returns null; GetCellValue takes 1-based row and column numbers while
            // GetColumnRows takes a 0-based column index, hence the +1 offsets.
            for (int col_i = 1; (uc = edit.GetCellValue(w, 1, col_i + 1)) != null; col_i++)
            {
                HightScanTraceCopyObject htco = new HightScanTraceCopyObject();

                List<string> column = edit.GetColumnRows(col_i, ws_name);
                // Every data column must have as many values as there are x values; a mismatch
                // aborts the whole import before anything is pasted.
                if (column.Count - 1 != xs.Count)
                {
                    Messages.Error("All imported columns must have the same number of rows.");
                    return;
                }

                // Row i pairs with xs[i - 1] because both skip the header: with x values 30, 60,
                // 90 and cells 1.5, 2.0, 2.5 the trace gets (30, 1.5), (60, 2.0), (90, 2.5).
                for (int i = 1; i < column.Count; i++)
                {
                    string value = edit.GetCellValue(w, i + 1, col_i + 1).ToString();
                    htco.Add(xs[i - 1], double.Parse(value));
                }

                // The header cell text becomes the position id; each column yields one position
                // holding one trace.
                PositionCopyObject pco = new PositionCopyObject(uc.ToString());
                pco.AddTrace(htco);

                measurement.AddPosition(pco);
            }

            List<string> position_ids = new List<string>();

            DataTable positions_table = this.Settings.Data.Tables["Positions"];

            // Existing position rows from index 1 up to the smaller of the two counts take the
            // imported ids in their position column.
            int positions_to_rename = Math.Min(positions_table.Rows.Count, measurement.PositionObjects.Count);
            for (int i = 1; i < positions_to_rename; i++)
            {
                positions_table.Rows[i]["position"] = measurement.PositionObjects[i].PositionID;
            }

            // Imported positions beyond the existing row count get new measurements created by the
            // start panel, named by their imported ids.
            for (int i = positions_table.Rows.Count; i < measurement.PositionObjects.Count; i++)
            {
                pMeasurementControl.PositionsView.CreateNewMeasurement(measurement.PositionObjects[i].PositionID);
            }

            // Ids are collected after the new measurements are created, and the copy object is
            // handed to the host before PastePositions is called with those ids.
            foreach (DataRow row in positions_table.Rows)
            {
                position_ids.Add((string)row["id"]);
            }

            this.baseApplication.SetMeasurementDataCopyObject(measurement);
            PastePositions(position_ids);
        }

        public override
        bool IsInAdvancedMode()
        {
            return AdvancedMode;
        }

        #endregion
    }
}
