/*
 * Hosts an experimental measurement plugin form built around one settings object that holds the
 * measurement settings, the data set, the saved panel layout and grid status, and the rest of the
 * code reads or writes it through the Settings property. Loading replaces that object and then
 * rebinds the child panels and hardware panels to it. Saving first writes a template copy with the
 * data, recent file and grid status stripped out, then restores them and writes the full file only
 * when the licence check passes. Results are recomputed per position by a measurement worker, and
 * requestAction routes named XML actions to reporting, export, recomputation, unlocking, device
 * detection, info display and spreadsheet import. Import reads frequency and value columns into a
 * copy object, aligns the position table with it and pastes the data through the base class.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Resources;					//resources
using System.Threading;					//multi-threading
using System.Collections.Generic;

using Daltalix.Common;					//Common - code
using Daltalix.Measurement.Gui;			//Gui - code
using Daltalix.Plugins;					//plugins - code
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Common;		//used to display GUI
using Daltalix.Measurement.MsmntLogic;	//measuremtn logic
using Daltalix.Measurement.Report;		//measurement reports
using Daltalix.Hardware.Common;			//Hardware
using System.Runtime.CompilerServices;


namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    [MeasurementAttribute]
    public partial class frmExperimentalMeasurement : BasicMeasurementGUILayout
    {
        /// <summary>
        /// The getter builds a default settings object with no application properties on first
        /// read, so it returns a usable object even before any file is loaded or assigned.
        /// </summary>
        public PluginSettings Settings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                settings = value;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (settings == null)
                    settings = new PluginSettings((BaseApplicationProperties)null);
                
                return settings;
            }
           
        }


        /// <summary>
        /// Sets IgnoreFieldsLock on all four settings panels so their fields stay editable even
        /// when the measurement settings are locked. Called from UpdateSettingsLayouts in advanced
        /// mode and by the UNLOCKSETTINGS action.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void UnlockSettingsFields()
        {
            pMsmntSettings.IgnoreFieldsLock = true;
            pTransmitterSettings.IgnoreFieldsLock = true;
            pReceiverSettings.IgnoreFieldsLock = true;
            pMastSettings.IgnoreFieldsLock = true;
        }

        /// <summary>
        /// Static check keyed by the plugin's own name; the instance IsInAdvancedMode override
        /// returns this value, so both paths give the same answer.
        /// </summary>
        public static bool AdvancedMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return IsInAdvancedMode("ExperimentalMeasurement");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ComputeResults()
        {
            // The cast to XDataSet happens here, outside the overload's try block, so data of
            // another type throws out of this method rather than being reported by the error
            // dialog.
            ComputeResults((XDataSet)Settings.Data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawChart(string specific_posid, ArrayList posIDs)
        {
            pChartDisplay.DrawChart(specific_posid, posIDs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawChartMonitor(IntermediateDataEventArgs ar)
        {
            pChartDisplay.DrawChartMonitor(ar);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SwitchToMonitorChart()
        {
            // Remembers the tab that was active before the monitor chart was shown, so
            // SwitchToLastChart can return to it; the returned page is cast to TabPage.
            chartTabActiveBeforeMeasurementStarted = (TabPage)pChartDisplay.SwitchToMonitorChart();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SwitchToLastChart()
        {
            // Restores the remembered tab, then refreshes the mast and measurement settings panels
            // so they show the current settings values.
            pChartDisplay.SetActiveTabPage(chartTabActiveBeforeMeasurementStarted);
            pMastSettings.UpdateUI();
            pMsmntSettings.UpdateUI();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateSettingsLayouts()
        {
            // Without a base application the method returns before any wiring, so no panel gets
            // its PluginRoot set or its hardware data bound.
            if (((PluginBase)this).baseApplication == null)
                return;

            ((pChartExperimentalMeasurement)pChartDisplay).PluginRoot = this;
            pMeasurementControl.PluginRoot = this;
            pMsmntSettings.PluginRoot = this;

            // Unlocking happens before the hardware panels are bound below.
            if (AdvancedMode)
                UnlockSettingsFields();

            // Each hardware panel is bound to its own section of the measurement settings and to
            // the shared driver pool; the string names that panel's role.
            pTransmitterSettings.SetData(Settings.MeasurementSettings.Transmitter, DriverPool, "Transmitter");
            pReceiverSettings.SetData(Settings.MeasurementSettings.Receiver, DriverPool, "Receiver");
            pMastSettings.SetData(Settings.MeasurementSettings.Mast, DriverPool, "Mast");
        }
        

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string GetLicencePublicKey()
        {
            string key = String.Empty;

            // Returns an empty string when no resource name is set or when the resource is not
            // found in this assembly; otherwise it returns the resource's whole text.
            if (((PluginBase)this).publicLicenceKeyResourceName != null)
            {
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(((PluginBase)this).publicLicenceKeyResourceName);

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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ComputeResults(XDataSet dataset)
        {
            
            try
            {
                MeasurementWorker worker;
                // One worker is built for the whole data set and reused; for each position Init is
                // called before ComputeResults.
                worker = new MeasurementWorker(dataset,
                                        Settings.MeasurementSettings,
                                        DriverPool);

                // Walks the rows of the Positions table by their id column. A position whose id
                // has no table of its own in the data set is skipped without Init or compute. For
                // example, with positions P1 and P2 where only a P1 table exists, only P1 is
                // computed.
                foreach (DataRow posRow in Daltalix.Measurement.Settings.Data.GetDataTableFromDataset("Positions", dataset).Rows)
                {
                    String posID = (String)posRow["id"];

                    
                    if (dataset.Tables.Contains(posID))
                    {
                        worker.Init(posID);
                    }
                    else
                        continue;

                    worker.ComputeResults(posID);
                }
                

                // Assigns the data set back so Settings holds the computed one even when a
                // different data set was passed in, then refreshes the whole UI.
                this.Settings.Data = dataset;
                updateUI();

            }
            catch (Exception e)
            {
                // An exception stops the loop. Positions computed before it keep their results in
                // the data set, but Settings.Data is not reassigned and the UI is not refreshed.
                Messages.Error(((PluginBase)this).resourceManager.GetString("errComputeResults") + "\n" + e.Message);
                Log.Error("Error occured during results computation", e);

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override FrequencyRangeWrapper GetFrequencyRange()
        {
            // Wraps the frequency range element from the measurement settings; the step is
            // returned by cast alone.
            return new FrequencyRangeWrapper((XmlElement)this.Settings.MeasurementSettings.FrequencyRange);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Params GetFrequencyStep()
        {
            return (Params)this.Settings.MeasurementSettings.FrequencyStep;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Daltalix.Measurement.MsmntLogic.MeasurementWorker CreateWorkerInstance()
        {

            
            try
            {
                // On failure the error is shown and logged and null is returned, so callers must
                // handle a null worker.
                return new MeasurementWorker((DataSet)this.Settings.Data,
                                                this.Settings.MeasurementSettings, DriverPool);
            }

            catch (Exception ex)

            {
                Messages.Error("Can't create MeasurementWorkerInstance\n" + ex.Message);
                Log.Error(String.Empty, ex);
            }
            return null;
        }

        

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Daltalix.Measurement.MsmntLogic.MeasurementWorker GetMeasurementWorker()
        {
            // Returns the worker held by the measurement control panel rather than creating a new
            // one.
            return (Daltalix.Measurement.MsmntLogic.MeasurementWorker)pMeasurementControl.MeasurementWorker;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ApplyGUIPanelsPositions()
        {
            // Stored distances are measured from the far edge (height or width minus distance), so
            // the second panel keeps its size when the form size differs. For example, a left
            // splitter with height 600 and a stored value of 200 is placed at 400.
            splitLeft.SplitterDistance = splitLeft.Height - this.Settings.SplitLeftSplitterDistance;
            splitMain.SplitterDistance = splitMain.Width - this.Settings.SplitMainSplitterDistance;
            pChartDisplay.SpliterPanel.SplitterDistance = pChartDisplay.SpliterPanel.Width - this.Settings.SplitChartSplitterDistance;

            splitLeft.Panel2Collapsed = this.Settings.SplitLeftCollapsed;
            splitMain.Panel2Collapsed = this.Settings.SplitMainCollapsed;
            pChartDisplay.SpliterPanel.Panel2Collapsed = this.Settings.SplitChartCollapsed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void StoreGUIPanelsPositions()
        {
            // The inverse of ApplyGUIPanelsPositions. For example, a main splitter with width 1000
            // and its splitter at 700 stores 300.
            this.Settings.SplitLeftSplitterDistance = splitLeft.Height - splitLeft.SplitterDistance;
            this.Settings.SplitMainSplitterDistance = splitMain.Width - splitMain.SplitterDistance;
            this.Settings.SplitChartSplitterDistance = pChartDisplay.SpliterPanel.Width - pChartDisplay.SpliterPanel.SplitterDistance;

            this.Settings.SplitLeftCollapsed = splitLeft.Panel2Collapsed;
            this.Settings.SplitMainCollapsed = splitMain.Panel2Collapsed;
            this.Settings.SplitChartCollapsed = pChartDisplay.SpliterPanel.Panel2Collapsed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void CreateReport()
        {
            // Create Exel report
            ReportExcelExperimentalMeasurement report = new ReportExcelExperimentalMeasurement();

            // When CheckSettings fails, no report is created and nothing is shown here.
            if (this.Settings.MeasurementSettings.CheckSettings())
            {
                report.Create(this.Settings);
                // The workbook is saved under the name proposed by the base class.
                report.SaveAndClose(ProposeReportFileName());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ExportHeightScanDataFiles()
        {
            // The exporter works from the same object that Settings returns.
            HeightScanDataExport hsde = new HeightScanDataExport(GetGenericSettings());
            hsde.SaveAndClose(null);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void pReceiverSettings_DriverChangedEvent(DriverSelectedEventArgs e)
        {
            // A network or impedance analyzer receiver clears the transmitter driver to "[None]"
            // and disables the transmitter panel. If clearing the driver fails, the error is
            // logged and shown, but the panel is still disabled. Any other receiver type
            // re-enables it.
            if (e.DriverType == "NetworkAnalyzer" || e.DriverType == "ImpedanceAnalyzer")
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
                pTransmitterSettings.Enabled = true;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GenericSettings GetGenericSettings()
        {
            
            // Returns the same object as Settings, which is created on demand when none exists
            // yet.
            return this.Settings;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string getDescription()
        {
            return ((PluginBase)this).resourceManager.GetString("ExperimentalMeasurement_description");
        }
        
        

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XmlElement requestAction(XmlElement action, bool probe)
        {
            // A null action is reported as not supported.
            if (action == null)
                return Actions.NotSupportedResponse();

            // In every branch, probe true only reports that the action is supported and does not
            // run it. Names are matched with a case-sensitive Equals.
            try
            {
                // Action 1: Generate report

                if (action.Name.Equals("REPORTACTION"))           // i action nosi ovo ime
                {

                    if (!probe)
                    {
                        // Saving report 
                    CreateReport();
                    }

                    return Actions.SupportedResponse();

                }

                // Action 2: Save only active traces

                if (action.Name.Equals("SAVEASACTIVETRACESONLYACTION"))   // i action nosi ovo ime
                {

                    if (!probe)
                    {
                        // Passes true to SaveAs so only the active traces are saved.
                        SaveAs(true);
                    }

                    return Actions.SupportedResponse();
                }


                // Action - Export Height Scan Data in xls file
                if (action.Name.Equals("EXPORTHEIGHTSCANDATA"))   // i action nosi ovo ime
                {

                    if (!probe)
                    {
                        ExportHeightScanDataFiles();
                    }

                    return Actions.SupportedResponse();
                }




                if (action.Name.Equals("RECALCULATERESULTS"))
                {

                    if (!probe)
                    {
                        // Recomputes every position of the current data, the same as the
                        // ComputeResults override.
                        ComputeResults((XDataSet)Settings.Data);
                    }

                    return Actions.SupportedResponse();

                }  // recalculate

                if (action.Name.Equals("UNLOCKSETTINGS"))
                {

                    if (!probe)
                    {
                        UnlockSettingsFields();
                    }

                    return Actions.SupportedResponse();

                } // unlock settings


                if (action.Name.Equals("DETECTEDEVICESACTION"))           // i action nosi ovo ime
                {

                    if (!probe)
                    {
                        DetectDevices();
                    }

                    return Actions.SupportedResponse();

                }

                if (action.Name.Equals("SHOWMSMNTINFO"))           // i action nosi ovo ime
                {

                    if (!probe)
                    {
                        ShowMeasurementInfo(this.Settings);
                    }

                    return Actions.SupportedResponse();

                }


                if (action.Name.Equals("IMPORTMEASUREMENT"))
                {

                    // Import is supported only in advanced mode; otherwise it is reported as not
                    // supported, even when probing.
                    if (IsInAdvancedMode())
                    {
                        if (!probe)
                        {
                            ImportFromFile(null);
                        }

                        return Actions.SupportedResponse();
                    }
                    else
                        return Actions.NotSupportedResponse();
                }

                // Any action name not matched above is not supported.
                return Actions.NotSupportedResponse();
            }
            catch (Exception e)
            {
                // Any exception inside an action shows a generic error and is logged with its
                // details.
                Messages.Error("Request action error");
                Log.Error("Request action error", e);
            }

            return Actions.SupportedResponse();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DataSet getData()
        {
            return (DataSet)Settings.Data;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void updateUI()
        {
            // The base update runs first. The three header labels then get localized text and the
            // header colour, and each child panel refreshes itself.
            base.updateUI();

            lTransmitter.Text = ((PluginBase)this).resourceManager.GetString("Transmitter");
            lTransmitter.BackColor = GUIColors.TableHeaderColor;
            lReceiver.Text = ((PluginBase)this).resourceManager.GetString("Receiver");
            lReceiver.BackColor = GUIColors.TableHeaderColor;
            lMast.Text = ((PluginBase)this).resourceManager.GetString("Mast");
            lMast.BackColor = GUIColors.TableHeaderColor;

            pChartDisplay.UpdateUI();
            pMeasurementControl.UpdateUI();
            pMsmntSettings.UpdateUI();
            pTransmitterSettings.UpdateUI();
            pReceiverSettings.UpdateUI();
            pMastSettings.UpdateUI();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override byte SaveToXml(string file)
        {
            // The order matters: the panel positions are stored first so that both files written
            // below carry them.
            base.SaveToXml(file);

            StoreGUIPanelsPositions();

            // The data set and recent file name are set aside so the template written next holds
            // only settings.
            XDataSet tmp = (XDataSet)Settings.Data;
            string recentFile = this.getRecentSaveFile();

            // Replaces the data with an empty default data set for the template; the grid status
            // is cleared for the same reason.
            Settings.Data = (XDataSet)Settings.CreateDefaultDataSet();
            this.setRecentSaveFile(string.Empty);

            StandardMeasurementGridStatus tmps = (StandardMeasurementGridStatus)Settings.MeasurementGridStatus;
            Settings.MeasurementGridStatus = null;

            bool wasLocked = false;

            // Locked settings are unlocked for the template write and locked again right after, so
            // the in-memory lock state is unchanged.
            if (Settings.MeasurementSettings.Locked)
            {
                wasLocked = true;
                Settings.MeasurementSettings.LockFields(false);
            }

            // Writes the template to the session directory as the plugin name plus ".tpl".
            Utils.SaveToXml(Paths.SESSION_DIR + this.getName() + ".tpl", this.Settings, typeof(PluginSettings));

            if (wasLocked)
                Settings.MeasurementSettings.LockFields(true);

            // Restores the data set, recent file and grid status before the full save below.
            Settings.Data = tmp;
            this.setRecentSaveFile(recentFile);
            Settings.MeasurementGridStatus = tmps;

            // Returns 0 after writing the full file, or 1 without writing it when the licence is
            // not valid; the template is written in both cases.
            if (IsLicenceValid())
            {
                Utils.SaveToXml(file, this.Settings, typeof(PluginSettings));

                return 0;
            }
            else
                return 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void LoadFromXml(string file) 
        {

            // Replaces the whole settings object, upgrades the measurement description, and then
            // rebinds the panels to the new object. The modified flag is cleared last, so loading
            // does not count as a user change.
            this.Settings = (PluginSettings)Utils.LoadFromXml(file, typeof(PluginSettings));

            UpgradeMeasurementDescription();

            UpdateSettingsLayouts();

            this.isModified = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetAdditionalDataFiles(string[] files)
        {
            // Exactly one extra file is accepted; any other count throws.
            if (files.Length != 1)
                throw new Exception("Stored System check measurement must consist from one file");

            // When the measurement control panel does not exist yet, the layout images are not
            // loaded and the file is ignored.
            if (pMeasurementControl != null)
                ((pPositionsViewImageLoading)pMeasurementControl.PositionsView).MeasurementLayoutImages = Daltalix.Measurement.GUI.MeasurementLayoutImages.LoadFromFile(files[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string[] GetAdditionalDataFiles()
        {
            // Writes the layout images to a new temporary file and returns its path; the file is
            // not deleted here.
            string fileName = Path.GetTempFileName();
            ((pPositionsViewImageLoading)pMeasurementControl.PositionsView).MeasurementLayoutImages.SaveToFile(fileName);
            return new string[] { fileName };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ImportFromFile(string file)
        {
            OpenFileDialog openFileDialog1;

            // Import is refused with an info message outside advanced mode.
            if (!IsInAdvancedMode())
            {
                Messages.Info(((PluginBase)this).resourceManager.GetString("errFunctionNotImplemented"));
                return;
            }

            // With no file given, an open dialog filtered to .xls files is shown; if it is
            // cancelled, file stays null and the method returns below.
            if (file == null)
            {
                // Create a new file importing dialog
                openFileDialog1 = new OpenFileDialog();
                openFileDialog1.Filter = ((PluginBase)this).resourceManager.GetString("ExcelFiles") + " (*.xls)|*.xls";

                // Show the dialog and get result.
                if (openFileDialog1.ShowDialog() == DialogResult.OK) // Test result.
                {
                    // Check user's selection
                    file = openFileDialog1.FileName;
                }
            }

            if (file == null)
            {
                return;
            }

            var xl = new XLSEditorGemBox();

            xl.OpenFile(file);
            string[] sheetToRead = xl.GetWorksheetNames();

            // A workbook with no sheets returns without changing anything.
            if ((sheetToRead == null) || (sheetToRead.Length == 0))
            {
                return;
            }

            // First we read all the information from given file, then applay changes to measurement

            MeasurementDataCopyObject tmpMeasObj = new MeasurementDataCopyObject();

            // Only the first sheet is read.
            String sheetToRead0 = sheetToRead[0];
            object exsheet = xl.GetSheet(sheetToRead[0]);

            // first we read the traces (assuming the first column of first sheet is frequency)
            List<double> frequencies = new List<double>();
            // Column 0 holds the frequencies, and its first row is a header that the loop skips.
            // Double.Parse uses the current culture and throws on non-numeric cells, and nothing
            // here catches that.
            List<String> freqStr = xl.GetColumnRows(0, sheetToRead0);

            // Convert string with frequencies to double, the first row is the header
            for (int fi = 1; fi < freqStr.Count; fi++)
            {
                frequencies.Add(Double.Parse(freqStr[fi]));
            }

            // read all columns, the first row of each holds the position name
            object header;
            // Reads columns from index 1 until a column's header cell is null. GetCellValue is
            // called with row and column numbers one higher than the positions used with
            // GetColumnRows; for example, column 1's header is read at (1, 2).
            for (int coli = 1; (header = xl.GetCellValue(exsheet, 1, coli + 1)) != null; coli++)
            {
                HightScanTraceCopyObject tmpTrace = new HightScanTraceCopyObject();

                List<String> colStr = xl.GetColumnRows(coli, sheetToRead0);

                // Every value column must have exactly as many data rows as there are frequencies.
                // For example, 100 frequencies and a column with 99 values aborts the import.
                // Nothing has been applied to the measurement at that point, because changes are
                // applied only after this loop.
                if (colStr.Count - 1 != frequencies.Count)
                {
                    Messages.Error("All imported columns must have the same number of rows.");
                    return;
                }

                for (int rowi = 1; rowi < colStr.Count; rowi++)
                {
                    string cellVal = xl.GetCellValue(exsheet, rowi + 1, coli + 1).ToString();
                    // Each value is paired with the frequency from the same row.
                    tmpTrace.Add(frequencies[rowi - 1], Double.Parse(cellVal));
                }

                // Each column becomes one position holding a single trace, named by the column
                // header.
                PositionCopyObject posTmp = new PositionCopyObject(header.ToString());

                // Add trace to cucrrent position 
                posTmp.AddTrace(tmpTrace);

                tmpMeasObj.AddPosition(posTmp);
            }

            // Apply the above stored measurement in to the measurement object...

            // -------------------------------------------
            // import sequentially

            List<String> posIDs = new List<string>();

            DataTable dt = ((DataSet)this.Settings.Data).Tables["Positions"];

            // Limits the renaming loop so it never indexes past either the table rows or the
            // imported positions.
            int repetitions = Math.Min(dt.Rows.Count, tmpMeasObj.PositionObjects.Count);

            for (int i = 1; i < repetitions; i++)
            {
                dt.Rows[i]["position"] = tmpMeasObj.PositionObjects[i].PositionID;
            }

            // When the file has more positions than the table, a new measurement is created for
            // each extra one. For example, with 3 rows and 5 imported positions, positions 3 and 4
            // are created.
            for (int i = dt.Rows.Count; i < tmpMeasObj.PositionObjects.Count; i++)
            {
                ((pPositionsView)pMeasurementControl.PositionsView).CreateNewMeasurement(tmpMeasObj.PositionObjects[i].PositionID);
            }

            // The ids are collected only after the creation step, from the table as it stands now.
            foreach (DataRow posRow in dt.Rows)
                posIDs.Add((String)posRow["id"]);

            // store imported data
            ((IBaseApplication)this.baseApplication).SetMeasurementDataCopyObject(tmpMeasObj);

            // The copy object is handed to the base application first, and then the base class
            // pastes it into the collected positions.
            base.PastePositions(posIDs);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsInAdvancedMode()
        {
            return AdvancedMode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeFormSpecificComponents()
        {
            // The chart display is created as pChartExperimentalMeasurement, which
            // UpdateSettingsLayouts casts back to when it sets PluginRoot.
            this.pChartDisplay = new pChartExperimentalMeasurement();
            this.pMsmntSettings = new pMeasurementSettings();
            this.pMeasurementControl = new pStartMeasurement();
            this.pMastSettings = new Daltalix.Measurement.Gui.pHWSettings();
            this.lMast = new System.Windows.Forms.Label();

            #region Form specific changes
            // splitmain panel 2
            this.splitMain.Panel2.Controls.Add(this.pMeasurementControl);
            // splitLeft panels
            this.splitLeft.Panel1.Controls.Add(this.pChartDisplay);
            // The chart fills the upper left panel and the measurement settings fill the lower
            // one; ApplyGUIPanelsPositions later sizes and collapses these splitters from the
            // stored settings.
            this.splitLeft.Panel2.Controls.Add(this.pMsmntSettings);

            // pChartDisplay
            this.pChartDisplay.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pChartDisplay.Location = new System.Drawing.Point(0, 0);
            this.pChartDisplay.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.pChartDisplay.Name = "pChartDisplay";
            this.pChartDisplay.Size = new System.Drawing.Size(631, 493);
            this.pChartDisplay.TabIndex = 1;

            // 
            // pMsmntSettings
            // 
            this.pMsmntSettings.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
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

            // pDevices
            this.pDevices.Controls.Add(this.pMastSettings);
            this.pDevices.Location = new System.Drawing.Point(276, 18);
            this.pDevices.Name = "pDevices";
            this.pDevices.Size = new System.Drawing.Size(361, 206);
            this.pDevices.TabIndex = 14;

            // pMastSettings
            this.pMastSettings.AutoSize = true;
            this.pMastSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pMastSettings.IgnoredParameters = null;
            this.pMastSettings.IgnoreFieldsLock = false;
            this.pMastSettings.Location = new System.Drawing.Point(492, 0);
            this.pMastSettings.MinimumSize = new System.Drawing.Size(240, 0);
            this.pMastSettings.Name = "pMastSettings";
            this.pMastSettings.Size = new System.Drawing.Size(240, 1330);
            this.pMastSettings.TabIndex = 8;

            // pSettingsNames
            this.pSettingsNames.Controls.Add(this.lMast);
            this.pSettingsNames.Location = new System.Drawing.Point(276, -1);
            this.pSettingsNames.Name = "pSettingsNames";
            this.pSettingsNames.Size = new System.Drawing.Size(750, 25);
            this.pSettingsNames.TabIndex = 8;

            // lMast
            this.lMast.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lMast.Location = new System.Drawing.Point(492, 1);
            this.lMast.Name = "lMast";
            this.lMast.Size = new System.Drawing.Size(235, 18);
            this.lMast.TabIndex = 6;
            // Temporary label text; updateUI replaces it with the localized "Mast" resource.
            this.lMast.Text = "Trans****";
            this.lMast.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // pMeasurementControl
            this.pMeasurementControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pMeasurementControl.Location = new System.Drawing.Point(2, 3);
            this.pMeasurementControl.Name = "pMeasurementControl";
            this.pMeasurementControl.PluginRoot = null;
            this.pMeasurementControl.Size = new System.Drawing.Size(301, 731);
            this.pMeasurementControl.TabIndex = 0;

            this.Name = "frmCableLoss";

            #endregion

        }
    }
}
