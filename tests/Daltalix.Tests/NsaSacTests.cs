using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using Xunit;

namespace Daltalix.Tests
{
    /// <summary>
    /// The NSA_SAC plug-in (094) as the program loads and drives it from bin/measurement/NSA_SAC: a "dir" run and a
    /// height-scan run of one position on simulated instruments, the NSA, its deviation and the report.
    /// </summary>
    public class NsaSacTests
    {

        /// <summary>
        /// The plug-in is loaded from the built bin folder, so these tests need the build output in
        /// place beforehand.
        /// </summary>
        static readonly string Dll = Path.Combine(TestSupport.RepoBin, "measurement", "NSA_SAC", "Daltalix.Measurement.Plugins.NSA_SAC.dll");
        /// <summary>
        /// These strings are written verbatim into the Standard parameter, so they must match the
        /// plug-in's choices exactly.
        /// </summary>
        const string Cispr = "CISPR 16-1-4 (clause 5.7.1)", AnsiC635 = "ANSI C63.5 (GSCF)";

        /// <summary>File > New: the plug-in created from its file with the main window as parent, the standard chosen.</summary>
        static dynamic NewPlugin(string standard)
        {
            dynamic plugin = new PluginsPool().CreateMeasurementInstanceFromFile(Dll, new TestApp());
            Assert.NotNull(plugin);
            new SettingsGroupWrapper((XmlElement)plugin.Settings.MeasurementSettings.ScanNorm).GetParameter("Standard").Value = standard;
            return plugin;
        }

        static XmlElement Description(DeviceDriverPool pool, string name, string type)
        {
            XmlDocument description = new XmlDocument();
            description.LoadXml(pool.GetDriverInstance(name, type).GetDescription());
            return description.DocumentElement;
        }

        static string DriverOf(DeviceDriverPool pool, string model)
        {
            // Takes the first driver whose model matches. Indexing [0] throws if none does.
            return (string)pool.DriverTable.Select("DEVICEMODEL = '" + model + "'")[0][DeviceDriverPool.DEVICENAME];
        }

        /// <summary>
        /// The instruments: an R&amp;S ESCI receiver at GPIB 18 whose scan gives these levels at 30, 31 and 32 MHz, and an
        /// ETS-Lindgren EMCONTROL mast at GPIB 8 (slot 1) that goes to the height it is sent and reports it.
        /// The plug-in's Receiver and Mast are set to them as the device panels set a chosen driver.
        /// </summary>
        static void Instruments(dynamic settings, string levels)
        {
            // One script holds both instruments. Calling this again replaces the receiver's
            // levels, so the next run reads the new ones.
            TestSupport.Instruments("[GPIB0::18::INSTR]\n*IDN? = Rohde&Schwarz,ESCI-3,100001/003,3.93\n*OPT? = B2\nTRAC? TRACE1 = float32: " + levels + "\n"
                + "[GPIB0::8::INSTR]\n1:*IDN? = ETS-Lindgren,EMCONTROL 7006-001,1.0\n1ACP? = 100\nalias 1ACP? = 1ASK {}\n1ADIR? = 0\n");
            DeviceDriverPool pool = new TestApp().GetAvailableDrivers();
            string receiverName = DriverOf(pool, "ESCI-3"), mastName = DriverOf(pool, "EMCONTROL 7006-001");
            DeviceSettings receiver = new DeviceSettings("Receiver", receiverName, Description(pool, receiverName, "Receiver"));
            receiver.Parameters = new SettingsFactory().getReceiverParams();
            new DeviceDescriptionWrapper(receiver.Description).GetParameter("IEC").Value = "18";
            settings.Receiver = receiver;
            DeviceSettings mast = new DeviceSettings("Mast", mastName, Description(pool, mastName, "Mast"));
            mast.Parameters = new SettingsFactory().getMastParams();
            DeviceDescriptionWrapper mastDescription = new DeviceDescriptionWrapper(mast.Description);
            // IEC and Slot match the mast entry of the script above.
            mastDescription.GetParameter("IEC").Value = "8";
            mastDescription.GetParameter("Slot").Value = "1";
            mastDescription.GetParameter("HeightScan").Value = "100";     // 1, 2, 3 and 4 m
            settings.Mast = mast;
        }

        /// <summary>A factor file of the test imported as the factor dialog imports it (its one result is the factor).</summary>
        static void Factor(GenericPlugin factor, MeasurementParser parser, string resultId, string text)
        {
            string file = Path.Combine(TestSupport.NewDirectory(), factor.getName() + ".txt");
            File.WriteAllText(file, text);
            factor.Settings.Data = new MeasurementImporter(parser).ImportMeasurementResultsDataSet(file);
            // Antenna files name their AF_r result. The position-type files (GSCF, site reference)
            // pass null and keep one column per position type.
            factor.Settings.DefaultResultId = resultId;
            factor.setCustomName(Path.GetFileNameWithoutExtension(file));
        }

        // 30 to 32 MHz (1 MHz steps); transmit antenna 10, 11, 12 dB/m, receive antenna 8, 8.5, 9 dB/m
        static void Settings(dynamic settings)
        {
            FrequencyRangeWrapper range = new FrequencyRangeWrapper((XmlElement)settings.FrequencyRange);
            range.SetStartFreq("30MHz");
            range.SetStopFreq("32MHz");
            // Both factors are interpolated between the two points: 11 and 8.5 dB/m at 31 MHz.
            Factor(settings.TransmitAntennaFactor, new AFParser(), "AF_r", "f[MHz]\tAF[dB/m]\n30\t10\n32\t12\n");
            Factor(settings.ReceiveAntennaFactor, new AFParser(), "AF_r", "f[MHz]\tAF[dB/m]\n30\t8\n32\t9\n");
        }

        static double[] Column(DataSet data, string table)
        {
            return data.Tables[table].Rows.Cast<DataRow>().Select(r => (double)r["1"]).ToArray();
        }

        /// <summary>Selects the position and presses Ctrl+M (Start) in the plug-in's tab; waits for the worker's end.</summary>
        static List<string> Measure(dynamic plugin, string position)
        {
            plugin.Settings.MeasurementGridStatus.CurrentPositionID = position;
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            bool done = false;
            try
            {
                return TestSupport.Answering(DialogResult.OK, () =>
                {
                    ((PluginBase)plugin).KeyDownHandler(plugin, new KeyEventArgs(Keys.Control | Keys.M));
                    MeasurementWorker worker = plugin.GetMeasurementWorker();
                    worker.MeasurementCompleted += (s, e) => done = true;
                    for (DateTime end = DateTime.Now.AddSeconds(60); !done && DateTime.Now < end; Thread.Sleep(5))
                        Application.DoEvents();
                    Assert.True(done);
                });
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        // "dir" at 90, 91, 92 dBµV, then the centre position (horizontal, lower: 1 m) at 56, 57.5, 59.5 dBµV at every height
        static DataSet DirAndCentre(dynamic plugin)
        {
            dynamic settings = plugin.Settings.MeasurementSettings;
            // The direct path must come first; a position measured before it is refused.
            Instruments(settings, "90,91,92");
            Assert.Empty(Measure(plugin, "dir"));
            Instruments(settings, "56,57.5,59.5");
            Assert.Empty(Measure(plugin, "Hlc"));
            return plugin.Settings.Data;
        }

        // the readings of the two runs above as a text measurement, imported (Measurement > Import)
        static DataSet Import(dynamic plugin)
        {
            string text = Path.Combine(TestSupport.NewDirectory(), "site.txt");
            // The same readings as DirAndCentre, in dBµV, so the imported and measured runs give
            // the same NSA: 16, 14 and 11.5 dB.
            File.WriteAllText(text, "f[MHz]\tdir[dBµV]\tHlc[dBµV]\n30\t90\t56\n31\t91\t57.5\n32\t92\t59.5\n");
            Assert.Empty(TestSupport.Answering(DialogResult.OK, () => plugin.ImportFromFile(text)));
            return plugin.Settings.Data;
        }

        [Fact]
        public void HeightScanOfDirAndCentreGivesTheCisprNsaAndDeviationWorkedByHand()
        {
            dynamic plugin = NewPlugin(Cispr);
            Settings(plugin.Settings.MeasurementSettings);

            DataSet data = DirAndCentre(plugin);

            Assert.Equal(new[] { 90.0, 91, 92 }, Column(data, "dir"));
            // the receive antenna went up the mast from 1 m to 4 m; the site level is the highest over the heights
            Assert.Equal(new[] { "100", "200", "300", "400" }, data.Tables["Hlc_hs1"].Columns.Cast<DataColumn>().Skip(1).Select(c => c.Caption));
            // Every height gives the same level here, so the highest level equals the reading.
            Assert.Equal(new[] { 56.0, 57.5, 59.5 }, Column(data, "Hlc"));
            // NSA = V_dir − V_site − AF_tx − AF_rx: 90 − 56 − 10 − 8 = 16; 91 − 57.5 − 11 − 8.5 = 14; 92 − 59.5 − 12 − 9 = 11.5
            Assert.Equal(new[] { 16.0, 14, 11.5 }, Column(data, "Hlc_r"));
            // theoretical NSA, horizontal, transmit antenna at 1 m, 3 m away, receive antenna scanned 1 m to 4 m:
            // 48.92 − 20·lg(f) − E_D,max with E_D,max = 3.5482, 3.7800, 4.0050 dB(µV/m): 15.8294, 15.3128, 14.8120 dB
            Assert.Equal(new[] { 15.8294, 15.3128, 14.812 }, data.Tables["Theoretical"].Rows.Cast<DataRow>().Select(r => Math.Round((double)r["Hl"], 4)));
            // deviation = theoretical − measured NSA
            Assert.Equal(new[] { -0.171, 1.313, 3.312 }, Column(data, "Hlc_dsa"));
            Assert.True((bool)data.Tables["Positions"].Select("id = 'Hlc'")[0]["finished"]);
        }

        [Fact]
        public void AnsiC635AddsTheGeometrySpecificCorrectionOfThePositionType()
        {
            dynamic plugin = NewPlugin(AnsiC635);
            dynamic settings = plugin.Settings.MeasurementSettings;
            Settings(settings);
            // GSCF per position type: Hl 1.5 dB at 30 MHz, 2.5 dB at 32 MHz (2 dB at 31 MHz); the others far off
            Factor(settings.GSCFactor, new DAFParser(), null, "f Hl Hu Vl Vu\n30 1.5 9 9 9\n32 2.5 9 9 9\n");

            DataSet data = DirAndCentre(plugin);

            // NSA = V_dir − V_site − AF_tx − AF_rx − GSCF: 16 − 1.5, 14 − 2, 11.5 − 2.5
            Assert.Equal(new[] { 14.5, 12, 9 }, Column(data, "Hlc_r"));
            // The theoretical NSA is unchanged by the GSCF: 15.8294 − 14.5 = 1.329, 15.3128 − 12 =
            // 3.313, 14.812 − 9 = 5.812.
            Assert.Equal(new[] { 1.329, 3.313, 5.812 }, Column(data, "Hlc_dsa"));
        }

        [Fact]
        public void ReportOfAnImportedMeasurementHoldsTheNsaAndDeviationInThePositionsColumn()
        {
            Paths.APPLICATIONDATA_DIR = TestSupport.NewDirectory() + Path.DirectorySeparatorChar;
            dynamic plugin = NewPlugin(Cispr);
            Settings(plugin.Settings.MeasurementSettings);
            Import(plugin);
            string dir = TestSupport.NewDirectory();
            // The custom name carries the full path; the report is written there with ".xls"
            // appended.
            plugin.setCustomName(Path.Combine(dir, "report"));

            // Measurement > Report (the main window asks the licence first; the plug-in's action runs behind it)
            XmlElement action = new XmlDocument().CreateElement("REPORTACTION");
            List<string> boxes = TestSupport.Answering(DialogResult.OK, () => plugin.requestAction(action, false));

            Assert.DoesNotContain("Error", boxes);
            XLSEditorGemBox saved = new XLSEditorGemBox();
            saved.OpenFile(Path.Combine(dir, "report.xls"));
            Func<string, int, int, object> cell = (sheet, row, col) => saved.GetCellValue(saved.GetSheet(sheet), row, col);
            int[] rows = { 2, 3, 4 };
            // the centre position, horizontal, lower (number 5 of the report's positions) is column F; a row per frequency
            Assert.Equal(new object[] { 30.0, 31.0, 32.0 }, rows.Select(r => cell("AN Measured", r, 1)));
            Assert.Equal(new object[] { 16.0, 14.0, 11.5 }, rows.Select(r => cell("AN Measured", r, 6)));
            Assert.Equal(new[] { 15.8294, 15.3128, 14.812 }, rows.Select(r => Math.Round((double)cell("AN Theoretical", r, 6), 4)));
            Assert.Equal(new object[] { -0.171, 1.313, 3.312 }, rows.Select(r => cell("Deviation", r, 6)));
            // Row 2 is 30 MHz: 90 dBµV direct, 56 dBµV site, then the two antenna factors 10 and 8
            // dB/m.
            Assert.Equal(new object[] { 90.0, 56.0, 10.0, 8.0 }, new[] { "V direct", "V site", "AF Tx", "AF Rx" }.Select(sheet => cell(sheet, 2, 6)));
            // limits: the theoretical NSA of the position type with the ±4 dB limit around it
            Assert.Equal(new[] { 30, -4, 4, 15.8294, 19.8294, 11.8294 }, Enumerable.Range(1, 6).Select(c => Math.Round((double)cell("Limits", 2, c), 4)));
            Assert.Null(saved.GetSheet("Other AF"));        // CISPR 16-1-4 uses no other factor
        }

        [Fact]
        public void TheoryForTheActualHeightsScansOnlyTheReceiveAntennasRange()
        {
            dynamic plugin = NewPlugin(Cispr);
            dynamic settings = plugin.Settings.MeasurementSettings;
            Settings(settings);
            SettingsGroupWrapper receiveAntenna = new SettingsGroupWrapper((XmlElement)settings.ReceiveAntenna);
            // A 200 cm stop shortens the receive scan to 1 m to 2 m. ActualHeights makes the
            // theory follow that range.
            receiveAntenna.GetParameter("Stop").Value = "200 cm";
            receiveAntenna.GetParameter("Theory").Value = "ActualHeights";

            DataSet data = Import(plugin);

            // E_D,max over 1 m to 2 m only: 2.8939, 3.1236, 3.3476 dB(µV/m), so 16.4837, 15.9691, 15.4694 dB
            Assert.Equal(new[] { 16.4837, 15.9691, 15.4694 }, data.Tables["Theoretical"].Rows.Cast<DataRow>().Select(r => Math.Round((double)r["Hl"], 4)));
            // The imported NSA is 16, 14 and 11.5 dB: 16.4837 − 16 = 0.484, 15.9691 − 14 = 1.969,
            // 15.4694 − 11.5 = 3.969.
            Assert.Equal(new[] { 0.484, 1.969, 3.969 }, Column(data, "Hlc_dsa"));
        }

        [Fact]
        public void SiteReferenceMethodGivesTheDeviationFromTheSiteReferenceAndNoNsa()
        {
            dynamic plugin = NewPlugin("Site Reference Method");
            dynamic settings = plugin.Settings.MeasurementSettings;
            // site reference attenuation per position type: Hl 33 dB at 30 MHz, 30 dB at 32 MHz (31.5 dB at 31 MHz)
            Factor(settings.SiteReferenceFactor, new GSCFParser(), null, "f;Hl;Hu;Vl;Vu\n30;33;0;0;0\n32;30;0;0;0\n");

            DataSet data = Import(plugin);

            // deviation = V_dir − V_site − SR: 34 − 33, 33.5 − 31.5, 32.5 − 30
            Assert.Equal(new[] { 1.0, 2, 2.5 }, Column(data, "Hlc_dsa"));
            Assert.All(Column(data, "Hlc_r"), v => Assert.True(double.IsNaN(v)));
        }

        [Fact]
        public void PositionBeforeTheDirectPathIsRefused()
        {
            dynamic plugin = NewPlugin(Cispr);
            Settings(plugin.Settings.MeasurementSettings);
            plugin.Settings.MeasurementGridStatus.CurrentPositionID = "Hlc";

            List<string> boxes = TestSupport.Answering(DialogResult.OK, () => ((PluginBase)plugin).KeyDownHandler(plugin, new KeyEventArgs(Keys.Control | Keys.M)));

            Assert.Equal(new[] { "Info" }, boxes);      // errReferenceMeasurementFirst
            Assert.False(plugin.Settings.Data.Tables.Contains("Hlc"));
            Assert.False(plugin.Settings.MeasurementSettings.Locked);     // the refused first run leaves the settings open
        }

        [Fact]
        public void SavedMeasurementOpensWithItsSettingsAndReadingsAndTheTemplateWithoutReadings()
        {
            // A fresh session folder; saving writes the NSA_SAC.tpl template there.
            Paths.SESSION_DIR = TestSupport.NewDirectory() + Path.DirectorySeparatorChar;
            dynamic plugin = NewPlugin(Cispr);
            Settings(plugin.Settings.MeasurementSettings);
            new SettingsGroupWrapper((XmlElement)plugin.Settings.MeasurementSettings.ReceiveAntenna).GetParameter("Theory").Value = "ActualHeights";
            Import(plugin);
            string file = Path.Combine(TestSupport.NewDirectory(), "nsa.xml");

            // A return of 1 with no file written is the Demo refusal of the measurement itself.
            Assert.Equal(1, (int)plugin.SaveToXml(file));      // Demo: the session template only, the measurement is refused
            Assert.False(File.Exists(file));
            // Writes the settings directly, so the measurement file can still be opened below.
            Daltalix.Plugins.Utils.SaveToXml(file, plugin.Settings, ((object)plugin.Settings).GetType());     // behind the licence check

            // Both files restore the standard, the theory and the factors; only the measurement
            // carries the results (Hlc_r).
            foreach (string saved in new[] { file, Paths.SESSION_DIR + "NSA_SAC.tpl" })
            {
                dynamic opened = new PluginsPool().CreateMeasurementInstanceFromFile(Dll, new TestApp());
                opened.LoadFromXml(saved);
                dynamic settings = opened.Settings.MeasurementSettings;
                Assert.Equal(Cispr, new SettingsGroupWrapper((XmlElement)settings.ScanNorm).GetParameter("Standard").Value);
                Assert.Equal("ActualHeights", new SettingsGroupWrapper((XmlElement)settings.ReceiveAntenna).GetParameter("Theory").Value);
                // 10 dB/m at 30 MHz shows that the factor data, not only its name, was saved.
                Assert.Equal(10.0, new AFWrapper(settings.TransmitAntennaFactor).GetValueForFrequency(30.0));
                Assert.Equal(saved == file, ((DataSet)opened.Settings.Data).Tables.Contains("Hlc_r"));
            }
        }

        [Fact]
        public void PoolListsNsaSacAndNewMeasurementShowsTheSettingsOfItsStandard()
        {
            PluginsPool pool = new PluginsPool(Path.Combine(TestSupport.RepoBin, "measurement"), new TestApp());

            PluginDescription description = pool.PluginList.Single(p => p.Name == "NSA_SAC");
            Assert.StartsWith("1.2 ", description.Version);
            Assert.False(description.IsLicenceValid);       // no licence under Mono: Demo
            dynamic plugin = pool.CreateMeasurementInstanceFromFile(description.Dllpath, new TestApp());
            // NSA_SAC has 21 positions, where NSA_FAR has 31.
            Assert.Equal(21, ((DataTable)plugin.Settings.Data.Tables["Positions"]).Rows.Count);
            // the settings grid: the standard, the antenna factor files it uses, then the ranges, antennas, limit, attenuator
            object parameters = typeof(Daltalix.Measurement.Gui.pMeasurementSettings).GetField("pParameters", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(((object)plugin).GetType().GetField("pMsmntSettings", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(plugin));
            ArrayList grid = (ArrayList)parameters.GetType().GetProperty("GridData").GetValue(parameters);
            // a new measurement is made by the standard its description names
            string standard = (string)new SettingsGroupWrapper((XmlElement)plugin.getMeasurementInfo()).GetParameter("Standard").Value;
            // This plug-in was made by the pool, not NewPlugin, so the standard is the one its
            // description names.
            Assert.Equal("ANSI C63.4 (swept frequency)", standard);
            Assert.Equal(standard, ((SettingsGroupWrapper)grid[0]).GetParameter("Standard").Value);
            // The factor holders are listed in grid order.
            Assert.Equal(new[] { "TransmitAntennaFactor", "ReceiveAntennaFactor", "ProtectiveAttenuator" }, grid.OfType<FFSholder>().Select(f => f.getGenericMeasurement().getName()));
            // The eighth grid entry is the group with the height parameters. Inserting an entry
            // before it moves this index.
            Assert.Equal(new[] { "Start", "Stop", "HeightScan", "Movement", "Theory" }, ((SettingsGroupWrapper)grid[7]).Parameters.Select(p => p.Name));
        }
    }
}
