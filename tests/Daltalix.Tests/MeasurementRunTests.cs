using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Settings;
using Xunit;

namespace Daltalix.Tests
{
    /// <summary>The measurement run: a worker starts the engine, which drives the devices of the pool and stores the traces.</summary>
    public class MeasurementRunTests
    {
        /// <summary>
        /// Built once on first use and shared by every test of this class.
        /// </summary>
        static DeviceDriverPool pool;

        static DeviceDriverPool Pool()
        {
            return pool ?? (pool = new DeviceDriverPool(TestSupport.Drivers));
        }

        /// <summary>What a plug-in's worker does on Start (as 092's): its settings onto the engine, then the run.</summary>
        class Worker : MeasurementWorkerDirHeightScan
        {
            /// <summary>
            /// Mast stays null unless a test sets it; HeightScan sets it for the height-scan runs.
            /// </summary>
            public XmlElement FrequencyRange, ReceiveAntenna;
            public Params FrequencyStep = new SettingsFactory().getFrequencyStepSettings();
            public DeviceSettings Transmitter = new SettingsFactory().getDummyTransmitterSettings();
            public DeviceSettings Receiver = new SettingsFactory().getDummyReceiverSettings();
            public DeviceSettings Mast;

            public Worker(DataSet data) : base(data, Pool()) { }

            public override void StartMeasurement(string positionID)
            {
                currentPositionID = positionID;
                // The next trace number is the column count of the position table, because column
                // 0 is "x". A table with x, 1 and 2 gives 3; without a table the first trace is 1.
                currentTrace = data.Tables.Contains(positionID) ? data.Tables[positionID].Columns.Count : 1;
                // The engine is created once and then reused. Its settings are assigned again on
                // every start.
                if (msmntPerformer == null)
                    msmntPerformer = CreateMeasurementLogicInstance(Data, DriverPool);
                msmntPerformer.FrequencyStep = FrequencyStep;
                msmntPerformer.FrequencyRange = FrequencyRange;
                msmntPerformer.ReceiveAntenna = ReceiveAntenna;
                msmntPerformer.Transmitter = Transmitter;
                msmntPerformer.Receiver = Receiver;
                msmntPerformer.Mast = Mast;
                msmntPerformer.StartMeasurement(positionID);
            }
        }

        static XmlElement Xml(string text)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text);
            return doc.DocumentElement;
        }

        // a worker over 30, 31 and 32 MHz (the default frequency steps are 1 MHz there), position P1
        static Worker NewWorker()
        {
            DataSet data = Daltalix.Measurement.Settings.Data.CreateDataSet();
            data.Tables["Positions"].Rows.Add("P1", "Position 1", false);
            Worker worker = new Worker(data);
            // Start 30 MHz and stop 32 MHz. With the default 1 MHz steps the run measures 30, 31
            // and 32.
            worker.FrequencyRange = Xml("<FrequencyRange><Start unit='MHz' type='System.Double'><Value>30 MHz</Value></Start>"
                + "<Stop unit='MHz' type='System.Double'><Value>32 MHz</Value></Stop></FrequencyRange>");
            return worker;
        }

        static void Set(DeviceSettings device, string parameter, string value)
        {
            // Changes the parameter in the device's description XML in place.
            new DeviceDescriptionWrapper(device.Description).GetParameter(parameter).Value = value;
        }

        // the Demo devices one frequency at a time
        static void SingleFrequency(Worker worker)
        {
            Set(worker.Transmitter, "FrequencyMode", "Single");
            Set(worker.Receiver, "FrequencyMode", "Single");
        }

        /// <summary>
        /// Starts the worker on this thread as the GUI would (a WinForms synchronization context, messages pumped) and
        /// waits for completion; the boxes it opens are answered. Stop is pressed once 'stopWhen' holds.
        /// </summary>
        static MeasurementCompletedEventArgs Run(Worker worker, DialogResult answer, List<string> boxes, Func<bool> stopWhen = null)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            // Events posted through this context run on this thread, during the DoEvents calls
            // below.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            MeasurementCompletedEventArgs done = null;
            worker.MeasurementCompleted += (s, e) => done = e;
            try
            {
                boxes.AddRange(TestSupport.Answering(answer, () =>
                {
                    worker.StartMeasurement("P1");
                    // After 60 s, done stays null and the NotNull assertion fails instead of the
                    // test hanging.
                    DateTime end = DateTime.Now.AddSeconds(60);
                    while (done == null && DateTime.Now < end)
                    {
                        if (stopWhen != null && stopWhen())
                        {
                            // Cleared so Stop is pressed only once.
                            stopWhen = null;
                            worker.StopMeasurement();
                        }
                        Application.DoEvents();
                        Thread.Sleep(5);
                    }
                }));
            }
            finally
            {
                // Restored in finally so later tests on this thread do not inherit the WinForms
                // context.
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            Assert.NotNull(done);
            return done;
        }

        static double[] Column(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => (double)r[column]).ToArray();
        }

        [Fact]
        public void DemoRunOverThreeFrequenciesFillsThePositionTableAndCompletes()
        {
            Worker worker = NewWorker();
            SingleFrequency(worker);
            List<int> progress = new List<int>();
            worker.ProgressResponse += (s, e) => progress.Add(e.Progress);
            List<string> boxes = new List<string>();

            MeasurementCompletedEventArgs done = Run(worker, DialogResult.OK, boxes);

            Assert.Equal(MeasurementStatus.COMPLETED, done.Status);
            Assert.Null(done.Exception);
            Assert.Equal("Position 1", Assert.Single(boxes));     // the Demo receiver's values were asked for
            DataTable table = worker.Data.Tables["P1"];
            Assert.Equal(new double[] { 30, 31, 32 }, Column(table, "x"));
            Assert.All(Column(table, "1"), y => Assert.InRange(y, -5, 5));
            DataRow trace = worker.Data.Tables["Traces"].Rows.Cast<DataRow>().Single();
            Assert.Equal("P1", trace["id"]);
            Assert.Equal(1, trace["no"]);
            Assert.Equal("dBm", trace["yunit"]);
            Assert.True((bool)worker.Data.Tables["Positions"].Rows[0]["finished"]);
            // Progress reaches 100 by the time the run completes.
            Assert.Contains(100, progress);
        }

        // the receiver: an R&S ESCI EMI receiver at GPIB address 18, simulated with these answers
        static void SimulatedReceiver(Worker worker, string answers)
        {
            // The instrument answers the identity and option queries, then each line the caller
            // adds.
            TestSupport.Instruments("[GPIB0::18::INSTR]\n*IDN? = Rohde&Schwarz,ESCI-3,100001/003,3.93\n*OPT? = B2\n" + answers);
            // The driver is found by its model in the pool's table rather than by a fixed name.
            string name = (string)Pool().DriverTable.Select("DEVICEMODEL = 'ESCI-3'")[0][DeviceDriverPool.DEVICENAME];
            worker.Receiver = new DeviceSettings("Receiver", name, Xml(Pool().GetDriverInstance(name, "Receiver").GetDescription()));
            worker.Receiver.Parameters = new SettingsFactory().getReceiverParams();
            // IEC is the GPIB address and must match the simulated resource at 18.
            Set(worker.Receiver, "IEC", "18");
        }

        // the Demo mast scanning the receive antenna from 100 cm up to 'top' in 50 cm steps
        static void HeightScan(Worker worker, string top, string movement = "Discrete")
        {
            worker.Mast = new SettingsFactory().getDummyMastSettings();
            Set(worker.Mast, "HeightScan", "50cm");
            // From 100 cm to 'top' in the mast's 50 cm steps. "200 cm" gives 100, 150 and 200.
            worker.ReceiveAntenna = Xml("<ReceiveAntenna><Start unit='cm' type='System.Double'><Value>100 cm</Value></Start>"
                + "<Stop unit='cm' type='System.Double'><Value>" + top + "</Value></Stop>"
                + "<HeightScan type='System.Boolean'><Value>true</Value></HeightScan>"
                + "<Movement><Values customval='false'><Val>Discrete</Val><Val>Continuous</Val></Values><Value>" + movement + "</Value></Movement></ReceiveAntenna>");
        }

        [Fact]
        public void RunWithSimulatedInstrumentsStoresTheLevelsTheReceiverAnswers()
        {
            Worker worker = NewWorker();
            SimulatedReceiver(worker, "TRAC? TRACE1 = float32: -50.5,-42.25,-61\n");
            List<string> boxes = new List<string>();

            MeasurementCompletedEventArgs done = Run(worker, DialogResult.OK, boxes);

            Assert.Null(done.Exception);
            Assert.Empty(boxes);
            DataTable table = worker.Data.Tables["P1"];
            Assert.Equal(new double[] { 30, 31, 32 }, Column(table, "x"));
            // The three answered levels land on 30, 31 and 32 MHz in the order given.
            Assert.Equal(new[] { -50.5, -42.25, -61 }, Column(table, "1"));
            // the receiver scanned what the run set up: one range of 1 MHz steps
            var session = (NationalInstruments.VisaNS.MessageBasedSession)NationalInstruments.VisaNS.ResourceManager.GetLocalManager().Open("GPIB0::18::INSTR");
            session.Write("SENSE:SCAN1:STEP?");
            // Reads back the scan step the run programmed into the instrument.
            Assert.Equal("1MHZ", session.ReadString().Trim());
        }

        [Fact]
        public void HeightScanOverThreeHeightsFillsTheHeightTableAndStoresTheMaxhold()
        {
            Worker worker = NewWorker();
            SingleFrequency(worker);
            HeightScan(worker, "200 cm");
            List<double> mastHeights = new List<double>();
            worker.DataChanged += (s, e) =>
            {
                if (e.DataSource == IntermediateDataEventArgs.SOURCETYPE.STATUS)
                    mastHeights.Add(e.DeviceData.GetParameter("HeightScan").ConvertedValue);
            };

            MeasurementCompletedEventArgs done = Run(worker, DialogResult.OK, new List<string>());

            Assert.Equal(MeasurementStatus.COMPLETED, done.Status);
            Assert.Null(done.Exception);
            // A height table is named by the position id, "_hs" and the trace number. After "x"
            // there is one column per height, captioned in cm.
            DataTable heights = worker.Data.Tables["P1_hs1"];
            Assert.Equal(new[] { "100", "150", "200" }, heights.Columns.Cast<DataColumn>().Skip(1).Select(c => c.Caption));
            Assert.Equal(new double[] { 30, 31, 32 }, Column(heights, "x"));
            // Maxhold: the largest level over the three height columns at each frequency must
            // equal trace 1 of P1.
            double[] maxhold = heights.Rows.Cast<DataRow>().Select(r => new[] { 1, 2, 3 }.Max(c => (double)r[c])).ToArray();
            DataTable table = worker.Data.Tables["P1"];
            Assert.Equal(new double[] { 30, 31, 32 }, Column(table, "x"));
            Assert.Equal(maxhold, Column(table, "1"));
            // Every expected height was reported at least once. The mast may report other heights
            // too.
            Assert.Subset(new HashSet<double>(mastHeights), new HashSet<double> { 100, 150, 200 });
        }

        [Fact]
        public void StopCompletesTheRunAsCancelledAndDropsItsTrace()
        {
            Worker worker = NewWorker();
            SingleFrequency(worker);
            Set(worker.Transmitter, "Delay", "1s");     // a second at each frequency: time to stop
            bool measuring = false;
            // Any DataChanged means the run has begun measuring, and Stop is pressed then.
            worker.DataChanged += (s, e) => measuring = true;

            MeasurementCompletedEventArgs done = Run(worker, DialogResult.OK, new List<string>(), () => measuring);

            Assert.Equal(MeasurementStatus.CANCELED, done.Status);
            Assert.Null(done.Exception);
            // A cancelled run removes both the table and the Traces row it created.
            Assert.False(worker.Data.Tables.Contains("P1"));
            Assert.Empty(worker.Data.Tables["Traces"].Rows);
        }

        [Fact]
        public void ContinuousHeightScanMeasuresWhereTheMastReportsItIs()
        {
            Worker worker = NewWorker();
            SingleFrequency(worker);
            HeightScan(worker, "150 cm", "Continuous");

            MeasurementCompletedEventArgs done = Run(worker, DialogResult.OK, new List<string>());

            Assert.Null(done.Exception);
            // the Demo mast reports its height only once it has arrived: at the start (100 cm) and at the top (150 cm)
            DataTable heights = worker.Data.Tables["P1_hs1"];
            Assert.Equal(new[] { "100", "150" }, heights.Columns.Cast<DataColumn>().Skip(1).Select(c => c.Caption));
            // Maxhold over the two heights the mast reported.
            Assert.Equal(heights.Rows.Cast<DataRow>().Select(r => Math.Max((double)r[1], (double)r[2])), Column(worker.Data.Tables["P1"], "1"));
        }

        [Fact]
        public void StoppedHeightScanKeepsTheHeightsMeasuredWhenTheUserAcceptsThem()
        {
            Worker worker = NewWorker();
            SimulatedReceiver(worker, "TRAC? TRACE1 = float32: -50.5,-42.25,-61\n");
            HeightScan(worker, "300 cm");
            List<string> boxes = new List<string>();

            // Stop is pressed once the height table has "x" and two heights. The box asking about
            // the measured heights is answered Yes, so the run completes.
            MeasurementCompletedEventArgs done = Run(worker, DialogResult.Yes, boxes,
                () => worker.Data.Tables.Contains("P1_hs1") && worker.Data.Tables["P1_hs1"].Columns.Count >= 3);

            Assert.Equal(new[] { Loader.getLanguageResource().GetString("HeightScan") }, boxes);
            Assert.Equal(MeasurementStatus.COMPLETED, done.Status);
            int heights = worker.Data.Tables["P1_hs1"].Columns.Count - 1;
            // At least the two heights seen, and fewer than all five from 100 to 300 cm.
            Assert.InRange(heights, 2, 4);
            // Every height got the same simulated trace, so the maxhold equals it.
            Assert.Equal(new[] { -50.5, -42.25, -61 }, Column(worker.Data.Tables["P1"], "1"));
            Assert.Single(worker.Data.Tables["Traces"].Rows);
        }

        [Fact]
        public void DeviceErrorStopsTheRunAndIsReported()
        {
            Worker worker = NewWorker();
            SimulatedReceiver(worker, "");      // the receiver sends no trace
            List<string> boxes = new List<string>();

            MeasurementCompletedEventArgs done = Run(worker, DialogResult.OK, boxes);

            // A device error ends the run as cancelled and carries the exception.
            Assert.Equal(MeasurementStatus.CANCELED, done.Status);
            Assert.StartsWith(Loader.getLanguageResource().GetString("errDevice"), done.Exception.Message);
            Assert.Single(boxes);               // the error, shown by the worker
            Assert.False(worker.Data.Tables.Contains("P1"));
        }

        [Fact]
        public void AutomatedRunMeasuresThePositionsOneAfterTheOther()
        {
            Worker worker = NewWorker();
            SingleFrequency(worker);
            worker.Data.Tables["Positions"].Rows.Add("P2", "Position 2", false);
            AutomatedMeasurementPerformer performer = new AutomatedMeasurementPerformer(worker);
            List<string> started = new List<string>();
            List<MeasurementCompletedEventArgs> completed = new List<MeasurementCompletedEventArgs>();
            performer.MeasurementStarted += (s, e) => started.Add(e.PositionID);
            performer.MeasurementCompleted += (s, e) => completed.Add(e);
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                TestSupport.Answering(DialogResult.OK, () =>
                {
                    // The list is given as P2, P1 but started as P1, P2: positions are taken from
                    // the end. MeasurementCompleted is raised once, for the last position.
                    performer.StartMeasurement(new System.Collections.ArrayList { "P2", "P1" });
                    DateTime end = DateTime.Now.AddSeconds(60);
                    while (completed.Count == 0 && DateTime.Now < end)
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

            Assert.Equal(new[] { "P1", "P2" }, started);
            Assert.Equal("P2", Assert.Single(completed).PositionID);
            // An automated run turns the comment dialog off.
            Assert.False(worker.ShowCommentInputDialog);
            foreach (string position in started)
                Assert.Equal(new double[] { 30, 31, 32 }, Column(worker.Data.Tables[position], "x"));

            // seven positions on a worker that completes each at once: after the sixth no measurement of its own is started
            InstantWorker instant = new InstantWorker();
            performer = new AutomatedMeasurementPerformer(instant);
            performer.MeasurementCompleted += (s, e) => instant.Starts.Add("completed");
            // Each start is recorded before the next. The performer's own completion comes only
            // after all seven.
            performer.StartMeasurement(new System.Collections.ArrayList { "P7", "P6", "P5", "P4", "P3", "P2", "P1" });
            Assert.Equal(new[] { "P1", "P2", "P3", "P4", "P5", "P6", "P7", "completed" }, instant.Starts);
        }

        /// <summary>A worker whose measurement completes as soon as it is started.</summary>
        class InstantWorker : MeasurementWorkerDirHeightScan
        {
            public List<string> Starts = new List<string>();

            public InstantWorker() : base(Daltalix.Measurement.Settings.Data.CreateDataSet(), Pool()) { }

            public override void StartMeasurement(string positionID)
            {
                Starts.Add(positionID);
                // Completes before StartMeasurement returns, so the performer goes on to the next
                // position within the same call.
                OnMeasurementCompleted(new MeasurementCompletedEventArgs(positionID, MeasurementStatus.Completed, null));
            }
        }

        [Fact]
        public void CopiedTraceIsPastedWithItsHeightScanAndDeletingRenumbersTheRest()
        {
            Worker worker = NewWorker();
            DataSet data = worker.Data;
            data.Tables["Positions"].Rows.Add("P2", "Position 2", false);
            DataTable p1 = data.Tables.Add("P1");
            p1.Columns.Add("x", typeof(double));
            p1.Columns.Add("1", typeof(double));
            p1.Columns.Add("2", typeof(double));
            p1.Rows.Add(30.0, -1.0, -2.0);
            p1.Rows.Add(31.0, -3.0, -4.0);
            foreach (int trace in new[] { 1, 2 })
            {
                DataTable heights = data.Tables.Add("P1_hs" + trace);
                heights.Columns.Add("x", typeof(double));
                heights.Columns.Add("1", typeof(double)).Caption = "100";
                heights.Rows.Add(30.0, (double)trace);
                heights.Rows.Add(31.0, (double)trace);
                DataRow row = data.Tables["Traces"].NewRow();
                row["id"] = "P1";
                row["no"] = trace;
                row["comment"] = "run " + trace;
                data.Tables["Traces"].Rows.Add(row);
            }

            // as the GUI copies a position's traces and pastes them into another
            PositionCopyObject copied = new PositionCopyObject("P1");
            // Copies trace 2 of P1 along with its height table P1_hs2.
            copied.AddTrace(worker.CopyTrace("P1", 2));
            // Becomes P2's first trace: column "1" of P2 and table P2_hs1. Its comment is prefixed
            // with the source position's name and trace number.
            worker.PasteTrace("P2", copied.TraceObjects.Single());

            Assert.Equal(new[] { -2.0, -4.0 }, Column(data.Tables["P2"], "1"));
            Assert.Equal(new[] { 2.0, 2.0 }, Column(data.Tables["P2_hs1"], "1"));
            Assert.Equal("Position 1 - Trace 2: run 2", data.Tables["Traces"].Select("id = 'P2'").Single()["comment"]);

            // Deleting trace 1 renumbers trace 2 to 1 in the column name, the height table and
            // Traces.no. P1_hs2 disappears.
            worker.DeleteTrace("P1", new List<int> { 1 });

            Assert.Equal(new[] { "x", "1" }, p1.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { -2.0, -4.0 }, Column(p1, "1"));
            Assert.Equal(new[] { 2.0, 2.0 }, Column(data.Tables["P1_hs1"], "1"));
            Assert.False(data.Tables.Contains("P1_hs2"));
            Assert.Equal("run 2", data.Tables["Traces"].Select("id = 'P1' AND no = 1").Single()["comment"]);
        }

        [Fact]
        public void TheoreticalNsaOfSacAndFarMatchTheFormulasWorkedByHand()
        {
            // SAC, horizontal, 100 MHz, 3 m, transmit antenna at 1 m, receive antenna at 1, 3 and 4 m (step 2; the top is
            // scanned too). At 3 m: direct path 3.6056 m, reflected 5 m, k = 2π·100/299.79 = 2.0959/m, phase π − k·1.3944 = 0.2190,
            // field √(5² + 3.6056² + 2·5·3.6056·cos 0.2190)·√49.2 / (3.6056·5) = 3.3287, 10.4456 dB: the largest
            // (8.1615 dB at 1 m, 9.0786 dB at 4 m). NSA = 48.92 − 20·lg 100 − 10.4456 = −1.5256 dB
            DataSet data = new DataSet();
            Assert.Equal(-1.5256, NSAComputationsSAC.ComputeNSATheo(data, "Hl", 100, 3, 1, 1, 4, 2, 1), 4);
            // vertical: largest at 1 m, direct 3 m, reflected 3.6056 m, phase −k·0.6056 = −1.2692,
            // field 3²·√(3.6056⁶ + 3⁶ + 2·3³·3.6056³·cos(−1.2692))·√49.2 / (3³·3.6056³) = 3.0252, 9.6150 dB. NSA = 8.92 − 9.6150
            Assert.Equal(-0.6950, NSAComputationsSAC.ComputeNSATheo(data, "Vl", 100, 3, 1, 1, 4, 2, 2), 4);
            // both kept in the Theoretical table, at the frequency
            DataRow row = data.Tables["Theoretical"].Rows.Cast<DataRow>().Single();
            // Both polarisations share the single row at 100 MHz.
            Assert.Equal(100.0, row["x"]);
            Assert.Equal(-0.6950, (double)row["Vl"], 4);
            // a new position type at a frequency not yet in the table gets a row of its own
            double hh = NSAComputationsSAC.ComputeNSATheo(data, "Hh", 200, 3, 1, 1, 4, 2, 1);
            // With null data the value is only computed, and it equals the one stored in the
            // table.
            Assert.Equal(NSAComputationsSAC.ComputeNSATheo(null, "Hh", 200, 3, 1, 1, 4, 2, 1), hh);
            Assert.Equal(hh, (double)data.Tables["Theoretical"].Select("x = 200").Single()["Hh"]);

            // FAR: no ground plane, free space: 32 − 20·lg(100/3) = 32 − 30.4576 = 1.5424 dB
            DataSet far = new DataSet();
            Assert.Equal(1.5424, NSAComputationsFAR.ComputeNSATheo(far, "Hl", 100, 3), 4);
            Assert.Equal(1.5424, (double)far.Tables["Theoretical"].Rows[0]["Hl"], 4);
        }
    }
}
