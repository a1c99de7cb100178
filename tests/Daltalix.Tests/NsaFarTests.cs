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
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using Xunit;

namespace Daltalix.Tests
{
    /// <summary>The NSA_FAR plug-in (093) as the program loads and drives it: from bin/measurement/NSA_FAR.</summary>
    public class NsaFarTests
    {

        /// <summary>
        /// The plug-in is loaded from the built bin folder, so these tests need the build output in
        /// place beforehand.
        /// </summary>
        static readonly string Dll = Path.Combine(TestSupport.RepoBin, "measurement", "NSA_FAR", "Daltalix.Measurement.Plugins.NSA_FAR.dll");
        /// <summary>
        /// These strings are written verbatim into the Standard parameter, so they must match the
        /// plug-in's choices character for character.
        /// </summary>
        const string NsaMethod = "CISPR 16-1-4 (NSA method)", SiteReference = "CISPR 16-1-4 (Site Reference)";

        /// <summary>File > New: the plug-in created from its file with the main window as parent, the standard chosen.</summary>
        static dynamic NewPlugin(string standard)
        {
            dynamic plugin = new PluginsPool().CreateMeasurementInstanceFromFile(Dll, new TestApp());
            Assert.NotNull(plugin);
            // The standard is set right after creation, before any factor or reading is added, as
            // the user picks it on a new measurement.
            new SettingsGroupWrapper((System.Xml.XmlElement)plugin.Settings.MeasurementSettings.ScanNorm).GetParameter("Standard").Value = standard;
            return plugin;
        }

        /// <summary>A factor file of the test imported as the factor dialog imports it (its one result is the factor).</summary>
        static void Factor(GenericPlugin factor, MeasurementParser parser, string text)
        {
            // Each factor gets a file in a fresh directory, named after the factor, so the two
            // antenna files of one test never overwrite each other.
            string file = Path.Combine(TestSupport.NewDirectory(), factor.getName() + ".txt");
            File.WriteAllText(file, text);
            factor.Settings.Data = new MeasurementImporter(parser).ImportMeasurementResultsDataSet(file);
            // Both antenna files are imported with the same parser, so the factor always reads its
            // AF_r result.
            factor.Settings.DefaultResultId = "AF_r";
            factor.setCustomName(Path.GetFileNameWithoutExtension(file));
        }

        // transmit antenna 10 dB/m at 30 MHz, 12 at 32; receive antenna 8 and 9 (31 MHz lies between: 11 and 8.5)
        static void AntennaFactors(dynamic settings)
        {
            Factor(settings.TransmitAntennaFactor, new AFParser(), "f[MHz]\tAF[dB/m]\n30\t10\n32\t12\n");
            Factor(settings.ReceiveAntennaFactor, new AFParser(), "f[MHz]\tAF[dB/m]\n30\t8\n32\t9\n");
        }

        static double[] Column(DataSet data, string table)
        {
            // Reads column "1" of each row as a double, one row per frequency. A missing value
            // there would fail the cast.
            return data.Tables[table].Rows.Cast<DataRow>().Select(r => (double)r["1"]).ToArray();
        }

        /// <summary>Selects the position and presses Ctrl+M (Start) in the plug-in's tab; waits for the worker's end.</summary>
        static List<string> Measure(dynamic plugin, string position)
        {
            // Ctrl+M measures the selected position, so the position has to be chosen before the
            // key press.
            plugin.Settings.MeasurementGridStatus.CurrentPositionID = position;
            SynchronizationContext previous = SynchronizationContext.Current;
            // Work that the worker posts through the current context then runs on this thread
            // while DoEvents pumps messages. The finally block restores the previous context for
            // the other tests on this thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            bool done = false;
            try
            {
                // Answering replies OK to every box shown while the action runs and returns the
                // list of boxes. An empty list means no box appeared.
                return TestSupport.Answering(DialogResult.OK, () =>
                {
                    ((PluginBase)plugin).KeyDownHandler(plugin, new KeyEventArgs(Keys.Control | Keys.M));
                    MeasurementWorker worker = plugin.GetMeasurementWorker();
                    // The handler is attached after Start. The wait below relies on completion
                    // being raised later, while messages are pumped.
                    worker.MeasurementCompleted += (s, e) => done = true;
                    // Polls every 5 ms for at most 60 s, so a worker that never ends fails the
                    // test instead of hanging it.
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

        // an R&S ESCI receiver at GPIB 18 whose scan gives these levels at 30, 31 and 32 MHz
        static void Receiver(dynamic settings, string levels)
        {
            // The simulated receiver answers at GPIB address 18 and returns the given
            // comma-separated levels as its trace. Calling this again replaces the levels, so the
            // next run reads the new ones.
            TestSupport.Instruments("[GPIB0::18::INSTR]\n*IDN? = Rohde&Schwarz,ESCI-3,100001/003,3.93\n*OPT? = B2\nTRAC? TRACE1 = float32: " + levels + "\n");
            DeviceDriverPool pool = new TestApp().GetAvailableDrivers();
            // Takes the first driver whose model matches the identity above. Indexing [0] throws
            // if no driver has that model.
            string name = (string)pool.DriverTable.Select("DEVICEMODEL = 'ESCI-3'")[0][DeviceDriverPool.DEVICENAME];
            System.Xml.XmlDocument description = new System.Xml.XmlDocument();
            description.LoadXml(pool.GetDriverInstance(name, "Receiver").GetDescription());
            DeviceSettings receiver = new DeviceSettings("Receiver", name, description.DocumentElement);
            receiver.Parameters = new SettingsFactory().getReceiverParams();
            // The IEC address has to match the GPIB address of the simulated receiver.
            new DeviceDescriptionWrapper(receiver.Description).GetParameter("IEC").Value = "18";
            settings.Receiver = receiver;
        }

        static void Range(dynamic settings)
        {
            FrequencyRangeWrapper range = new FrequencyRangeWrapper((System.Xml.XmlElement)settings.FrequencyRange);
            // From 30 to 32 MHz the runs give three readings, at 30, 31 and 32 MHz, as the
            // expected columns show.
            range.SetStartFreq("30MHz");
            range.SetStopFreq("32MHz");
        }

        [Fact]
        public void PoolListsNsaFarAndCreatesItWithItsPositionsAndLayoutPictures()
        {
            PluginsPool pool = new PluginsPool(Path.Combine(TestSupport.RepoBin, "measurement"), new TestApp());

            PluginDescription description = pool.PluginList.Single(p => p.Name == "NSA_FAR");
            Assert.StartsWith("1.2 ", description.Version);
            Assert.Equal(Loader.getLanguageResource().GetString("NSA_description"), description.Description);
            Assert.False(description.IsLicenceValid);       // no licence under Mono: Demo
            dynamic plugin = pool.CreateMeasurementInstanceFromFile(description.Dllpath, new TestApp());
            Assert.Equal("NSA_FAR", plugin.getCustomName());
            DataTable positions = plugin.Settings.Data.Tables["Positions"];
            // Thirty-one positions in all, starting with the direct path "dir".
            Assert.Equal(31, positions.Rows.Count);
            Assert.Equal(new[] { "dir", "Hlc", "Hmc" }, positions.Rows.Cast<DataRow>().Take(3).Select(r => (string)r["id"]));
            // the picture of each antenna position (blank placeholders) for the left and the right antenna
            Type pictures = ((object)plugin).GetType().Assembly.GetType("Daltalix.Measurement.Plugins.NSA_FAR.MeasurementLayoutImages");
            foreach (string method in new[] { "GetLeftPictureForPosition", "GetRightPictureForPosition" })
                Assert.All(positions.Rows.Cast<DataRow>(), r => Assert.NotNull(pictures.GetMethod(method).Invoke(null, new object[] { r["id"] })));
        }

        [Fact]
        public void ImportIsNotOfferedWithoutTheAdvancedLicence()
        {
            dynamic plugin = NewPlugin(NsaMethod);
            // With the Demo licence the import action is refused. The import tests below call
            // ImportFromFile directly.
            Assert.Equal(Actions.ACTIONNOTSUPPORTED_RESPONSE, (string)plugin.requestAction(Actions.ImportMeasurement(), true).Name);
        }

        [Fact]
        public void DirectThenSitePositionGiveTheNsaAndDeviationWorkedByHand()
        {
            dynamic plugin = NewPlugin(NsaMethod);
            dynamic settings = plugin.Settings.MeasurementSettings;
            Range(settings);
            AntennaFactors(settings);

            // The direct path is measured first; a site position before it is refused (see the
            // test below).
            Receiver(settings, "-20,-21,-22");
            Assert.Empty(Measure(plugin, "dir"));
            Receiver(settings, "-50.5,-52,-54");
            Assert.Empty(Measure(plugin, "Hlc"));

            DataSet data = plugin.Settings.Data;
            Assert.Equal(new[] { -20.0, -21, -22 }, Column(data, "dir"));
            Assert.Equal(new[] { -50.5, -52, -54 }, Column(data, "Hlc"));
            // NSA = V_dir − V_site − AF_tx − AF_rx: 30 MHz: −20 + 50.5 − 10 − 8 = 12.5; 31: −21 + 52 − 11 − 8.5 = 11.5;
            // 32: −22 + 54 − 12 − 9 = 11
            Assert.Equal(new[] { 12.5, 11.5, 11 }, Column(data, "Hlc_r"));
            // theoretical NSA at 3 m (free space): 32 − 20·lg(f/3): 12, 11.7152, 11.4394 dB, kept under the position
            // type the charts and the report read ("Hl")
            Assert.Equal(new[] { 12.0, 11.7152, 11.4394 }, data.Tables["Theoretical"].Rows.Cast<DataRow>().Select(r => Math.Round((double)r["Hl"], 4)));
            // deviation = NSA − theoretical: 0.5, −0.215, −0.439
            Assert.Equal(new[] { 0.5, -0.215, -0.439 }, Column(data, "Hlc_dsa"));
            Assert.True((bool)data.Tables["Positions"].Select("id = 'Hlc'")[0]["finished"]);
        }

        [Fact]
        public void SitePositionBeforeTheDirectPathIsRefused()
        {
            dynamic plugin = NewPlugin(NsaMethod);
            dynamic settings = plugin.Settings.MeasurementSettings;
            Range(settings);
            AntennaFactors(settings);
            // There is no Measure call here: the refusal comes before any worker starts.
            plugin.Settings.MeasurementGridStatus.CurrentPositionID = "Hlc";

            List<string> boxes = TestSupport.Answering(DialogResult.OK, () => ((PluginBase)plugin).KeyDownHandler(plugin, new KeyEventArgs(Keys.Control | Keys.M)));

            Assert.Equal(new[] { "Info" }, boxes);      // errReferenceMeasurementFirst
            // The refused position gets no readings table.
            Assert.False(plugin.Settings.Data.Tables.Contains("Hlc"));
        }

        // a text measurement of the direct path and the centre position (horizontal, lower)
        static void Import(dynamic plugin)
        {
            string file = Path.Combine(TestSupport.NewDirectory(), "site.txt");
            // The same readings as the measured test, in dBm, so the NSA and deviation match the
            // values worked there (12.5, 11.5, 11 and 0.5, −0.215, −0.439).
            File.WriteAllText(file, "f[MHz]\tdir[dBm]\tHlc[dBm]\n30\t-20\t-50.5\n31\t-21\t-52\n32\t-22\t-54\n");
            Assert.Empty(TestSupport.Answering(DialogResult.OK, () => plugin.ImportFromFile(file)));
        }

        [Fact]
        public void ImportedSiteReferenceMeasurementGivesTheDeviationFromTheSiteReferenceAttenuation()
        {
            dynamic plugin = NewPlugin(SiteReference);
            // site reference attenuation 29 dB at 30 MHz, 33 at 32 (31 at 31 MHz)
            Factor(plugin.Settings.MeasurementSettings.SiteReferenceFreeSpaceFactor, new SARefParser(), "f[MHz]\tAF[dB]\n30\t29\n32\t33\n");

            Import(plugin);

            DataSet data = plugin.Settings.Data;
            // deviation = V_dir − V_site − A_s: 30.5 − 29, 31 − 31, 32 − 33; no NSA in this method
            Assert.Equal(new[] { 1.5, 0, -1 }, Column(data, "Hlc_dsa"));
            Assert.All(Column(data, "Hlc_r"), v => Assert.True(double.IsNaN(v)));
        }

        [Fact]
        public void ReportFromTheEmbeddedTemplateHoldsTheNsaValues()
        {
            // A fresh application data folder for this test. The field is static and stays set for
            // later tests.
            Paths.APPLICATIONDATA_DIR = TestSupport.NewDirectory() + Path.DirectorySeparatorChar;
            dynamic plugin = NewPlugin(NsaMethod);
            AntennaFactors(plugin.Settings.MeasurementSettings);
            Import(plugin);
            // The report type is created from the plug-in's assembly and used through its
            // ReportExcelNSA base.
            ReportExcelNSA report = (ReportExcelNSA)Activator.CreateInstance(((object)plugin).GetType().Assembly.GetType("Daltalix.Measurement.Plugins.NSA_FAR.ReportExcelNSA_FAR"));
            string file = Path.Combine(TestSupport.NewDirectory(), "report");

            List<string> boxes = TestSupport.Answering(DialogResult.OK, () =>
            {
                report.Create((GenericSettings)plugin.Settings);
                // SaveAndClose appends ".xls" and returns the full file name.
                Assert.Equal(file + ".xls", report.SaveAndClose(file));
            });

            Assert.DoesNotContain("Error", boxes);
            XLSEditorGemBox saved = new XLSEditorGemBox();
            saved.OpenFile(file + ".xls");
            // the centre position (old number 5) is column F; a row per frequency from row 2
            object measured = saved.GetSheet("AN Measured"), theory = saved.GetSheet("AN Theoretical"), deviation = saved.GetSheet("Deviation");
            // Column 1 holds the frequency and row 1 the headings.
            Assert.Equal(new object[] { 30.0, 31.0, 32.0 }, new[] { 2, 3, 4 }.Select(r => saved.GetCellValue(measured, r, 1)));
            Assert.Equal(new object[] { 12.5, 11.5, 11.0 }, new[] { 2, 3, 4 }.Select(r => saved.GetCellValue(measured, r, 6)));
            // At 30 MHz: 32 − 20·lg(30/3) = 32 − 20 = 12 dB.
            Assert.Equal(12.0, (double)saved.GetCellValue(theory, 2, 6), 4);
            Assert.Equal(new object[] { 0.5, -0.215, -0.439 }, new[] { 2, 3, 4 }.Select(r => saved.GetCellValue(deviation, r, 6)));
            // The raw readings at 30 MHz: −20 dBm direct, −50.5 dBm site.
            Assert.Equal(new object[] { -20.0, -50.5 }, new[] { saved.GetCellValue(saved.GetSheet("V direct"), 2, 6), saved.GetCellValue(saved.GetSheet("V site"), 2, 6) });
            Assert.Null(saved.GetSheet("Other AF"));        // only the site reference methods have it
        }
    }
}
