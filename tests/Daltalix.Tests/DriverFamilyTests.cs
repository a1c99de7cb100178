using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using NationalInstruments.VisaNS;
using Xunit;

namespace Daltalix.Tests
{
    /// <summary>
    /// One driver of each family, created by the pool from bin/drivers, runs its job (PreInit, Init, Start, Stop)
    /// against a simulated instrument from the test's own instruments file and returns what that instrument answered.
    /// The data are arranged so that no path with a message box is taken.
    /// </summary>
    [Collection("Instruments")]
    public class DriverFamilyTests
    {
        private static readonly Lazy<DeviceDriverPool> Pool = new Lazy<DeviceDriverPool>(() => new DeviceDriverPool(DriverPoolTests.DriversDir));

        [Fact]
        public void ReceiverReadsThePeakLevelAtOneFrequency()
        {
            Instruments("[GPIB0::18::INSTR]", "*IDN? = Rohde&Schwarz,ESL-3,100001,1.90", "*OPT? = ESL-B22",
                "SWE:TIME? = 0.05", "CALC:MARK:Y? = -61.75");
            DeviceDriver driver = Open("ESL-3 ROHDE&SCHWARZ SpectrumAnalyzer", "SpectrumAnalyzer", "GPIB", "18");
            DeviceDescriptionWrapper command = SingleFrequency(driver, "150");

            Assert.Equal(new[] { "150 -61.75" }, Run(driver, command));
            Assert.Equal("150MHz", Query("GPIB0::18::INSTR", "SENSE:FREQUENCY:CENTER?"));
        }

        [Fact]
        public void EmiReceiverScanReadsItsBinaryTrace()
        {
            Instruments("[GPIB0::19::INSTR]", "*IDN? = Rohde&Schwarz,ESR-7,101234,3.30", "*OPT? = ESR-B29",
                "TRAC? TRACE1 = float32: 20.5,21.5,22.5,23.5");
            DeviceDriver driver = Open("ESR-7 ROHDE&SCHWARZ Receiver", "Receiver", "GPIB", "19");
            DeviceDescriptionWrapper command = ListFrequency(driver, "30,50", "50,60", "10,10", "Rbw", "0.12,0.12", "SweepTime", "0.001,0.001");

            Assert.Equal(new[] { "30 20.5", "40 21.5", "50 22.5", "60 23.5" }, Run(driver, command));
            Assert.Equal("0.12MHz", Query("GPIB0::19::INSTR", "SENSE:SCAN2:BAND:RES?"));

            // a step that is no binary fraction (0.1 MHz) gives every point of the range, up to its stop
            command = ListFrequency(driver, "1", "1.3", "0.1", "Rbw", "0.12", "SweepTime", "0.001");
            Assert.Equal(new[] { "1 20.5", "1.1 21.5", "1.2 22.5", "1.3 23.5" }, Run(driver, command));
            command = ListFrequency(driver, "30", "50", "7", "Rbw", "0.12", "SweepTime", "0.001");
            Assert.Equal(new[] { "30 20.5", "37 21.5", "44 22.5" }, Run(driver, command));
        }

        [Fact]
        public void NetworkAnalyzerSweepsItsSegmentsAndConvertsTheComplexTrace()
        {
            Instruments("[TCPIP0::192.168.1.38::INSTR]", "*IDN? = Rohde&Schwarz,ZVL-6,100123,1.50", "*OPT? = ZVL-K1",
                "CALC:DATA? MDAT = float32: 0.1,0,0,0.01,0.5,0");
            DeviceDriver driver = Open("ZVL-6 ROHDE&SCHWARZ NetworkAnalyzer", "NetworkAnalyzer", "TCPIP", "192.168.1.38");
            DeviceDescriptionWrapper command = ListFrequency(driver, "30", "50", "10");

            Assert.Equal(new[] { "30 -20", "40 -40", "50 -6.021" }, Run(driver, command));
            Assert.Equal("30MHZ, 50MHZ, 3, 0, 0s, 0, 0.0001MHz", Query("TCPIP0::192.168.1.38::INSTR", "SENSE:SEGM1:INS?"));
        }

        [Fact]
        public void PowerMeterFetchesThePower()
        {
            Instruments("[GPIB0::13::INSTR]", "*IDN? = Agilent Technologies,E4418B,GB123,A1.01",
                "SERVICE:SENSOR:TYPE? = E9304A", "FETCH1? = -12.345");
            DeviceDriver driver = Open("E4418B AGILENT TECHNOLOGIES PowerMeter", "PowerMeter", "GPIB", "13");

            Assert.Equal(new[] { "100 -12.345" }, Run(driver, SingleFrequency(driver, "100")));
        }

        [Fact]
        public void TransmitterSetsFrequencyLevelAndSwitchesRfOff()
        {
            Instruments("[GPIB0::10::INSTR]", "*IDN? = Agilent Technologies,33220A,MY1234,2.02-2.02-22-2");
            DeviceDriver driver = Open("33220A AGILENT TECHNOLOGIES Transmitter", "Transmitter", "GPIB", "10");
            DeviceDescriptionWrapper command = SingleFrequency(driver, "10");
            command.GetParameter("PowerLevel").Value = "-5dBm";
            Run(driver, command, stop: false);
            Assert.Equal("ON", Query("GPIB0::10::INSTR", "OUTP:STAT?"));

            DeviceDescriptionWrapper rf = new DeviceDescriptionWrapper();   // as the measurement sends it at its end
            rf.AddParameter("RF", "OFF");
            rf.AddParameter("MsmntID", "test");
            Run(driver, rf, init: false);

            Assert.Equal(new[] { "10MHz", "-5dBm", "OFF" },
                new[] { "SOURCE:FREQUENCY?", "SOURCE:VOLTAGE?", "OUTP:STAT?" }.Select(q => Query("GPIB0::10::INSTR", q)));

            // in List mode it sends the points of the ranges, each with the level of its range, and switches RF on
            Instruments("[GPIB0::14::INSTR]", "*IDN? = Northwind-Instruments,SCPI,1,1.0", "FREQ? MIN = 1000000",
                "FREQ? MAX = 40000000000", "POWER? MIN = -30", "POWER? MAX = 25");
            driver = Open("SCPI NORTHWIND INSTRUMENTS Transmitter", "Transmitter", "GPIB", "14");
            Run(driver, ListFrequency(driver, "30,50", "50,60", "10,5", "PowerLevel", "-10,-20"), stop: false);
            Assert.Equal(new[] { "30MHz,40MHz,50MHz,55MHz,60MHz", "-10dBm,-10dBm,-10dBm,-20dBm,-20dBm", "LIST", "ON" },
                new[] { "LIST:FREQ?", "LIST:POW?", "FREQ:MODE?", "OUTP:STAT?" }.Select(q => Query("GPIB0::14::INSTR", q)));
        }

        [Fact]
        public void MastMovesToTheHeightAndReportsIt()
        {
            Instruments("[GPIB0::7::INSTR]", "1:*IDN? = ETS-Lindgren,EMCONTROL 7006-001,1.0", "1ACP? = 100",
                "alias 1ACP? = 1ASK {}", "1ADIR? = 0");
            DeviceDriver driver = Open("EMCONTROL 7006-001 ETS LINDGREN Mast", "Mast", "GPIB", "7", "1");
            DeviceDescriptionWrapper command = Description(driver);
            command.GetParameter("HeightScan").Value = "250";
            Run(driver, command, stop: false);   // the measurement asks the height while the mast is in use

            DeviceDescriptionWrapper request = new DeviceDescriptionWrapper();
            request.AddParameter("HeightScan", -1, typeof(double), "cm");
            Assert.Equal("250", driver.request(request).GetParameter("HeightScan").Value.ToString());
            Assert.Equal("250", Query("GPIB0::7::INSTR", "1ACP?"));

            // sent off without waiting (the continuous height scan), a mast is moving until it stands, here short
            // of its target
            Instruments("[GPIB0::5::INSTR]", "CP = 100", "CP? = 100");
            driver = Open("RPC-150H RIKEN Mast", "Mast", "GPIB", "5");
            command = Description(driver);
            command.GetParameter("LowerHeight").Value = "100";
            command.GetParameter("HeightScan").Value = "200";
            command.AddParameter("NoWait", bool.TrueString);
            Run(driver, command, stop: false);
            request = new DeviceDescriptionWrapper();
            request.AddParameter("Moving", false);
            Assert.Equal(new[] { "True", "False" }, new[] { 1, 2 }.Select(poll => driver.request(request).GetParameter("Moving").Value.ToString()));

            // a mast standing above its lower height (an offset of 50 cm) is driven to the lower height on Init
            Instruments("[GPIB0::9::INSTR]", "*IDN? = Maturo,NCD_1,1", "CP = 100", "alias CP = LD {} CM NP GO");
            driver = Open("NCD MATURO Mast", "Mast", "GPIB", "9");
            command = Description(driver);
            command.GetParameter("CurrentHeight").Value = "150";
            command.GetParameter("LowerHeight").Value = "100";
            Assert.True(driver.Init(command.WrappedElement));
            request = new DeviceDescriptionWrapper();
            request.AddParameter("HeightScan", -1, typeof(double), "cm");
            Assert.Equal("100", driver.request(request).GetParameter("HeightScan").Value.ToString());
        }

        [Fact]
        public void PositionerTakesThePositionOfItsCommand()
        {
            DeviceDriver driver = (DeviceDriver)Pool.Value.GetDriverInstance("[None]", "Positioner");
            DeviceDescriptionWrapper command = Description(driver);
            command.AddParameter("PositionID", "FV4");
            Run(driver, command);

            DeviceDescriptionWrapper request = new DeviceDescriptionWrapper();
            request.AddParameter("PositionID", -1);
            Assert.Equal("4", driver.request(request).GetParameter("PositionID").Value.ToString());
        }

        // Writes the instruments file of this test and points the VISA stand-in at it.
        private static void Instruments(params string[] lines)
        {
            string file = Path.Combine(Path.GetTempPath(), "daltalix-instruments-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, lines);
            Environment.SetEnvironmentVariable("DALTALIX_INSTRUMENTS", file);
        }

        // A driver from the pool, identified by the simulated instrument as the settings page does it (PreInit).
        private static DeviceDriver Open(string name, string type, string interf, string address, string slot = null)
        {
            DeviceDriver driver = (DeviceDriver)Pool.Value.GetDriverInstance(name, type);
            driver.PreInit(interf, address, slot);
            return driver;
        }

        private static DeviceDescriptionWrapper Description(IDevice driver)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(driver.GetDescription());
            DeviceDescriptionWrapper description = new DeviceDescriptionWrapper(doc.DocumentElement);
            description.AddParameter("MsmntID", "test");
            return description;
        }

        private static DeviceDescriptionWrapper SingleFrequency(IDevice driver, string megahertz)
        {
            DeviceDescriptionWrapper command = Description(driver);
            command.AddParameter("Start", megahertz, typeof(double), "MHz");
            command.AddParameter("SingleFrequency", null, null);
            return command;
        }

        // A list command as CommandFactory builds it: per-range values from the parameter file, the device's own
        // parameters and its DeviceInfo. Extra pairs are (name, values) of further per-range parameters.
        private static DeviceDescriptionWrapper ListFrequency(IDevice driver, string start, string stop, string step, params string[] extra)
        {
            DeviceDescriptionWrapper device = Description(driver), command = new DeviceDescriptionWrapper();
            List<string> columns = new List<string> { "Start", start, "Stop", stop, "FrequencyStep", step };
            columns.AddRange(extra);
            for (int i = 0; i < columns.Count; i += 2)
            {
                SettingsParameterWrapper column = new SettingsParameterWrapper(columns[i], 0f, typeof(double), new XmlDocument(), columns[i] == "SweepTime" ? "s" : columns[i] == "PowerLevel" ? "dBm" : "MHz");
                foreach (string value in columns[i + 1].Split(',')) column.AddValueToList(value);
                column.AddValueToList("ParameterFile");
                column.Value = "ParameterFile";
                command.AddParameter(column.WrappedXmlElement);
            }
            foreach (SettingsParameterWrapper parameter in device.EditableParameters)
            {
                if (command.GetParameter(parameter.Name) == null) command.AddParameter(parameter.WrappedXmlElement);
            }
            command.addParametersGroupIfNotExists(device.GetParameterGroup("DeviceInfo"));
            command.AddParameter("ListFrequency", null, null);
            return command;
        }

        // Init, Start and Stop as the measurement runs them; gives the data points sent back as "x y".
        private static List<string> Run(DeviceDriver driver, DeviceDescriptionWrapper command, bool init = true, bool stop = true)
        {
            List<string> points = new List<string>();
            string error = null;
            DriverResponse data = (s, e) => points.AddRange(new DeviceDescriptionWrapper(e.Xml).DataPoints.Select(p => string.Format(CultureInfo.InvariantCulture, "{0} {1}", p.X, p.Y)));
            DriverResponse done = (s, e) => error = error ?? (string)new DeviceDescriptionWrapper(e.Xml).GetParameter("Exception")?.Value;
            driver.DeviceResponse += data;
            driver.CommandCompleted += done;
            try
            {
                if (init) Assert.True(driver.Init(command.WrappedElement));
                driver.Start(command.WrappedElement);
                if (stop) driver.Stop(command.WrappedElement);
            }
            finally
            {
                driver.DeviceResponse -= data;
                driver.CommandCompleted -= done;
            }
            Assert.True(error == null, error);
            return points;
        }

        // What the simulated instrument now answers to a query, asked through a session of its own.
        private static string Query(string resource, string query)
        {
            using (MessageBasedSession session = (MessageBasedSession)ResourceManager.GetLocalManager().Open(resource))
            {
                session.Write(query);
                return session.ReadString().Trim();
            }
        }
    }
}
