using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using Xunit;

namespace Daltalix.Tests
{
    /// <summary>
    /// The CableLoss plug-in as the program runs it: loaded by the pool from bin/measurement, instruments chosen in its
    /// panels, measured with Ctrl+M (the Start button), saved, opened and reported.
    /// </summary>
    public class CableLossTests
    {

        /// <summary>
        /// One application object shared by every test; each pool and plug-in is created against
        /// it.
        /// </summary>
        static readonly TestApp app = new TestApp();

        static PluginsPool Pool()
        {
            // Each pool gets a fresh session directory, and application data goes to the same
            // place. Nothing a plug-in writes reaches another test. The trailing separator matters
            // because these paths are joined by plain string concatenation.
            Paths.SESSION_DIR = TestSupport.NewDirectory() + Path.DirectorySeparatorChar;
            Paths.APPLICATIONDATA_DIR = Paths.SESSION_DIR;
            return new PluginsPool(Path.Combine(TestSupport.RepoBin, "measurement"), app);
        }

        static BasicMeasurementGUILayout NewCableLoss()
        {
            return (BasicMeasurementGUILayout)Pool().GetPlugin("CableLoss", app);
        }

        // a public member of the plug-in's own types (PluginSettings, MeasurementSettings)
        static object Get(object o, string name)
        {
            // A misspelt name makes GetProperty return null, so the test fails here with a
            // NullReferenceException.
            return o.GetType().GetProperty(name).GetValue(o, null);
        }

        static object Field(object o, Type declaring, string name)
        {
            // The declaring type must be passed because GetField on the plug-in's runtime type
            // does not return private fields declared on a base class.
            return declaring.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static object MeasurementSettings(PluginBase plugin)
        {
            return Get(plugin.GetGenericSettings(), "MeasurementSettings");
        }

        /// <summary>
        /// A generator at GPIB 11 and a spectrum analyzer at GPIB 16 whose marker reads the given level (addresses no other
        /// test's driver holds); ChooseInstruments picks both in the plug-in's panels as Detect Devices does, over 10..12 MHz.
        /// </summary>
        static void Instruments(double level)
        {
            // Invariant culture keeps the marker answer as "-13.25" under a culture whose decimal
            // separator is a comma.
            TestSupport.Instruments(string.Join("\n",
                "[GPIB0::11::INSTR]", "*IDN? = Agilent Technologies,33220A,MY1234,2.02-2.02-22-2",
                "[GPIB0::16::INSTR]", "*IDN? = Rohde&Schwarz,ESL-3,100001,1.90", "*OPT? = ESL-B22",
                "SWE:TIME? = 0.05", "CALC:MARK:Y? = " + level.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        static void ChooseInstruments(BasicMeasurementGUILayout plugin)
        {
            // Both drivers are set in the plug-in's own panels, so the settings change exactly as
            // a user's choice would change them.
            Type layout = typeof(BasicMeasurementGUILayout);
            ((pHWSettings)Field(plugin, layout, "pTransmitterSettings")).SetDriver("33220A AGILENT TECHNOLOGIES Transmitter", "GPIB", "11", null);
            ((pHWSettings)Field(plugin, layout, "pReceiverSettings")).SetDriver("ESL-3 ROHDE&SCHWARZ SpectrumAnalyzer", "GPIB", "16", null);
            object settings = MeasurementSettings(plugin);
            foreach (string device in new[] { "Transmitter", "Receiver" })
                new DeviceDescriptionWrapper(((DeviceSettings)Get(settings, device)).Description).GetParameter("FrequencyMode").Value = "Single";
            // The range 10 to 12 MHz gives the three x values 10, 11 and 12 that the tests below
            // expect.
            FrequencyRangeWrapper range = new FrequencyRangeWrapper((XmlElement)Get(settings, "FrequencyRange"));
            range.SetStartFreq("10 MHz");
            range.SetStopFreq("12 MHz");
        }

        /// <summary>Ctrl+M on the plug-in (its Start button) at the position, pumping messages until the run ends.</summary>
        static List<string> Measure(BasicMeasurementGUILayout plugin, string positionID)
        {
            // The position chosen here decides whether the run is the direct one ("dir") or the
            // cable one ("Measurement").
            object status = Get(plugin.GetGenericSettings(), "MeasurementGridStatus");
            status.GetType().GetProperty("CurrentPositionID").SetValue(status, positionID, null);
            SynchronizationContext previous = SynchronizationContext.Current;
            // Posted messages need a Windows Forms context on this thread, or DoEvents below would
            // never deliver the completion. The previous context is put back in finally so later
            // tests on the thread are unaffected.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                // The returned list holds the message boxes shown during the run, each answered
                // with OK. An empty list means no box was shown.
                return TestSupport.Answering(DialogResult.OK, () =>
                {
                    bool done = false;
                    plugin.KeyDownHandler(plugin, new KeyEventArgs(Keys.Control | Keys.M));
                    MeasurementWorker worker = plugin.GetMeasurementWorker();
                    // Subscribing after the key press still catches the end, since the end only
                    // arrives through DoEvents below.
                    worker.MeasurementCompleted += (s, e) => done = true;
                    // the end comes as a posted message after the run's thread stops (a refusal ends at once)
                    DateTime end = DateTime.Now.AddSeconds(60);
                    while (!done && DateTime.Now < end)
                    {
                        // Once the worker has stopped, the wait is cut to one more second for the
                        // posted completion. The check on end only ever shortens the 60 s limit,
                        // never extends it.
                        if (!worker.MeasurementRunning && end > DateTime.Now.AddSeconds(1))
                            end = DateTime.Now.AddSeconds(1);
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

        static double[] Column(DataTable table, string column)
        {
            // The cast fails with InvalidCastException if a column holds anything but doubles.
            return table.Rows.Cast<DataRow>().Select(r => (double)r[column]).ToArray();
        }

        // direct: the analyzer reads -10 dBm; cable inserted: -13.25 dBm
        static BasicMeasurementGUILayout MeasuredCable()
        {
            // Order matters: the direct run must come first, or the cable run is refused (see
            // CableIsRefusedBeforeTheDirectMeasurement). The attenuation is then -10 - (-13.25) =
            // 3.25 dB.
            BasicMeasurementGUILayout plugin = NewCableLoss();
            Instruments(-10);
            ChooseInstruments(plugin);
            Assert.Empty(Measure(plugin, "dir"));
            Instruments(-13.25);
            Assert.Empty(Measure(plugin, "Measurement"));
            return plugin;
        }

        [Fact]
        public void PoolListsCableLossAndCreatesItsWindow()
        {
            PluginsPool pool = Pool();
            PluginDescription description = pool.PluginList.Single(d => d.Name == "CableLoss");
            // The licence is not valid in the demo build.
            Assert.StartsWith("1.1", description.Version);
            Assert.Equal(Loader.getLanguageResource().GetString("CableLoss_description"), description.Description);
            Assert.False(description.IsLicenceValid);    // Demo

            IMeasurement plugin = pool.GetPlugin("CableLoss", app);
            Assert.Equal("CableLoss", plugin.getName());
            Assert.Equal(Loader.getLanguageResource().GetString("CableLoss"), plugin.getCustomName());
            // The two positions must be exactly the direct run and the cable run, in that order.
            Assert.Equal(new[] { "dir", "Measurement" },
                plugin.getData().Tables["Positions"].Rows.Cast<DataRow>().Select(r => (string)r["id"]));
            Assert.Equal(Actions.SupportedResponse().OuterXml, plugin.requestAction(Actions.Report(), true).OuterXml);
            // the main window can lock a new measurement's settings before any panel or run touched them all
            ((PluginBase)plugin).GetGenericSettings().SetSettingsLock(true);
            Assert.True((bool)Get(MeasurementSettings((PluginBase)plugin), "Locked"));
        }

        [Fact]
        public void NetworkAnalyzerAsReceiverSetsTheTransmitterToNone()
        {
            BasicMeasurementGUILayout plugin = NewCableLoss();
            TestSupport.Instruments("[TCPIP0::192.168.1.38::INSTR]\n*IDN? = Rohde&Schwarz,ZVL-6,100123,1.50\n*OPT? = ZVL-K1");
            Type layout = typeof(BasicMeasurementGUILayout);
            pHWSettings transmitter = (pHWSettings)Field(plugin, layout, "pTransmitterSettings");

            ((pHWSettings)Field(plugin, layout, "pReceiverSettings")).SetDriver("ZVL-6 ROHDE&SCHWARZ NetworkAnalyzer", "TCPIP", "192.168.1.38", null);

            Assert.False(transmitter.Enabled);
            // The receiver choice alone must disable the transmitter panel and store "[None]" in
            // the settings.
            Assert.Equal("[None]", ((DeviceSettings)Get(MeasurementSettings(plugin), "Transmitter")).Name);
        }

        [Fact]
        public void DirectThenCableRunGivesTheLevelDifferenceAsAttenuation()
        {
            BasicMeasurementGUILayout plugin = MeasuredCable();

            DataSet data = plugin.getData();
            // Every table holds one row per frequency, 10, 11 and 12 MHz, each measured at the
            // constant level the instruments file gives.
            Assert.Equal(new double[] { 10, 11, 12 }, Column(data.Tables["dir"], "x"));
            Assert.Equal(new double[] { -10, -10, -10 }, Column(data.Tables["dir"], "1"));
            Assert.Equal(new double[] { -13.25, -13.25, -13.25 }, Column(data.Tables["Measurement"], "1"));
            // Measurement_r is the result table, holding "dir" minus "Measurement" per point: -10
            // - (-13.25) = 3.25.
            Assert.Equal(new double[] { 3.25, 3.25, 3.25 }, Column(data.Tables["Measurement_r"], "1"));
            DataRow result = data.Tables["Results"].Rows.Cast<DataRow>().Single();
            Assert.Equal("Measurement_r", result["id"]);
            // The result is computed against reference 1.
            Assert.Equal(1, result["reference"]);
            Assert.True((bool)Get(MeasurementSettings(plugin), "Locked"));
            // the traces list's title row is no trace: Set as active there leaves each measured trace the active one
            pTracesView traces = plugin.Controls.Find("pTracesView", true).OfType<pTracesView>().Single();
            ((SourceGrid2.GridVirtual)traces.Controls.Find("gridTraces", true).Single()).SetFocusCell(new SourceGrid2.Position(0, 0));
            ((MenuItem)Field(traces, typeof(pTracesView), "ActivateMenuItem")).PerformClick();
            Assert.All(data.Tables["Traces"].Rows.Cast<DataRow>(), trace => Assert.True((bool)trace["default"]));
        }

        [Fact]
        public void CableIsRefusedBeforeTheDirectMeasurement()
        {
            BasicMeasurementGUILayout plugin = NewCableLoss();
            Instruments(-10);
            ChooseInstruments(plugin);

            List<string> boxes = Measure(plugin, "Measurement");

            Assert.Single(boxes);       // errReferenceMeasurementFirst
            // A refused run must leave no data behind: no table for the position and no trace.
            Assert.False(plugin.getData().Tables.Contains("Measurement"));
            Assert.Empty(plugin.getData().Tables["Traces"].Rows);
        }

        [Fact]
        public void SaveIsRefusedInDemoAndBehindTheLicenceCheckWritesACmfThatOpensWithTheSameTraces()
        {
            BasicMeasurementGUILayout plugin = MeasuredCable();
            string cmf = Path.Combine(TestSupport.NewDirectory(), "cable.cmf");

            // A return of 1 with no file on disk is the demo refusal. The plug-in must keep no
            // file name from the attempt.
            Assert.Equal(1, Daltalix.Plugins.Utils.SavePluginToZipFile(plugin, cmf));
            Assert.False(File.Exists(cmf));
            Assert.Equal(string.Empty, plugin.getRecentSaveFile());    // the temporary XML does not become its file (or tab title)

            // what SaveToXml and SavePluginToZipFile do once the licence is valid
            string xml = Path.GetTempFileName();
            // This is the save path with the licence check left out: settings are written to XML,
            // then zipped to the .cmf.
            Daltalix.Plugins.Utils.SaveToXml(xml, plugin.GetGenericSettings(), plugin.GetGenericSettings().GetType());
            Zip.Encode(xml, cmf);
            // The file is opened into a fresh plug-in from a new pool, so nothing can come from
            // the first plug-in's memory.
            IMeasurement opened = Pool().GetPlugin("CableLoss", app);
            Daltalix.Plugins.Utils.LoadPluginFromZipFile(opened, cmf);

            foreach (string table in new[] { "dir", "Measurement", "Measurement_r" })
                Assert.Equal(Column(plugin.getData().Tables[table], "1"), Column(opened.getData().Tables[table], "1"));
            // Two traces are expected: the direct one and the cable one.
            Assert.Equal(2, opened.getData().Tables["Traces"].Rows.Count);
        }

        [Fact]
        public void ReportWritesTheAttenuationIntoTheAttenuationSheet()
        {
            BasicMeasurementGUILayout plugin = MeasuredCable();
            ReportExcel report = (ReportExcel)Activator.CreateInstance(
                plugin.GetType().Assembly.GetType("Daltalix.Measurement.Plugins.CableLoss.ReportExcelCableLoss"));
            // with a protective attenuator chosen the settings sheet still holds the frequency range
            GenericPlugin attenuator = (GenericPlugin)Get(MeasurementSettings(plugin), "ProtectiveAttenuator");
            string pa = Path.Combine(TestSupport.NewDirectory(), "pa.txt");
            // The attenuator is 20 dB flat over 10 to 12 MHz. It only makes the report take its
            // protective-attenuator path; the attenuation sheet does not depend on its value.
            File.WriteAllText(pa, "f[MHz]\tCL[dB]\n10\t20\n12\t20\n");
            attenuator.Settings.Data = new MeasurementImporter(new PAParser()).ImportMeasurementResultsDataSet(pa);
            attenuator.setCustomName("pa");
            report.Create(plugin.GetGenericSettings());
            // what SaveAndClose does with the file name the user chose
            string xls = Path.Combine(TestSupport.NewDirectory(), "report.xls");
            ((IXLSEditor)Field(report, typeof(ReportExcel), "editor")).SaveAndQuit(xls);

            XLSEditorGemBox read = new XLSEditorGemBox();
            read.OpenFile(xls);
            object sheet = read.GetSheet("Attenuation");
            // Row 1 is the header. The trace title is the localised "Measurement" plus the
            // reference number 1.
            Assert.Equal(Loader.getLanguageResource().GetString("Measurement") + " 1", read.GetCellValue(sheet, 1, 2));
            for (int row = 2; row <= 4; row++)
            {
                // Rows 2 to 4 hold 10, 11 and 12 MHz, that is 8 + row.
                Assert.Equal(8.0 + row, Convert.ToDouble(read.GetCellValue(sheet, row, 1)));
                Assert.Equal(3.25, Convert.ToDouble(read.GetCellValue(sheet, row, 2)));
            }
            Assert.Equal(-10.0, Convert.ToDouble(read.GetCellValue(read.GetSheet("V direct"), 2, 2)));
            Assert.Equal(-13.25, Convert.ToDouble(read.GetCellValue(read.GetSheet("V cable"), 2, 2)));
            Assert.Equal("10MHz - 12MHz", read.GetCellValue(read.GetSheet("Measurement Settings"), 1, 2));
        }
    }
}
