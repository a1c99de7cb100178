using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using Constants = Daltalix.Measurement.Settings.Constants;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// Chart panel of the NSA plug-ins: besides monitor and measurement, the NSA results (with the theoretical NSA
    /// of the position type and the limits around it) and the deviation from it (DSA, with the limits).
    /// </summary>
    public class pChartNSA : pChartBase
    {
        protected TabPage tabDSA;
        protected ZedGraphControl zedGraphDSA;
        protected ArrayList chartDataInfosDSA = new ArrayList();
        protected DataTable dsaData;

        public pChartNSA()
        {
            tabDSA = new TabPage("DSA");
            tabDSA.Name = "tabDSA";
            tabDSA.UseVisualStyleBackColor = true;
            zedGraphDSA = new ZedGraphControl();
            zedGraphDSA.Dock = DockStyle.Fill;
            zedGraphDSA.Name = "zedGraphDSA";
            tabDSA.Controls.Add(zedGraphDSA);
            foreach (ZedGraphControl chart in new ZedGraphControl[] { zedGraphResults, zedGraphDSA })
            {
                chart.GraphPane.Fill = new Fill(BackColor);
                chart.GraphPane.XAxis.MajorGrid.IsVisible = true;
                chart.GraphPane.YAxis.MajorGrid.IsVisible = true;
                chart.GraphPane.YAxis.MinorGrid.IsVisible = true;
                chart.GraphPane.Legend.IsVisible = false;
            }
        }

        /// <summary>
        /// The settings of the plug-in whose data is drawn.
        /// </summary>
        public virtual GenericSettings Settings
        {
            get { return null; }
        }

        public override List<DataTable> MetaDataTables
        {
            get
            {
                List<DataTable> tables = new List<DataTable>();
                if (Settings == null || Settings.Data == null)
                    return tables;
                foreach (string name in new string[] { "Traces", "Results", "_dsa" })
                    if (Settings.Data.Tables.Contains(name))
                        tables.Add(Settings.Data.Tables[name]);
                return tables;
            }
        }

        public override void UpdateUI()
        {
            base.UpdateUI();
            tabResults.Text = "NSA";
            zedGraphResults.GraphPane.Title.Text = "NSA";
            zedGraphResults.GraphPane.YAxis.Title.Text = "NSA [dB]";
            zedGraphDSA.GraphPane.Title.Text = resourceManager.GetString("Deviation");
            zedGraphDSA.GraphPane.YAxis.Title.Text = tabDSA.Text + " [dB]";
        }

        /// <summary>
        /// Draws the NSA results ("Results" rows, tables "pos_r") with the theoretical NSA and the limits around it.
        /// </summary>
        public void DrawNSAChart(string specific_posid, ArrayList posIDs, DataSet dataset, FrequencyRangeWrapper fr, DataTable limit)
        {
            resultsData = new DataTable();
            string position = DrawResults(zedGraphResults, "Results", "_r", chartDataInfosResults, resultsData,
                specific_posid, posIDs, dataset, fr);
            DataTable theoretical = dataset.Tables["Theoretical"];
            string column = position == null ? null : Constants.GetNSAPositionType(position);
            if (theoretical != null && column != null && theoretical.Columns.Contains(column))
            {
                PointPairList points = new PointPairList();
                foreach (DataRow row in theoretical.Rows)
                    points.Add((double)row["x"], (double)row[column]);
                zedGraphResults.GraphPane.CurveList.Add(new LineItem("Theoretical", points, Color.Brown, SymbolType.Default, 1f));
                DrawLimits(zedGraphResults.GraphPane, limit, points);
            }
            FinishChart(zedGraphResults, fr);
            SetResultsTabVisibility();
            if (tabControlCharts.SelectedTab == tabResults)
            {
                legendPanel.DrawLegend(chartDataInfosResults, this);
                tracesDataPanel1.FillTable(chartDataInfosResults, resultsData);
            }
        }

        /// <summary>
        /// Draws the deviation from the theoretical NSA ("_dsa" rows, tables "pos_dsa") with the limits.
        /// </summary>
        public void DrawDSAChart(string specific_posid, ArrayList posIDs, DataSet dataset, FrequencyRangeWrapper fr, DataTable limit)
        {
            dsaData = new DataTable();
            DrawResults(zedGraphDSA, "_dsa", "_dsa", chartDataInfosDSA, dsaData, specific_posid, posIDs, dataset, fr);
            DrawLimits(zedGraphDSA.GraphPane, limit, null);
            FinishChart(zedGraphDSA, fr);
            if (chartDataInfosDSA.Count <= 0)
                tabControlCharts.Controls.Remove(tabDSA);
            else if (!tabControlCharts.Controls.Contains(tabDSA))
                tabControlCharts.Controls.Add(tabDSA);
            if (tabControlCharts.SelectedTab == tabDSA)
            {
                legendPanel.DrawLegend(chartDataInfosDSA, this);
                tracesDataPanel1.FillTable(chartDataInfosDSA, dsaData);
            }
        }

        protected override void tabControlCharts_SelectedIndexChanged(object sender, EventArgs e)
        {
            base.tabControlCharts_SelectedIndexChanged(sender, e);
            if (tabControlCharts.SelectedTab == tabDSA)
            {
                legendPanel.DrawLegend(chartDataInfosDSA, this);
                tracesDataPanel1.FillTable(chartDataInfosDSA, dsaData);
            }
        }

        protected override void setAxisType(AxisType type)
        {
            base.setAxisType(type);
            zedGraphDSA.GraphPane.YAxis.Type = type;
        }

        /// <summary>
        /// Draws the shown rows of a results meta table; returns the position of the curves when they all belong to one.
        /// </summary>
        private string DrawResults(ZedGraphControl chart, string metaTable, string suffix, ArrayList infos, DataTable shown,
            string specific_posid, ArrayList posIDs, DataSet dataset, FrequencyRangeWrapper fr)
        {
            GraphPane pane = chart.GraphPane;
            pane.CurveList.Clear();
            infos.Clear();
            if (!dataset.Tables.Contains(metaTable))
                return null;

            Dictionary<string, string> names = new Dictionary<string, string>();
            Dictionary<string, int> indexes = new Dictionary<string, int>();
            foreach (DataRow row in dataset.Tables["Positions"].Rows)
            {
                names[(string)row["id"] + suffix] = (string)row["position"];
                indexes[(string)row["id"] + suffix] = indexes.Count;
            }

            string position = null;
            bool onePosition = true;
            string specific = specific_posid == null ? null : specific_posid + suffix;
            foreach (DataRow meta in MeasurementChartCreator.GetTraceRowsToShow(indexes, dataset.Tables[metaTable], specific))
            {
                int no = (int)meta["no"];
                string id = (string)meta["id"];
                string positionId = id.Substring(0, id.Length - suffix.Length);
                if (position != null && position != positionId)
                    onePosition = false;
                position = positionId;
                if (!dataset.Tables.Contains(id) || !dataset.Tables[id].Columns.Contains(no.ToString()))
                    continue;
                DataTable data = dataset.Tables[id];
                string name = specific_posid == null ? id : no.ToString();
                if (shown.Rows.Count == 0)
                    Daltalix.Common.Utility.CopyTableColData(data, "x", shown, "x");
                Daltalix.Common.Utility.CopyTableColData(data, no.ToString(), shown, name);
                shown.Columns[name].Caption = names.ContainsKey(id) ? names[id] : id;

                PointPairList points = new PointPairList();
                foreach (DataRow row in shown.Rows)
                    if (!row.IsNull(name) && !double.IsNaN((double)row[name]))
                        points.Add((double)row["x"], (double)row[name]);
                Color color = Color.FromArgb((int)meta["color"]);
                float width = Strokes[(int)meta["stroke"]];
                LineItem curve = new LineItem(id + " " + no, points, color, SymbolType.Default, width);
                if (posIDs != null && (specific_posid == null ? posIDs.Contains(positionId) : posIDs.Contains(no)))
                    curve.Line.Width = 2f;
                pane.CurveList.Add(curve);
                infos.Add(new ChartDataInfo(id, shown.Columns[name].Caption, no, GenericSettings.RESULT_DATA, new Pen(color, width)));
            }
            return onePosition ? position : null;
        }

        /// <summary>
        /// Lower and upper limit lines over each limit segment, around <paramref name="baseline"/> (else around 0).
        /// </summary>
        private static void DrawLimits(GraphPane pane, DataTable limit, PointPairList baseline)
        {
            if (limit == null)
                return;
            PointPairList lower = new PointPairList();
            PointPairList upper = new PointPairList();
            foreach (DataRow segment in limit.Rows)
            {
                double start = (double)segment[Params.FREQSTART_COL];
                double stop = (double)segment[Params.FREQSTOP_COL];
                double low = (double)segment["LowerLimit"];
                double high = (double)segment["UpperLimit"];
                if (baseline == null)
                {
                    lower.Add(start, low);
                    lower.Add(stop, low);
                    upper.Add(start, high);
                    upper.Add(stop, high);
                    continue;
                }
                foreach (PointPair point in baseline)
                {
                    if (point.X < start || point.X > stop)
                        continue;
                    lower.Add(point.X, point.Y + low);
                    upper.Add(point.X, point.Y + high);
                }
            }
            pane.CurveList.Add(new LineItem("LL", lower, Color.Red, SymbolType.Default, 2f));
            pane.CurveList.Add(new LineItem("UL", upper, Color.Red, SymbolType.Default, 2f));
        }

        private void FinishChart(ZedGraphControl chart, FrequencyRangeWrapper fr)
        {
            if (!LockZoom)
            {
                double max = double.MinValue, min = double.MaxValue;
                foreach (CurveItem curve in chart.GraphPane.CurveList)
                    for (int i = 0; i < curve.Points.Count; i++)
                    {
                        max = Math.Max(max, curve.Points[i].Y);
                        min = Math.Min(min, curve.Points[i].Y);
                    }
                chart.GraphPane.XAxis.Scale.Min = fr.Start;
                chart.GraphPane.XAxis.Scale.Max = fr.Stop;
                if (max >= min)
                {
                    Daltalix.Common.Utility.addAxixMargin(ref max, ref min);
                    chart.GraphPane.YAxis.Scale.Max = max;
                    chart.GraphPane.YAxis.Scale.Min = min;
                }
                chart.AxisChange();
            }
            SetXAxisTitle(chart.GraphPane);
            chart.Invalidate();
        }
    }
}
