using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Settings;
using Xunit;

namespace Daltalix.Tests
{
    /// <summary>The measurement run: a worker starts the engine, which drives the devices of the pool and stores the traces.</summary>
    public class MeasurementRunTests
    {
        static DeviceDriverPool pool;

        static DeviceDriverPool Pool()
        {
            return pool ?? (pool = new DeviceDriverPool(TestSupport.Drivers));
        }

        /// <summary>What a plug-in's worker does on Start (as 092's): its settings onto the engine, then the run.</summary>
        class Worker : MeasurementWorkerDirHeightScan
        {
            public XmlElement FrequencyRange, ReceiveAntenna;
            public Params FrequencyStep = new SettingsFactory().getFrequencyStepSettings();
            public DeviceSettings Transmitter = new SettingsFactory().getDummyTransmitterSettings();
            public DeviceSettings Receiver = new SettingsFactory().getDummyReceiverSettings();
            public DeviceSettings Mast;

            public Worker(DataSet data) : base(data, Pool()) { }

            public override void StartMeasurement(string positionID)
            {
                currentPositionID = positionID;
                currentTrace = data.Tables.Contains(positionID) ? data.Tables[positionID].Columns.Count : 1;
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
            worker.FrequencyRange = Xml("<FrequencyRange><Start unit='MHz' type='System.Double'><Value>30 MHz</Value></Start>"
                + "<Stop unit='MHz' type='System.Double'><Value>32 MHz</Value></Stop></FrequencyRange>");
            return worker;
        }

        static void Set(DeviceSettings device, string parameter, string value)
        {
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
        /// waits for completion; the boxes it opens are answered. 'during' runs once, when the first data arrive.
        /// </summary>
        static MeasurementCompletedEventArgs Run(Worker worker, DialogResult answer, List<string> boxes, Action during = null)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            MeasurementCompletedEventArgs done = null;
            bool data = false;
            worker.MeasurementCompleted += (s, e) => done = e;
            worker.DataChanged += (s, e) => data = true;
            try
            {
                boxes.AddRange(TestSupport.Answering(answer, () =>
                {
                    worker.StartMeasurement("P1");
                    DateTime end = DateTime.Now.AddSeconds(60);
                    while (done == null && DateTime.Now < end)
                    {
                        if (data && during != null)
                        {
                            during();
                            during = null;
                        }
                        Application.DoEvents();
                        Thread.Sleep(5);
                    }
                }));
            }
            finally
            {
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
            Assert.True(done.Exception == null, done.Exception?.Data["Exception"] + "\n" + done.Exception?.Data["ExceptionStack"]);
            Assert.Equal("Position 1", Assert.Single(boxes));     // the Demo receiver's values were asked for
            DataTable table = worker.Data.Tables["P1"];
            Assert.Equal(new double[] { 30, 31, 32 }, Column(table, "x"));
            Assert.All(Column(table, "1"), y => Assert.InRange(y, -5, 5));
            DataRow trace = worker.Data.Tables["Traces"].Rows.Cast<DataRow>().Single();
            Assert.Equal("P1", trace["id"]);
            Assert.Equal(1, trace["no"]);
            Assert.Equal("dBm", trace["yunit"]);
            Assert.True((bool)worker.Data.Tables["Positions"].Rows[0]["finished"]);
            Assert.Contains(100, progress);
        }
    }
}
