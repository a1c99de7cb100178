using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Common.Exceptions;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using Xunit;

namespace Daltalix.Tests
{
    /// <summary>
    /// The driver pool, a Demo receiver driver it creates, and detection of simulated VISA
    /// instruments.
    /// </summary>
    public class HardwareTests
    {
        private static DeviceDriverPool Pool()
        {
            // Each call scans the drivers directory again, so no test shares a pool.
            return new DeviceDriverPool(TestSupport.Drivers);
        }

        [Fact]
        public void PoolListsEveryModelOfTheDriversAndItsCacheRoundTrips()
        {
            List<int> progress = new List<int>();
            ProgressEvent handler = (s, e) => progress.Add(e.Progress);
            // ProgressEvent is static, so the handler is removed in finally; otherwise it would
            // stay attached for later tests.
            DeviceDriverPool.ProgressEvent += handler;
            DeviceDriverPool pool;
            try { pool = Pool(); } finally { DeviceDriverPool.ProgressEvent -= handler; }

            DataRow[] demo = pool.DriverTable.Select("DEVICETYPE = 'Receiver' AND DEVICEMODEL = 'Demo'");
            Assert.Single(demo);
            // DRIVERDLL holds the path of the driver assembly, so only its file name is compared.
            Assert.EndsWith("Daltalix.Hardware.Drivers.Receiver.Demo.dll", (string)demo[0][DeviceDriverPool.DRIVERDLL]);
            foreach (string type in new[] { "Mast", "Transmitter", "Positioner", "Turntable" })
                Assert.NotEmpty(pool.DriverTable.Select("DEVICETYPE = '" + type + "'"));
            Assert.NotEmpty(progress);

            string cache = Path.Combine(TestSupport.NewDirectory(), "drivers");
            pool.SaveToFile(cache);
            DeviceDriverPool loaded = DeviceDriverPool.LoadFromFile(cache);
            Assert.Equal(pool.DriverTable.Rows.Count, loaded.DriverTable.Rows.Count);
            // The saved cache keeps the drivers directory as well, so a loaded pool can still
            // create drivers.
            Assert.Equal(TestSupport.Drivers, loaded.DriversDir);
            Assert.IsAssignableFrom<IDevice>(loaded.GetDriverInstance("Demo", "Receiver"));
        }

        private static XmlElement Command(IDevice driver, string msmntId)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(driver.GetDescription());
            // The command is the driver's own description plus the parameters the engine adds.
            // With Deviation 0, the Demo receiver's single point is exactly (150, -42.5).
            DeviceDescriptionWrapper command = new DeviceDescriptionWrapper((XmlElement)doc.FirstChild);
            command.AddParameter("MsmntID", msmntId);
            command.AddParameter("SingleFrequency", true, typeof(bool));
            command.AddParameter("Start", "150 MHz", typeof(double), "MHz");
            command.AddParameter("MeanValue", -42.5, typeof(double));
            command.AddParameter("Deviation", 0.0, typeof(double));
            // each call reads a fresh copy, as the measurement engine hands it over
            XmlDocument copy = new XmlDocument();
            copy.LoadXml(command.WrappedElement.OuterXml);
            return copy.DocumentElement;
        }

        [Fact]
        public void DriverCreatedByThePoolRunsInitStartStop()
        {
            DeviceDriver driver = (DeviceDriver)Pool().GetDriverInstance("Demo", "Receiver");
            List<XmlElement> responses = new List<XmlElement>();
            List<XmlElement> completed = new List<XmlElement>();
            driver.DeviceResponse += (s, e) => responses.Add(e.Xml);
            driver.CommandCompleted += (s, e) => completed.Add(e.Xml);

            // Init, Start and Stop with the same MsmntID form one measurement.
            Assert.True(driver.Init(Command(driver, "run-1")));
            driver.Start(Command(driver, "run-1"));
            driver.Stop(Command(driver, "run-1"));

            XmlElement response = Assert.Single(responses);
            SettingsParameterWrapper point = new DeviceDescriptionWrapper(response).DataPoints.Single();
            Assert.Equal(150.0, point.X, 6);
            Assert.Equal(-42.5, point.Y, 6);
            Assert.All(completed, c => Assert.Null(new DeviceDescriptionWrapper(c).GetParameter("Exception")));

            // another measurement may not take the device while this one holds it
            driver.Init(Command(driver, "run-2"));
            driver.Start(Command(driver, "run-3"));
            Assert.Contains(completed, c => new DeviceDescriptionWrapper(c).GetParameter("Exception") != null);
            // Stopping run-2 releases the device again.
            driver.Stop(Command(driver, "run-2"));
        }

        [Fact]
        public void PreInitIdentifiesTheConnectedInstrumentAndAsksWhenItDiffers()
        {
            // Each section is a simulated VISA resource with its answers to queries. Address 20
            // identifies as the Demo model; address 21 identifies as another model.
            TestSupport.Instruments(
                "[GPIB0::20::INSTR]\n*IDN? = Northwind Instruments,Demo,1001,1.0\n" +
                "[GPIB0::21::INSTR]\n*IDN? = Rohde&Schwarz,ESCI,100001,3.93\n");
            DeviceDriver driver = (DeviceDriver)Pool().GetDriverInstance("Demo", "Receiver");

            // Matching instrument: no question is asked, so the No answer is never used.
            List<string> asked = TestSupport.Answering(DialogResult.No, () => driver.PreInit("GPIB", "20", null));
            Assert.Empty(asked);

            DeviceDriver other = (DeviceDriver)Pool().GetDriverInstance("Demo", "Receiver");
            asked = TestSupport.Answering(DialogResult.No, () =>
                Assert.Throws<IncorrectDeviceConnectedException>(() => other.PreInit("GPIB", "21", null)));
            Assert.Single(asked);
        }

        [Fact]
        public void DevicesDialogDetectsAndParsesTheIdentityOfEachInstrument()
        {
            TestSupport.Instruments(
                "[GPIB0::7::INSTR]\n*IDN? = Agilent Technologies,N5183A,MY1234,A.01\n" +
                "[GPIB0::12::INSTR]\n*IDN? = ROHDE&SCHWARZ,ESCI,100001/003,3.93\n");

            List<DeviceInfo> found;
            using (frmDevicesNew dialog = new frmDevicesNew())
                found = dialog.DetectDevices();

            // Address holds only the GPIB primary address. Model is the second field of the
            // identity answer.
            DeviceInfo generator = found.Single(d => d.Address == "7");
            Assert.Equal("N5183A", generator.Model);
            Assert.Equal("GPIB", generator.Interface);
            Assert.Equal("ESCI", found.Single(d => d.Address == "12").Model);
        }

        [Fact]
        public void DetectionLeavesOutEthernetDevicesThatDoNotIdentifyThemselves()
        {
            TestSupport.Instruments("[TCPIP0::localhost::5025::SOCKET]\n[GPIB0::20::INSTR]\n");   // neither answers *IDN?

            List<DeviceInfo> found;
            using (frmDevicesNew dialog = new frmDevicesNew())
                found = dialog.DetectDevices();

            DeviceInfo silent = Assert.Single(found);   // the GPIB one stays listed
            Assert.Equal("GPIB", silent.Interface);
            // A silent GPIB device stays listed, with manufacturer "UNKNOWN". The silent Ethernet
            // one is dropped.
            Assert.Equal("UNKNOWN", silent.Manufacturer);
        }
    }
}
