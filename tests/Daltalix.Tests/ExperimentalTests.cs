using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using GemBox.Spreadsheet;
using Xunit;

namespace Daltalix.Tests
{
    /// <summary>
    /// The ExperimentalMeasurement plug-in as the program joins it: PluginsPool loads it from bin/measurement with the
    /// main application, the user's settings go into its settings, Start on its panel runs the engine over simulated
    /// instruments from the pool's drivers, and the main window's actions go through requestAction.
    /// </summary>
    public class ExperimentalTests
    {
        static readonly string Dll = Path.Combine(TestSupport.RepoBin, "measurement", "ExperimentalMeasurement",
            "Daltalix.Measurement.Plugins.ExperimentalMeasurement.dll");

        // a new measurement as File > New makes it: the pool's instance, registered with the main window
        static PluginBase NewMeasurement()
        {
            TestApp app = new TestApp();
            // Registering with the main window follows creation, as File > New does.
            PluginBase plugin = (PluginBase)new PluginsPool().CreateMeasurementInstanceFromFile(Dll, app);
            plugin.register(app);
            return plugin;
        }

        static dynamic Settings(PluginBase plugin)
        {
            // dynamic, because the settings' members are reached by name.
            return plugin.GetGenericSettings();
        }

        static IEnumerable<Control> Controls(Control parent)
        {
            // Depth-first, each parent before its children.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in Controls(c))
                    yield return child;
            }
        }

        static T Field<T>(object owner, Type type, string name)
        {
            // Private fields of a base class are not found through a derived type, so the
            // declaring type is passed; an unknown name throws.
            return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        static double[] Column(DataTable table, string column)
        {
            // The unboxing cast needs every cell to hold a double; DBNull throws.
            return table.Rows.Cast<DataRow>().Select(r => (double)r[column]).ToArray();
        }

        // a factor file in the antenna-factor text format, imported as the factor dialog does
        static void Factor(GenericPlugin factor, string name, string values)
        {
            string file = Path.Combine(TestSupport.NewDirectory(), name + ".txt");
            // Tab-separated, one "MHz<TAB>dB/m" pair per line after the header.
            File.WriteAllText(file, "f[MHz]\tAF[dB/m]\n" + values);
            factor.Settings.Data = new MeasurementImporter(new AFParser()).ImportMeasurementResultsDataSet(file);
            factor.Settings.DefaultResultId = "AF_r";
            factor.setCustomName(name);
        }

        // an ESCI receiver at GPIB 24 reading these levels at 30, 31 and 32 MHz, and an EMCONTROL mast at GPIB 25
        // that goes to each height written ("1ASK <cm>") and reports it ("1ACP?")
        static void Instruments(string levels)
        {
            // Three levels per trace, one for each frequency of 30-32 MHz.
            TestSupport.Instruments("[GPIB0::24::INSTR]\n*IDN? = Rohde&Schwarz,ESCI-3,100001/003,3.93\n*OPT? = B2\n"
                + "TRAC? TRACE1 = float32: " + levels + "\n"
                + "[GPIB0::25::INSTR]\n1:*IDN? = ETS-Lindgren,EMCONTROL 7006-001,1.0\n1ACP? = 100\nalias 1ACP? = 1ASK {}\n1ADIR? = 0\n");
        }

        // the user's settings: receiver and mast chosen on their panels, 30-32 MHz, receive antenna 100-200 cm
        // scanned in 50 cm steps, antenna factor and cable loss files
        static void SetUp(PluginBase plugin)
        {
            Field<pHWSettings>(plugin, typeof(BasicMeasurementGUILayout), "pReceiverSettings").SetDriver("ESCI-3 ROHDE&SCHWARZ Receiver", "GPIB", "24", null);
            Field<pHWSettings>(plugin, typeof(BasicMeasurementGUILayout), "pMastSettings").SetDriver("EMCONTROL 7006-001 ETS LINDGREN Mast", "GPIB", "25", "1");
            dynamic s = Settings(plugin).MeasurementSettings;
            new SettingsGroupWrapper(s.FrequencyRange).GetParameter("Stop").Value = "32 MHz";
            new SettingsGroupWrapper(s.ReceiveAntenna).GetParameter("Stop").Value = "200 cm";
            // 50 cm steps over 100-200 cm give heights 100, 150 and 200.
            new DeviceDescriptionWrapper(s.Mast.Description).GetParameter("HeightScan").Value = "50cm";
            Factor(s.ReceiveAntennaFactor, "af", "30\t10\n31\t11.5\n32\t12\n");
            Factor(s.CableLossFactor, "cable", "30\t1\n31\t1.5\n32\t2\n");
        }

        // the user selects the position and presses Start; the run ends when the button says Start again
        static List<string> Measure(PluginBase plugin, string positionID)
        {
            Settings(plugin).MeasurementGridStatus.CurrentPositionID = positionID;
            Button start = Controls(plugin).OfType<Button>().Single(b => b.Name == "btnStart");
            SynchronizationContext previous = SynchronizationContext.Current;
            // Engine callbacks posted to this context run on this thread while DoEvents pumps; the
            // previous context comes back in finally so later tests do not inherit it.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                return TestSupport.Answering(DialogResult.OK, () =>
                {
                    start.PerformClick();
                    // After 60 s the wait gives up and the assertions on the data fail instead of
                    // hanging.
                    DateTime end = DateTime.Now.AddSeconds(60);
                    // The run has ended when the button shows the localized "Start" again.
                    while (start.Text != Loader.getLanguageResource().GetString("Start") && DateTime.Now < end)
                    {
                        Application.DoEvents();
                        Thread.Sleep(5);
                    }
                });
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        [Fact]
        public void PoolListsTheMeasurementAndCreatesItForANewTab()
        {
            List<PluginDescription> found = null;
            TestSupport.Answering(DialogResult.OK, () =>
                found = new PluginsPool(Path.Combine(TestSupport.RepoBin, "measurement"), new TestApp()).PluginList);
            PluginDescription description = found.Single(d => d.Name == "ExperimentalMeasurement");
            Assert.StartsWith("1.1", description.Version);
            Assert.Equal(Loader.getLanguageResource().GetString("ExperimentalMeasurement_description"), description.Description);
            // No licence in the test environment.
            Assert.False(description.IsLicenceValid);

            PluginBase plugin = NewMeasurement();
            Assert.Equal("Experimental measurement", plugin.getCustomName());
            // A new measurement has these two positions.
            Assert.Equal(new[] { "Reference", "Measurement" },
                ((DataSet)plugin.getData()).Tables["Positions"].Rows.Cast<DataRow>().Select(r => (string)r["id"]));
            // the panels are bound to the settings: transmitter, receiver and mast
            Assert.Same(Settings(plugin).MeasurementSettings.Mast, Field<object>(
                Field<pHWSettings>(plugin, typeof(BasicMeasurementGUILayout), "pMastSettings"), typeof(pHWSettings), "deviceSetting"));
        }

        [Fact]
        public void HeightScanRunGivesTheDeviationAndFieldStrengthWorkedByHand()
        {
            PluginBase plugin = NewMeasurement();
            Instruments("-50.5,-42.25,-61");
            SetUp(plugin);
            Assert.Empty(Measure(plugin, "Reference"));
            Instruments("-55,-45.75,-60.5");
            Assert.Empty(Measure(plugin, "Measurement"));

            DataSet data = plugin.getData();
            // each height of the scan (100, 150, 200 cm) has its trace; the position keeps their maximum
            DataTable heights = data.Tables["Measurement_hs1"];
            // The first column is the frequency.
            Assert.Equal(new[] { "100", "150", "200" }, heights.Columns.Cast<DataColumn>().Skip(1).Select(c => c.Caption));
            Assert.Equal(new[] { -55, -45.75, -60.5 }, Column(data.Tables["Measurement"], "1"));
            // deviation = V_ref - V_meas: -50.5+55, -42.25+45.75, -61+60.5
            Assert.Equal(new[] { 4.5, 3.5, -0.5 }, Column(data.Tables["Measurement_r"], "1"));
            // field strength = V + 107 + AF + cable loss: -55+107+10+1, -45.75+107+11.5+1.5, -60.5+107+12+2
            Assert.Equal(new[] { 63, 74.25, 60.5 }, Column(data.Tables["Measurement_fieldstrength"], "1"));
            // Reference: -50.5+107+10+1 = 67.5, -42.25+107+11.5+1.5 = 77.75, -61+107+12+2 = 60.
            Assert.Equal(new[] { 67.5, 77.75, 60 }, Column(data.Tables["Reference_fieldstrength"], "1"));
            // A measurement locks the settings.
            Assert.True(Settings(plugin).MeasurementSettings.Locked);
        }

        [Fact]
        public void XlsImportGivesTheTracesWrittenIntoTheFile()
        {
            // column A the frequencies, each further column one trace under its position's name
            string file = Path.Combine(TestSupport.NewDirectory(), "levels.xls");
            ExcelFile xls = new ExcelFile();
            ExcelWorksheet sheet = xls.Worksheets.Add("Levels");
            object[][] rows =
            {
                new object[] { "f [MHz]", "Reference", "East", "West" },
                new object[] { 30.0, -50.5, -55.0, -57.25 },
                new object[] { 31.0, -42.25, -45.75, -44.0 },
                new object[] { 32.0, -61.0, -60.5, -63.5 },
            };
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    sheet.Cells[r, c].Value = rows[r][c];
            xls.SaveXls(file);

            PluginBase plugin = NewMeasurement();
            // Stop at 32 MHz matches the three frequencies of the file.
            new SettingsGroupWrapper(Settings(plugin).MeasurementSettings.FrequencyRange).GetParameter("Stop").Value = "32 MHz";
            List<string> boxes = AsAdvancedLicence(() => TestSupport.Answering(DialogResult.OK, () => plugin.ImportFromFile(file)));

            Assert.Empty(boxes);
            DataSet data = plugin.getData();
            // the first column goes to the reference, the others rename the positions after it and add what is missing
            Assert.Equal(new[] { "Reference", "East", "West" },
                data.Tables["Positions"].Rows.Cast<DataRow>().Select(r => (string)r["position"]));
            Assert.Equal(new[] { -50.5, -42.25, -61 }, Column(data.Tables["Reference"], "1"));
            Assert.Equal(new[] { -55, -45.75, -60.5 }, Column(data.Tables["Measurement"], "1"));
            // West becomes Measurement2; its deviation is V_ref - V: -50.5+57.25 = 6.75, -42.25+44
            // = 1.75, -61+63.5 = 2.5.
            Assert.Equal(new[] { -57.25, -44, -63.5 }, Column(data.Tables["Measurement2"], "1"));
            Assert.Equal(new double[] { 30, 31, 32 }, Column(data.Tables["Measurement2"], "x"));
            // and the deviations from the imported reference are computed
            Assert.Equal(new[] { 6.75, 1.75, 2.5 }, Column(data.Tables["Measurement2_r"], "1"));
        }

        [Fact]
        public void ImportIsRefusedWithoutTheAdvancedLicence()
        {
            PluginBase plugin = NewMeasurement();
            // Without the licence the action is answered as not supported.
            Assert.Equal(Actions.ACTIONNOTSUPPORTED_RESPONSE, plugin.requestAction(Actions.ImportMeasurement(), true).Name);

            string file = Path.Combine(TestSupport.NewDirectory(), "levels.xls");
            // The file is never created: the refusal comes before it would be read.
            List<string> boxes = TestSupport.Answering(DialogResult.OK, () => plugin.ImportFromFile(file));

            Assert.Single(boxes);       // errFunctionNotImplemented; the file is not read
            Assert.False(((DataSet)plugin.getData()).Tables.Contains("Reference"));
        }

        // the plug-in as a licence with the advanced feature set makes it (IsLicenceValid adds its name to this list)
        static T AsAdvancedLicence<T>(Func<T> action)
        {
            // A static list, so the licence holds for every plug-in until finally removes it.
            List<string> advanced = (List<string>)typeof(PluginBase).GetField("advancedMode", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            advanced.Add("ExperimentalMeasurement");
            try
            {
                return action();
            }
            finally
            {
                advanced.Remove("ExperimentalMeasurement");
            }
        }

        [Fact]
        public void HeightScanExportWritesTheLevelsPerHeight()
        {
            PluginBase plugin = NewMeasurement();
            Instruments("-50.5,-42.25,-61");
            SetUp(plugin);
            Assert.Empty(Measure(plugin, "Reference"));

            string file = Path.Combine(TestSupport.NewDirectory(), "heights.xls");
            // The action opens a save dialog; ChoosingFile types the name and accepts it.
            ChoosingFile(file, () => plugin.requestAction(Actions.ExportHeightScanData(), false));

            ExcelFile xls = new ExcelFile();
            xls.LoadXls(file);
            // one sheet per height-scan table: the frequencies and the level at each height (100, 150, 200 cm)
            ExcelWorksheet sheet = xls.Worksheets["Reference_hs1"];
            // Header row: "x", then each height as text.
            Assert.Equal(new object[] { "x", "100", "150", "200" }, Enumerable.Range(0, 4).Select(c => sheet.Cells[0, c].Value));
            // Row 2 is 31 MHz; the level is the same at every height because the simulated trace
            // does not depend on the mast.
            Assert.Equal(new object[] { 31.0, -42.25, -42.25, -42.25 }, Enumerable.Range(0, 4).Select(c => sheet.Cells[2, c].Value));
            Assert.Equal(new object[] { 32.0, -61.0, -61.0, -61.0 }, Enumerable.Range(0, 4).Select(c => sheet.Cells[3, c].Value));
        }

        [Fact]
        public void ReportFromTheEmbeddedTemplateHasTheDeviationAndFieldStrength()
        {
            PluginBase plugin = NewMeasurement();
            Instruments("-50.5,-42.25,-61");
            SetUp(plugin);
            Assert.Empty(Measure(plugin, "Reference"));
            Instruments("-55,-45.75,-60.5");
            Assert.Empty(Measure(plugin, "Measurement"));

            string file = Path.Combine(TestSupport.NewDirectory(), "report.xls");
            ChoosingFile(file, () => plugin.requestAction(Actions.Report(), false));

            ExcelFile xls = new ExcelFile();
            xls.LoadXls(file);
            // The first three cells of row r on the named sheet.
            Func<string, int, object[]> row = (name, r) => Enumerable.Range(0, 3).Select(c => xls.Worksheets[name].Cells[r, c].Value).ToArray();
            Assert.Equal(new object[] { "Frequency [MHz]", "Reference", "Measurement 1 [dB]" }, row("Deviation", 0));
            // The reference has no deviation from itself; -42.25+45.75 = 3.5.
            Assert.Equal(new object[] { 31.0, null, 3.5 }, row("Deviation", 2));
            Assert.Equal(new object[] { 31.0, 77.75, 74.25 }, row("Field Strength", 2));
            // Row 3 is 32 MHz, where the cable file gives 2 dB.
            Assert.Equal(new object[] { 32.0, 2.0, null }, row("Cable Loss", 3));
            Assert.Null(xls.Worksheets["Protective Attenuator"]);      // no attenuator file: its sheet goes
            Assert.Equal("EMCONTROL 7006-001", row("Mast", 11)[1]);
        }

        [Fact]
        public void MeasurementBeforeTheReferenceGetsItsFieldStrengthButNoDeviation()
        {
            PluginBase plugin = NewMeasurement();
            Instruments("-55,-45.75,-60.5");
            SetUp(plugin);

            Assert.Empty(Measure(plugin, "Measurement"));

            DataSet data = plugin.getData();
            // Without a reference no deviation table or result is made.
            Assert.False(data.Tables.Contains("Measurement_r"));
            Assert.Empty(data.Tables["Results"].Rows);
            Assert.Equal(new[] { 63, 74.25, 60.5 }, Column(data.Tables["Measurement_fieldstrength"], "1"));
        }

        [Fact]
        public void LayoutPictureTravelsWithTheMeasurementFiles()
        {
            string png = Path.Combine(TestSupport.NewDirectory(), "layout.png");
            // The size, not the pixels, is what the round trip checks.
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(40, 30))
                bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            PluginBase plugin = NewMeasurement();
            Controls(plugin).OfType<pPositionsViewImageLoading>().Single().MeasurementLayoutImages.SetPositionPicture("Reference", png);

            // what a .cmf carries beside the settings, and what opening it hands back to a new measurement
            string[] files = plugin.GetAdditionalDataFiles();
            PluginBase opened = NewMeasurement();
            opened.SetAdditionalDataFiles(files);

            Daltalix.Measurement.GUI.PositionPicture picture = Controls(opened).OfType<pPositionsViewImageLoading>().Single()
                .MeasurementLayoutImages.GetPostionPicture("Reference");
            Assert.Equal(new System.Drawing.Size(40, 30), picture.GetDefaultPicture().Image.Size);
            // Only the position given a picture has one.
            Assert.Null(Controls(opened).OfType<pPositionsViewImageLoading>().Single().MeasurementLayoutImages.GetPostionPicture("Measurement"));
        }

        [Fact]
        public void SavingWithoutLicenceWritesOnlyTheSessionTemplate()
        {
            PluginBase plugin = NewMeasurement();
            new SettingsGroupWrapper(Settings(plugin).MeasurementSettings.FrequencyRange).GetParameter("Stop").Value = "32 MHz";
            string file = Path.Combine(TestSupport.NewDirectory(), "saved.xml");

            // Without a licence the count is 1 and the chosen file is not written.
            Assert.Equal(1, plugin.SaveToXml(file));

            Assert.False(File.Exists(file));
            // the template keeps the settings (read back by File > New) with an empty data set
            PluginBase next = NewMeasurement();
            next.LoadFromXml(Paths.SESSION_DIR + "ExperimentalMeasurement.tpl");
            Assert.Equal(32.0, new FrequencyRangeWrapper(Settings(next).MeasurementSettings.FrequencyRange).Stop);
            Assert.Equal("ExperimentalMeasurement", next.getName());
        }

        // answers the file dialog the action opens with this file (Mono's dialog takes the name typed into its box)
        static void ChoosingFile(string file, Action action)
        {
            // A Forms timer ticks on this thread; the modal dialog's message loop runs it while
            // action() waits in ShowDialog.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // The name box is the one of exactly ComboBox type in DropDown style;
                        // Single throws on none or several.
                        Controls(form).OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                        // Every modal form open at the tick is answered this way.
                        form.AcceptButton.PerformClick();
                    }
                };
                timer.Start();
                action();
            }
        }
    }
}
