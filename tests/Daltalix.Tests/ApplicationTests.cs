using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Plugins;
using Xunit;

namespace Daltalix.Tests
{
    /// <summary>The program's start, session and second-instance jobs, through frmMain as Main creates it.</summary>
    [Collection("WinForms")]
    public class ApplicationTests
    {
        static ApplicationTests()
        {
            // frmMain's static constructor puts the user data under ApplicationData: keep it out of the real one
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestSupport.NewDirectory());
        }

        [Fact]
        public void StartLoadsDriversAndPlugInsThroughThePoolCachesAndBuildsTheMenus()
        {
            string data = UseNewDirectories();
            string pluginDir = Path.Combine(Paths.MEASUREMENTS_DIR, "TestPlugin");
            Directory.CreateDirectory(pluginDir);
            File.Copy(typeof(TestPlugin).Assembly.Location, Path.Combine(pluginDir, "Daltalix.Measurement.Plugins.TestPlugin.dll"));

            using (frmMain form = NewMainForm())
            {
                List<string> boxes = TestSupport.Answering(DialogResult.OK, () => form.Show());

                Assert.Equal("Daltalix 10  v" + AppConstants.VERSION + " (build " + AppConstants.BUILD_NUMBER + ")", form.Text);
                Assert.Equal(new[] { "File", "Measurement", "Hardware", "Tools", "Settings", "Help" },
                    form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
                // no AntennaCalibration plug-in: the internal manual is taken out of Help
                Assert.DoesNotContain("Manual Intern", form.Menu.MenuItems[5].MenuItems.Cast<MenuItem>().Select(m => m.Text));
                Assert.Contains(form.DriverPool.GetDriverInfoAll(), d => d.Model == "N9038A");
                PluginDescription plugin = Assert.Single(form.MeasurementDescriptions);
                Assert.Equal("TestPlugin", plugin.Name);
                Assert.False(plugin.IsLicenceValid);
                // the pools were cached for the next start; no plug-in is licensed (Demo), NI-VISA is not installed
                Assert.True(File.Exists(Path.Combine(data, "session", "drivers")));
                Assert.True(File.Exists(Path.Combine(data, "session", "plugins")));
                Assert.Contains("", boxes);
                Assert.Contains("Info", boxes);
                form.Close();
            }
        }

        [Fact]
        public void ClosingSavesTheSessionThatTheNextStartRestores()
        {
            string data = UseNewDirectories();
            string recent = Path.Combine(data, "Recent.cmf");
            File.WriteAllText(recent, "");
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                using (frmMain form = NewMainForm())
                {
                    TestSupport.Answering(DialogResult.OK, () => form.Show());
                    form.Menu.MenuItems[4].MenuItems[0].MenuItems[1].PerformClick();   // Settings > Language > German
                    Assert.Equal("Datei", form.Menu.MenuItems[0].Text);
                    form.GetProperties().AddToRecentlyOpenedFilesList(recent);
                    form.Close();
                }
                Assert.True(File.Exists(Path.Combine(data, "session", "appprops.dat")));
                Thread.CurrentThread.CurrentUICulture = culture;

                using (frmMain form = NewMainForm())
                {
                    TestSupport.Answering(DialogResult.OK, () => form.Show());
                    Assert.Equal("de-AT", Thread.CurrentThread.CurrentUICulture.Name);
                    Assert.Equal(new[] { "Datei", "Measurement", "Hardware", "Tools", "Einstellungen", "Hilfe" },
                        form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
                    Assert.Equal(recent, form.Menu.MenuItems[0].MenuItems.Cast<MenuItem>().Last().Text);
                    form.Close();
                }

                // a session file that holds a type which none of the program's files holds is refused, not created
                string foreign = Path.Combine(data, "session", "appprops.dat"), other = Path.Combine(data, "other.dat");
                Serialize.Save(new Version(1, 2), foreign);
                dotNETUtils.FileIO.writeObjectToFile(new Version(1, 2), other);
                Assert.Throws<SerializationException>(() => Serialize.Load(foreign));
                Assert.Throws<SerializationException>(() => dotNETUtils.FileIO.readObjectFromFile(other));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void ASecondInstanceMessageOpensTheFileItNames()
        {
            string data = UseNewDirectories();
            string file = Path.Combine(data, "Handed over.cmf");
            WriteMeasurementFile(file, "TestPlugin");

            using (frmMain form = NewMainForm())
            {
                TestSupport.Answering(DialogResult.OK, () => form.Show());
                form.GetAvailablePlugins().PluginList.Add(
                    new PluginDescription("TestPlugin", "1.0", "", typeof(TestPlugin).Assembly.Location, false));

                // a later start hands the file name over serialized; a message holding another type is refused
                MethodInfo serialize = typeof(SingleInstance.SingleInstanceApplication).GetMethod("ObjectSerialize", BindingFlags.NonPublic | BindingFlags.Static);
                MethodInfo deserialize = typeof(SingleInstance.SingleInstanceApplication).GetMethod("ObjectDeserialize", BindingFlags.NonPublic | BindingFlags.Static);
                Assert.Equal(file, deserialize.Invoke(null, new[] { serialize.Invoke(null, new object[] { file }) }));
                Assert.IsType<SerializationException>(Assert.Throws<TargetInvocationException>(
                    () => deserialize.Invoke(null, new[] { serialize.Invoke(null, new object[] { new Version(1, 2) }) })).InnerException);

                // what SingleInstanceApplication hands to the running window when a later start names a file
                new MessageContext { Owner = form, message = file }.ShowMessage();

                IMeasurement measurement = Assert.Single(form.LoadedMeasurements);
                Assert.IsType<TestPlugin>(measurement);
                Assert.Equal("Handed over", measurement.getCustomName());
                Assert.Equal(file, measurement.getRecentSaveFile());
                Assert.Equal(file, form.GetProperties().GetRecentlyOpenedFilesList()[0]);
                TestSupport.Answering(DialogResult.No, () => form.Close());   // "save changes?" of the new measurement: no
            }
        }

        [Fact]
        public void AFileOfAMeasurementThatIsNotInstalledIsRefused()
        {
            UseNewDirectories();
            string file = Path.Combine(Paths.APPLICATIONDATA_DIR, "Cable.cmf");
            WriteMeasurementFile(file, "CableLoss");

            using (frmMain form = NewMainForm())
            {
                TestSupport.Answering(DialogResult.OK, () => form.Show());
                List<string> boxes = TestSupport.Answering(DialogResult.OK,
                    () => ((SingleInstancing.ISingleInstanceEnforcer)form).OnMessageReceived(new SingleInstancing.MessageEventArgs(file)));

                Assert.Equal(new[] { "Error" }, boxes);
                Assert.Empty(form.LoadedMeasurements);
                form.Close();
            }
        }

        [Fact]
        public void ReportAndExportsOfAMeasurementAskForALicenceInDemo()
        {
            UseNewDirectories();
            using (frmMain form = NewMainForm())
            {
                TestSupport.Answering(DialogResult.OK, () => form.Show());
                TestPlugin measurement = new TestPlugin(form);
                measurement.register(form);   // as File > New does

                // Tools: Create Report, Save As (active traces only), Export Height Scan Data
                List<string> boxes = TestSupport.Answering(DialogResult.OK, () =>
                {
                    foreach (MenuItem item in form.Menu.MenuItems[3].MenuItems)
                        item.PerformClick();
                });
                Assert.Equal(new[] { "", "", "" }, boxes);   // errLicenceMissing, each time
                TestSupport.Answering(DialogResult.No, () => form.Close());   // "save changes?": no
            }
        }

        [Fact]
        public void APressOnATabHeaderMakesItsMeasurementTheActiveOneAndItsCrossClosesIt()
        {
            UseNewDirectories();
            using (frmMain form = NewMainForm())
            {
                TestSupport.Answering(DialogResult.OK, () => form.Show());
                TestPlugin first = new TestPlugin(form), second = new TestPlugin(form);
                first.register(form);
                second.register(form);   // File > New twice: the last tab is selected
                TabControlEx tabs = (TabControlEx)typeof(frmMain).GetField("tabControl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                Action<int, int> press = (tab, x) => TestSupport.Answering(DialogResult.No, () =>   // "save changes?": no
                {
                    System.Drawing.Rectangle header = tabs.GetTabRect(tab);
                    MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, header.X + x, 10, 0);
                    foreach (string handler in new[] { "OnMouseDown", "OnMouseUp" })
                        typeof(TabControlEx).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tabs, new object[] { e });
                });

                press(0, 10);   // on the header's text
                Assert.Same(first, typeof(frmMain).GetMethod("GetActiveMeasurement", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null));
                press(0, tabs.GetTabRect(0).Width - 10);   // on its close cross
                Assert.Same(second, Assert.Single(form.LoadedMeasurements));
                Assert.True(tabs.SelectedTab.Visible);   // the tab moved into its place is shown
                TestSupport.Answering(DialogResult.No, () => form.Close());
            }
        }

        /// <summary>Points the program at a fresh user data folder, the built drivers and an empty plug-in folder.</summary>
        private static string UseNewDirectories()
        {
            RuntimeHelpers.RunClassConstructor(typeof(frmMain).TypeHandle);   // it sets Paths: run it first
            string data = TestSupport.NewDirectory();
            char separator = Path.DirectorySeparatorChar;
            Paths.APPLICATIONDATA_DIR = data + separator;
            Paths.SESSION_DIR = Path.Combine(data, "session") + separator;
            Paths.DEVICESETTINGS_SESSION_DIR = Path.Combine(Paths.SESSION_DIR, "devicesettings") + separator;
            Paths.RECENTLYSAVED_DIR = Path.Combine(Paths.SESSION_DIR, "recentlysaved") + separator;
            Paths.LOGFILES_DIR = Path.Combine(data, "logs");
            Paths.APPPROPERTIESFILE = Paths.SESSION_DIR + separator + "appprops.dat";
            Paths.REGISTRATIONFILE = data + separator + "registration";
            Paths.DRIVERS_DIR = TestSupport.Drivers + separator;
            Paths.MEASUREMENTS_DIR = Path.Combine(data, "measurement") + separator;
            foreach (string dir in new[] { Paths.DEVICESETTINGS_SESSION_DIR, Paths.RECENTLYSAVED_DIR, Paths.LOGFILES_DIR, Paths.MEASUREMENTS_DIR })
                Directory.CreateDirectory(dir);
            return data;
        }

        /// <summary>The main window as Main creates it (its constructor is private).</summary>
        private static frmMain NewMainForm()
        {
            return (frmMain)Activator.CreateInstance(typeof(frmMain), true);
        }

        /// <summary>A .cmf as a plug-in writes it: the settings XML of the named measurement, zipped.</summary>
        private static void WriteMeasurementFile(string file, string measurementName)
        {
            GenericSettings settings = new GenericSettings();
            settings.Name = measurementName;
            string xml = Path.Combine(TestSupport.NewDirectory(), "settings.xml");
            Daltalix.Plugins.Utils.SaveToXml(xml, settings, typeof(GenericSettings));
            Zip.Encode(xml, file);
        }
    }
}
