/*
 * Fills an Excel report from an embedded .xls template named after the plugin, writing each
 * worksheet through the inherited editor and worksheet fields. Create first decides how position
 * ids are turned into column numbers. WriteSheets then writes the sheets in a fixed order while a
 * splash screen's progress rises from 10 to 100. The scan standard, read as the "Standard"
 * parameter of the ScanNorm group, decides which factor and measurement sheets are filled and
 * which are deleted. The limit sheet joins each limit row with the Theoretical table so that every
 * frequency gets its limits and the theory values shifted by them.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Data;
using System.Windows.Forms;

using Daltalix.Common;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Base;
using Daltalix.Plugins;


namespace Daltalix.Measurement.Plugins.NSA_SAC

{
    public class ReportExcelNSA_SAC : ReportExcelNSA
    {
        /// <summary>
        /// True when the second row of the Positions table starts with "Hlc". PosIdToNumber then
        /// maps ids through a lookup table instead of using the caller's column.
        /// </summary>
        private bool firstPosition;

        public override void Create(GenericSettings pluginSettings)
        {
            this.firstPosition = true;

            DataTable dataTable = ((DataSet)pluginSettings.Data).Tables["Positions"];

            // Row index 1 is the second row, so the Positions table must hold at least two rows.
            if (!"Hlc".Equals(dataTable.Rows[1][0]))
            {
                this.firstPosition = false;
            }

            // The template is loaded as a resource path built from the plugin name. A plugin named
            // X gives "Daltalix.Measurement.Plugins.X.report.reporttemplate.xls".
            Create(pluginSettings, "Daltalix.Measurement.Plugins." + pluginSettings.Name + ".report.reporttemplate.xls");

        }

        protected override int PosIdToNumber(string positionId, int col)
        {
            int n;

            if (firstPosition)
            {
                // Everything from the first underscore on is cut off, so "A_r" and "A_dsa" both
                // look up "A". An underscore at index 0, or none at all, leaves the id unchanged.
                n = positionId.IndexOf("_");
                if (n > 0)
                {
                    positionId = positionId.Substring(0, n);
                }

                // The mapped value is shifted up by one, so a map value of 2 becomes column 3. An
                // id missing from the map is not caught here.
                return Constants.NewPosToOldPos[positionId] + 1;
            }

            // In this mode the position id is ignored and the caller's column is kept.
            return col;

        }

        protected override void WriteSheets()
        {

            MeasurementSettings measurementSettings;


            // Stored in the field so that WriteLimitData and the later sheet writers share the
            // same frequency list.
            frequencies = GetFrequencies();
            measurementSettings = (MeasurementSettings)((PluginSettings)this.pluginSettings).MeasurementSettings;

            // The standard is matched against exact literal strings, here and in the other
            // methods. Any other spelling takes the default branches.
            string standart = ((SettingsParameterWrapper)new SettingsGroupWrapper(measurementSettings.ScanNorm).GetParameter("Standard")).Value.ToString();
            SplashProgress.StartSplash(resourceManager.GetString("CreatingReport") + " ...");

            WriteMeasurementInfo(measurementInfoWorksheet);
            SplashProgress.SetProgress(10);
            WriteVDirect();
            SplashProgress.SetProgress(20);

            WritePositionsData("Traces", "", this.vsiteWorkSheet);

            SplashProgress.SetProgress(30);

            WriteFactorsDataSheets();

            SplashProgress.SetProgress(40);
            // Under the Site Reference Method the results sheet is removed rather than filled.
            // Every other standard writes position results with the "_r" suffix.
            if ("Site Reference Method".Equals(standart))
            {
                editor.DeleteSheet(this.anmeasurementWorkSheet);
            }
            else
            {
                WritePositionsData("Results", "_r", (object)anmeasurementWorkSheet);
            }

            SplashProgress.SetProgress(50);

            WriteTheoryData();
            SplashProgress.SetProgress(60);

            // The deviation sheet is filled from the position data that uses the "_dsa" suffix.
            WritePositionsData("_dsa", "_dsa", (object)deviationWorkSheet);
            SplashProgress.SetProgress(70);

            WriteLimitData((DataTable)((Params)measurementSettings.Limit).Data, this.frequencies, this.limitWorkSheet);
            SplashProgress.SetProgress(80);

            WriteMeasurementSettings(measurementSettingsWorksheet);
            SplashProgress.SetProgress(90);

            WriteDeviceSettingsSheets();
            SplashProgress.SetProgress(100);
        }


        protected override void WriteMeasurementSettings(object workSheet)
        {
            if (this.pluginSettings != null && workSheet != null)
            {

                // The sheet is laid out as a label in column 1 and its value in column 2.
                // Post-increments move to the next row once a pair is written, and bare row++
                // lines leave blank rows between groups.
                int row = 1;
                PluginSettings s = (PluginSettings)this.pluginSettings;

                MeasurementSettings ms = (MeasurementSettings)s.MeasurementSettings;

                string standart = ((SettingsParameterWrapper)new SettingsGroupWrapper(ms.ScanNorm).GetParameter("Standard")).Value.ToString();

                editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("Scan", this.resourceManager));

                // Label and value share row 1, and row then becomes 2.
                editor.SetCellValue(workSheet, row++, 2, standart);

                // Each factor file gets two blank rows, then its name on a row of its own, then a
                // "File" row. Starting at row 2, the name lands on row 4, the file on row 5, and
                // row ends at 6.
                foreach (KeyValuePair<string, string> ps in this.factorFileNames)
                {
                    row++;
                    row++;
                    editor.SetCellValue(workSheet, row++, 1, ps.Key);
                    editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("File", this.resourceManager));
                    editor.SetCellValue(workSheet, row++, 2, ps.Value);
                }
                row++;

                FrequencyRangeWrapper f2 = new FrequencyRangeWrapper(s.MeasurementSettings.FrequencyRange);
                editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("FrequencyRange", this.resourceManager));
                editor.SetCellValue(workSheet, row++, 2, string.Concat(f2.Start, f2.StartUnit, " - ", f2.Stop, f2.StopUnit));
                row++;

                Params pw = (Params)s.MeasurementSettings.FrequencyStep;
                // WriteParameterFile takes row by reference and moves it past whatever it writes,
                // so the lines below continue after its output.
                WriteParameterFile(workSheet, pw, ref row);
                row++;
                row++;

                editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("MeasurementDistance", this.resourceManager));
                editor.SetCellValue(workSheet, row++, 2, ((MeasurementDistanceWrapper)new MeasurementDistanceWrapper(ms.MeasurementDistance)).DistanceString);
                row++;

                ReceiveAntennaWrapper rax = new ReceiveAntennaWrapper(ms.ReceiveAntenna);
                editor.SetCellValue(workSheet, row++, 1, Daltalix.Common.Utility.LocalizeString("ReceiveAntenna", this.resourceManager));
                editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("Start", this.resourceManager));
                editor.SetCellValue(workSheet, row++, 2, rax.MinString);
                editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("Stop", this.resourceManager));
                editor.SetCellValue(workSheet, row++, 2, rax.MaxString);
                editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("Theory", this.resourceManager));
                editor.SetCellValue(workSheet, row++, 2, rax.Theory);
                row++;

                TransmittAntennaWrapper transAntw = new TransmittAntennaWrapper(ms.TransmitAntenna);
                editor.SetCellValue(workSheet, row++, 1, Daltalix.Common.Utility.LocalizeString("TransmitAntenna", this.resourceManager));

                editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("Hl", this.resourceManager));
                editor.SetCellValue(workSheet, row++, 2, transAntw.HorizontalLowerString);
                editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("Hu", this.resourceManager));
                editor.SetCellValue(workSheet, row++, 2, transAntw.HorizontalUpperString);
                editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("Vl", this.resourceManager));
                editor.SetCellValue(workSheet, row++, 2, transAntw.VerticalLowerString);
                editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("Vu", this.resourceManager));
                editor.SetCellValue(workSheet, row++, 2, transAntw.VerticalUpperString);
                row++;

                pw = (Params)s.MeasurementSettings.Limit;
                WriteParameterFile(workSheet, pw, ref row);
                row++;
                row++;

                // The attenuator section, and its sheet, is written only when the attenuator's
                // custom name is not "None".
                if (!"None".Equals(((GenericPlugin)ms.ProtectiveAttenuator).getCustomName()))
                {
                    WriteFactorDataInvariant((GenericPlugin)ms.ProtectiveAttenuator, (object)this.protectiveattenuatorWorkSheet, typeof(ProtectiveAttenuatorWrapper));

                    string attenuatorName = Daltalix.Common.Utility.LocalizeString(((GenericPlugin)ms.ProtectiveAttenuator).getName(), this.resourceManager);
                    editor.SetCellValue(workSheet, row++, 1, attenuatorName);
                    editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("File", this.resourceManager));
                    // The file name is looked up under the localized attenuator name, so the key
                    // in factorFileNames has to match that localized string.
                    editor.SetCellValue(workSheet, row++, 2, this.factorFileNames[attenuatorName]);
                }

            }

        }

        /// <summary>
        /// Writes the device settings for Transmitter, Receiver and Mast, in that order.
        /// </summary>
        protected void WriteDeviceSettingsSheets()
        {
            PluginSettings s = (PluginSettings)this.pluginSettings;
            WriteDeviceSettings("Transmitter", s.MeasurementSettings.Transmitter);
            WriteDeviceSettings("Receiver", s.MeasurementSettings.Receiver);
            WriteDeviceSettings("Mast", s.MeasurementSettings.Mast);
        }

        /// <summary>
        /// Chooses factor sheets by standard. Dual antenna factor and Site Reference write to the
        /// other-factor sheet and delete both antenna factor sheets. The listed CISPR, ANSI and EN
        /// standards write transmit and receive antenna factors that are not "None". ANSI C63.5
        /// also writes the GSCF to the other-factor sheet.
        /// </summary>
        protected void WriteFactorsDataSheets()
        {
            MeasurementSettings ms = (MeasurementSettings)((PluginSettings)this.pluginSettings).MeasurementSettings;

            string standart = ((SettingsParameterWrapper)new SettingsGroupWrapper(ms.ScanNorm).GetParameter("Standard")).Value.ToString();
            bool otherFactorWritten = false;
            if ("ARC Dual Antenna Factor Method".Equals(standart))
            {
                WriteFactorData((GenericPlugin)ms.DualAntennaFactor, (object)this.otherafWorkSheet, typeof(DAFWrapper));
                editor.DeleteSheet(this.afrxWorkSheet);
                editor.DeleteSheet(this.aftxWorkSheet);
                otherFactorWritten = true;
            }

            // Both ANSI C63.5 names appear here and again below, so these standards fill the
            // antenna factor sheets and the GSCF sheet.
            if ("CISPR 16-1-4 (clause 5.7.1)".Equals(standart)
                    || "CISPR 16-1-4 ed.2-2007 (clause 5.7.1)".Equals(standart)
                    || "ANSI C63.4 (swept frequency)".Equals(standart)
                    || "ANSI C63.4-2003 (swept frequency)".Equals(standart)
                    || "EN 50147-2".Equals(standart)
                    || "EN 50147-2, 1996".Equals(standart)
                    || "ANSI C63.5 (GSCF)".Equals(standart)
                    || "ANSI C63.5-2005 (GSCF)".Equals(standart))
            {
                if (!"None".Equals(((GenericPlugin)ms.TransmitAntennaFactor).getCustomName()))
                {
                    WriteFactorData((GenericPlugin)ms.TransmitAntennaFactor, (object)this.aftxWorkSheet, typeof(AFWrapper));
                }

                if (!"None".Equals(((GenericPlugin)ms.ReceiveAntennaFactor).getCustomName()))
                {
                    WriteFactorData((GenericPlugin)ms.ReceiveAntennaFactor, (object)this.afrxWorkSheet, typeof(AFWrapper));
                }
            }

            if ("ANSI C63.5 (GSCF)".Equals(standart) || "ANSI C63.5-2005 (GSCF)".Equals(standart))
            {
                WriteFactorData((GenericPlugin)ms.GSCFactor, (object)this.otherafWorkSheet, typeof(DAFWrapper));
                otherFactorWritten = true;
            }

            if ("Site Reference Method".Equals(standart))
            {
                WriteFactorData((GenericPlugin)ms.SiteReferenceFactor, (object)this.otherafWorkSheet, typeof(DAFWrapper));
                editor.DeleteSheet(this.afrxWorkSheet);
                editor.DeleteSheet(this.aftxWorkSheet);
                otherFactorWritten = true;
            }

            // The other-factor sheet is kept only if one branch above wrote to it. For a standard
            // matching no branch, the antenna factor sheets stay in place without being filled.
            if (!otherFactorWritten)
            {
                editor.DeleteSheet(this.otherafWorkSheet);
            }

        }

        protected override void WriteLimitData(DataTable limitDefTable, double[] frequencies, object limitWorkSheet)
        {
            DataSet ds = (DataSet)pluginSettings.Data;

            // Without a Theoretical table, a limit sheet or frequencies, the sheet is left as the
            // template has it.
            if (!ds.Tables.Contains("Theoretical") || limitWorkSheet == null || frequencies == null)
            {
                return;
            }

            DataTable dataTheoryTable = ds.Tables["Theoretical"];

            List<string> dataTableNames = new List<string>();
            // Only theory columns that exist are kept, in the fixed order Hl, Hu, Vl, Vu. Each
            // kept column takes the next three sheet columns, so a missing Hl moves Hu to columns
            // 4 to 6.
            foreach (string dataTableName in new string[] { "Hl", "Hu", "Vl", "Vu" })
            {
                if (dataTheoryTable.Columns.Contains(dataTableName))
                {
                    dataTableNames.Add(dataTableName);
                }
            }

            // Data starts on row 2, and row 1 is never written.
            int rowLimit = 2;

            foreach (DataRow dataLimitRow in limitDefTable.Rows)
            {

                double freqStart = (double)dataLimitRow[Params.FREQSTART_COL];
                double freqStop = (double)dataLimitRow[Params.FREQSTOP_COL];
                double lowerLimit = (double)dataLimitRow["LowerLimit"];
                double upperLimit = (double)dataLimitRow["UpperLimit"];

                int i = 0;

                // Both range ends are inclusive. A frequency covered by two limit rows is written
                // twice, once for each row.
                foreach (double freq in frequencies)
                {
                    if (freqStart <= freq && freq <= freqStop)
                    {
                        editor.SetCellValue(limitWorkSheet, rowLimit, 1, freq);
                        editor.SetCellValue(limitWorkSheet, rowLimit, 2, lowerLimit);
                        editor.SetCellValue(limitWorkSheet, rowLimit, 3, upperLimit);

                        int j = 0;
                        foreach (string tableName in dataTableNames)
                        {
                            // Theory row i is read for frequencies[i], so the Theoretical table
                            // must have its rows in the same order as the frequency list.
                            double factor = (double)dataTheoryTable.Rows[i][tableName];

                            // For the first kept column (j = 0), the factor goes to column 4,
                            // factor plus upper limit to column 5, and factor plus lower limit to
                            // column 6. The next column uses 7 to 9.
                            editor.SetCellValue(limitWorkSheet, rowLimit, 4 + j, factor);

                            editor.SetCellValue(limitWorkSheet, rowLimit, 5 + j, factor + upperLimit);

                            editor.SetCellValue(limitWorkSheet, rowLimit, 6 + j, factor + lowerLimit);

                            j += 3;
                        }
                        rowLimit++;

                    }
                    // i counts every frequency, including those outside the range. With the range
                    // 30 to 200 and frequencies {30, 100, 300}, rows are written for i = 0 and 1,
                    // and 300 is skipped.
                    i++;
                }
            }
        }
    }
}
