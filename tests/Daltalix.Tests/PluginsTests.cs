using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Plugins;
using Xunit;

namespace Daltalix.Tests
{
    // Runs an action and closes every message box it shows on its thread (Mono's MessageBoxForm), returning their texts.
    internal static class MessageBoxes
    {
        /// <summary>
        /// Runs the action on the calling thread while a background thread polls the open forms
        /// every 50 ms and closes each message box that thread shows. It returns the box texts in
        /// the order they were found.
        /// </summary>
        public static List<string> Collect(Action action)
        {
            List<string> texts = new List<string>();
            HashSet<Form> seen = new HashSet<Form>();
            bool done = false;
            // Only boxes whose form thread matches the caller's thread are taken, so boxes shown
            // by other threads are left open.
            int owner = Thread.CurrentThread.ManagedThreadId;
            Thread closer = new Thread(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    try
                    {
                        foreach (Form form in Application.OpenForms)
                        {
                            // A form without a handle cannot take BeginInvoke. A seen box may
                            // still be listed while its posted Close is pending, and skipping it
                            // keeps it from being counted or closed twice.
                            if (form.GetType().Name != "MessageBoxForm" || !form.IsHandleCreated || seen.Contains(form))
                                continue;
                            // The form's own message loop reports its thread id. A modal box pumps
                            // this call while the action is still blocked in it.
                            IAsyncResult thread = form.BeginInvoke(new Func<int>(() => Thread.CurrentThread.ManagedThreadId));
                            // A box that does not answer within 200 ms is skipped and retried on
                            // the next pass. EndInvoke returns the id boxed, hence the cast.
                            if (!thread.AsyncWaitHandle.WaitOne(200) || (int)form.EndInvoke(thread) != owner)
                                continue;
                            seen.Add(form);
                            // The private field holds the message body. If the field is absent,
                            // the fallback is the form's Text.
                            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                            lock (texts) texts.Add(text != null ? (string)text.GetValue(form) : form.Text);
                            // Close is posted to the form's own thread rather than called from
                            // this one.
                            form.BeginInvoke(new Action(form.Close));
                        }
                    }
                    catch (Exception) { }   // the list changed or a box closed meanwhile
                    Thread.Sleep(50);
                }
            });
            // A background thread cannot keep the test process alive if the loop never ends.
            closer.IsBackground = true;
            closer.Start();
            try { action(); }
            finally { Volatile.Write(ref done, true); closer.Join(); }
            return texts;
        }

        /// <summary>
        /// Builds the expected box text from the same language resource and format arguments.
        /// </summary>
        public static string Text(string key, params object[] args)
        {
            return string.Format(Loader.getLanguageResource().GetString(key), args);
        }

        public static string TempDir()
        {
            // Each call gets a fresh directory under the temp path ("N" gives the GUID without
            // hyphens).
            string dir = Path.Combine(Path.GetTempPath(), "daltalix-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    // A plug-in as PluginsPool creates it: a PluginBase with the (IBaseApplication) constructor whose SaveToXml,
    // like every plug-in's, writes nothing without a licence.
    public class TestPlugin : PluginBase
    {
        private readonly GenericSettings settings = new GenericSettings();

        public TestPlugin(IBaseApplication parent) : base(parent)
        {
            settings.Name = "TestPlugin";
            XmlDocument doc = new XmlDocument();
            // The tests expect this version, 1.2.3, back as PluginDescription.Version.
            doc.LoadXml("<MeasurementDescription><Version><Value>1.2.3</Value></Version></MeasurementDescription>");
            settings.Description = doc.DocumentElement;
        }

        public override GenericSettings GetGenericSettings() { return settings; }
        public override XmlElement getMeasurementInfo() { return settings.Description; }
        public override string getDescription() { return "plug-in of the tests"; }
        protected override string GetLicencePublicKey() { return "<DSAKeyValue/>"; }

        public override byte SaveToXml(string file)
        {
            // Returns 1 and writes nothing when there is no valid licence; returns 0 only after
            // writing.
            if (!IsLicenceValid())
                return 1;
            Daltalix.Plugins.Utils.SaveToXml(file, settings, typeof(GenericSettings));
            return 0;
        }
    }

    /// <summary>
    /// Records register and unregister calls; every other member returns an empty or null default.
    /// </summary>
    internal class TestHost : IBaseApplication
    {
        public readonly List<IMeasurement> Registered = new List<IMeasurement>();
        public void registerPlugin(IMeasurement plugin) { Registered.Add(plugin); }
        public void unregisterPlugin(IMeasurement plugin) { Registered.Remove(plugin); }
        public DeviceDriverPool GetAvailableDrivers() { return null; }
        public PluginsPool GetAvailablePlugins() { return null; }
        public BaseApplicationProperties GetProperties() { return null; }
        public string GetVersion() { return "1.5.1"; }
        public List<string> GetListOfNotAllowedMeasurementNames() { return new List<string>(); }
        public string GetSerialNumber() { return string.Empty; }
        public void UpdateUI() { }
        public void SetMeasurementDataCopyObject(MeasurementDataCopyObject data) { }
        public MeasurementDataCopyObject GetMeasurementDataCopyObject() { return null; }
    }

    [Collection("WinForms")]   // Mono WinForms hangs when two threads show modal boxes at once
    public class PluginsTests
    {
        [Fact]
        public void PluginsPoolFindsPluginsUnderMeasurementAndReportsBrokenOnes()
        {
            string root = MessageBoxes.TempDir();
            string measurement = Path.Combine(root, "measurement");
            Directory.CreateDirectory(Path.Combine(measurement, "Test"));
            Directory.CreateDirectory(Path.Combine(measurement, "Broken"));
            // The pool looks under measurement/<name>/ for
            // Daltalix.Measurement.Plugins.<name>.dll. This assembly, which contains TestPlugin,
            // is copied in as the working plug-in.
            File.Copy(typeof(TestPlugin).Assembly.Location, Path.Combine(measurement, "Test", "Daltalix.Measurement.Plugins.Test.dll"));
            string broken = Path.Combine(measurement, "Broken", "Daltalix.Measurement.Plugins.Broken.dll");
            // A text file under the plug-in name must raise exactly one errAssemblyFile box naming
            // its path.
            File.WriteAllText(broken, "not an assembly");

            List<int> progress = new List<int>();
            ProgressEvent onProgress = (sender, e) => progress.Add(e.Progress);
            // The event is static, so it is detached in finally to keep other pools from adding to
            // this list.
            PluginsPool.ProgressEvent += onProgress;
            PluginsPool pool = null;
            List<string> shown;
            try { shown = MessageBoxes.Collect(() => pool = new PluginsPool(measurement, null)); }
            finally { PluginsPool.ProgressEvent -= onProgress; }

            Assert.Equal(new[] { MessageBoxes.Text("errAssemblyFile", broken) }, shown);
            Assert.Equal(100, progress[progress.Count - 1]);
            // The broken file yields no entry; only TestPlugin is listed.
            PluginDescription found = Assert.Single(pool.PluginList);
            Assert.Equal("TestPlugin", found.Name);
            Assert.Equal("1.2.3", found.Version);
            Assert.Equal("plug-in of the tests", found.Description);
            Assert.False(found.IsLicenceValid);   // no licence under Mono: Demo

            string cache = Path.Combine(root, "plugins");
            pool.SaveToFile(cache);
            PluginsPool loaded = PluginsPool.LoadFromFile(cache);
            // The saved list keeps the dll path, and a plug-in can be created from it without a
            // host.
            Assert.Equal(found.Dllpath, Assert.Single(loaded.PluginList).Dllpath);
            Assert.IsAssignableFrom<PluginBase>(loaded.GetPlugin("TestPlugin", null));

            // A missing directory gives an empty list and the errMsmntPluginsNotFound box.
            Assert.Equal(new[] { MessageBoxes.Text("errMsmntPluginsNotFound") },
                MessageBoxes.Collect(() => Assert.Empty(new PluginsPool(Path.Combine(root, "none"), null).PluginList)));
        }

        [Fact]
        public void PluginBaseRefusesToSaveInDemoWithTheLicenceMessage()
        {
            TestHost host = new TestHost();
            TestPlugin plugin = new TestPlugin(host);
            plugin.register(host);
            Assert.Same(plugin, Assert.Single(host.Registered));
            // Without a licence, the plug-in's Text ends in " [Demo]".
            Assert.EndsWith(" [Demo]", plugin.Text);

            string file = Path.Combine(MessageBoxes.TempDir(), "demo.cmf");
            // Starting from true proves that SaveToFile returned false.
            bool saved = true;
            List<string> shown = MessageBoxes.Collect(() => saved = plugin.SaveToFile(file));

            Assert.False(saved);
            Assert.Equal(new[] { MessageBoxes.Text("errLicenceMissing", "TestPlugin") }, shown);
            Assert.False(File.Exists(file));
            plugin.unregister();
            Assert.Empty(host.Registered);
        }

        [Fact]
        public void BehindTheLicenceCheckTheSettingsGoIntoTheCmfZip()
        {
            GenericPlugin source = new GenericPlugin();
            source.setName("ProtectiveAttenuator");
            source.setCustomName("PA 10 dB");
            string file = Path.Combine(MessageBoxes.TempDir(), "pa.cmf");

            // 0 means the settings were written.
            Assert.Equal(0, Daltalix.Plugins.Utils.SavePluginToZipFile(source, file));

            GenericPlugin read = new GenericPlugin();
            Daltalix.Plugins.Utils.LoadPluginFromZipFile(read, file);
            Assert.Equal("ProtectiveAttenuator", read.WrappedObject);
            Assert.Equal("PA 10 dB", read.getCustomName());
        }
    }
}
