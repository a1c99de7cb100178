/*
 * Dialog that edits a working copy of a factor plugin and shows its measurement data as a table, a
 * chart and a description grid. Assigning the Settings property rebuilds the whole UI from that
 * copy, so loading a .cmf file, importing a data or description file, and saving all end in a
 * refresh. UpdateGrid fills pResultIds and pResultPositions, and FillResultsChooser and the combo
 * box handler read them back to pick the default result. On Ok the working copy is checked,
 * optionally saved, and copied into pOriginalPlugin. On Cancel the copy is dropped, so a caller
 * reading Settings afterwards gets null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Xml;

using SourceGrid2.DataModels;

using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Gui
{
    public partial class frmFactors : frmBaseDialog
    {
        /// <summary>
        /// Supplies the parser used for imports, the parser type test for the result chooser, and
        /// the synchronizer that can veto Ok.
        /// </summary>
        private readonly FFSholder pSettings;

        private readonly SourceGrid2.VisualModels.Common pGridRowHeader;
        private readonly SourceGrid2.VisualModels.Common pGridDataCell;

        private readonly IDataModel pUnitCell;
        /// <summary>
        /// Resource lookups for every caption and error message; GetLocalizedText also uses it,
        /// falling back to the key itself.
        /// </summary>
        private readonly ResourceManager rm;
        /// <summary>
        /// Target that receives the edited settings through SetEqualTo on Ok; nothing is written to
        /// it before then.
        /// </summary>
        private readonly GenericPlugin pOriginalPlugin;

        /// <summary>
        /// Set by either import; makes Ok force a Save As first and makes SelectDefaultResult leave
        /// the default result alone.
        /// </summary>
        private bool pDefaultFactor;
        /// <summary>
        /// Result of the most recent SaveData call made through bSaveAs_Click; Ok reads it right
        /// after the forced save.
        /// </summary>
        private bool pSaved;

        protected System.Windows.Forms.OpenFileDialog importFileDialog;
        protected System.Windows.Forms.OpenFileDialog openFileDialog;
        protected System.Windows.Forms.SaveFileDialog saveFileDialog;

        /// <summary>
        /// Ids of the results flagged default, in Results table order; the combo box index maps
        /// straight into this list.
        /// </summary>
        private List<String> pResultIds;
        /// <summary>
        /// Position text for each of those results, gathered in the same order as pResultIds.
        /// </summary>
        private List<String> pResultPositions;

        /// <summary>
        /// Working copy being edited; backs the Settings property and is nulled by Cancel.
        /// </summary>
        private GenericPlugin pTempSettings;
        /// <summary>
        /// Both units are overwritten per default result in UpdateGrid, so they hold the last
        /// result's values.
        /// </summary>
        private String pXUnit;
        private String pYUnit;
        /// <summary>
        /// Caption key passed through GetLocalizedText when the window title is set.
        /// </summary>
        private String pTitle;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button bSaveAs;
        private System.Windows.Forms.Button bLoad;
        private System.Windows.Forms.Button bImport;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private SourceGrid2.Grid pGrid;
        private System.Windows.Forms.Label lFileCaption;
        private System.Windows.Forms.Label lFile;
        private pParametersGUI pInfo;
        private System.Windows.Forms.TabPage tabPage3;
        private ZedGraph.ZedGraphControl zedGraphFactorData;
        private System.Windows.Forms.Button bHelp;
        private System.Windows.Forms.Label lResultNameToUse;
        private System.Windows.Forms.ComboBox comboBoxResultsChooser;

        /// <summary>
        /// Every assignment through this property rebuilds the grid, chart and info tab, so set it
        /// only with a non-null plugin.
        /// </summary>
        public GenericPlugin Settings
        {
            get { return pTempSettings; }
            set { pTempSettings = value; UpdateUI(); }
        }

        /// <summary>
        /// Requires a non-null Settings; it reads the plugin's recent file, data and description
        /// directly.
        /// </summary>
        public void UpdateUI()
        {
            Text = GetLocalizedText(pTitle);
            lFile.Text = Settings.getRecentSaveFile();

            bLoad.Text = rm.GetString("Load");
            bOk.Text = rm.GetString("Ok");
            bCancel.Text = rm.GetString("Cancel");
            bSaveAs.Text = rm.GetString("Save");
            bHelp.Text = rm.GetString("Help");

            tabPage1.Text = rm.GetString("Data");
            tabPage2.Text = rm.GetString("Info");
            tabPage3.Text = rm.GetString("Chart");

            lResultNameToUse.Text = rm.GetString("ResultToUse");

            // Rebuilding the grid also repopulates the result chooser and may change the tab
            // control height.
            UpdateGrid((DataSet)Settings.Settings.Data);

            DrawDataChart();

            // The info grid takes a list of groups; the plugin's description is wrapped as its
            // only entry.
            ArrayList vGridData = new ArrayList();
            vGridData.Add(new SettingsGroupWrapper(Settings.Settings.Description));
            pInfo.GridData = vGridData;
        }

        /// <summary>
        /// Builds a table whose first column is x and whose remaining columns hold one default
        /// result each, read from the per-result tables in pData.
        /// </summary>
        private void UpdateGrid(DataSet pData)
        {
            lResultNameToUse.Visible = false;
            comboBoxResultsChooser.Visible = false;
            comboBoxResultsChooser.Items.Clear();
            // Restores the tab control to sit above the buttons; FillResultsChooser shrinks it
            // again when the chooser is shown.
            tabControl1.Height = bOk.Location.Y - 3 - tabControl1.Location.Y;

            // With no data the grid is emptied and the chooser stays hidden.
            if (pData == null)
            {
                pGrid.Redim(0, 0);
                return;
            }

            SourceGrid2.VisualModels.Common vHeaderDataCell = new SourceGrid2.VisualModels.Common(false);
            vHeaderDataCell.BackColor = GUIColors.TableTitleCellColor;
            vHeaderDataCell.ForeColor = GUIColors.TableTitleCellFontColor;
            vHeaderDataCell.TextAlignment = ContentAlignment.MiddleCenter;

            SourceGrid2.VisualModels.Common vDataCell = new SourceGrid2.VisualModels.Common(false);
            vDataCell.BackColor = Color.White;

            ArrayList vRows = new ArrayList();
            ArrayList vRow;
            pResultIds = new List<String>();
            pResultPositions = new List<String>();
            Hashtable vResultColumns = new Hashtable();

            pGrid.Redim(0, 0);

            // Without a Positions table nothing is filled and the grid stays at zero size.
            if (pData.Tables.Contains("Positions"))
            {
                if (pData.Tables.Contains("Results"))
                {
                    Hashtable vUnits = new Hashtable();
                    // Only rows whose "default" column is true become columns; each row's "no"
                    // value names the column to read in that result's own table.
                    foreach (DataRow vResult in pData.Tables["Results"].Rows)
                    {
                        if (!(bool)vResult["default"])
                            continue;

                        vResultColumns[vResult["id"]] = vResult["no"];
                        pResultIds.Add(vResult["id"].ToString());
                        pYUnit = (String)vResult["yunit"];
                        // TrimEnd with a char array strips every trailing '_' and 'r' character,
                        // so an id such as "AF1_r" becomes "AF1" for the unit key.
                        vUnits[vResult["id"].ToString().TrimEnd("_r".ToCharArray())] = pYUnit;
                        pXUnit = (String)vResult["xunit"];
                        vUnits["x"] = pXUnit;
                    }

                    DataTable vPositions = pData.Tables["Positions"];
                    // Matches each trimmed result id against the Positions table; a result can add
                    // zero or several positions, so this list need not line up with pResultIds one
                    // to one.
                    foreach (String vResultId in pResultIds)
                    {
                        String vId = vResultId.TrimEnd("_r".ToCharArray());
                        foreach (DataRow vPosition in vPositions.Rows)
                        {
                            if (vId.Equals(vPosition["id"].ToString()))
                                pResultPositions.Add(vPosition["position"].ToString());
                        }
                    }

                    FillResultsChooser(pResultIds, pResultPositions);

                    // Row 0 is the header: frequency with the x unit, then each trimmed id with
                    // its y unit.
                    vRow = new ArrayList();
                    vRow.Add(new SourceGrid2.Cells.Real.Cell("f [" + vUnits["x"] + "]", null, vHeaderDataCell));
                    foreach (String vResultId in pResultIds)
                    {
                        String vId = vResultId.TrimEnd("_r".ToCharArray());
                        vRow.Add(new SourceGrid2.Cells.Real.Cell(vId + " [" + vUnits[vId] + "]", null, vHeaderDataCell));
                    }
                    vRows.Add(vRow);

                    // vTableIndex is the column this result's values go into. Rows are aligned by
                    // index, not by x value, so the x shown in a row comes from the first table
                    // long enough to reach it.
                    int vTableIndex = 1;
                    foreach (String vResultId in pResultIds)
                    {
                        if (!pData.Tables.Contains(vResultId))
                            continue;

                        int vRowIndex = 1;
                        foreach (DataRow vDataRow in pData.Tables[vResultId].Rows)
                        {
                            // A row that already exists is extended. A new row starts with this
                            // table's x and zeros for the earlier columns. Example: with two
                            // results of 3 and 4 rows, row 4 is created by the second table as [x,
                            // 0, value].
                            if (vRowIndex != vRows.Count)
                            {
                                vRow = (ArrayList)vRows[vRowIndex];
                            }
                            else
                            {
                                vRow = new ArrayList();
                                vRow.Add(vDataRow["x"]);
                                for (int i = 1; i < vTableIndex; i++)
                                    vRow.Add(0);
                                vRows.Add(vRow);
                            }

                            // Pads rows that an earlier, shorter table never reached, so each
                            // value lands in its own column.
                            while (vRow.Count < vTableIndex)
                                vRow.Add(0);

                            vRow.Add(vDataRow[vResultColumns[vResultId].ToString()]);
                            vRowIndex++;
                        }
                        vTableIndex++;
                    }
                }

                // One column for x plus one per default result. Header cells come from row 0 of
                // vRows, and data rows are copied from index 1 on.
                int vCols = pResultIds.Count + 1;
                int vRowCount = vRows.Count;
                pGrid.Redim(vRowCount + 1, vCols);

                if (vRowCount > 0)
                {
                    for (int c = 0; c < vCols; c++)
                        pGrid[0, c] = new SourceGrid2.Cells.Real.Cell(((ArrayList)vRows[0])[c], null, vHeaderDataCell);
                }

                for (int r = 1; r < vRowCount; r++)
                {
                    for (int c = 0; c < vCols; c++)
                        pGrid[r, c] = new SourceGrid2.Cells.Real.Cell(((ArrayList)vRows[r])[c], null, vDataCell);
                }
            }

            pGrid.AutoSizeAll();
            pGrid.AutoStretchColumnsToFitWidth = true;
            pGrid.StretchColumnsToFitWidth();
        }

        /// <summary>
        /// Replaces the working copy with the plugin stored in a .cmf archive, but only if
        /// CompatibilityCheck accepts it against the current one. Errors are shown to the user and
        /// logged.
        /// </summary>
        public bool LoadData(string file)
        {
            String vFile;
            GenericPlugin vPlugin;
            try
            {
                // The existence check runs on the name as given, before the .cmf extension is
                // added.
                if (!File.Exists(file))
                {
                    Messages.Error(rm.GetString("errLoadingFile") + ": " + file);
                    return false;
                }

                if (!file.EndsWith(".cmf"))
                {
                    file = file + ".cmf";
                }

                // The archive is unpacked to a temporary location; the first returned path is the
                // XML that is read and then deleted.
                vFile = (String)((object[])Zip.DecodeToTemp(file))[0];
                vPlugin = new GenericPlugin();

                vPlugin.LoadFromXml(vFile);
                File.Delete(vFile);
                if (!CompatibilityCheck.isPluginCompatible(vPlugin, this.Settings))
                {
                    Messages.Error(rm.GetString("errLoadFileType"));
                    return true;
                }

                // Goes through the property, so the UI is rebuilt from the loaded plugin.
                this.Settings = vPlugin;

                Settings.setRecentSaveFile(file);
            }
            catch (Exception ex)
            {
                Messages.Error(rm.GetString("errLoadData") + "\n" + ex.Message);
                Log.Error("Error loading factor data", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the working copy as XML to a .tmp file beside the target, packs it into the .cmf
        /// target, then removes the temporary file. Returns false after showing an error.
        /// </summary>
        public bool SaveData(string file)
        {
            String vFile;
            try
            {
                if (!file.EndsWith(".cmf"))
                {
                    file += ".cmf";
                }

                // A plugin still named "None" takes the file's base name as its custom name; other
                // names are kept.
                if (("None").Equals(Settings.getCustomName()))
                    Settings.setCustomName(Path.GetFileNameWithoutExtension(file));

                vFile = file + ".tmp";

                Settings.SaveToXml(vFile);
                Zip.Encode(vFile, file);
                File.Delete(vFile);

                Settings.setRecentSaveFile(file);

                return true;
            }
            catch (Exception ex)
            {
                Messages.Error(rm.GetString("errSaveData") + "\n" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Replaces only the measurement data in the working copy. It does not refresh the UI
        /// itself; bImport_Click does that afterwards.
        /// </summary>
        public bool ImportData(string fileName)
        {
            if (!File.Exists(fileName))
            {
                Messages.Error(rm.GetString("errLoadingFile") + ": " + fileName);
                return false;
            }

            try
            {
                // The parser must be a MeasurementImporter, or the cast throws and the error
                // message is shown. A null dataset returns false without a message.
                XDataSet pData = (XDataSet)((MeasurementImporter)pSettings.getParser()).ImportMeasurementResultsDataSet(fileName);

                if (pData == null)
                    return false;

                Settings.Settings.Data = pData;

                // Only the base name plus .cmf is stored, without a directory, so the dialog shows
                // a proposed file name rather than an existing one.
                Settings.setRecentSaveFile(Path.GetFileNameWithoutExtension(fileName) + ".cmf");

                // Clearing the default result lets FillResultsChooser select the first entry on
                // the next rebuild.
                Settings.Settings.DefaultResultId = null;

                pDefaultFactor = true;
            }
            catch (Exception e)
            {
                Messages.Error(rm.GetString("errDataImportError") + "\n" + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the description while keeping the current data. A null description from the
        /// parser counts as success and leaves the settings unchanged.
        /// </summary>
        private bool ImportDescription(string fileName)
        {
            XmlElement vDescription;
            SettingsFactory pSettingsFactory;
            XDataSet vData;

            if (!File.Exists(fileName))
            {
                Messages.Error(rm.GetString("errLoadingFile") + ": " + fileName);
                return false;
            }

            try
            {
                vDescription = (XmlElement)((MeasurementImporter)pSettings.getParser()).ImportMeasurementDescription(fileName);
            }
            catch (Exception e)
            {
                Messages.Error(rm.GetString("errDataImportError") + "\n" + e.Message);
                return false;
            }

            if (vDescription == null)
                return true;

            pSettingsFactory = new SettingsFactory();

            // The data is saved before the factory call because the factory returns a fresh plugin
            // of the same type, and the data must be put back into it.
            vData = Settings.Settings.Data;

            // This assignment rebuilds the UI once with the empty description; bImport_Click
            // rebuilds it again with the final values.
            Settings = (GenericPlugin)pSettingsFactory.getSettingsOfType(Settings);

            Settings.Settings.Data = vData;
            Settings.Settings.Description = vDescription;
            Settings.Settings.RecentFileName = Path.GetFileNameWithoutExtension(fileName) + ".cmf";

            pDefaultFactor = true;

            return true;
        }

        /// <summary>
        /// Localizes the part before the first '[' and keeps the bracketed suffix. For example,
        /// "Antenna Factor [dB/m]" looks up "Antenna Factor" and returns its translation followed
        /// by " [dB/m]". Missing resources fall back to the untranslated text.
        /// </summary>
        private string GetLocalizedText(string text)
        {
            String vText, vCloseString = "";
            int vEnd;

            vEnd = text.IndexOf("[");

            if (vEnd == -1)
            {
                vText = rm.GetString(text);
                if (vText == null)
                    vText = text;
            }
            else
            {
                vCloseString = text.Substring(vEnd);
                vText = rm.GetString(text.Substring(0, vEnd).Trim());
                if (vText == null)
                    vText = text.Substring(0, vEnd).Trim();
            }

            if (vCloseString != "")
                vText = vText + " " + vCloseString;

            return vText;
        }

        /// <summary>
        /// Chooses the unit label from the visible x span. Min 30 and Max 1000 give a span of 970,
        /// which is below 1000, so the label reads MHz. Min 1000 and Max 6000 give a span of 5000,
        /// so it reads GHz. The scale's magnitude label is suppressed so only this text shows.
        /// </summary>
        public void SetXAxisTitle(ZedGraph.GraphPane graphPane)
        {
            ZedGraph.AxisLabel vXAxisLabel;

            if (graphPane == null)
                return;

            vXAxisLabel = graphPane.XAxis.Title;
            vXAxisLabel.IsOmitMag = true;

            if (graphPane.XAxis.Scale.Max - graphPane.XAxis.Scale.Min < 1000)
                vXAxisLabel.Text = rm.GetString("Frequency") + " [MHz]";
            else
                vXAxisLabel.Text = rm.GetString("Frequency") + " [GHz]";
        }

        /// <summary>
        /// Picks a format template and a column layout from the plugin name. Names not listed leave
        /// the help text empty, but the dialog still opens.
        /// </summary>
        private void bHelp_Click(object sender, EventArgs e)
        {
            String vTitle = GetLocalizedText("Help") + " - " + Text;
            String help = String.Empty;

            if (Settings.getName().Equals("ReceiveAntennaFactor"))
            {
                help = GetLocalizedText("AntennaFactorFileImportFormat");
                help = String.Format(help, "f[MHz] \tAF[dB/m]");
            }
            else if (Settings.getName().Equals("TransmitAntennaFactor"))
            {
                help = GetLocalizedText("AntennaFactorFileImportFormat");
                help = String.Format(help, "f[MHz] \tAF[dB/m]");
            }
            else if (Settings.getName().Equals("CableLoss"))
            {
                help = GetLocalizedText("AntennaFactorFileImportFormat");
                help = String.Format(help, "f[MHz] \tAF[dB/m]");
            }
            else if (Settings.getName().Equals("DualAntennaFactor"))
            {
                help = GetLocalizedText("DualAntennaFactorFileImportFormat");
                help = String.Format(help, "f[MHz]   Hl[dB/m²]  Hu[dB/m²]  Vl[dB/m²]  Vu[dB/m²]");
            }
            else if (Settings.getName().Equals("SiteReferenceFactor"))
            {
                help = GetLocalizedText("DualAntennaFactorFileImportFormat");
                help = String.Format(help, "f[MHz] \tHl[dB]\tHu[dB]\tVl[dB]\tVu[dB]");
            }
            else if (Settings.getName().Equals("SiteReferenceFreeSpaceFactor"))
            {
                help = GetLocalizedText("AntennaFactorFileImportFormat");
                help = String.Format(help, "f[MHz] \tAF[dB]");
            }
            else if (Settings.getName().Equals("ProtectiveAttenuator"))
            {
                help = GetLocalizedText("AntennaFactorFileImportFormat");
                help = String.Format(help, "f[MHz]\tCL[dB]");
            }
            else if (Settings.getName().Equals("GeometrySpecificCorrectionFactor"))
            {
                help = GetLocalizedText("DualAntennaFactorFileImportFormat");
                help = String.Format(help, "f[MHz] \tHl[dB]\tHu[dB]\tVl[dB]\tVu[dB]");
            }

            frmHelp vHelpDialog = new frmHelp(this, vTitle, help);
            vHelpDialog.ShowDialog(this);
        }

        /// <summary>
        /// Shows the chooser only when there are several results and the parser is an AFParser.
        /// With exactly one result, that result becomes the default and the chooser stays hidden.
        /// </summary>
        private void FillResultsChooser(List<String> pListOfResults, List<String> pListOfResultPositions)
        {
            if (pSettings != null && pListOfResults != null)
            {
                if (pListOfResults.Count > 1)
                {
                    Type vParserType = pSettings.getParser().MeasurementParser.GetType();
                    if (typeof(AFParser).IsAssignableFrom(vParserType))
                    {
                        // Uses position names as items when any were found, otherwise the trimmed
                        // ids. The change handler maps the chosen index into pResultIds, so items
                        // must keep that list's order.
                        if (pListOfResultPositions.Count == 0)
                        {
                            foreach (String vListOfResult in pListOfResults)
                            {
                                String vResult = (vListOfResult.TrimEnd("_r".ToCharArray()));
                                comboBoxResultsChooser.Items.Add(vResult);
                            }
                        } else
                        {
                            foreach (String vResultPosition in pListOfResultPositions)
                            {
                                 comboBoxResultsChooser.Items.Add(vResultPosition);
                            }
                        }
                        
                        // Setting SelectedIndex fires comboBoxResultsChooser_SelectedIndexChanged,
                        // which writes the chosen id back as DefaultResultId.
                        if(Settings != null && Settings.Settings != null)
                        {
                            if(Settings.Settings.DefaultResultId == null)
                            {
                                comboBoxResultsChooser.SelectedIndex = 0;
                            }
                            else
                            {
                                comboBoxResultsChooser.SelectedIndex = pListOfResults.IndexOf(Settings.Settings.DefaultResultId);
                            }
                        }
                        
                        // Shrinks the tab control so the chooser and its label fit between it and
                        // the buttons.
                        tabControl1.Height = comboBoxResultsChooser.Location.Y - 3 - tabControl1.Location.Y;
                        comboBoxResultsChooser.Visible = true;
                        lResultNameToUse.Visible = true;
                        return;
                    }
                } else if (pListOfResults.Count > 0)
                {
                    Settings.Settings.DefaultResultId = pListOfResults[0];
                }
            }
        }

        private String GetResultDisplayName(String pResult)
        {
            if ("AF1".Equals(pResult))
                return "AF A1-A2";
            else if ("AF2".Equals(pResult))
                return "AF A1-A3";
            else if ("AF3".Equals(pResult))
                return "AF A2-A3";
            return pResult;
        }

        /// <summary>
        /// Stores the id behind the chosen entry, not the displayed text, which may be a position
        /// name.
        /// </summary>
        private void comboBoxResultsChooser_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Settings != null && Settings.Settings != null)
                Settings.Settings.DefaultResultId = pResultIds[comboBoxResultsChooser.SelectedIndex];
        }

        /// <summary>
        /// LoadData reports its own errors, so its result is not checked here.
        /// </summary>
        private void bLoad_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                LoadData(openFileDialog.FileName);
            }

        }

        /// <summary>
        /// The active tab decides the import: the Data tab imports a .data file, the Info tab
        /// imports a .info file, and the Chart tab imports nothing and only refreshes.
        /// </summary>
        private void bImport_Click(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab == tabPage1)
            {
                importFileDialog.Filter = rm.GetString("MSMNTFiles") + " (*.data)|*.data";
                if (importFileDialog.ShowDialog() == DialogResult.OK && importFileDialog.FileName != String.Empty)
                {
                    ImportData(importFileDialog.FileName);
                }
            }
            else if (tabControl1.SelectedTab == tabPage2)
            {
                importFileDialog.Filter = rm.GetString("MSMNTFiles") + " (*.info)|*.info";
                if (importFileDialog.ShowDialog() == DialogResult.OK && importFileDialog.FileName != String.Empty)
                {
                    ImportDescription(importFileDialog.FileName);
                }
            }
            UpdateUI();
        }

        /// <summary>
        /// Also called from bOk_Click, where pSaved decides whether Ok can continue.
        /// </summary>
        private void bSaveAs_Click(object sender, EventArgs e)
        {
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                pSaved = SaveData(saveFileDialog.FileName);
            }
            UpdateUI();
        }

        /// <summary>
        /// Checks in this order: measurement info, except for the three antenna and free space
        /// factor types; then data; then the optional synchronizer, which can cancel Ok by
        /// returning false.
        /// </summary>
        private void bOk_Click(object sender, EventArgs e)
        {
            String vName = Settings.getName();

            if (vName != "TransmitAntennaFactor" && vName != "ReceiveAntennaFactor" && vName != "SiteReferenceFreeSpaceFactor")
            {
                if (Settings.getMeasurementInfo() == null || Settings.getMeasurementInfo().ChildNodes.Count == 0)
                {
                    Messages.Error(rm.GetString("errMeasurementInfoMissing"));
                    return;
                }
            }

            if (Settings.Settings.Data == null)
            {
                Messages.Error(rm.GetString("errMeasurementDataMissing"));
                return;
            }

            FSettingsSynchronizer vSync = pSettings.getSynchronizer();
            if (vSync != null && !vSync(Settings))
                return;

            // Imported content has to be saved to a file before it is accepted. Otherwise the copy
            // keeps the original plugin's Settings.Name, which SetEqualTo would overwrite.
            if (pDefaultFactor)
            {
                bSaveAs_Click(this, null);

                if (!pSaved)
                    return;

                pOriginalPlugin.SetEqualTo(Settings);
            }
            else
            {
                String vFileName = pOriginalPlugin.Settings.Name;
                pOriginalPlugin.SetEqualTo(Settings);
                pOriginalPlugin.Settings.Name = vFileName;
            }

            // Runs after the copy, so it inspects the data now held by the original plugin.
            SelectDefaultResult(pOriginalPlugin);

            Close();
        }

        /// <summary>
        /// Presets a default result only for SiteReferenceFactor settings that were not imported,
        /// have no default yet, and contain the named result.
        /// </summary>
        private void SelectDefaultResult(GenericPlugin plugin)
        {
            if (plugin == null || plugin.Settings == null)
                return;

            if (pDefaultFactor)
                return;

            if (plugin.Settings.DefaultResultId != null)
                return;

            if (Settings.getName().Equals("SiteReferenceFactor") && Daltalix.Measurement.Settings.Data.ExistsResult(plugin.Settings.Data, "_aprcispr1614"))
                plugin.Settings.DefaultResultId = "_aprcispr1614";
        }

        /// <summary>
        /// Assigns the field directly, because the property setter would run UpdateUI on a null
        /// plugin. Callers then see Settings as null.
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e)
        {
            pTempSettings = null;

            Close();
        }

 
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
 
        #region Code für Windows Form-Designer

        /// <summary>
        /// Builds the controls. The Info tab is added first, so with SelectedIndex 0 the dialog
        /// opens on the description tab rather than the data tab.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmFactors));
            bSaveAs = new System.Windows.Forms.Button();
            bLoad = new System.Windows.Forms.Button();
            bImport = new System.Windows.Forms.Button();
            bCancel = new System.Windows.Forms.Button();
            bOk = new System.Windows.Forms.Button();
            tabControl1 = new System.Windows.Forms.TabControl();
            tabPage2 = new System.Windows.Forms.TabPage();
            pInfo = new pParametersGUI();
            tabPage1 = new System.Windows.Forms.TabPage();
            pGrid = new SourceGrid2.Grid();
            lFileCaption = new System.Windows.Forms.Label();
            lFile = new System.Windows.Forms.Label();
            tabPage3 = new System.Windows.Forms.TabPage();
            zedGraphFactorData = new ZedGraph.ZedGraphControl();
            bHelp = new System.Windows.Forms.Button();
            lResultNameToUse = new System.Windows.Forms.Label();
            comboBoxResultsChooser = new System.Windows.Forms.ComboBox();
            tabControl1.SuspendLayout();
            tabPage2.SuspendLayout();
            tabPage1.SuspendLayout();
            tabPage3.SuspendLayout();
            SuspendLayout();
            bSaveAs.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            bSaveAs.FlatStyle = System.Windows.Forms.FlatStyle.System;
            bSaveAs.Location = new System.Drawing.Point(167, 271);
            bSaveAs.Name = "bSaveAs";
            bSaveAs.Size = new System.Drawing.Size(75, 25);
            bSaveAs.TabIndex = 6;
            bSaveAs.Text = "Save as...";
            bSaveAs.UseVisualStyleBackColor = true;
            bSaveAs.Click += new System.EventHandler(bSaveAs_Click);
            bLoad.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            bLoad.FlatStyle = System.Windows.Forms.FlatStyle.System;
            bLoad.Location = new System.Drawing.Point(4, 271);
            bLoad.Name = "bLoad";
            bLoad.Size = new System.Drawing.Size(75, 25);
            bLoad.TabIndex = 6;
            bLoad.Text = "Load...";
            bLoad.UseVisualStyleBackColor = true;
            bLoad.Click += new System.EventHandler(bLoad_Click);
            bImport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            bImport.FlatStyle = System.Windows.Forms.FlatStyle.System;
            bImport.Location = new System.Drawing.Point(86, 271);
            bImport.Name = "bImport";
            bImport.Size = new System.Drawing.Size(75, 25);
            bImport.TabIndex = 6;
            bImport.Text = "Import";
            bImport.UseVisualStyleBackColor = true;
            bImport.Click += new System.EventHandler(bImport_Click);
            bCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            bCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            bCancel.Location = new System.Drawing.Point(481, 271);
            bCancel.Name = "bCancel";
            bCancel.Size = new System.Drawing.Size(75, 25);
            bCancel.TabIndex = 16;
            bCancel.Text = "Cancel";
            bCancel.UseVisualStyleBackColor = true;
            bCancel.Click += new System.EventHandler(bCancel_Click);
            bOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            bOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
            bOk.Location = new System.Drawing.Point(400, 271);
            bOk.Name = "bOk";
            bOk.Size = new System.Drawing.Size(75, 25);
            bOk.TabIndex = 15;
            bOk.Text = "Ok";
            bOk.UseVisualStyleBackColor = true;
            bOk.Click += new System.EventHandler(bOk_Click);
            tabControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage3);
            tabControl1.Location = new System.Drawing.Point(4, 9);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(554, 235);
            tabControl1.TabIndex = 17;
            tabPage2.BackColor = System.Drawing.Color.Transparent;
            tabPage2.Controls.Add(pInfo);
            tabPage2.Location = new System.Drawing.Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new System.Windows.Forms.Padding(3);
            tabPage2.Size = new System.Drawing.Size(546, 209);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "tabPage2";
            tabPage2.UseVisualStyleBackColor = true;
            pInfo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            pInfo.AutoSize = true;
            pInfo.BackColor = System.Drawing.SystemColors.ControlLightLight;
            pInfo.GridData = (ArrayList)resources.GetObject("pInfo.GridData");
            pInfo.HeaderCellText = null;
            pInfo.IgnoreFieldsLock = false;
            pInfo.Location = new System.Drawing.Point(6, 6);
            pInfo.Name = "pInfo";
            pInfo.Size = new System.Drawing.Size(540, 197);
            pInfo.TabIndex = 2;
            tabPage1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            tabPage1.Controls.Add(pGrid);
            tabPage1.Controls.Add(lFileCaption);
            tabPage1.Controls.Add(lFile);
            tabPage1.Location = new System.Drawing.Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new System.Windows.Forms.Padding(3);
            tabPage1.Size = new System.Drawing.Size(546, 209);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "tabPage1";
            tabPage1.UseVisualStyleBackColor = true;
            pGrid.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            pGrid.AutoSizeMinHeight = 10;
            pGrid.AutoSizeMinWidth = 10;
            pGrid.AutoStretchColumnsToFitWidth = false;
            pGrid.AutoStretchRowsToFitHeight = false;
            pGrid.BackColor = System.Drawing.SystemColors.ControlLightLight;
            pGrid.ContextMenuStyle = SourceGrid2.ContextMenuStyle.CellContextMenu;
            pGrid.CustomSort = false;
            pGrid.FocusStyle = SourceGrid2.FocusStyle.None;
            pGrid.GridToolTipActive = true;
            pGrid.Location = new System.Drawing.Point(6, 24);
            pGrid.Name = "grid1";
            pGrid.Size = new System.Drawing.Size(534, 179);
            pGrid.SpecialKeys = SourceGrid2.GridSpecialKeys.Default;
            pGrid.TabIndex = 0;
            lFileCaption.AutoSize = true;
            lFileCaption.Location = new System.Drawing.Point(9, 8);
            lFileCaption.Name = "lFileCaption";
            lFileCaption.Size = new System.Drawing.Size(26, 13);
            lFileCaption.TabIndex = 1;
            lFileCaption.Text = "File:";
            lFile.AutoSize = true;
            lFile.Location = new System.Drawing.Point(37, 8);
            lFile.Name = "lFile";
            lFile.Size = new System.Drawing.Size(0, 13);
            lFile.TabIndex = 2;
            tabPage3.Controls.Add(zedGraphFactorData);
            tabPage3.Location = new System.Drawing.Point(4, 22);
            tabPage3.Name = "tabPage3";
            tabPage3.Size = new System.Drawing.Size(546, 209);
            tabPage3.TabIndex = 2;
            tabPage3.Text = "tabPage3";
            tabPage3.UseVisualStyleBackColor = true;
            zedGraphFactorData.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            zedGraphFactorData.Location = new System.Drawing.Point(-4, 0);
            zedGraphFactorData.Name = "zedGraphFactorData";
            zedGraphFactorData.ScrollMaxX = 0;
            zedGraphFactorData.ScrollMaxY = 0;
            zedGraphFactorData.ScrollMaxY2 = 0;
            zedGraphFactorData.ScrollMinX = 0;
            zedGraphFactorData.ScrollMinY = 0;
            zedGraphFactorData.ScrollMinY2 = 0;
            zedGraphFactorData.Size = new System.Drawing.Size(552, 201);
            zedGraphFactorData.TabIndex = 0;
            bHelp.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            bHelp.FlatStyle = System.Windows.Forms.FlatStyle.System;
            bHelp.Location = new System.Drawing.Point(248, 271);
            bHelp.Name = "bHelp";
            bHelp.Size = new System.Drawing.Size(75, 25);
            bHelp.TabIndex = 18;
            bHelp.Text = "help";
            bHelp.UseVisualStyleBackColor = true;
            bHelp.Click += new System.EventHandler(bHelp_Click);
            lResultNameToUse.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            lResultNameToUse.Location = new System.Drawing.Point(8, 247);
            lResultNameToUse.Name = "lResultNameToUse";
            lResultNameToUse.Size = new System.Drawing.Size(366, 18);
            lResultNameToUse.TabIndex = 19;
            lResultNameToUse.Text = "ResultToUse";
            lResultNameToUse.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            comboBoxResultsChooser.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            comboBoxResultsChooser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxResultsChooser.FormattingEnabled = true;
            comboBoxResultsChooser.Location = new System.Drawing.Point(381, 247);
            comboBoxResultsChooser.Name = "comboBoxResultsChooser";
            comboBoxResultsChooser.Size = new System.Drawing.Size(173, 21);
            comboBoxResultsChooser.TabIndex = 20;
            comboBoxResultsChooser.SelectedIndexChanged += new System.EventHandler(comboBoxResultsChooser_SelectedIndexChanged);
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(560, 308);
            Controls.Add(comboBoxResultsChooser);
            Controls.Add(lResultNameToUse);
            Controls.Add(bHelp);
            Controls.Add(tabControl1);
            Controls.Add(bCancel);
            Controls.Add(bOk);
            Controls.Add(bImport);
            Controls.Add(bLoad);
            Controls.Add(bSaveAs);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            Location = new System.Drawing.Point(0, 0);
            MinimumSize = new System.Drawing.Size(568, 305);
            Name = "frmFactors";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "frmFrequencies";
            tabControl1.ResumeLayout(false);
            tabPage2.ResumeLayout(false);
            tabPage2.PerformLayout();
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            tabPage3.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
