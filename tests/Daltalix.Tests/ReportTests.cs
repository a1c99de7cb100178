using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using GemBox.Spreadsheet;
using Xunit;

namespace Daltalix.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Builds an empty workbook with the given sheets. Only a name ending in ".xls" is saved as
        /// XLS, so "t.xlsm" is saved by SaveXlsx.
        /// </summary>
        private static string Template(string file, params string[] sheets)
        {
            ExcelFile template = new ExcelFile();
            foreach (string sheet in sheets)
                template.Worksheets.Add(sheet);
            string path = Path.Combine(TestSupport.NewDirectory(), file);
            if (path.EndsWith(".xls")) template.SaveXls(path); else template.SaveXlsx(path);
            return path;
        }

        // two finished positions, trace 1 of each with levels at 30 and 50 MHz, and result 1 of each
        private static XDataSet Measurement(string first = "p1", string second = "p2")
        {
            // Values: p1 traces are -40.5 and -38.0; p2 has a +10 offset, giving -30.5 and -28.0.
            // Results are 1.25 and 2.5 for p1, and 11.25 and 12.5 for p2.
            XDataSet data = Data.CreateDataSet();
            foreach (string id in new[] { first, second })
            {
                // The columns are id, name and finished flag.
                data.Tables["Positions"].Rows.Add(id, "Position " + id, true);
                foreach (string meta in new[] { "Traces", "Results" })
                {
                    DataRow row = data.Tables[meta].NewRow();
                    // A position's trace table is named by its id; its result table is named by id
                    // plus "_r".
                    row["id"] = meta == "Traces" ? id : id + "_r";
                    row["no"] = 1;
                    data.Tables[meta].Rows.Add(row);
                }
                double offset = id == first ? 0 : 10;
                foreach (string table in new[] { id, id + "_r" })
                {
                    DataTable values = data.Tables.Add(table);
                    values.Columns.Add("x", typeof(double));
                    values.Columns.Add("1", typeof(double));
                    values.Rows.Add(30.0, offset + (table == id ? -40.5 : 1.25));
                    values.Rows.Add(50.0, offset + (table == id ? -38.0 : 2.5));
                }
            }
            return data;
        }

        // A plug-in assembly that ships the template as its report template and asks for the report, as the plug-ins do.
        private static void CreateFromPlugin(ReportExcel report, GenericSettings settings, string template)
        {
            string dir = TestSupport.NewDirectory();
            // The assembly is named after the plug-in, and the template resource is "<assembly
            // name>.report.reporttemplate.xls". Create is called from code inside this assembly,
            // not from the test assembly.
            AssemblyName name = new AssemblyName("Daltalix.Measurement.Plugins." + settings.Name);
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, dir);
            ModuleBuilder module = assembly.DefineDynamicModule(name.Name, name.Name + ".dll");
            if (template != null)
                module.DefineManifestResource(name.Name + ".report.reporttemplate.xls", File.OpenRead(template), ResourceAttributes.Public);
            TypeBuilder type = module.DefineType("Plugin", TypeAttributes.Public);
            ILGenerator il = type.DefineMethod("Report", MethodAttributes.Public | MethodAttributes.Static, null,
                new[] { typeof(ReportExcel), typeof(GenericSettings) }).GetILGenerator();
            // In a static method, argument 0 is the report, so this emits report.Create(settings).
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Callvirt, typeof(ReportExcel).GetMethod("Create", new[] { typeof(GenericSettings) }));
            il.Emit(OpCodes.Ret);
            // The type must be created before the assembly is saved and loaded from disk.
            type.CreateType();
            assembly.Save(name.Name + ".dll");
            Assembly.LoadFrom(Path.Combine(dir, name.Name + ".dll")).GetType("Plugin").GetMethod("Report").Invoke(null, new object[] { report, settings });
        }

        private static XLSEditorGemBox Open(string file)
        {
            XLSEditorGemBox editor = new XLSEditorGemBox();
            editor.OpenFile(file);
            return editor;
        }

        [Fact]
        public void ReportFromAPluginTemplateHasTheMeasurementInTheNamedCells()
        {
            // This is a static path, so each test sets its own fresh directory; the directory ends
            // with a separator.
            Paths.APPLICATIONDATA_DIR = TestSupport.NewDirectory() + Path.DirectorySeparatorChar;
            GenericSettings settings = new GenericSettings { Name = "ReportTest", Data = Measurement() };
            ReportExcel report = new ReportExcel();
            CreateFromPlugin(report, settings,
                Template("t.xls", "Measurement Data", "Result Data", "Measurement Info", "Measurement Settings"));
            string file = Path.Combine(TestSupport.NewDirectory(), "report");
            // Dialogs are answered with OK. SaveAndClose adds ".xls" and returns the full path.
            List<string> boxes = TestSupport.Answering(DialogResult.OK, () => Assert.Equal(file + ".xls", report.SaveAndClose(file)));
            Assert.DoesNotContain("Error", boxes);

            XLSEditorGemBox saved = Open(file + ".xls");
            // The report's sheet names are the localized keys, in this order.
            string[] names = new[] { "MeasurementData", "ResultData", "MeasurementInfo", "MeasurementSettings" }.Select(key => Daltalix.Common.Utility.LocalizeString(key, null)).ToArray();
            Assert.Equal(names, saved.GetWorksheetNames());
            object data = saved.GetSheet(names[0]), results = saved.GetSheet(names[1]), info = saved.GetSheet(names[2]);
            // Cells are addressed by 1-based row and column; row 1 holds the headers.
            Assert.Equal(Daltalix.Common.Utility.LocalizeString("Frequency", null) + " [MHz]", saved.GetCellValue(data, 1, 1));
            Assert.Equal(new object[] { 30.0, 50.0 }, new[] { saved.GetCellValue(data, 2, 1), saved.GetCellValue(data, 3, 1) });
            // a column per position (B, C), a row per frequency
            Assert.Equal(new object[] { -40.5, -38.0, -30.5, -28.0 }, new[] { saved.GetCellValue(data, 2, 2), saved.GetCellValue(data, 3, 2), saved.GetCellValue(data, 2, 3), saved.GetCellValue(data, 3, 3) });
            // A2 is 30 MHz, B2 is p1's result at 30 MHz (1.25), and C3 is p2's result at 50 MHz
            // (2.5 + 10 = 12.5).
            Assert.Equal(new object[] { 30.0, 1.25, 12.5 }, new[] { saved.GetCellValue(results, 2, 1), saved.GetCellValue(results, 2, 2), saved.GetCellValue(results, 3, 3) });
            Assert.Equal("Daltalix 10", saved.GetCellValue(info, 1, 1));
            Assert.Equal(AppConstants.VERSION, saved.GetCellValue(info, 1, 2));
            Assert.Equal("Title", saved.GetCellValue(info, 2, 1));
            Assert.Equal("Measurement", saved.GetCellValue(info, 2, 2));
        }

        [Fact]
        public void PluginWithoutReportTemplateGetsTheReportErrorAndNoSaveDialog()
        {
            Paths.APPLICATIONDATA_DIR = TestSupport.NewDirectory() + Path.DirectorySeparatorChar;
            GenericSettings settings = new GenericSettings { Name = "ReportTestNoSheets", Data = Measurement() };
            ReportExcel report = new ReportExcel();
            List<string> boxes = TestSupport.Answering(DialogResult.OK, () =>
            {
                CreateFromPlugin(report, settings, null);
                // SaveAndClose returns null when the plug-in has no template resource.
                Assert.Null(report.SaveAndClose(Path.Combine(TestSupport.NewDirectory(), "report")));
            });
            Assert.Equal(new[] { "Error" }, boxes);    // no save dialog follows the error box
        }

        [Fact]
        public void HeightScanExportWritesEachScanWithItsHeightsAndLevels()
        {
            // Height scan tables are "<position>_hs<n>". Column captions give the heights 1 and
            // 2.5; only p2's first row differs (-20.0).
            XDataSet data = Measurement();
            foreach (string id in new[] { "p1_hs1", "p2_hs1" })
            {
                DataTable scan = data.Tables.Add(id);
                scan.Columns.Add("x", typeof(double));
                scan.Columns.Add("1", typeof(double)).Caption = "1";
                scan.Columns.Add("2", typeof(double)).Caption = "2.5";
                scan.Rows.Add(30.0, -41.0, id == "p1_hs1" ? -39.5 : -20.0);
                scan.Rows.Add(50.0, -37.0, -36.25);
            }
            string file = Path.Combine(TestSupport.NewDirectory(), "heights.xls");
            TestSupport.Answering(DialogResult.OK, () => new HeightScanDataExport(new GenericSettings { Data = data }).SaveAndClose(file));

            XLSEditorGemBox saved = Open(file);
            // One sheet per scan, named by its table; the trace and result tables are not
            // exported.
            Assert.Equal(new[] { "p1_hs1", "p2_hs1" }, saved.GetWorksheetNames());
            object p1 = saved.GetSheet("p1_hs1");
            // The header row holds the column captions, so column "2" is shown as "2.5".
            Assert.Equal(new object[] { "x", "1", "2.5" }, new[] { saved.GetCellValue(p1, 1, 1), saved.GetCellValue(p1, 1, 2), saved.GetCellValue(p1, 1, 3) });
            Assert.Equal(new object[] { 30.0, -41.0, -39.5 }, new[] { saved.GetCellValue(p1, 2, 1), saved.GetCellValue(p1, 2, 2), saved.GetCellValue(p1, 2, 3) });
            Assert.Equal(-36.25, saved.GetCellValue(p1, 3, 3));
            Assert.Equal(-20.0, saved.GetCellValue(saved.GetSheet("p2_hs1"), 2, 3));
        }

        /// <summary>
        /// Exposes the protected editor and factor file map, and writes the two factor sheets.
        /// </summary>
        private class FactorReport : ReportExcelDM
        {
            public XLSEditorGemBox Editor { get { return (XLSEditorGemBox)editor; } }
            public Dictionary<string, string> FactorFiles { get { return factorFileNames; } }

            // as the NSA reports write a dual antenna factor and the protective attenuator
            public void Write(GenericSettings measurement, GenericPlugin daf, GenericPlugin attenuator)
            {
                // The measurement is set before GetFrequencies, because the factors are expected
                // at the measurement's 30 and 50 MHz.
                pluginSettings = measurement;
                frequencies = GetFrequencies();
                WriteFactorData(daf, editor.AddSheet("Other AF"), typeof(DAFWrapper));
                WriteFactorDataInvariant(attenuator, editor.AddSheet("Protective Attenuator"), typeof(ProtectiveAttenuatorWrapper));
            }
        }

        /// <summary>
        /// Each table has two points, at 20 and 60 MHz, with values v and v + 4; v starts at 1 and
        /// rises by 10 per table. Interpolated at 30 MHz: 1 + 4·10/40 = 2 and 12; at 50 MHz: 4 and
        /// 14.
        /// </summary>
        private static GenericPlugin Factor(string name, string file, params string[] tables)
        {
            GenericPlugin factor = new GenericPlugin();
            factor.setName(name);
            factor.setRecentSaveFile(file);
            factor.Settings.Data = Data.CreateDataSet();
            double value = 1;
            foreach (string id in tables)
            {
                DataRow row = factor.Settings.Data.Tables["Results"].NewRow();
                row["id"] = id;
                row["no"] = 1;
                factor.Settings.Data.Tables["Results"].Rows.Add(row);
                DataTable values = factor.Settings.Data.Tables.Add(id);
                values.Columns.Add("x", typeof(double));
                values.Columns.Add("1", typeof(double));
                values.Rows.Add(20.0, value);
                values.Rows.Add(60.0, value + 4);
                value += 10;
            }
            return factor;
        }

        [Fact]
        public void FactorSheetsHoldEachPositionsFactorAtTheReportFrequencies()
        {
            FactorReport report = new FactorReport();
            report.Write(new GenericSettings { Data = Measurement("hl1", "vl1") }, Factor("DualAntennaFactor", "daf.cmf", "Hl_r", "Vl_r"), Factor("ProtectiveAttenuator", "pa.cmf", "CL_r"));

            object af = report.Editor.GetSheet("Other AF"), pa = report.Editor.GetSheet("Protective Attenuator");
            // factors at 20 and 60 MHz, read at the measurement's 30 and 50 MHz: Hl in column B, Vl in column C
            Assert.Equal(new object[] { 30.0, 2.0, 12.0 }, new[] { report.Editor.GetCellValue(af, 2, 1), report.Editor.GetCellValue(af, 2, 2), report.Editor.GetCellValue(af, 2, 3) });
            Assert.Equal(new object[] { 50.0, 4.0, 14.0 }, new[] { report.Editor.GetCellValue(af, 3, 1), report.Editor.GetCellValue(af, 3, 2), report.Editor.GetCellValue(af, 3, 3) });
            // The attenuator has a single table, so only column B is filled and C2 is empty.
            Assert.Equal(new object[] { 2.0, 4.0, null }, new[] { report.Editor.GetCellValue(pa, 2, 2), report.Editor.GetCellValue(pa, 3, 2), report.Editor.GetCellValue(pa, 2, 3) });
            // The map is keyed by the localized plug-in name and holds its recent save file.
            Assert.Equal("pa.cmf", report.FactorFiles[Daltalix.Common.Utility.LocalizeString("ProtectiveAttenuator", null)]);
            Assert.Equal("daf.cmf", report.FactorFiles[Daltalix.Common.Utility.LocalizeString("DualAntennaFactor", null)]);
        }

        [Fact]
        public void GemBoxEditorReadsBackWhatItWrote()
        {
            XLSEditorGemBox editor = new XLSEditorGemBox();
            // Sheet names are cut to Excel's 31 characters, so the saved sheet is "Drivers of a
            // very long list of ".
            object sheet = editor.AddSheet("Drivers of a very long list of drivers");
            editor.SetCellValue(sheet, 1, 1, "Manufacturer");
            editor.SetCellValue(sheet, 2, 1, "Demo");
            editor.SetCellValue(sheet, 2, 4, 1.5);
            string file = Path.Combine(TestSupport.NewDirectory(), "drivers.xls");
            editor.SaveAndQuit(file);

            XLSEditorGemBox read = Open(file);
            Assert.Equal(new[] { "Drivers of a very long list of " }, read.GetWorksheetNames());
            object back = read.GetSheet("Drivers of a very long list of ");
            Assert.Equal("Manufacturer", read.GetCellValue(back, 1, 1));
            Assert.Equal(1.5, read.GetCellValue(back, 2, 4));
            // An empty cell reads back as null.
            Assert.Null(read.GetCellValue(back, 3, 1));
            // GetColumnRows takes a 0-based column index, unlike the 1-based cell addresses.
            Assert.Equal(new List<string> { "Manufacturer", "Demo" }, read.GetColumnRows(0, "Drivers of a very long list of "));
        }

        [Fact]
        public void ExcelEditorFillsAMacroTemplateAsTheAntennaCalibrationReportDoes()
        {
            XLSEditorMicrosoft editor = new XLSEditorMicrosoft();
            editor.OpenFile(Template("t.xlsm", "AntCal", "EvalTpl"));
            object antcal = editor.GetSheet("AntCal"), template = editor.GetSheet("EvalTpl");
            editor.SetCellValue(antcal, 5, "B", "Order 7");    // cells named by row and column letter (FieldPositions)
            editor.SetCellValue(antcal, 2, 1, 3.5);
            // The copy is expected under the name "EvalTpl (2)".
            editor.CopySheet(template, Type.Missing, template);
            editor.SetSheetName(editor.GetSheet("EvalTpl (2)"), "Eval 1");
            // The new sheet is placed after AntCal. Once the template is deleted, the order is
            // AntCal, MS Eval 1, Eval 1.
            editor.SetCellValue(editor.AddSheet("MS Eval 1", antcal), 1, 1, "settings");
            editor.DeleteSheet(template);
            string file = Path.Combine(TestSupport.NewDirectory(), "antcal.xlsm");
            editor.SaveAndQuit(file);

            XLSEditorGemBox read = Open(file);
            Assert.Equal(new[] { "AntCal", "MS Eval 1", "Eval 1" }, read.GetWorksheetNames());
            Assert.Equal("Order 7", read.GetCellValue(read.GetSheet("AntCal"), 5, 2));
            Assert.Equal(3.5, read.GetCellValue(read.GetSheet("AntCal"), 2, 1));
            Assert.Equal("settings", read.GetCellValue(read.GetSheet("MS Eval 1"), 1, 1));
        }
    }
}
