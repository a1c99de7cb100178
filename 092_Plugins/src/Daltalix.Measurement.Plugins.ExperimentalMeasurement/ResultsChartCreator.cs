/*
 * Draws measurement result traces onto a chart panel's ZedGraph results pane, and for a single
 * position group also a theoretical curve with lower and upper limit lines. The constructor styles
 * the pane once, and DrawChart is then called on each refresh. DrawChart maps position ids from
 * the "Positions" table and copies each selected trace's x and y columns into the panel's
 * ResultsData table. It adds one line and one ChartDataInfo per trace while tracking the y range.
 * DrawLimit runs after all traces, so its three curves come last, and it returns the limit
 * extremes that DrawChart folds into the y scale unless zoom is preserved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using ZedGraph;
using System.Windows.Forms;
using Daltalix.Measurement.Gui;
using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Measurement.Settings;
using System.Data;
using System.Resources;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public class ResultsChartCreator
    {
        /// <summary>
        /// Supplies the graph control, ResultsData, ChartDataInfosResults and Strokes, which
        /// DrawChart overwrites on every call.
        /// </summary>
        public pChartBase chartPanel;

        protected ResourceManager resourceManager;

        public ResultsChartCreator(pChartBase chartPanel)
        {
            resourceManager = Loader.getLanguageResource();;

            this.chartPanel = chartPanel;
            // InitializeChart is virtual and runs inside this constructor, so an override executes
            // before any derived constructor body has run.
            this.InitializeChart();
        }

        /// <summary>
        /// Row count of the Results table from the last call that reset the axes; it is only tested
        /// for zero.
        /// </summary>
        private int _n;

        protected virtual void InitializeChart()
        {
            GraphPane pane = chartPanel.ResultsGraphControl.GraphPane;
            pane.Fill = new Fill(chartPanel.BackColor);
            pane.XAxis.MajorGrid.IsVisible = true;
            pane.YAxis.MajorGrid.IsVisible = true;
            pane.YAxis.MinorGrid.IsVisible = true;
            pane.Legend.IsVisible = false;

            // Recomputes axis scales so the grid settings take effect before any data is drawn.
            chartPanel.ResultsGraphControl.AxisChange();
            return;
        }

        /// <summary>
        /// specific_posid null means one column per position; otherwise one column per trace number
        /// of that position. posIDs marks curves to draw thicker, fr gives the x range, and
        /// limitData holds frequency bands with limit offsets.
        /// </summary>
        public void DrawChart(String specific_posid, ArrayList posIDs, DataSet dataset, FrequencyRangeWrapper fr, DataTable limitData, bool preserveZoom)
        {
            GraphPane pane = (GraphPane)chartPanel.ResultsGraphControl.GraphPane;
            // Clearing first makes each call replace every curve, including limit curves from the
            // previous call.
            pane.CurveList.Clear();

            PointPair lll = null;

            Dictionary<string, string> positionTypes = new Dictionary<string, string>();

            Dictionary<string, int> positionSequence = new Dictionary<string, int>();

            int position_seq = 0;
            if (dataset.Tables.Contains("Positions"))
            {
                string pos_colname;
                System.Collections.IEnumerator en1 = dataset.Tables["Positions"].Rows.GetEnumerator();
                try
                {
                    while (en1.MoveNext())
                    {
                        DataRow row1 = (DataRow)en1.Current;
                        pos_colname = (string)row1["position"];
                        string pos_id = (string)row1["id"] + "_r";
                        // Keys carry the "_r" suffix so they match the trace table names in
                        // Results; Add throws on a duplicate id.
                        positionSequence.Add(pos_id, position_seq++);
                        positionTypes.Add(pos_id, pos_colname);
                    }
                }
                finally
                {
                    IDisposable disposable1 = en1 as IDisposable;
                    if (disposable1 != null)
                    {
                        disposable1.Dispose();
                    }
                }

            }
            else
            {
                // Drawing continues with empty maps, so any trace then fails at the positionTypes
                // lookup below.
                Log.log.Error("Positions data Table not found in the dataset !!!");
                Messages.Error("Positions data Table not found in the dataset !!!");
            }
            chartPanel.ChartDataInfosResults.Clear();

            chartPanel.ResultsData = new DataTable();
            DataTable graphDataTable = null;
            // Inverted sentinels, so the first real value sets both bounds.
            double maxVal = double.MinValue, minVal = double.MaxValue;

            if (dataset.Tables.Contains("Results"))
            {
                graphDataTable = (DataTable)dataset.Tables["Results"];

                string posid = specific_posid;
                if (specific_posid != null)
                {
                    posid = posid + "_r";
                }

                foreach (DataRow row in MeasurementChartCreator.GetTraceRowsToShow(positionSequence, graphDataTable, posid))
                {
                    int no = (int)row["no"];
                    string tableName = (string)row["id"];
                    // Replace removes every "_r" in the name, not just a trailing one.
                    string tableName_r = tableName.Replace("_r", "");
                    // posid ends up as the position group for the limit curves: it takes the first
                    // trace id when none was given and becomes "false" once a trace's first two
                    // characters differ. Both strings need at least two characters, or Substring
                    // throws.
                    if (posid != tableName_r)
                    {
                        if (posid == null)
                        {

                            posid = tableName_r;
                        }
                        else
                        {
                            if (tableName_r.Substring(0, 2) != posid.Substring(0, 2))
                            {
                                posid = "false";
                            }
                        }
                    }

                    if (dataset.Tables.Contains(tableName))
                    {
                        DataTable dt = (DataTable)dataset.Tables[tableName];
                        if (dt.Columns.Contains(no.ToString()))
                        {
                            string ycolname = null;
                            // All-positions mode keys the column by table name, single-position
                            // mode by trace number, so keys stay unique within ResultsData.
                            if (specific_posid == null)
                            {
                                ycolname = tableName;
                            }
                            else
                            {
                                ycolname = no.ToString();
                            }
                            if (chartPanel.ResultsData.Rows.Count == 0)
                            {
                                // Only the first trace supplies "x", so every later trace is
                                // assumed to have the same rows in the same order.
                                Daltalix.Common.Utility.CopyTableColData(dt, "x", chartPanel.ResultsData, "x");
                            }
                            Daltalix.Common.Utility.CopyTableColData(dt, no.ToString(), chartPanel.ResultsData, ycolname);
                            // This lookup sits outside the try, so a table name missing from
                            // Positions throws KeyNotFoundException directly.
                            chartPanel.ResultsData.Columns[ycolname].Caption = positionTypes[tableName];
                            try
                            {
                                PointPairList list2 = new PointPairList();
                                // Walks the whole shared table, reading this trace's column
                                // against the common x values.
                                foreach (DataRow row2 in chartPanel.ResultsData.Rows)
                                {
                                    double x = (double)row2["x"];
                                    double y = (double)row2[ycolname];
                                    // Double.Equals treats NaN as equal to NaN, so NaN samples are
                                    // skipped and never reach the y range.
                                    if (!y.Equals(double.NaN))
                                    {
                                        maxVal = Math.Max(maxVal, y);
                                        minVal = Math.Min(minVal, y);
                                        list2.Add(x, y);
                                    }
                                }
                                // A trace with only NaN values gets neither a curve nor a
                                // ChartDataInfo entry.
                                if (list2.Count > 0)
                                {
                                    string tableName2 = tableName + " " + no;
                                    // The stored colour is a packed ARGB integer, and stroke is an
                                    // index into the panel's Strokes array.
                                    Color col = Color.FromArgb((int)row["color"]);
                                    float strokeWidth = chartPanel.Strokes[(int)row["stroke"]];

                                    LineItem item = new LineItem(tableName2, list2, col, SymbolType.Default, strokeWidth);
                                    pane.CurveList.Add(item);
                                    if (posIDs != null)
                                    {
                                        if (specific_posid == null)
                                        {
                                            if (posIDs.Contains(tableName.Replace("_r", "")))
                                            {
                                                item.Line.Width = 2;
                                            }
                                        }
                                        else
                                        {
                                            // ArrayList.Contains uses Equals, so boxed int ids
                                            // here match trace numbers and string ids above match
                                            // table names.
                                            if (posIDs.Contains(no))
                                            {
                                                item.Line.Width = 2;
                                            }
                                        }
                                    }
                                    chartPanel.ChartDataInfosResults.Add(
                                            new ChartDataInfo(tableName,
                                                                positionTypes[tableName],
                                                                no,
                                                                GenericSettings.RESULT_DATA,
                                                                new Pen(col, strokeWidth)
                                                                ));
                                }
                            }
                            catch (Exception exception1)
                            {
                                // Wraps cast or lookup failures such as DBNull values, keeping
                                // only the inner message.
                                throw new Exception("Can't draw chart propably inconsistent data: " + exception1.Message);
                            }
                        }
                        else
                        {
                            throw new Exception("Results data Column is missing!!!");
                        }
                    }
                    else
                    {
                        throw new Exception("Results data Table not found in the dataset !!!");
                    }
                }

                // "false" skips the limits for mixed groups. A null posid still reaches DrawLimit,
                // which then adds no curves.
                if (posid != "false")
                {
                    lll = DrawLimit(posid, dataset, limitData);
                }
            }

            // With preserveZoom the user's current scales are kept and only the title and redraw
            // below apply.
            if (graphDataTable != null && preserveZoom == false)
            {
                _n = graphDataTable.Rows.Count;
                pane.XAxis.Scale.Min = fr.Start;
                pane.XAxis.Scale.Max = fr.Stop;

                if (_n != 0)
                {
                    // X carries the highest upper limit and Y the lowest lower limit. For example,
                    // traces spanning 5..12 with limits up to 14 and down to 3 give 3..14 before
                    // the margin is added.
                    PointPair convl = lll;
                    if (convl != null)
                    {
                        maxVal = Math.Max(maxVal, convl.X);
                        minVal = Math.Min(minVal, convl.Y);
                    }
                    Daltalix.Common.Utility.addAxixMargin(ref maxVal, ref minVal);
                    pane.YAxis.Scale.Max = maxVal;
                    pane.YAxis.Scale.Min = minVal;
                }

                chartPanel.ResultsGraphControl.AxisChange();
            }

            chartPanel.SetXAxisTitle(pane);

            chartPanel.Invalidate();
            return;
        }

        /// <summary>
        /// Returns null when limitData is null. Otherwise it returns a pair whose X is the maximum
        /// upper limit and whose Y is the minimum lower limit.
        /// </summary>
        private PointPair DrawLimit(String specific_posid, DataSet dataset, DataTable limitData)
        {
            string columnName,
                str;
            PointPairList curve;
            int num,
                indx;
            double freq,
                val,
                ul,
                ll;
            DataRow drnew;
            Color col;

            if (limitData == null)
            {
                return null;
            }

            GraphPane pane = (GraphPane)chartPanel.ResultsGraphControl.GraphPane;
            // The starting values leave DrawChart's y range unchanged when no limit row is
            // produced.
            PointPair limits = new PointPair(double.MinValue, double.MaxValue);

            if (!dataset.Tables.Contains("Theoretical") || specific_posid == null)
            {
                return limits;
            }

            DataTable theoreticalTable = dataset.Tables["Theoretical"];

            DataTable limitTable = new DataTable();
            DataColumn column = new DataColumn("freq", typeof(double));
            limitTable.Columns.Add(column);
            column = new DataColumn("ll", typeof(double));
            limitTable.Columns.Add(column);
            column = new DataColumn("ul", typeof(double));
            limitTable.Columns.Add(column);

            // Maps the position id to the Theoretical column holding its reference values; unknown
            // ids give no curves.
            columnName = Daltalix.Measurement.Settings.Constants.GetNSAPositionType(specific_posid);
            if (columnName == null
                || !theoreticalTable.Columns.Contains(columnName)
                || !theoreticalTable.Columns.Contains("x"))
            {
                return limits;
            }

            // Start row in the Theoretical table for the next band, so bands do not rescan from
            // the top.
            indx = 0;
            foreach (DataRow row in limitData.Rows)
            {
                double fstart = (double)row[Params.FREQSTART_COL];
                double fst = (double)row[Params.FREQSTOP_COL];
                double ldl = (double)row["LowerLimit"];
                double ld = (double)row["UpperLimit"];
                // This scan assumes Theoretical rows rise in x and bands rise in frequency. Rows
                // below fstart are skipped without action.
                for (num = indx; num < theoreticalTable.Rows.Count; num++)
                {
                    DataRow theoRow = theoreticalTable.Rows[num];
                    freq = (double)theoRow["x"];
                    val = (double)theoRow[columnName];
                    if (fstart <= freq && freq <= fst)
                    {
                        drnew = limitTable.NewRow();
                        drnew["freq"] = freq;
                        // Limits are offsets from the theoretical value. A value of 10 with
                        // LowerLimit -4 and UpperLimit 4 gives ll 6 and ul 14.
                        ll = val + ldl;
                        ul = val + ld;
                        drnew["ll"] = ll;
                        drnew["ul"] = ul;
                        limitTable.Rows.Add(drnew);
                        limits.X = limits.X < ul ? ul : limits.X;
                        limits.Y = limits.Y > ll ? ll : limits.Y;
                    }
                    else if (freq > fst)
                    {
                        // Backing up one row lets a row at a shared band edge be tested again by
                        // the next band. If no row passed fst, indx stays put.
                        if (num > indx)
                        {
                            indx = num - 1;
                        }
                        break;
                    }
                }
            }

            curve = new PointPairList();

            // The theoretical curve spans every row, while LL and UL cover only frequencies inside
            // some band.
            foreach (DataRow row in theoreticalTable.Rows)
            {
                curve.Add((double)row["x"], (double)row[columnName]);
            }

            str = "Theoretical";
            col = Color.Brown;
            LineItem item = new LineItem(str, curve, col, SymbolType.Default, 1);
            pane.CurveList.Add(item);

            curve = new PointPairList();

            foreach (DataRow row in limitTable.Rows)
            {
                curve.Add((double)row["freq"], (double)row["ll"]);
            }

            str = "LL";
            col = Color.Red;
            // Limit lines are drawn thicker than the theoretical curve, which is width 1, and
            // share one colour.
            item = new LineItem(str, curve, col, SymbolType.Default, 2);
            pane.CurveList.Add(item);

            // Draw upper limit ....

            curve = new PointPairList();

            foreach (DataRow row in limitTable.Rows)
            {
                curve.Add((double)row["freq"], (double)row["ul"]);
            }

            str = "UL";
            col = Color.Red;
            item = new LineItem(str, curve, col, SymbolType.Default, 2);
            pane.CurveList.Add(item);

            // The pair is returned even when no band matched, so DrawChart's range stays
            // unchanged.
            return limits;
        }
    }
}
