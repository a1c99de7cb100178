using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Daltalix.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using SourceGrid2;
using Xunit;

namespace Daltalix.Tests
{
    /// <summary>Jobs of the measurement GUI (Daltalix.Measurement.Gui) on its grid and chart stand-ins.</summary>
    public class GuiTests
    {
        /// <summary>
        /// Writes a .par file whose first segment has PowerLevel 7, loads it, edits that cell to
        /// 12, saves it and reads the saved file back.
        /// </summary>
        [Fact]
        public void ParameterFileDialogOpensAParFileAndSavesTheEditedTable()
        {
            string dir = TestSupport.NewDirectory();
            Params onDisk = new SettingsFactory().getTransmitterParams();
            // Data row 0 shows in grid row 1, column 3, as the assertion below reads it, so grid
            // rows are data rows plus one.
            onDisk.Data.Rows[0]["PowerLevel"] = 7.0;
            string par = Path.Combine(dir, "transmitter.par");
            using (StreamWriter writer = new StreamWriter(par))
                new XmlSerializer(typeof(Params)).Serialize(writer, onDisk);

            // The dialog starts from fresh default transmitter settings, so the 7 in the grid can
            // only come from the loaded file.
            using (frmParameterFile dialog = new frmParameterFile(new SettingsFactory().getTransmitterParams()))
            {
                Assert.True(dialog.loadData(par));
                dialog.UpdateUI();
                Grid grid = Find<Grid>(dialog).Single();
                // The grid holds text: the loaded 7.0 shows as "7".
                Assert.Equal("7", grid[1, 3].Value);

                // the user types 12 dBm into the power cell of the first segment
                grid[1, 3].SetValue(new Position(1, 3), "12");
                string saved = Path.Combine(dir, "edited.par");
                Assert.True(dialog.saveData(saved));

                Params read;
                using (StreamReader reader = new StreamReader(saved))
                    read = (Params)new XmlSerializer(typeof(Params)).Deserialize(reader);
                Assert.Equal(12.0, (double)read.Data.Rows[0]["PowerLevel"]);
                // After saving, Settings.File holds the bare file name without its directory.
                Assert.Equal("edited.par", dialog.Settings.File);
            }
        }

        [Fact]
        public void ParameterFileOfAnotherDeviceTypeIsRefused()
        {
            string par = Path.Combine(TestSupport.NewDirectory(), "receiver.par");
            using (StreamWriter writer = new StreamWriter(par))
                new XmlSerializer(typeof(Params)).Serialize(writer, new SettingsFactory().getReceiverParams());

            using (frmParameterFile dialog = new frmParameterFile(new SettingsFactory().getTransmitterParams()))
            {
                // Collects the text of each message box shown during the load and answers each
                // with OK. A single box means the refusal was reported once.
                List<string> boxes = TestSupport.Answering(DialogResult.OK, () => dialog.loadData(par));
                Assert.Single(boxes);
                // A refused file leaves the dialog's settings as they were: the transmitter name
                // and its PowerLevel column.
                Assert.Equal(new SettingsFactory().getTransmitterParams().Name, dialog.Settings.Name);
                Assert.True(dialog.Settings.Data.Columns.Contains("PowerLevel"));
            }
        }

        [Fact]
        public void FactorDialogImportsAFactorFileAndListsItsValues()
        {
            string data = Path.Combine(TestSupport.NewDirectory(), "antenna.data");
            // Tab-separated, one header line, then three points. The grid shows the header units
            // with a space before the bracket.
            File.WriteAllText(data, "f[MHz]\tAF[dB/m]\n30\t12.5\n100\t9.25\n300\t14\n");
            GenericPlugin factor = new GenericPlugin();
            factor.setName("ReceiveAntennaFactor");
            FFSholder holder = new FFSholder(factor, new MeasurementImporter(new AFParser()), null);

            using (frmFactors dialog = new frmFactors(holder))
            {
                Assert.True(dialog.ImportData(data));
                dialog.UpdateUI();

                Grid grid = Find<Grid>(dialog).Single(g => g.Name == "grid1");
                Assert.Equal("f [MHz]", grid[0, 0].Value.ToString());
                Assert.Equal("AF [dB/m]", grid[0, 1].Value.ToString());
                Assert.Equal(new[] { 30.0, 100.0, 300.0 }, Enumerable.Range(1, 3).Select(r => (double)grid[r, 0].Value));
                Assert.Equal(new[] { 12.5, 9.25, 14.0 }, Enumerable.Range(1, 3).Select(r => (double)grid[r, 1].Value));
                Assert.Equal(3, Find<ZedGraph.ZedGraphControl>(dialog).Single().GraphPane.CurveList.Single().Points.Count);
                // The suggested save name is the imported file's base name with the .cmf
                // extension: antenna.data gives antenna.cmf.
                Assert.Equal("antenna.cmf", dialog.Settings.getRecentSaveFile());
            }
        }

        [Fact]
        public void PositionsViewShowsThePositionsAndRaisesItsDoubleClick()
        {
            DataSet dataset = Dataset();
            using (Form form = new Form())
            {
                pPositionsView view = new pPositionsView();
                view.Dock = DockStyle.Fill;
                form.Controls.Add(view);
                // The view sits in a shown form because the click below is placed by the grid's
                // row heights.
                form.Show();
                view.Data = dataset;
                view.updateUI();

                Grid grid = Find<Grid>(view).Single(g => g.Name == "gridMeasurement");
                Assert.Equal(2, grid.RowsCount);
                Assert.Equal("Position 1", grid[0, 0].Value);
                // The third column holds the number of traces: P1 has two, P2 none.
                Assert.Equal(2, grid[0, 2].Value);
                Assert.Equal("Position 2", grid[1, 0].Value);
                Assert.Equal(0, grid[1, 2].Value);

                string doubleClicked = null;
                ArrayList highlighted = null;
                view.PositionDoubleClick += (sender, e) => doubleClicked = e.PosID;
                view.DataChanged += (sender, e) => highlighted = e.HighlighPositions;

                // a double click on the second position
                MouseEventArgs mouse = new MouseEventArgs(MouseButtons.Left, 2, 5, grid.Rows[0].Height + grid.Rows[1].Height / 2, 0);
                // Mouse down, mouse up, then double click, in the order Windows Forms sends them.
                // Y is half-way down the second row: the height of row 0 plus half of row 1.
                Raise(grid, "OnMouseDown", mouse);
                Raise(grid, "OnMouseUp", mouse);
                Raise(grid, "OnDoubleClick", mouse);

                Assert.Equal("P2", doubleClicked);
                // The double click also highlights the clicked position, and only it, through
                // DataChanged.
                Assert.Equal(new object[] { "P2" }, highlighted.Cast<object>());
            }
        }

        [Fact]
        public void ChartCreatorDrawsOneCurvePerTraceOfAPosition()
        {
            using (pChartBase chart = new pChartBase())
            {
                // Naming position P1 draws each of its traces. The third point of the second curve
                // is column "2" at 200 MHz, which is -20.5.
                chart.DrawChartMeasurement("P1", null, Dataset(), Range(), false);

                List<ZedGraph.CurveItem> curves = chart.MeasurementGraphControl.GraphPane.CurveList;
                Assert.Equal(2, curves.Count);
                Assert.All(curves, curve => Assert.Equal(3, curve.Points.Count));
                Assert.Equal(-20.5, curves[1].Points[2].Y);
                Assert.Equal(2, chart.ChartDataInfosMeasurement.Count);
            }
        }

        [Fact]
        public void ChartOfAllPositionsDrawsTheSelectedTraceOfEach()
        {
            using (pChartBase chart = new pChartBase())
            {
                DataSet dataset = Dataset();
                // A null position draws, for each position, only its selected trace. Only trace 1
                // of P1 is selected and P2 has none, so there is one curve labelled with the
                // position id and the trace number.
                chart.DrawChartMeasurement(null, null, dataset, Range(), false);

                ZedGraph.CurveItem curve = chart.MeasurementGraphControl.GraphPane.CurveList.Single();
                Assert.Equal("P1 1", curve.Label.Text);
                Assert.Equal(-10.0, curve.Points[0].Y);
            }
        }

        [Fact]
        public void TracesDataViewShowsTheValuesOfTheDrawnTraces()
        {
            using (pChartBase chart = new pChartBase())
            {
                chart.SwitchToMeasurementChart();
                chart.DrawChartMeasurement("P1", null, Dataset(), Range(), false);

                GridDataTable grid = Find<GridDataTable>(chart).Single();
                Assert.Equal(new List<string> { "x", "1", "2" }, grid.GetColumnsNames());
                // Four rows: one header row, then the three frequencies. Cell (2, 0) is the second
                // frequency, 100.
                Assert.Equal(4, grid.RowsCount);
                Assert.Equal(100.0, grid.GetCell(2, 0).GetValue(new Position(2, 0)));
                Assert.Equal(-11.0, grid.GetCell(2, 1).GetValue(new Position(2, 1)));
                Assert.Equal(-20.5, grid.GetCell(3, 2).GetValue(new Position(3, 2)));
                // without an ADVANCED licence the values cannot be edited
                Assert.Null(grid.GetCell(1, 1).DataModel);
            }
        }

        /// <summary>Positions P1 (two traces, the first active and shown) and P2 (none); P1's data table.</summary>
        private static DataSet Dataset()
        {
            DataSet dataset = Daltalix.Measurement.Settings.Data.CreateDataSet();
            dataset.Tables["Positions"].Rows.Add("P1", "Position 1", false);
            dataset.Tables["Positions"].Rows.Add("P2", "Position 2", false);
            DataTable traces = dataset.Tables["Traces"];
            foreach (int no in new[] { 1, 2 })
            {
                DataRow trace = traces.NewRow();
                trace["id"] = "P1";
                trace["no"] = no;
                trace["default"] = no == 1;
                trace["selected"] = no == 1;
                traces.Rows.Add(trace);
            }
            // A position's data table is named by the position id. Column "x" holds the frequency
            // in MHz; each further column is a trace named by its number in Traces.no.
            DataTable p1 = new DataTable("P1");
            p1.Columns.Add("x", typeof(double));
            p1.Columns.Add("1", typeof(double));
            p1.Columns.Add("2", typeof(double));
            p1.Rows.Add(30.0, -10.0, -20.0);
            p1.Rows.Add(100.0, -11.0, -19.0);
            p1.Rows.Add(200.0, -12.0, -20.5);
            dataset.Tables.Add(p1);
            return dataset;
        }

        private static FrequencyRangeWrapper Range()
        {
            return new FrequencyRangeWrapper(new SettingsFactory().getFrequencyRangeSettings());
        }

        /// <summary>
        /// Searches every nested level depth-first. The parent itself is never yielded.
        /// </summary>
        private static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                    yield return (T)child;
                foreach (T inner in Find<T>(child))
                    yield return inner;
            }
        }

        /// <summary>Passes a mouse action to the control as Windows Forms does.</summary>
        private static void Raise(Control control, string method, EventArgs e)
        {
            // The method is looked up by parameter type: OnDoubleClick takes EventArgs, while the
            // mouse methods take MouseEventArgs.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { method == "OnDoubleClick" ? typeof(EventArgs) : typeof(MouseEventArgs) }, null)
                .Invoke(control, new object[] { e });
        }
    }
}
