using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Xunit;

namespace Daltalix.Tests
{
    /// <summary>Drivers of folders 043-084: found by the pool, and one job per family run against simulated instruments.</summary>
    [Collection("Instruments")]
    public class Drivers2Tests
    {
        // bin/drivers of the repo (the test assembly runs from a shadow copy: its CodeBase is where it was built)
        static readonly string Drivers = Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(new Uri(typeof(Drivers2Tests).Assembly.CodeBase).LocalPath), "..", "..", "..", "bin", "drivers"));

        // <type>/<name> of every driver assembly of 043-084 (EXA_EMI_Receiver: the base of 063)
        const string Ours = "Transmitter/HP8341B Transmitter/HP8360L_Series Transmitter/HP83732B Transmitter/MA2025 "
            + "Transmitter/None Transmitter/PSG_Series Transmitter/RefRad Transmitter/RefRad3000 Transmitter/SCPITransmitter "
            + "Transmitter/SMG_Series Transmitter/SMR_Series Turntable/Demo Receiver/FSH_Analyzer_Series Receiver/ZVB_Series "
            + "Receiver/FieldFox_Spectrum_Analyzer Transmitter/HM8134 Mast/ACT Receiver/EXA_EMI_Receiver "
            + "Receiver/EXA_EMI_Receiver_Keysight Mast/InncoMast Receiver/ESL_Receiver_Series Receiver/FSP_Series "
            + "Transmitter/HP8664_Series Receiver/HPE7400A Receiver/EXA_Spectrum_Analyzer Transmitter/RefRadX Mast/HDMast "
            + "Receiver/ESCI_EMI_Receiver_Series Receiver/ESI_Analyzer_Series Receiver/ESW_Analyzer_Series "
            + "Transmitter/SML_Series Mast/SunolSciencesMast Transmitter/Agilent_N5183A_Series "
            + "Receiver/EXA_Spectrum_Analyzer_Keysight Mast/MaturoMast Transmitter/SMF Transmitter/SMT_Series "
            + "Transmitter/SMB_Series Mast/RohdeSchwarzHCC Transmitter/Keysight_N51xx_Series";

        /// <summary>
        /// Shared by every test of the class; the Instruments collection keeps these tests from
        /// running in parallel with each other, so the lazy fill needs no lock.
        /// </summary>
        static DeviceDriverPool pool;

        // the pool over bin/drivers, made once
        static DeviceDriverPool Pool()
        {
            if (pool == null)
            {
                // Any message box that loading opens is answered, so it cannot block the test, and
                // noted, so the assert below fails on it.
                using (Operator op = new Operator())
                {
                    pool = new DeviceDriverPool(Drivers);
                    Assert.Empty(op.Texts);
                }
            }
            return pool;
        }

        [Fact]
        public void ThePoolFindsEveryDriverOf043To084WithTheModelsOfItsDescription()
        {
            DataTable table = Pool().DriverTable;
            foreach (string driver in Ours.Split(' '))
            {
                // For "Transmitter/SMF" this gives
                // <Drivers>/Transmitter/SMF/Daltalix.Hardware.Drivers.Transmitter.SMF.dll.
                string file = Path.Combine(Drivers, driver, "Daltalix.Hardware.Drivers." + driver.Replace('/', '.') + ".dll");
                DataRow[] rows = table.Select().Where(r => Path.GetFullPath((string)r[DeviceDriverPool.DRIVERDLL]) == file).ToArray();
                Assert.True(rows.Length > 0, driver + " not found");

                IDevice device = Pool().GetDriverInstance((string)rows[0][DeviceDriverPool.DEVICENAME], (string)rows[0][DeviceDriverPool.DEVICETYPE]);
                // The name and type must resolve to an instance from this very file, not from
                // another assembly listing the same device.
                Assert.Equal(file, Path.GetFullPath(device.GetType().Assembly.Location));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(device.GetDescription());
                // The description's models may carry [ ], which the pool's rows do not.
                List<string> models = DeviceDriverPool.GetModelsList(new DeviceDescriptionWrapper((XmlElement)doc.FirstChild));
                Assert.Equal(models.Select(m => m.Replace("[", "").Replace("]", "")).OrderBy(m => m),
                    rows.Select(r => (string)r[DeviceDriverPool.DEVICEMODEL]).OrderBy(m => m));
            }
            Assert.Contains(table.Select(), r => (string)r[DeviceDriverPool.DEVICENAME] == "N9040A KEYSIGHT TECHNOLOGIES Receiver");
        }

        [Fact]
        public void EmiReceiverScansTheRangesAndSendsTheBinaryTraceAsPoints()
        {
            Instruments("[GPIB0::18::INSTR]",
                "*IDN? = Keysight Technologies,N9038A,MY51210139,A.14.16",
                "*OPT? = 526,P26,EMC",
                "TRAC? TRACE1 = float32: -50.5,-49.25,-48,-47,-46,-45,-44,-43,-42.5,-41");
            IDevice receiver = Pool().GetDriverInstance("N9038A KEYSIGHT TECHNOLOGIES Receiver", "Receiver");
            // Val i of each list is range i: 30-100 MHz in 10 MHz steps (8 points) then 100-200
            // MHz in 50 MHz steps (150, 200), ten points, as many as the trace holds.
            XmlElement scan = Command("GPIB0::18::INSTR", "ListFrequency",
                "<Start type='System.Double' unit='MHz'>" + List("30MHz", "100MHz") + "</Start>",
                "<Stop type='System.Double' unit='MHz'>" + List("100MHz", "200MHz") + "</Stop>",
                "<FrequencyStep type='System.Double' unit='MHz'>" + List("10MHz", "50MHz") + "</FrequencyStep>",
                "<Rbw type='System.Double' unit='MHz'>" + List("120kHz", "1MHz") + "</Rbw>",
                "<DwellTime type='System.Double' unit='s'><Value>0.01s</Value></DwellTime>",
                "<Detector><Value>Qpeak</Value></Detector>");

            List<SettingsParameterWrapper> points = Run(receiver, "GPIB0::18::INSTR", scan);

            Assert.Equal(new double[] { 30, 40, 50, 60, 70, 80, 90, 100, 150, 200 }, points.Select(p => p.X));
            Assert.Equal(new[] { -50.5, -49.25, -48, -47, -46, -45, -44, -43, -42.5, -41 }, points.Select(p => p.Y));
            // A new session reads what the driver last set, so the values are those of the second
            // range.
            Assert.Equal("50MHZ", Query("GPIB0::18::INSTR", "SENSE:FSC:SCAN2:STEP?"));
            Assert.Equal("1MHz", Query("GPIB0::18::INSTR", "SENSE:FSC:SCAN2:BAND?"));
        }

        [Fact]
        public void NetworkAnalyzerSweepGivesDbAndVswr()
        {
            Instruments("[GPIB0::21::INSTR]",
                "*IDN? = Rohde&Schwarz,ZVB8-4Port,1145101,3.40",
                "*OPT? = ZVB-K4",
                "SENSE:SEGM{}:SWE:TIME? = 0.2",
                "CORR:SST? = CAL OFF",
                "CALC:DATA? MDAT = float32: 0.5,0,0,0.1,0.6,0");
            foreach (string sParameter in new[] { "S21", "S11" })
            {
                // A fresh instance each pass, so the S21 run leaves no state for S11.
                IDevice analyzer = Pool().GetDriverInstance("ZVB8 ROHDE&SCHWARZ NetworkAnalyzer", "NetworkAnalyzer");
                // 100-200 and 200-300 MHz in 100 MHz steps give 100, 200, 300; 200 is shared by
                // both segments.
                XmlElement sweep = Command("GPIB0::21::INSTR", "ListFrequency",
                    "<Start type='System.Double' unit='MHz'>" + List("100MHz", "200MHz") + "</Start>",
                    "<Stop type='System.Double' unit='MHz'>" + List("200MHz", "300MHz") + "</Stop>",
                    "<FrequencyStep type='System.Double' unit='MHz'>" + List("100MHz", "100MHz") + "</FrequencyStep>",
                    "<S-Parameter><Value>" + sParameter + "</Value></S-Parameter>",
                    "<PowerLevel type='System.Double' unit='dBm'><Value>0dBm</Value></PowerLevel>",
                    "<ReferenceLevel type='System.Double' unit='dB'><Value>0dB</Value></ReferenceLevel>",
                    "<Rbw type='System.Double' unit='MHz'><Value>1kHz</Value></Rbw>",
                    "<SweepTime type='System.Double' unit='ms'><Value>Auto</Value></SweepTime>");

                List<SettingsParameterWrapper> points = Run(analyzer, "GPIB0::21::INSTR", sweep);

                Assert.Equal(new double[] { 100, 200, 300 }, points.Select(p => p.X));
                // The trace is three (re, im) pairs with magnitudes 0.5, 0.1, 0.6: dB is
                // 20·log10|Γ| = -6.021, -20, -4.437; VSWR is (1+|Γ|)/(1-|Γ|) = 3, 1.222, 4.
                double[] expected = sParameter == "S21" ? new[] { -6.021, -20, -4.437 } : new[] { 3, 1.222, 4 };
                Assert.Equal(expected, points.Select(p => p.Y));
            }
        }

        [Fact]
        public void RefRadPromptsTheOperatorThroughTheLanguageStrings()
        {
            System.Resources.ResourceManager language = Daltalix.Common.Loader.getLanguageResource();
            // ResourceManager.GetString gives null for a missing key; the placeholder makes the
            // failure name that key.
            Func<string, string> text = key => language.GetString(key) ?? "no string " + key;
            IDevice refRad = Pool().GetDriverInstance("RefRad SEIBERSDORF LABORATORIES Transmitter", "Transmitter");
            // No address: the command has no IEC or Interface parameter.
            XmlElement single = Command(null, "SingleFrequency", "<Start type='System.Double' unit='MHz'><Value>500MHz</Value></Start>");
            using (Operator op = new Operator())
            {
                refRad.Init(single);
                refRad.Start(single);
                refRad.Start(single);
                refRad.Stop(single);
                // One text per call, in call order: Init, first Start, second Start, Stop.
                Assert.Equal(new[] { text("RefRadOn"), text("RefRadOn"), string.Format(text("RefRadSpectrum"), "1kHz"), text("RefRadOff") }, op.Texts);
            }
        }

        // PreInit, Init, Start and Stop as the measurement runs them; the points the driver sends
        static List<SettingsParameterWrapper> Run(IDevice driver, string address, XmlElement command)
        {
            // The events are on DeviceDriver, not on IDevice.
            DeviceDriver device = (DeviceDriver)driver;
            List<SettingsParameterWrapper> points = new List<SettingsParameterWrapper>();
            List<string> errors = new List<string>();
            // Subscribed before PreInit, so no response sent during the run is missed.
            device.DeviceResponse += (s, e) => points.AddRange(new DeviceDescriptionWrapper(e.Xml).DataPoints);
            device.CommandCompleted += (s, e) =>
            {
                SettingsParameterWrapper error = new DeviceDescriptionWrapper(e.Xml).GetParameter("Exception");
                // A null exception value still counts as an error ("").
                if (error != null) errors.Add(error.Value + "");
            };
            using (Operator op = new Operator())
            {
                device.PreInit("GPIB", address, null);
                device.Init(command);
                device.Start(command);
                device.Stop(command);
                // Checked before Dispose, while the operator is still answering.
                Assert.Empty(op.Texts);
            }
            Assert.Empty(errors);
            return points;
        }

        static XmlElement Command(string address, string mode, params string[] parameters)
        {
            XmlDocument doc = new XmlDocument();
            // The mode is named by an element with an empty Value; without an address IEC and
            // Interface are left out.
            doc.LoadXml("<Devicedescription><Parameters>"
                + (address == null ? "" : "<IEC><Value>" + address + "</Value></IEC><Interface><Value>GPIB</Value></Interface>")
                + "<MsmntID><Value>Drivers2Tests</Value></MsmntID><" + mode + "><Value/></" + mode + ">"
                + string.Concat(parameters) + "</Parameters></Devicedescription>");
            return doc.DocumentElement;
        }

        // a parameter-file list, as the measurement sends one per frequency range
        static string List(params string[] values)
        {
            // List("30MHz", "100MHz") gives
            // <Values><Val>30MHz</Val><Val>100MHz</Val><Val>ParameterFile</Val></Values><Value>ParameterFile</Value>.
            return "<Values>" + string.Concat(values.Select(v => "<Val>" + v + "</Val>")) + "<Val>ParameterFile</Val></Values><Value>ParameterFile</Value>";
        }

        static void Instruments(params string[] lines)
        {
            // A new name each call, so a test never picks up a file written by another.
            string file = Path.Combine(Path.GetTempPath(), "drivers2-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, lines);
            // The variable is process-wide: the last call sets up the instruments for everything
            // after it.
            Environment.SetEnvironmentVariable("DALTALIX_INSTRUMENTS", file);
        }

        // asks the simulated instrument what a setting is now
        static string Query(string resource, string query)
        {
            var session = (NationalInstruments.VisaNS.MessageBasedSession)NationalInstruments.VisaNS.ResourceManager.GetLocalManager().Open(resource);
            session.Write(query);
            // Trim drops the line terminator of the answer.
            return session.ReadString().Trim();
        }

        /// <summary>The operator: answers every message box that opens (OK) and notes its text.</summary>
        sealed class Operator : IDisposable
        {
            public readonly List<string> Texts = new List<string>();
            readonly HashSet<Form> answered = new HashSet<Form>();
            readonly Thread thread;
            volatile bool done;

            public Operator()
            {
                thread = new Thread(() =>
                {
                    while (!done)
                    {
                        // Polled every 50 ms; a box waits at most that long for its answer.
                        Thread.Sleep(50);
                        Form[] open;
                        // Enumerating OpenForms while a form opens or closes can throw; the next
                        // poll retries.
                        try { open = Application.OpenForms.Cast<Form>().ToArray(); }
                        catch (InvalidOperationException) { continue; }
                        // Each box is noted once even if it is still open on the next poll.
                        foreach (Form box in open.Where(f => f.Modal && f.IsHandleCreated && !answered.Contains(f)))
                        {
                            answered.Add(box);
                            // Where the box's type has a private msgbox_text field the message
                            // comes from it, otherwise from the caption.
                            FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                            lock (Texts) Texts.Add(text != null ? (string)text.GetValue(box) : box.Text);
                            // Setting DialogResult on a modal form closes it; it must run on the
                            // form's own thread, hence Invoke.
                            box.Invoke((MethodInvoker)(() => box.DialogResult = DialogResult.OK));
                        }
                    }
                });
                // A background thread cannot keep the test process alive.
                thread.IsBackground = true;
                thread.Start();
            }

            public void Dispose()
            {
                done = true;
                // After Join no box is answered any more and Texts is complete.
                thread.Join();
            }
        }
    }
}
