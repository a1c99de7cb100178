using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Plugins;

// the tests share the process-wide instruments file, so they run one at a time
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Daltalix.Tests
{
    /// <summary>Where the build put the program, simulated instruments, and answers to the program's modal boxes.</summary>
    static class TestSupport
    {
        /// <summary>
        /// CodeBase gives where the assembly was built even under shadow copying; bin lies three
        /// directories above that folder.
        /// </summary>
        public static readonly string RepoBin = Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(new Uri(typeof(TestSupport).Assembly.CodeBase).LocalPath), "..", "..", "..", "bin"));

        public static string Drivers => Path.Combine(RepoBin, "drivers");

        public static string NewDirectory()
        {
            // A random name per call keeps tests from meeting each other's files.
            string dir = Path.Combine(Path.GetTempPath(), "daltalix-test-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Points the VISA stand-in at an instruments file with this text.</summary>
        public static void Instruments(string text)
        {
            string file = Path.Combine(NewDirectory(), "instruments.txt");
            File.WriteAllText(file, text);
            // The variable is process-wide; only the last call's file is in effect for every test.
            Environment.SetEnvironmentVariable("DALTALIX_INSTRUMENTS", file);
        }

        /// <summary>
        /// Runs the action; every modal box it opens, on any thread, is answered as given (the start's splash, itself
        /// a modal form on its own thread, is left alone). Returns the boxes' titles.
        /// </summary>
        public static List<string> Answering(DialogResult answer, Action action)
        {
            List<string> seen = new List<string>();
            // The timer fires every 100 ms while a box may stay open; the set makes each form
            // recorded and answered once.
            HashSet<Form> answered = new HashSet<Form>();
            using (new System.Threading.Timer(delegate
            {
                try
                {
                    // ToList copies the list before the loop; IsHandleCreated is required because
                    // BeginInvoke throws on a form without a handle.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.IsHandleCreated && f.GetType().Name != "SplashLoad").ToList())
                    {
                        // Timer callbacks can overlap on pool threads, so the set and the title
                        // list are guarded together.
                        lock (answered)
                        {
                            if (!answered.Add(form))
                                continue;
                            seen.Add(form.Text);
                        }
                        // The answer runs on the form's own thread, as WinForms requires.
                        form.BeginInvoke((MethodInvoker)delegate
                        {
                            if (answer == DialogResult.OK && form.AcceptButton != null)
                                form.AcceptButton.PerformClick();    // a file dialog takes its file name only from its Save/Open button
                            else
                                form.DialogResult = answer;
                        });
                    }
                }
                catch (InvalidOperationException)
                {
                    // the form list changed while being read: the next tick reads it again
                }
            }, null, 100, 100))
            {
                // The action runs on the calling thread; disposing the timer after it returns
                // stops further ticks.
                action();
            }
            lock (answered)
                return seen;
        }
    }

    /// <summary>The main window as a plug-in sees it: the driver pool of bin/drivers and the copy/paste store.</summary>
    class TestApp : IBaseApplication
    {
        /// <summary>
        /// Static: one pool per process, built on first request and shared by every TestApp.
        /// </summary>
        static DeviceDriverPool drivers;
        MeasurementDataCopyObject copied;
        public DeviceDriverPool GetAvailableDrivers() { return drivers ?? (drivers = new DeviceDriverPool(TestSupport.Drivers)); }
        public void registerPlugin(IMeasurement plugin) { }
        public void unregisterPlugin(IMeasurement plugin) { }
        public PluginsPool GetAvailablePlugins() { return null; }
        public BaseApplicationProperties GetProperties() { return null; }
        public string GetVersion() { return AppConstants.VERSION; }
        public List<string> GetListOfNotAllowedMeasurementNames() { return new List<string>(); }
        public string GetSerialNumber() { return string.Empty; }
        public void UpdateUI() { }
        public void SetMeasurementDataCopyObject(MeasurementDataCopyObject data) { copied = data; }
        public MeasurementDataCopyObject GetMeasurementDataCopyObject() { return copied; }
    }
}
