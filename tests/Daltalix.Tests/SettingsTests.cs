using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using Xunit;

namespace Daltalix.Tests
{
    [Collection("WinForms")]
    public class SettingsTests
    {
        private static string Write(string name, string text)
        {
            // File.WriteAllText overwrites, so theory cases can reuse one name such as
            // "factors.data".
            string file = Path.Combine(MessageBoxes.TempDir(), name);
            File.WriteAllText(file, text);
            return file;
        }

        private static MeasurementParser Parser(string name)
        {
            switch (name)
            {
                case "AF": return new AFParser();
                case "SARef": return new SARefParser();
                case "DAF": return new DAFParser();
                case "GSCF": return new GSCFParser();
                // Any other name, "PA" included, gets the PAParser.
                default: return new PAParser();
            }
        }

        [Fact]
        public void DemoDevicesOfANewMeasurementAreTheDriversThePoolFindsOnce()
        {
            SettingsFactory factory = new SettingsFactory();
            DeviceSettings[] devices = { factory.getDummyTransmitterSettings(), factory.getDummyReceiverSettings(),
                factory.getDummyMastSettings(), factory.getNonePositionerSettings() };
            Assert.Equal("Mast", devices[2].Type);
            Assert.Equal("MastParameters", devices[2].Parameters.Name);
            Assert.Equal("[None]", devices[3].Name);

            // the driver dlls the settings load from beside the exe, laid out again as bin/drivers/<Type>/<Name>/
            string drivers = Path.Combine(MessageBoxes.TempDir(), "drivers");
            foreach (Type driver in new[] { typeof(Daltalix.Hardware.Drivers.Transmitter.Demo.Demo_Transmitter), typeof(Daltalix.Hardware.Drivers.Mast.Demo.Demo_Mast) })
            {
                // Index 3 of the namespace is the device type, e.g.
                // Daltalix.Hardware.Drivers.Mast.Demo gives "Mast", so the dll lands in
                // drivers/Mast/Demo/.
                string dir = Path.Combine(drivers, driver.Namespace.Split('.')[3], "Demo");
                Directory.CreateDirectory(dir);
                File.Copy(driver.Assembly.Location, Path.Combine(dir, Path.GetFileName(driver.Assembly.Location)));
            }
            DeviceDriverPool pool = null;
            // Building the pool over this tree must open no message box.
            Assert.Empty(MessageBoxes.Collect(() => pool = new DeviceDriverPool(drivers)));

            // Two directories were filled, yet the Mast demo driver must appear in exactly one
            // row.
            Assert.Single(pool.DriverTable.Select("DRIVERNAME = 'Demo' AND DEVICETYPE = 'Mast'"));
            Assert.IsType<Daltalix.Hardware.Drivers.Mast.Demo.Demo_Mast>(pool.GetDriverInstance("Demo", "Mast"));
        }

        [Fact]
        public void ParameterTableRoundTripsThroughParFile()
        {
            Params table = new SettingsFactory().getReceiverParams();
            // A non-default value shows that row data, not just the defaults, survives the round
            // trip.
            table.Data.Rows[0]["Rbw"] = 0.12;
            string file = Path.Combine(MessageBoxes.TempDir(), "receiver.par");
            XmlSerializer serializer = new XmlSerializer(typeof(Params));
            using (FileStream stream = File.Create(file))
                serializer.Serialize(stream, table);

            Params read;
            using (FileStream stream = File.OpenRead(file))
                read = (Params)serializer.Deserialize(stream);

            Assert.Equal(table.Name, read.Name);
            Assert.Equal(table.File, read.File);
            Assert.Equal(table.Data.Columns.Count, read.Data.Columns.Count);
            // The caption carries the unit and must survive serialization along with the column
            // name.
            Assert.Equal("Rbw[MHz]", read.Data.Columns["Rbw"].Caption);
            Assert.Equal(table.Data.Rows.Count, read.Data.Rows.Count);
            for (int row = 0; row < table.Data.Rows.Count; row++)
                Assert.Equal(table.Data.Rows[row].ItemArray, read.Data.Rows[row].ItemArray);
            // 30.0 is the first row's frequency, so the lookup returns the 0.12 written above.
            Assert.Equal(0.12, Convert.ToDouble(read.GetValueForFrequency(30.0, "Rbw", false)), 9);
        }

        /// <summary>
        /// Each case gives the parser, the file text, the position count, one position to check,
        /// its y unit and its values at 30 and 300 MHz. Separators vary across tab, space and
        /// semicolon, and the AF case's "20,5" must read as 20.5.
        /// </summary>
        [Theory]
        [InlineData("AF", "any header\n30\t18.2\n300\t20,5\n", 1, "AF", "dB/m", 18.2, 20.5)]
        [InlineData("SARef", "f AF\n30 -2.1\n300 -1.5\n", 1, "AF", "dB", -2.1, -1.5)]
        [InlineData("DAF", "f Hl Hu Vl Vu\n30 10.1 10.2 10.3 10.4\n300 11.1 11.2 11.3 11.4\n", 4, "Vu", "dB/m²", 10.4, 11.4)]
        [InlineData("GSCF", "f;Hl;Hu;Vl;Vu\n30;0.5;0.6;-0.2;0.1\n300;0.7;0.8;-0.3;0.2\n", 4, "Vl", "dB", -0.2, -0.3)]
        [InlineData("PA", "f CL\n30\t10.02\n300\t10.5\n", 1, "CL", "dB", 10.02, 10.5)]
        [InlineData("PA", "f M1 M2 CL\n30\t-20.1\t-30.2\t10.1\n300\t-21\t-31\t10.3\n", 3, "M2", "dBm", -30.2, -31.0)]
        public void FactorFileParsersReadTheirFormat(string parser, string text, int positions, string position, string unit, double first, double last)
        {
            XDataSet data = new MeasurementImporter(Parser(parser)).ImportMeasurementResultsDataSet(Write("factors.data", text));

            Assert.Equal(positions, data.Tables["Positions"].Rows.Count);
            // A position's result has id "<position>_r"; its values sit in a table of that name,
            // "x" for frequency and "1" for the value.
            DataRow result = data.Tables["Results"].Select("id = '" + position + "_r'")[0];
            Assert.Equal("MHz", result["xunit"]);
            Assert.Equal(unit, result["yunit"]);
            DataTable values = data.Tables[position + "_r"];
            // The x column is in MHz whatever the header line says.
            Assert.Equal(new[] { 30.0, 300.0 }, new[] { (double)values.Rows[0]["x"], (double)values.Rows[1]["x"] });
            Assert.Equal(first, (double)values.Rows[0]["1"], 9);
            Assert.Equal(last, (double)values.Rows[1]["1"], 9);
        }

        [Fact]
        public void InfoFilesBecomeTheMeasurementDescription()
        {
            // "Remark" holds a colon in "12:30", so only the first colon splits key from value;
            // "Antenna Model" becomes the key "AntennaModel".
            SettingsGroupWrapper af = new SettingsGroupWrapper(new MeasurementImporter(new AFParser()).ImportMeasurementDescription(
                Write("af.info", "Title: ReceiveAntennaFactor\nAntenna Model: HL223\nFrequency Range: 30 MHz to 300 MHz\nRemark: test 12:30\n")));
            Assert.Equal("HL223", af.GetParameter("AntennaModel").Value);
            Assert.Equal("test 12:30", af.GetParameter("Remark").Value);

            // One line holds two "key: value" pairs, and "Heightscan from" has no colon; each must
            // still come out as its own parameter.
            SettingsGroupWrapper daf = new SettingsGroupWrapper(new MeasurementImporter(new DAFParser()).ImportMeasurementDescription(
                Write("daf.info", "Hl: 100 cm  Hu: 200 cm\nHeightscan from 100 cm to 400 cm\n")));
            Assert.Equal("100 cm", daf.GetParameter("Hl").Value);
            Assert.Equal("200 cm", daf.GetParameter("Hu").Value);
            Assert.Equal("100 cm to 400 cm", daf.GetParameter("Heightscan").Value);
        }

        [Fact]
        public void ValidatorFlagsAFrequencyRangeOutsideTheFactorData()
        {
            GenericPlugin antennaFactor = new SettingsFactory().getReceiveAntennaFactorSettings();
            antennaFactor.setCustomName("HL223");
            antennaFactor.Settings.Data = new MeasurementImporter(new AFParser())
                .ImportMeasurementResultsDataSet(Write("af.data", "f AF\n30\t18.2\n300\t20.5\n"));
            XmlElement range = new SettingsFactory().getFrequencyRangeSettings();   // 30 MHz to 200 MHz
            SettingsValidator validator = new SettingsValidator();

            bool inside = false, outside = true;
            // 30 to 200 MHz lies inside the 30 to 300 MHz factor data, so no box is shown and the
            // check passes.
            Assert.Empty(MessageBoxes.Collect(() => inside = validator.CheckMeasurementDataVsFR(antennaFactor, range, "errAfNotSet", "errFRvsRaf")));
            // 1 GHz is beyond the last factor at 300 MHz, so the check fails and shows exactly the
            // errFRvsRaf text.
            range["Stop"]["Value"].InnerText = "1 GHz";
            List<string> shown = MessageBoxes.Collect(() => outside = validator.CheckMeasurementDataVsFR(antennaFactor, range, "errAfNotSet", "errFRvsRaf"));

            Assert.True(inside);
            Assert.False(outside);
            Assert.Equal(new[] { MessageBoxes.Text("errFRvsRaf") }, shown);
            // The wrapper reads through the default result id, so it is set first; 18.2 is the
            // data's value at 30 MHz.
            Assert.Equal(18.2, new AFWrapper(SetDefaultResult(antennaFactor)).GetValueForFrequency(30), 9);
        }

        private static GenericPlugin SetDefaultResult(GenericPlugin plugin)
        {
            plugin.Settings.DefaultResultId = "AF_r";   // as frmFactors chooses it
            return plugin;
        }
    }
}
