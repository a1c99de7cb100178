/*
 * Builds the cable-loss Excel report by extracting an embedded .xls template, filling its sheets
 * and relying on helpers from the base report class. Create stores the settings, copies the
 * template into the application data directory and opens it. It then fetches each worksheet by
 * name into shared fields, which every later writer uses, and calls UpdateUI and then WriteSheets.
 * WriteSheets fixes the order in which sheets are written and advances the splash progress. Any
 * exception quits the editor, shows a localized error and is logged, while the finally block
 * closes the splash whether or not creation succeeded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Resources;
using Daltalix.Common;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Plugins;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Hardware.Common;

namespace Daltalix.Measurement.Plugins.CableLoss
{
    public class ReportExcelCableLoss : Daltalix.Measurement.Report.ReportExcelDM
    {
        /// <summary>
        /// Sheet names that Create passes to GetSheet to fetch the attenuation and V cable
        /// worksheets from the template.
        /// </summary>
        protected const string ANMEASURED_SHEET = "Attenuation";
        protected const string VSITE_SHEET = "V cable";

        /// <summary>
        /// The row counter i walks down the settings sheet. The frequency range goes on row 1, a
        /// blank row follows, then the step rows, then one factor-file block per entry.
        /// </summary>
        protected override void WriteMeasurementSettings(object workSheet)
        {
            // Writes nothing when either the settings or the target sheet is missing.
            if (this.pluginSettings == null || workSheet == null)
            {
                return;
            }

            int i = 1;
            PluginSettings pluginSettings = (PluginSettings)this.pluginSettings;
            MeasurementSettings meassetts = pluginSettings.MeasurementSettings;

            // Write frequency range
            FrequencyRangeWrapper fr = new FrequencyRangeWrapper(meassetts.FrequencyRange);
            editor.SetCellValue(workSheet, i, 1, Daltalix.Common.Utility.LocalizeString("FrequencyRange", resourceManager));
            // The post-increment writes the range on row 1 and moves i to 2, and the next line
            // leaves row 2 blank.
            editor.SetCellValue(workSheet, i++, 2, string.Concat(fr.Start, fr.StartUnit, " - ", fr.Stop, fr.StopUnit));
            i++;

            // Write frequency step
            WriteParameterFile(workSheet, meassetts.FrequencyStep, ref i);
            i++;

            // Protective attenuator
            if (meassetts.ProtectiveAttenuator.getCustomName() != "None")
            {
                WriteFactorDataInvariant(meassetts.ProtectiveAttenuator, protectiveattenuatorWorkSheet, typeof(ProtectiveAttenuatorWrapper));
                // Set after the data is written, so cell (1,2) ends up holding the localized
                // "Value" header.
                editor.SetCellValue(protectiveattenuatorWorkSheet, 1, 2, Daltalix.Common.Utility.LocalizeString("Value", resourceManager));
            }
            else
            {
                editor.DeleteSheet(protectiveattenuatorWorkSheet);
            }

            // Each entry skips two rows, writes the key on one row, then the localized "File"
            // label and the file name on the next. For example, with i = 5 the key lands on row 7,
            // the file on row 8, and i becomes 9.
            foreach (KeyValuePair<string, string> entry in factorFileNames)
            {
                i += 2;
                editor.SetCellValue(workSheet, i++, 1, entry.Key);
                editor.SetCellValue(workSheet, i, 1, Daltalix.Common.Utility.LocalizeString("File", resourceManager));
                editor.SetCellValue(workSheet, i++, 2, entry.Value);
            }
        }

        public override void Create(GenericSettings pluginSettings)
        {
            try
            {
                this.reportFinished = false;
                this.pluginSettings = pluginSettings;

                // Extract report template
                Assembly assembly = Assembly.GetExecutingAssembly();
                // The template must be embedded under a resource path built from the plugin name.
                string resource = "Daltalix.Measurement.Plugins." + pluginSettings.Name + ".report.reporttemplate.xls";
                Stream stream = assembly.GetManifestResourceStream(resource);
                templatePath = Paths.APPLICATIONDATA_DIR + "reporttemplate.xls";
                FileOperations.WriteStreamToFile(stream, templatePath);

                
                editor.OpenFile(templatePath);
                vdirectWorkSheet = editor.GetSheet("V direct");
                vsiteWorkSheet = editor.GetSheet(ReportExcelCableLoss.VSITE_SHEET);
                anmeasurementWorkSheet = editor.GetSheet(ReportExcelCableLoss.ANMEASURED_SHEET);
                protectiveattenuatorWorkSheet = editor.GetSheet("Protective Attenuator");

                measurementInfoWorksheet = editor.GetSheet("Measurement Info");
                measurementSettingsWorksheet = editor.GetSheet("Measurement Settings");

                // Headers and sheet names are set before WriteSheets fills in the data.
                UpdateUI();

                WriteSheets();

                // Activating the attenuation sheet makes the report open on it.
                editor.ActivateSheet(anmeasurementWorkSheet);

                // Set to true only when every step above has succeeded.
                this.reportFinished = true;
            }
            catch (Exception e)
            {
                editor.Quit();
                // Show report creation error message
                Messages.Error(Daltalix.Common.Utility.LocalizeString("errReportCreation", resourceManager) + Environment.NewLine + e.Message);

                Log.Error("Report creation error.", e);                
            }
            finally
            {
                SplashProgress.CloseSplash();
            }
        }


        protected virtual void WriteSheets()
        {
            // The frequencies are stored in a field before any sheet is written.
            this.frequencies = this.GetFrequencies();
            SplashProgress.StartSplash(resourceManager.GetString("CreatingReport") + " ...");

            // Write measurement Info to file
            WriteMeasurementInfo(measurementInfoWorksheet);
            SplashProgress.SetProgress(15);

            // Write V direct position names and data
            WriteVDirect();
            WritePositionNames(vdirectWorkSheet);
            SplashProgress.SetProgress(30);

            // Write V site position names and data
            WritePositionsData("Traces", (string)string.Empty, vsiteWorkSheet);
            WritePositionNames(vsiteWorkSheet);
            SplashProgress.SetProgress(50);

            // Write A nmeasured values
            WritePositionsData("Results", "_r", anmeasurementWorkSheet);
            WritePositionNames(anmeasurementWorkSheet);
            SplashProgress.SetProgress(70);

            // Write measurement settings to file
            WriteMeasurementSettings(measurementSettingsWorksheet);
            SplashProgress.SetProgress(90);

            WriteDeviceSettings();
            SplashProgress.SetProgress(100);
        }

        protected override void UpdateUI()
        {
            // The same MHz frequency header is written to the V direct, attenuation and protective
            // attenuator sheets.
            string unitFrequency = Daltalix.Common.Utility.LocalizeString("Frequency", resourceManager) + " [MHz]";
            editor.SetCellValue(vdirectWorkSheet, 1, 1, unitFrequency);
            editor.SetSheetName(measurementInfoWorksheet, Daltalix.Common.Utility.LocalizeString("MeasurementInfo", resourceManager));
            editor.SetSheetName(measurementSettingsWorksheet, Daltalix.Common.Utility.LocalizeString("MeasurementSettings", resourceManager));
            editor.SetCellValue(anmeasurementWorkSheet, 1, 1, unitFrequency);
            editor.SetCellValue(protectiveattenuatorWorkSheet, 1, 1, unitFrequency);
        }

        protected override void WriteDeviceSettings()
        {
            PluginSettings pluginSettings = (PluginSettings)this.pluginSettings;
            MeasurementSettings meassetts = pluginSettings.MeasurementSettings;

            // Write Reciever device settings
            WriteDeviceSettings("Receiver", meassetts.Receiver);
            WriteDeviceSettings("Transmitter", meassetts.Transmitter);
        }

        /// <summary>
        /// An empty override, so this hook writes no factor data; the protective attenuator is
        /// written from WriteMeasurementSettings instead.
        /// </summary>
        protected override void WriteFactorsData()
        {
        }

    }
}
