/*
 * Draws cable loss measurement traces from a results DataSet onto a ZedGraph pane held by a chart
 * panel, and can overlay a theoretical curve with lower and upper limit lines. DrawChart reads
 * position names from the "Positions" table and walks the trace rows of the "Results" table. For
 * each trace it copies that trace's column from the table named after its position id into the
 * panel's ResultsData table, then plots it. While walking, it checks whether all traces belong to
 * one position group; only then may CreateLimitDataTable add the theoretical and limit curves and
 * report their vertical extent, which DrawChart merges into the Y axis range unless zoom is
 * preserved. The constructor styles the pane once, and every DrawChart call clears and rebuilds
 * its curves.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using Daltalix.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using ZedGraph;
using Constants = Daltalix.Measurement.Settings.Constants;
using System.Resources;
using System.Collections.Generic;

namespace Daltalix.Measurement.Plugins.CableLoss
    {
    /// <summary>
    /// Draws the cable loss results chart with its theoretical and limit lines.
    /// </summary>
    public class ResultsChartCreator
        {

        /// <summary>
        /// Chart panel to draw on.
        /// </summary>
        public pChartBase chartPanel;

        /// <summary>
        /// Number of rows in the results table at the last draw.
        /// </summary>
        private int resultCount;

        /// <summary>
        /// Resource manager for localisation.
        /// </summary>
        protected ResourceManager resourceManager = Loader.getLanguageResource();

        /// <summary>
        /// Creates the chart creator and prepares the chart of the given panel.
        /// <param name="chartPanel">Chart panel to draw on.</param>
        /// </summary>
        public ResultsChartCreator(pChartBase chartPanel)
            {
            // InitializeChart is virtual and runs from the constructor, so an override in a
            // derived class executes before that class's own constructor body.
            this.chartPanel = chartPanel;
            InitializeChart();
            }

        /// <summary>
        /// Initializes the chart.
        /// </summary>
        protected virtual void InitializeChart()
            {
            // These fill, grid and legend settings are applied once and persist across redraws,
            // because DrawChart only clears curves and rescales.
            GraphPane my_pane = chartPanel.ResultsGraphControl.GraphPane;
            my_pane.Fill = new Fill(chartPanel.BackColor);
            my_pane.XAxis.MajorGrid.IsVisible = true;
            my_pane.YAxis.MajorGrid.IsVisible = true;
            my_pane.YAxis.MinorGrid.IsVisible = true;
            my_pane.Legend.IsVisible = false;
            // AxisChange makes ZedGraph recompute the axis layout after the settings change.
            chartPanel.ResultsGraphControl.AxisChange();
            }

        /// <summary>
        /// Draws the graphs of ampltiude agains freqyency in time or a selected row.
        /// </summary>
        /// <param name="specific_posid">if not null draws only the row for a given position number.</param>
        /// <param name="posIDs">positions numbers to higlight.</param>
        /// <param name="dataset">results dataset</param>
        /// <param name="fr">chart freqyency range to maintain consistent scaling if required.</param>
        /// <param name="limitData">frequency limit mask to draw over graphs to show what's within spec.</param>
        /// <param name="preserveZoom">if true the axis scales are left as they are.</param>
        public void DrawChart(string specific_posid, ArrayList posIDs, DataSet dataset, FrequencyRangeWrapper fr, DataTable limitData, bool preserveZoom)
            {

            GraphPane my_pane = (GraphPane)chartPanel.ResultsGraphControl.GraphPane;
            // Every curve is removed, including theoretical and limit lines from a previous call,
            // so each draw starts from an empty pane.
            my_pane.CurveList.Clear();
            PointPair max = null;

            // positions maps "<id>_r" to the position's display name, and traceCounter maps the
            // same key to its row order in the Positions table; both use the key form found in the
            // Results table's "id" column. A repeated id makes Dictionary.Add throw.
            var positions = new Dictionary<string, string>();
            var traceCounter = new Dictionary<string, int>();
            int i = 0;

            if (dataset.Tables.Contains("Positions"))
                {
                foreach (DataRow prow in dataset.Tables["Positions"].Rows)
                    {
                    string position = (string)prow["position"];
                    string key = (string)prow["id"] + "_r";
                    positions.Add(key, position);
                    traceCounter.Add(key, i++);
                    }
                }
            else
                {
                // A missing Positions table is reported, but drawing continues with empty
                // dictionaries.
                Log.log.Error("Positions data Table not found in the dataset !!!");
                Messages.Error("Positions data Table not found in the dataset !!!");
                }

            chartPanel.ChartDataInfosResults.Clear();
            // ResultsData is replaced rather than cleared, so the panel gets a new table holding
            // only the traces of this draw.
            chartPanel.ResultsData = new DataTable();
            DataTable resultsData = chartPanel.ResultsData;
            DataTable dataTable = null;
            // yMax and yMin start at the opposite extremes so that the first plotted value sets
            // both.
            double yMax = double.MinValue;
            double yMin = double.MaxValue;

            if (dataset.Tables.Contains("Results"))
                {
                dataTable = dataset.Tables["Results"];
                // useBase starts as the requested position in "_r" key form, or null to draw every
                // position. The loop below turns it into the position the limit lines are drawn
                // for, or into the string "false" when the traces span different position groups.
                string useBase = specific_posid;
                if (useBase != null) useBase += "_r";

                using (var r = MeasurementChartCreator.GetTraceRowsToShow(traceCounter, dataTable, useBase).GetEnumerator())
                    {
                    while (r.MoveNext())
                        {
                        DataRow drow = r.Current;

                        int no = (int)drow["no"];

                        string posId = (string)drow["id"];
                        string id = posId.Replace("_r", "");

                        // With no requested position, the first row's id becomes the base; a later
                        // id whose first two characters differ switches it to "false", which
                        // disables the limit lines. For example, base "NS01" followed by "NS02"
                        // keeps "NS01" because both start with "NS". Ids need at least two
                        // characters, since Substring(0, 2) throws otherwise.
                        if (useBase != id)
                            {
                            if (useBase == null)
                                {
                                useBase = id;
                                }
                            else if (id.Substring(0, 2) != useBase.Substring(0, 2))
                                {
                                useBase = "false";
                                }
                            }

                        // Each trace's samples live in a table named after its position id, with
                        // one column per trace number plus a shared "x" column.
                        if (dataset.Tables.Contains(posId))
                            {
                            var dt = (DataTable)dataset.Tables[posId];

                            if (dt.Columns.Contains(no.ToString()))
                                {
                                string name = null;
                                // When all positions are drawn, the copied column is named by
                                // position id; for a single position it is named by trace number,
                                // so several traces of that position can sit side by side.
                                if (specific_posid == null)
                                    {
                                    name = posId;
                                    }
                                else
                                    {
                                    name = no.ToString();
                                    }

                                // The x column is copied only with the first trace; later traces
                                // are read row by row against it, so they must share its frequency
                                // points.
                                if (resultsData.Rows.Count == 0)
                                    {
                                    Daltalix.Common.Utility.CopyTableColData(dt, "x", resultsData, "x");
                                    }

                                Daltalix.Common.Utility.CopyTableColData(dt, no.ToString(), resultsData, name);

                                resultsData.Columns[name].Caption = positions[posId];

                                try
                                    {
                                    var list = new PointPairList();

                                    foreach (DataRow row in resultsData.Rows)
                                        {
                                        double xVal = (double)row["x"];

                                        double yVal = (double)row[name];

                                        // double.Equals treats NaN as equal to NaN, unlike ==, so
                                        // missing samples are skipped here and neither become
                                        // points nor affect the Y range.
                                        if (double.NaN.Equals(yVal))
                                            continue;

                                        yMax = Math.Max(yMax, yVal);
                                        yMin = Math.Min(yMin, yVal);
                                        list.Add(xVal, yVal);
                                        }

                                    // A trace made only of NaN values yields no curve and no
                                    // ChartDataInfo entry.
                                    if (list.Count > 0)
                                        {
                                        string caption = posId + " " + no;
                                        Color color = Color.FromArgb((int)drow["color"]);
                                        // The stroke column holds an index into the panel's
                                        // Strokes array, and the color column holds a packed ARGB
                                        // integer.
                                        float width = chartPanel.Strokes[(int)drow["stroke"]];
                                        LineItem myCurve = new LineItem(caption, list, color, SymbolType.Default, width);
                                        my_pane.CurveList.Add(myCurve);

                                        // When all positions are drawn, posIDs is matched against
                                        // ids without the "_r" suffix; for a single position it is
                                        // matched against trace numbers, so it must then hold
                                        // boxed ints, because ArrayList.Contains compares with
                                        // Equals. Matching curves are widened to 2.
                                        if (posIDs != null)
                                            {
                                            if (specific_posid == null)
                                                {
                                                if (posIDs.Contains(posId.Replace("_r", "")))
                                                    {
                                                    myCurve.Line.Width = 2f;
                                                    }
                                                }
                                            else
                                                {

                                                if (posIDs.Contains(no))
                                                    {
                                                    myCurve.Line.Width = 2f;
                                                    }
                                                }
                                            }

                                        // ChartDataInfosResults gets one entry per drawn curve, in
                                        // curve order, giving its position, trace number and pen.
                                        chartPanel.ChartDataInfosResults.Add(
                                            new ChartDataInfo(posId, positions[posId], no, GenericSettings.RESULT_DATA, new Pen(color, width))
                                            );
                                        }
                                    }
                                catch (Exception ex)
                                    {
                                    // Any failure while plotting, such as a missing or non-double
                                    // cell, is rethrown carrying only the original message.
                                    throw new Exception("Can't draw chart propably inconsistent data: " + ex.Message);
                                    }
                                }
                            else
                                {
                                throw new Exception("Results data Column is missing!!!");
                                }
                            }
                        else
                            {
                            // A trace row without its position table aborts the draw, and curves
                            // added before it stay in the pane's CurveList.
                            throw new Exception("Results data Table not found in the dataset !!!");
                            }
                        }
                    }

                // useBase can still be null here when no rows were shown and no position was
                // requested; CreateLimitDataTable then returns without drawing.
                if (useBase != "false")
                    {
                    max = CreateLimitDataTable(useBase, dataset, limitData);
                    }
                }

            // With preserveZoom the axes keep their current scales, but the curves are still
            // replaced and the pane is still redrawn below.
            if (dataTable != null && !preserveZoom)
                {
                resultCount = dataTable.Rows.Count;

                var xAxis = my_pane.XAxis;
                xAxis.Scale.Min = fr.Start;
                xAxis.Scale.Max = fr.Stop;

                // max.X holds the highest upper limit and max.Y the lowest lower limit, so traces
                // spanning -3 to -1 with limits spanning -6 to 0 give a Y range of -6 to 0 before
                // addAxixMargin adjusts it.
                if (resultCount != 0)
                    {
                    if (max != null)
                        {
                        yMax = Math.Max(yMax, max.X);
                        yMin = Math.Min(yMin, max.Y);
                        }
                    Daltalix.Common.Utility.addAxixMargin(ref yMax, ref yMin);

                    var yAxis = my_pane.YAxis;
                    yAxis.Scale.Max = yMax;
                    yAxis.Scale.Min = yMin;
                    }
                chartPanel.ResultsGraphControl.AxisChange();
                }
            // The X title and Invalidate run on every call, so new curves appear even when zoom is
            // preserved.
            chartPanel.SetXAxisTitle(my_pane);
            chartPanel.ResultsGraphControl.Invalidate();
            }

        /// <summary>
        /// Builds the limit lines around the theoretical curve of the position and adds them to the chart.
        /// </summary>
        /// <param name="positionId">position the limits are drawn for.</param>
        /// <param name="dataset">results dataset holding the theoretical table.</param>
        /// <param name="limits">frequency limit mask.</param>
        /// <returns>highest upper limit as X and lowest lower limit as Y, or null without limits.</returns>
        private PointPair CreateLimitDataTable(string positionId, DataSet dataset, DataTable limits)
            {
            // Without a limit mask nothing is drawn, and null tells DrawChart to size the Y axis
            // from the traces alone.
            if (limits == null) return null;

            GraphPane pane = chartPanel.ResultsGraphControl.GraphPane;
            // range starts at neutral extremes, X at MinValue and Y at MaxValue, so if it is
            // returned unchanged, DrawChart's Math.Max and Math.Min leave the trace range as it
            // was.
            PointPair range = new PointPair(double.MinValue, double.MaxValue);

            if (!dataset.Tables.Contains("Theoretical")) return range;
            if (positionId == null) return range;

            DataTable theoretical = dataset.Tables["Theoretical"];
            DataTable limitTable = new DataTable();
            limitTable.Columns.Add(new DataColumn("freq", typeof(double)));
            limitTable.Columns.Add(new DataColumn("ll", typeof(double)));
            limitTable.Columns.Add(new DataColumn("ul", typeof(double)));

            // The theoretical column is chosen from the position id; an unmapped id, or a missing
            // type column or "x" column, returns early with no theoretical or limit curves.
            string column = Daltalix.Measurement.Settings.Constants.GetNSAPositionType(positionId);
            if (column == null) return range;
            if (!theoretical.Columns.Contains(column)) return range;
            if (!theoretical.Columns.Contains("x")) return range;

            // Limit rows and theoretical rows are expected in ascending frequency. Each band
            // resumes scanning at start, skips rows below the band, turns rows inside it into
            // limit points, and at the first row above it stores the previous index and breaks.
            // Example: theoretical points at 30, 40, 50, 60 with bands 30–45 and 45–60: the first
            // band takes 30 and 40 and stops at 50, setting start to 1; the second band skips 40
            // and takes 50 and 60.
            int start = 0;
            foreach (DataRow limit in limits.Rows)
                {
                double freqStart = (double)limit[Params.FREQSTART_COL];
                double freqStop = (double)limit[Params.FREQSTOP_COL];
                double lower = (double)limit["LowerLimit"];
                double upper = (double)limit["UpperLimit"];

                for (int index = start; index < theoretical.Rows.Count; index++)
                    {
                    DataRow point = theoretical.Rows[index];
                    double freq = (double)point["x"];
                    double value = (double)point[column];

                    if (freqStart <= freq && freq <= freqStop)
                        {
                        DataRow row = limitTable.NewRow();
                        row["freq"] = freq;
                        // Limit offsets are added to the theoretical value, so a theoretical -10
                        // with offsets -4 and +4 gives a lower limit of -14 and an upper limit of
                        // -6.
                        double lowerValue = value + lower;
                        double upperValue = value + upper;
                        row["ll"] = lowerValue;
                        row["ul"] = upperValue;
                        limitTable.Rows.Add(row);

                        // range keeps the largest upper limit and the smallest lower limit across
                        // all bands.
                        range.X = range.X < upperValue ? upperValue : range.X;
                        range.Y = range.Y > lowerValue ? lowerValue : range.Y;
                        }
                    else if (freq < freqStart)
                        {
                        continue;
                        }
                    else
                        {
                        if (index > 0)
                            {
                            start = index - 1;
                            }
                        break;
                        }
                    }
                }

            // The theoretical curve covers every row of the table, while the limit curves below
            // span only the frequencies inside the bands.
            PointPairList points = new PointPairList();
            foreach (DataRow row in theoretical.Rows)
                {
                points.Add((double)row["x"], (double)row[column]);
                }
            pane.CurveList.Add(new LineItem("Theoretical", points, Color.Brown, SymbolType.Default, 1f));

            points = new PointPairList();
            foreach (DataRow row in limitTable.Rows)
                {
                points.Add((double)row["freq"], (double)row["ll"]);
                }
            // Limit points are joined in table order, so a gap between bands is bridged by a
            // straight segment, and a frequency on a shared band edge appears once for each band.
            pane.CurveList.Add(new LineItem("LL", points, Color.Red, SymbolType.Default, 2f));

            points = new PointPairList();
            foreach (DataRow row in limitTable.Rows)
                {
                points.Add((double)row["freq"], (double)row["ul"]);
                }
            pane.CurveList.Add(new LineItem("UL", points, Color.Red, SymbolType.Default, 2f));

            return range;
            }
        }
    }
