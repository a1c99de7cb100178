/*
 * Builds an Excel report for an experimental measurement from an .xls template embedded in the
 * calling assembly. Create writes that template to disk and opens it. It then looks up each
 * worksheet by name into fields. UpdateUI relabels headers and tabs, and WriteSheets fills the
 * sheets in a fixed order while advancing a splash progress bar. Any exception quits the editor,
 * shows a localized error and logs it, and the splash is closed in every case.
 */
using System;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Report;
using Daltalix.Plugins;
using System.Reflection;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public class ReportExcelExperimentalMeasurement : ReportExcelDM
    {
        /// <summary>
        /// Tab names passed to editor.GetSheet in Create; the "Deviation" sheet feeds
        /// anmeasurementWorkSheet, which is the sheet activated once the report is done.
        /// </summary>
        protected const string ANMEASURED_SHEET = "Deviation";
        protected const string VSITE_SHEET = "Measurements";
        protected const string FIELDSTRENGTH_SHEET = "Field Strength";
        protected const string RECEIVEANTENNAFACTOR_SHEET = "Antenna Factor";
        protected const string CABLELOSS_SHEET = "Cable Loss";
        /// <summary>
        /// Sheet handles stay null until Create looks them up; writeFactor does nothing for a null
        /// sheet.
        /// </summary>
        protected object fieldStrengthWorkSheet;
        protected object antennaFactorWorkSheet;
        protected object cableLossWorkSheet;

        protected override void WriteMeasurementSettings(object workSheet)
        {
            // Nothing is written unless both the settings and the target sheet exist.
            if (pluginSettings != null && workSheet != null)
            {
                int counter = 1;
                PluginSettings settings = (PluginSettings)pluginSettings;
                MeasurementSettings s = settings.MeasurementSettings;
                {
                    FrequencyRangeWrapper fr = new FrequencyRangeWrapper(s.FrequencyRange);
                    editor.SetCellValue(workSheet, counter, 1, Daltalix.Common.Utility.LocalizeString("FrequencyRange", resourceManager));
                    editor.SetCellValue(workSheet, counter++, 2, string.Concat(fr.Start, fr.StartUnit, " - ", fr.Stop, fr.StopUnit));
                    counter++;
                }
                Params p = (Params)s.FrequencyStep;
                // WriteParameterFile moves counter forward by reference; the three increments
                // after it leave blank rows.
                WriteParameterFile(workSheet, p, ref counter);
                counter++;
                counter++;
                counter++;
                { 
                    ReceiveAntennaWrapper ra = new ReceiveAntennaWrapper(s.ReceiveAntenna);
                    // Receive antenna heading at row r, then Start, Stop, HeightScan and Movement
                    // at r+1 to r+4. Counter ends at r+5, and the two blanks put factor file names
                    // at r+7.
                    editor.SetCellValue(workSheet, counter++, 1, Daltalix.Common.Utility.LocalizeString("ReceiveAntenna", resourceManager));
                    {
                        editor.SetCellValue(workSheet, counter, 1, Daltalix.Common.Utility.LocalizeString("Start", resourceManager));
                        editor.SetCellValue(workSheet, counter++, 2, ra.MinString);
                        editor.SetCellValue(workSheet, counter, 1, Daltalix.Common.Utility.LocalizeString("Stop", resourceManager));
                        editor.SetCellValue(workSheet, counter++, 2, ra.MaxString);
                        editor.SetCellValue(workSheet, counter, 1, Daltalix.Common.Utility.LocalizeString("HeightScan", resourceManager));
                        editor.SetCellValue(workSheet, counter++, 2, ra.Heightscan.ToString());
                        editor.SetCellValue(workSheet, counter, 1, Daltalix.Common.Utility.LocalizeString("Movement", resourceManager));
                        editor.SetCellValue(workSheet, counter++, 2, ra.MastMovementType.ToString());
                    }
                }
                counter++;
                counter++;
                // counter is passed by value, so rows written here are not counted back.
                writeFactorFileNames(workSheet, counter);
            }
        }

        public override void Create(GenericSettings pluginSettings)
        {
            try
            {
                // Stays false if any step below throws, since it is only set true after every
                // sheet is written.
                reportFinished = false;
                this.pluginSettings = pluginSettings;

                // The template comes from the assembly that called Create. A Name of "X" gives
                // "Daltalix.Measurement.Plugins.X.report.reporttemplate.xls".
                Assembly a = Assembly.GetCallingAssembly();
                string name =
                    "Daltalix.Measurement.Plugins." + pluginSettings.Name + ".report.reporttemplate.xls";

                //Save the template as .xls
                FileOperations.WriteStreamToFile(a.GetManifestResourceStream(name), templatePath);

                editor.OpenFile(templatePath);
                vsiteWorkSheet = editor.GetSheet(VSITE_SHEET);
                fieldStrengthWorkSheet = editor.GetSheet(FIELDSTRENGTH_SHEET);
                anmeasurementWorkSheet = editor.GetSheet(ANMEASURED_SHEET);
                antennaFactorWorkSheet = editor.GetSheet(RECEIVEANTENNAFACTOR_SHEET);
                cableLossWorkSheet = editor.GetSheet(CABLELOSS_SHEET);
                protectiveattenuatorWorkSheet = editor.GetSheet("Protective Attenuator");
                measurementInfoWorksheet = editor.GetSheet("Measurement Info");
                measurementSettingsWorksheet = editor.GetSheet("Measurement Settings");
                // Runs after all sheets are looked up by their template names, because it uses the
                // fields and renames two tabs.
                UpdateUI();
                WriteSheets();

                editor.ActivateSheet(anmeasurementWorkSheet);
                reportFinished = true;
            }
            catch (Exception e)
            {
                editor.Quit();
                Messages.Error(Daltalix.Common.Utility.LocalizeString("errReportCreation", resourceManager) + Environment.NewLine + e.Message);
                Log.Error("Report creation error.", e);
            }
            finally
            {
                // Closes the splash started in WriteSheets on success and on failure alike.
                SplashProgress.CloseSplash();
            }
        }

        /// <summary>
        /// Sets frequencies before any sheet is written. The progress values 15 to 100 mark each
        /// stage. Traces go with suffix "", results with "_r", and field strength with
        /// "_fieldstrength". Each sheet gets its data first and then its position names with units.
        /// </summary>
        protected virtual void WriteSheets()
        {
            frequencies = GetFrequencies();
            SplashProgress.StartSplash(resourceManager.GetString("CreatingReport") + " ...");
            WriteMeasurementInfo(measurementInfoWorksheet);
            SplashProgress.SetProgress(15);
            WritePositionsData("Traces", "", vsiteWorkSheet);
            WritePositionNamesWithUnits("Traces", "", vsiteWorkSheet);
            SplashProgress.SetProgress(35);
            WritePositionsData("Results", "_r", anmeasurementWorkSheet);
            WritePositionNamesWithUnits("Results", "_r", anmeasurementWorkSheet);
            SplashProgress.SetProgress(45);
            WritePositionsData("_fieldstrength", "_fieldstrength", fieldStrengthWorkSheet);
            WritePositionNamesWithUnits("_fieldstrength", "_fieldstrength", fieldStrengthWorkSheet);
            SplashProgress.SetProgress(60);
            WriteFactorsData();
            SplashProgress.SetProgress(70);
            WriteMeasurementSettings(measurementSettingsWorksheet);
            SplashProgress.SetProgress(90);
            WriteDeviceSettings();
            SplashProgress.SetProgress(100);
        }

        protected override void UpdateUI()
        {
            // Cell (1,1) of the deviation and protective attenuator sheets gets the localized
            // "Frequency [MHz]" header.
            string line = (Daltalix.Common.Utility.LocalizeString("Frequency", resourceManager)) + " [MHz]";
            editor.SetCellValue(anmeasurementWorkSheet, 1, 1, line);
            editor.SetCellValue(protectiveattenuatorWorkSheet, 1, 1, line);
            // Renaming these tabs is safe here because Create has already fetched them under their
            // untranslated names.
            editor.SetSheetName(measurementInfoWorksheet, Daltalix.Common.Utility.LocalizeString("MeasurementInfo", resourceManager));
            editor.SetSheetName(measurementSettingsWorksheet, Daltalix.Common.Utility.LocalizeString("MeasurementSettings", resourceManager));
        }

        /// <summary>
        /// Writes the Receiver, Transmitter and Mast settings, in that order.
        /// </summary>
        protected override void WriteDeviceSettings()
        {
            PluginSettings p = (PluginSettings)pluginSettings;

            WriteDeviceSettings("Receiver", p.MeasurementSettings.Receiver);
            WriteDeviceSettings("Transmitter", p.MeasurementSettings.Transmitter);
            WriteDeviceSettings("Mast", p.MeasurementSettings.Mast);
        }

        protected override void WriteFactorsData()
        {
            // The antenna factor and cable loss both use AFWrapper; only the protective attenuator
            // has its own wrapper type.
            MeasurementSettings s = (MeasurementSettings)((PluginSettings)pluginSettings).MeasurementSettings;
            writeFactor(antennaFactorWorkSheet, s.ReceiveAntennaFactor, typeof(AFWrapper));
            writeFactor(cableLossWorkSheet, s.CableLossFactor, typeof(AFWrapper));
            writeFactor(protectiveattenuatorWorkSheet, s.ProtectiveAttenuator, typeof(ProtectiveAttenuatorWrapper));
        }

        /// <summary>
        /// A null sheet or factor leaves the sheet untouched. A factor whose custom name is "None"
        /// removes its sheet from the report. Any other factor has its data written through the
        /// given wrapper type.
        /// </summary>
        protected void writeFactor(object workSheet, GenericPlugin factor, Type factorWrapperType)
        {
            if (workSheet != null && factor != null)
            {
                if (factor.getCustomName() != "None")
                {
                    WriteFactorDataInvariant(factor, workSheet, factorWrapperType);
                }
                else
                {
                    editor.DeleteSheet(workSheet);
                }
            }
        }
    }
}
