using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Daltalix.Common;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Settings.settingswrappers;
using Daltalix.Measurement.Specific.AntennaCalibration;
using Daltalix.Measurement.Specific.AntennaCalibration.antennas;
using Daltalix.Measurement.Specific.AntennaCalibration.computations;
using Daltalix.Measurement.Specific.AntennaCalibration.report;
using Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses;
using Daltalix.Plugins;
using AntcalSettingsFactory = Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses.SettingsFactory;
using GemBox.Spreadsheet;
using Xunit;

namespace Daltalix.Tests
{
    /// <summary>
    /// Covers the antenna factor formulas, the definitions spreadsheet, the Excel report and the
    /// settings round trip of the antenna calibration.
    /// </summary>
    public class AntennaCalibrationTests
    {
        [Fact]
        public void TwoAndThreeAntennaMethodsGiveTheSameAntennaFactor()
        {
            // f = 100 MHz, d = 3 m, direct level p0 = 0 dB, every pair reads m = -30 dB (identical antennas); lambda = 3 m
            // two antennas:   G = 1/2 (20 log(4 pi d / lambda) + m - p0) = 1/2 (21.9842 - 30) = -4.0079 dBi
            //                 AF = 20 log(9.73 / lambda) - G = 10.2198 + 4.0079 = 14.2277 dB/m
            // three antennas: hP50 = 20 log(300 / (4 pi f d)) = -21.9842, L2 = 20 log f - 29.78 = 10.22
            //                 AF1 = L2 - 1/2 (m1 + m2 - m3 - p0 - hP50) = 10.22 + 4.0079 = 14.2279 dB/m, AF2, AF3 alike
            Assert.Equal(14.228, ComputationsFS.ComputeAF_2ant(0, -30, 100, 3), 3);
            // A precision of 3 rounds both sides to three decimals, so 14.2277 from the
            // two-antenna form and 14.2279 from the three-antenna forms both match 14.228. The
            // three pairs read alike, so AF1, AF2 and AF3 must agree.
            Assert.Equal(14.228, ComputationsFS.ComputeAF1_3ant(0, -30, -30, -30, 100, 3), 3);
            Assert.Equal(14.228, ComputationsFS.ComputeAF2_3ant(0, -30, -30, -30, 100, 3), 3);
            Assert.Equal(14.228, ComputationsFS.ComputeAF3_3ant(0, -30, -30, -30, 100, 3), 3);
            // ComputeGain turns the AF back into a gain at 100 MHz and must give the -4.008 dBi
            // that the two-antenna method started from.
            Assert.Equal(-4.008, ComputationsFS.ComputeGain(ComputationsFS.ComputeAF_2ant(0, -30, 100, 3), 100), 3);
        }

        [Fact]
        public void OatsFieldStrengthMaximumIsTakenOverTheHeightScanUpToItsTop()
        {
            // f = 100 MHz, d = 10 m, h_t = 1 m, horizontal, h_r = 1 .. 2.5 m in 1 m steps: 1, 2 and the top 2.5 m
            // beta = 2 pi f / 299.79 = 2.0959 /m; E_D = sqrt(49.2) sqrt(r1^2 + r2^2 + 2 r1 r2 cos(pi - beta (r2 - r1))) / (r1 r2)
            // h_r = 1:   r1 = 10,      r2 = 10.198,  beta (r2 - r1) = 0.4151, E_D = 0.28655 -> -10.856 dB
            // h_r = 2:   r1 = 10.0499, r2 = 10.4403,                 0.8183,       0.54546 ->  -5.265 dB
            // h_r = 2.5: r1 = 10.1119, r2 = 10.5948,                 1.0122,       0.65777 ->  -3.638 dB (the maximum)
            Assert.Equal(-3.638, ComputationsOATS.EDMax(100, 10, 1, 1, 2.5, 1, 1), 3);
        }

        [Fact]
        public void VswrUncertaintyLimitsOfOneVswr()
        {
            // U_VSWR = 0.05 at 30 .. 300 MHz; VSWR S = 2: Gamma = (S - 1)/(S + 1) = 1/3
            // S(Gamma - 0.05) = 1.2833 / 0.7167 = 1.7907 -> -0.2093;  S(Gamma + 0.05) = 1.3833 / 0.6167 = 2.2432 -> +0.2432
            AntennaUncertainty u = new AntennaUncertainty(new double[,] { { 30, 0.05 }, { 300, 0.05 } });
            // Both table rows give 0.05, so 100 MHz, which lies between them, gets 0.05 whatever
            // the table does in between.
            VSWRUncertaintyResult limits = u.GetVSWRUncetaintyValue(100, 2.0);
            // The limit below S = 2 is read from DeltaPlus, and the one above it from DeltaMinus.
            Assert.Equal(-0.2093, limits.DeltaPlus, 4);
            Assert.Equal(0.2432, limits.DeltaMinus, 4);
        }

        [Fact]
        public void VswrLimitsStopAtAPerfectMatchAndOpenUpPastTotalReflection()
        {
            // S = 1.05: Gamma - 0.05 < 0, the lower limit is the perfect match S = 1 -> 1 - S
            Assert.Equal(-0.05, VSWRUncertaintyComputations.VSWRUncertainty(1.05, 0.05).DeltaPlus, 10);
            // S = 10: Gamma + 0.2 = 1.018 > 1, no upper limit
            Assert.Equal(double.PositiveInfinity, VSWRUncertaintyComputations.VSWRUncertainty(10, 0.2).DeltaMinus);
        }

        // A definitions file the way the embedded one is laid out: Readme (version), Impedance, one transposed sheet per type
        private static string DefinitionsSpreadsheet()
        {
            // Fill writes each array as one column, so the first array is column A and its first
            // value is the top row.
            ExcelFile book = new ExcelFile();
            // The Readme sheet holds only the version, which is read back as definitions.Version.
            Fill(book.Worksheets.Add("Readme"), new object[] { "2.3" });
            ExcelWorksheet impedance = book.Worksheets.Add("Impedance");
            // Column A lists the frequencies 30 and 1000 MHz. Each further column is one impedance
            // with its value at those frequencies.
            Fill(impedance, new object[] { "f", 30.0, 1000.0 }, new object[] { "50 Ohm", 0.0, 0.0 }, new object[] { "200 Ohm", 6.0, 7.0 });
            // Column A of a type sheet names the rows, and each further column is one antenna.
            // U_AF and U_VSWR each start a frequency list, and the null row ends the first list.
            // D-2's column stops after its AF values.
            Fill(book.Worksheets.Add("Dipole"),
                new object[] { "Model", "SN", "Polarization", "fstart", "fstop", "impedance", "U_AF", 100.0, 200.0, 400.0, null, "U_VSWR", 100.0, 400.0 },
                new object[] { "D-1", "17", "Linear", "100 MHz", "0.4 GHz", "-", null, 0.8, 0.6, 0.7, null, null, 0.05, 0.05 },
                new object[] { "D-2", "18", "Linear", "100000 kHz", "400 MHz", "50 Ohm", null, 0.9, 0.7, 0.8 });
            string file = Path.Combine(TestSupport.NewDirectory(), "defs.xls");
            book.SaveXls(file);
            return file;
        }

        private static void Fill(ExcelWorksheet sheet, params object[][] columns)
        {
            // Columns may differ in length. Cells past the end of a shorter array are never
            // written.
            for (int c = 0; c < columns.Length; c++)
                for (int r = 0; r < columns[c].Length; r++)
                    sheet.Cells[r, c].Value = columns[c][r];
        }

        // The wrapper reads the definitions embedded in the assembly that asks for them; an assembly that ships the
        // test's spreadsheet under that name and derives from the wrapper asks for them here.
        private static AntcalDefinitionsWrapper ReadDefinitions(string spreadsheet)
        {
            string dir = TestSupport.NewDirectory();
            // The name comes from the new folder, so each call builds and loads an assembly whose
            // name is new to the run.
            AssemblyName name = new AssemblyName("AntcalDefinitionsTest" + Path.GetFileName(dir));
            // A Save-only dynamic assembly cannot run. It is written to dir, and the type is
            // created from the file loaded at the end.
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, dir);
            ModuleBuilder module = assembly.DefineDynamicModule(name.Name, name.Name + ".dll");
            // This must be the resource name the wrapper looks up for its definitions file.
            module.DefineManifestResource("Daltalix.Measurement.Specific.AntennaCalibration.antennas.AntcalDefinitions.xls",
                File.OpenRead(spreadsheet), ResourceAttributes.Public);
            Type wrapper = typeof(AntcalDefinitionsWrapper);
            BindingFlags own = BindingFlags.Instance | BindingFlags.NonPublic;
            TypeBuilder type = module.DefineType("Definitions", TypeAttributes.Public, wrapper);
            // Activator.CreateInstance needs a public constructor. This one only passes on to the
            // wrapper's non-public parameterless constructor, and GetConstructor gives null if
            // there is none.
            ILGenerator il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, wrapper.GetConstructor(own, null, Type.EmptyTypes, null));
            il.Emit(OpCodes.Ret);
            // The method takes no parameters and returns nothing. It replaces the base method only
            // if loadDefinitionsFile is a protected virtual of that shape. Calling the base from
            // here makes this assembly the one that asks for the definitions.
            il = type.DefineMethod("loadDefinitionsFile", MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            // Call, not Callvirt, runs the base method. A virtual call would come back to this
            // override without end.
            il.Emit(OpCodes.Call, wrapper.GetMethod("loadDefinitionsFile", own));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            assembly.Save(name.Name + ".dll");
            return (AntcalDefinitionsWrapper)Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(dir, name.Name + ".dll")).GetType("Definitions"));
        }

        [Fact]
        public void DefinitionsReaderReturnsTheAntennasOfItsSpreadsheet()
        {
            AntcalDefinitionsWrapper definitions = ReadDefinitions(DefinitionsSpreadsheet());

            Assert.Equal("2.3", definitions.Version);
            // Readme and Impedance are not antenna types. "-" is listed ahead of the one type
            // sheet.
            Assert.Equal(new[] { "-", "Dipole" }, definitions.AntennaTypes);
            Assert.Equal(new[] { "D-1", "D-2" }, definitions.AntennaModels("Dipole"));
            Antenna d1 = definitions.GetAntenna("Dipole", "D-1"), d2 = definitions.GetAntenna("Dipole", "D-2");
            // "100 MHz", "0.4 GHz" and "100000 kHz" are all read in MHz, giving 100 and 400. D-1's
            // impedance "-" is kept as text.
            Assert.Equal(new object[] { "17", "Linear", 100.0, 400.0, "-" }, new object[] { d1.Sn, d1.Polarization, d1.StartFrequency, d1.StopFrequency, d1.Impedance });
            Assert.Equal(new object[] { "18", 100.0, "50 Ohm" }, new object[] { d2.Sn, d2.StartFrequency, d2.Impedance });
            // a model typed in that the spreadsheet lacks gets the first antenna's data under its own name; the listed models stay
            Antenna typed = definitions.GetAntenna("Dipole", "D-9");
            Assert.Equal(new object[] { "D-9", "17", 400.0 }, new object[] { typed.Model, typed.Sn, typed.StopFrequency });
            Assert.Equal(new[] { "D-1", "D-2" }, definitions.AntennaModels("Dipole"));
            // the uncertainty is a step function of the listed frequencies, undefined outside them
            Assert.Equal(new object[] { 0.8, 0.8, 0.6, 0.7, double.NaN }, new object[] { d1.UncertaintyAF.GetUncertaintyValue(100),
                d1.UncertaintyAF.GetUncertaintyValue(150), d1.UncertaintyAF.GetUncertaintyValue(200), d1.UncertaintyAF.GetUncertaintyValue(400),
                d1.UncertaintyAF.GetUncertaintyValue(500) });
            // Both VSWR rows give 0.05, so 250 MHz, which lies between them, gets 0.05.
            Assert.Equal(0.05, d1.UncertaintyVSWR.GetUncertaintyValue(250));
            // D-2's column ends before the U_VSWR rows.
            Assert.Null(d2.UncertaintyVSWR);
            Assert.Equal(new[] { "50 Ohm", "200 Ohm" }, definitions.AntennaImpedance.Impedances);
            // 515 MHz is (515 - 30) / (1000 - 30) = 0.5 of the way between the rows, so the value
            // is 6 + 0.5 × (7 - 6) = 6.5.
            Assert.Equal(6.5, definitions.AntennaImpedance.GetValueForFrequency("200 Ohm", 515), 10);

            // an antenna picked in the settings brings its serial number, polarization and impedance choices
            XmlElement a1 = new AntcalSettingsFactory().getAntennaSettings("A1");
            AntcalSettingsFactory.FillAntennaSettings("Dipole", "D-1", d1.Sn, a1, definitions);
            AntennaSettingsWrapper antenna = new AntennaSettingsWrapper(a1);
            // D-1's impedance is "-", yet the setting takes "50 Ohm", the first entry of the
            // Impedance sheet.
            Assert.Equal(new object[] { "Dipole", "D-1", "17", "Linear", "50 Ohm" }, new[] { antenna.TypeParameter.Value,
                antenna.ModelParameter.Value, antenna.SnParameter.Value, antenna.Polarization.Value, antenna.ImpedanceParameter.Value });
        }
        [Fact]
        public void ApcDefinitionsReadTheirOwnFileAndPickTheUncertaintyBySetUp()
        {
            AntcalDefinitionsWrapper apc = AntcalDefinitionsWrapperAPC.GetInstance();
            Assert.Equal("1.0 APC", apc.Version);
            Assert.Equal(new[] { "Biconical", "Log-Periodic" }, apc.AntennaTypes);
            Antenna lp = apc.GetAntenna("Log-Periodic", "LP-1");
            Assert.Equal(new object[] { 200.0, 1000.0, 6 }, new object[] { lp.StartFrequency, lp.StopFrequency, lp.UncertaintyBundle.Count });
            // heights 1 m and 4 m, 10 m, vertical on the ground plane: the second sheet's vertical bundle
            AntennaUncertainty u = lp.getUncertainty(100, 400, 1000, "Vertical", "APC_Groundplane");
            // Heights and distance are in cm: 100 to 400 cm and 1000 cm, as the parameter string
            // shows.
            Assert.Equal(new object[] { "GROUNDPLANE VERTICAL", 1.12 }, new object[] { u.Name, u.GetUncertaintyValue(500) });
            Assert.Equal("Pol: Vertical Dist: 1000 - 1000cm Height: 100 - 400cm Proc: APC_Groundplane", u.GetParametersString());
            // Only the distance differs from the call above. No bundle is set up for 500 cm, and
            // the result is null rather than another bundle.
            Assert.Null(lp.getUncertainty(100, 400, 500, "Vertical", "APC_Groundplane"));
            // a model typed in gets the listed antenna's uncertainty bundle and leaves that antenna its name
            Assert.Equal(new object[] { 6, "LP-1" }, new object[] { apc.GetAntenna("Log-Periodic", "LP-9").UncertaintyBundle.Count, lp.Model });
        }

        [Fact]
        public void ReportWritesTheAntennaFactorsWithTheirUncertainty()
        {
            MeasurementSettingsAV settings = new MeasurementSettingsAV();
            AntcalDefinitionsWrapper definitions = settings.AntennasSettings.AntennasDefinitions;
            // Each antenna setting is filled from the definitions that the settings object carries
            // itself.
            AntcalSettingsFactory.FillAntennaSettings("Biconical", "BC-1", "101", settings.AntennasSettings.A1settings, definitions);
            AntcalSettingsFactory.FillAntennaSettings("Biconical", "BC-2", "102", settings.AntennasSettings.A2settings, definitions);
            AntcalSettingsFactory.FillAntennaSettings("Biconical", "BC-3", "103", settings.AntennasSettings.A3settings, definitions);

            // the direct reading and the three pairs measured; the AF of A1 (from the pairs) at 30, 100 and 150 MHz
            XDataSet data = Data.CreateDataSet();
            foreach (string id in new[] { "dir", "AF A1-A2", "AF A1-A3", "AF A2-A3" })
                data.Tables["Positions"].Rows.Add(id, id, true);
            DataTable af = data.Tables.Add("AF A1-A2_r");
            af.Columns.Add("x", typeof(double));
            af.Columns.Add("1", typeof(double));
            // These values come from the same formula as the first test: 13.499 at 30 MHz and
            // 13.728 at 100 MHz, as worked out below.
            af.Rows.Add(30.0, ComputationsFS.ComputeAF1_3ant(0, -40, -41, -42, 30, 3));
            af.Rows.Add(100.0, ComputationsFS.ComputeAF1_3ant(0, -30, -31, -32, 100, 3));
            af.Rows.Add(150.0, 16.5);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<MeasurementDescription>" + string.Concat(Array.ConvertAll(new[] { "Title", "Method", "Site", "ReferenceNo", "ReportNo",
                "Engineer", "Date", "SiteTemperature", "SiteHumidity", "ControlTemperature", "ControlHumidity", "CustomerAddress",
                "TransmitCable", "ReceiveCable", "TransmitAttenuator", "ReceiveAttenuator" }, n => "<" + n + "><Value>" + n + " 1</Value></" + n + ">")) +
                "</MeasurementDescription>");
            // Every description field gets a value of the form "<name> 1".
            GenericSettings plugin = new GenericSettings { Name = "AntennaCalibrationFreespace", Description = doc.DocumentElement, Data = data };

            ReportExcelAntennaCalibration report = new ReportExcelAntennaCalibration(plugin, 0, -1);
            string file = Path.Combine(TestSupport.NewDirectory(), "antcal");
            List<string> boxes = TestSupport.Answering(DialogResult.OK, () =>
            {
                report.CreateAFReport(settings, data);
                // SaveAndClose appends ".xlsm" to the name it is given and returns the full path.
                Assert.Equal(file + ".xlsm", report.SaveAndClose(file));
            });
            Assert.DoesNotContain("Error", boxes);

            XLSEditorGemBox saved = new XLSEditorGemBox();
            saved.OpenFile(file + ".xlsm");
            Assert.Equal(new[] { "Antcal", "Measurement Info", "Equipment", "AF", "Measurement Settings_AF" }, saved.GetWorksheetNames());
            object sheet = saved.GetSheet("AF");
            // 3-antenna AF1 at 30 MHz: L2 = 29.5424 - 29.78 = -0.2376, hP50 = 20 log(300/(4 pi 30 * 3)) = -11.5266,
            // AF1 = -0.2376 - 1/2 (-40 - 41 + 42 + 11.5266) = 13.499; at 100 MHz: 10.22 - 1/2 (-29 + 21.9842) = 13.728
            Assert.Equal(new object[] { "f [MHz]", "AF [dB/m]", "U [dB]" }, new[] { saved.GetCellValue(sheet, 1, 1), saved.GetCellValue(sheet, 1, 2), saved.GetCellValue(sheet, 1, 3) });
            // Cells are counted from 1, with row 1 holding the headings. AF is written with two
            // decimals, so 13.499 becomes 13.5 and 13.728 becomes 13.73.
            Assert.Equal(new object[] { 30.0, 13.5, 1.2 }, new[] { saved.GetCellValue(sheet, 2, 1), saved.GetCellValue(sheet, 2, 2), saved.GetCellValue(sheet, 2, 3) });
            Assert.Equal(new object[] { 100.0, 13.73, 1.0 }, new[] { saved.GetCellValue(sheet, 3, 1), saved.GetCellValue(sheet, 3, 2), saved.GetCellValue(sheet, 3, 3) });
            Assert.Equal(new object[] { 150.0, 16.5, 1.0 }, new[] { saved.GetCellValue(sheet, 4, 1), saved.GetCellValue(sheet, 4, 2), saved.GetCellValue(sheet, 4, 3) });
            object antcal = saved.GetSheet("Antcal");
            // The serial number "101" comes back as the number 101.
            Assert.Equal(new object[] { "Method 1", 1.0, 0.0, "Biconical", "BC-1", 101.0, "BC-2" }, new[] { saved.GetCellValue(antcal, 2, 1),
                saved.GetCellValue(antcal, 2, 2), saved.GetCellValue(antcal, 2, 3), saved.GetCellValue(antcal, 5, 4),
                saved.GetCellValue(antcal, 5, 9), saved.GetCellValue(antcal, 5, 11), saved.GetCellValue(antcal, 14, 9) });
        }
        [Fact]
        public void CalibrationSettingsReadBackWithTheirAntennasAndEvaluations()
        {
            MeasurementSettingsAVBE settings = new MeasurementSettingsAVBE();
            AntcalSettingsFactory.FillAntennaSettings("Log-Periodic", "LP-2", "202", settings.AntennasSettings.A1settings, settings.AntennasSettings.AntennasDefinitions);
            // The settings are added as "MeasurementEval1x2" and then found under
            // "MeasurementEval1".
            settings.EvalMeasurementSettings.addNewSettings("MeasurementEval1x2");
            new MeasurementDistanceWrapper(settings.EvalMeasurementSettings.SettingsList["MeasurementEval1"].MeasurementDistance).Distance = 300;
            settings.SetFrequencyRange(30, "MHz", 1000, "MHz");    // as the antennas panel sets it

            XmlSerializer serializer = new XmlSerializer(typeof(MeasurementSettingsAVBE));
            StringWriter text = new StringWriter();
            serializer.Serialize(text, settings);
            MeasurementSettingsAVBE read = (MeasurementSettingsAVBE)serializer.Deserialize(new StringReader(text.ToString()));

            AntennaSettingsWrapper a1 = new AntennaSettingsWrapper(read.AntennasSettings.A1settings);
            Assert.Equal(new object[] { "Log-Periodic", "LP-2", "202" }, new[] { a1.TypeParameter.Value, a1.ModelParameter.Value, a1.SnParameter.Value });
            Assert.Equal(300.0, new MeasurementDistanceWrapper(read.EvalMeasurementSettings.SettingsList["MeasurementEval1"].MeasurementDistance).Distance);
            // the balun is measured up to 300 MHz only
            Assert.Equal(new[] { 1000.0, 300.0 }, new[] { new FrequencyRangeWrapper(read.AfMeasurementSettings.FrequencyRange).Stop,
                new FrequencyRangeWrapper(read.BalunMeasurementSettings.FrequencyRange).Stop });
            // a clone keeps the evaluation settings of each position
            MeasurementSettingsAVBE clone = (MeasurementSettingsAVBE)settings.Clone();
            Assert.Equal(300.0, new MeasurementDistanceWrapper(clone.EvalMeasurementSettings.SettingsList["MeasurementEval1"].MeasurementDistance).Distance);
        }

        /// <summary>
        /// This is the smallest AntcalPluginGUI that can be built, made only to reach the protected
        /// ShowMeasurementInfo. The members the test never calls return null or false.
        /// </summary>
        private class Calibration : AntcalPluginGUI
        {
            public Calibration() : base(null) { }
            public override bool IsInAdvancedMode() { return false; }
            public override MeasurementWorker CreateWorkerInstance() { return null; }
            public override MeasurementWorker GetMeasurementWorker() { return null; }
            public override void ComputeResults() { }
            protected override FrequencyRangeWrapper GetFrequencyRange() { return null; }
            protected override Params GetFrequencyStep() { return null; }
            public void Info(GenericSettings settings) { ShowMeasurementInfo(settings); }
        }

        [Fact]
        public void MeasurementInfoNamesTheCalibrationAfterItsOrderNumber()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<MeasurementDescription><Title><Value>Calibration</Value></Title><ReferenceNo><Value>ORD-42</Value></ReferenceNo></MeasurementDescription>");
            GenericSettings settings = new GenericSettings { CustomName = "Calibration", Description = doc.DocumentElement };
            List<string> boxes = TestSupport.Answering(DialogResult.OK, () => new Calibration().Info(settings));
            Assert.Single(boxes);
            // The title equals the custom name. After the info box, the custom name is the
            // ReferenceNo value.
            Assert.Equal("ORD-42", settings.CustomName);
        }
    }
}
