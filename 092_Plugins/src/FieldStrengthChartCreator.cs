/*
 * Draws field strength traces from a measurement DataSet onto the ZedGraph pane hosted by the
 * given panel. The constructor stores the panel, loads the language resources and sets up grids
 * and legend once. Each DrawChart call maps position rows to trace ids and walks the trace rows it
 * is given. For each trace it copies the x column and that trace's y column into the panel's
 * FieldStrengthData table and builds a curve from them. It then records a matching ChartDataInfo
 * and, unless zoom is preserved, rescales the axes. The panel's FieldStrengthData,
 * ChartDataInfosFieldStrength and curve list are cleared and rebuilt on every call.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Collections.Generic;

using log4net;

using ZedGraph;

using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public class FieldStrengthChartCreator
    {
        /// <summary>
        /// Panel that owns the graph control, the stroke widths, the chart data table and the chart
        /// info list that DrawChart rebuilds.
        /// </summary>
        public pChartExperimentalMeasurement chartPanel;
        /// <summary>
        /// Row count of the "_fieldstrength" table from the last rescaling draw; zero means the Y
        /// scale is left as it was.
        /// </summary>
        private int fieldStrengthRowCount;
        protected ResourceManager resourceManager;

        /// <summary>
        /// Initializes a new instance of the class
        /// </summary>
        /// <param name="chartPanel">- the Field strength Graph Control</param>
        public FieldStrengthChartCreator(pChartExperimentalMeasurement chartPanel)
        {
            this.chartPanel = chartPanel;
            resourceManager = Loader.getLanguageResource();

            // Called from the constructor, so an override of this virtual method runs before any
            // derived constructor body.
            InitializeChart();
        }

        protected virtual void InitializeChart()
        {
            GraphPane pane = this.chartPanel.FieldStrengthGraphControl.GraphPane;
            pane.Fill = new Fill(this.chartPanel.BackColor);

            pane.XAxis.MajorGrid.IsVisible = true;
            pane.YAxis.MajorGrid.IsVisible = true;
            pane.YAxis.MinorGrid.IsVisible = true;

            pane.Legend.IsVisible = false;

            // Recomputes axis layout so the grid settings take effect before the first draw.
            this.chartPanel.FieldStrengthGraphControl.AxisChange();
        }

        /// <summary>
        /// Draw the chart
        /// </summary>
        /// <param name="specific_posid">- the position id to show; if null, show all positions</param>
        /// <param name="posIDs">- the position ids whose traces are highlighted</param>
        /// <param name="dataset">- Measurement dataset</param>
        /// <param name="fr">- the selected measurement frequency range</param>
        /// <param name="preserveZoom">- if true, the axis scales are left unchanged</param>
        public void DrawChart(string specific_posid, ArrayList posIDs,
            DataSet dataset, FrequencyRangeWrapper fr, bool preserveZoom)
        {
            GraphPane pane;
            Dictionary<string, string> posIDs_ReferenceMap;
            Dictionary<string, int> traceNo_ColsIndexMap;
            int id_cols_Index;
            DataTable fldTable, dataTable;
            double xAxisMax, yAxisMax;
            string fldID;

            #region Initialize Variables
            pane = (GraphPane)this.chartPanel.FieldStrengthGraphControl.GraphPane;
            pane.CurveList.Clear();
            posIDs_ReferenceMap = new Dictionary<string, string>();
            traceNo_ColsIndexMap = new Dictionary<string, int>();
            id_cols_Index = 0;
            #endregion

            #region Validate Dataset
            // Without a "Positions" table both maps stay empty; the error is reported but drawing
            // continues.
            if (dataset.Tables.Contains("Positions"))
            {
                foreach (DataRow rowPosition in dataset.Tables["Positions"].Rows)
                {
                    string r = (string)rowPosition["position"];
                    // Keys carry the "_fieldstrength" suffix so they match the ids in the trace
                    // table; a repeated position id makes Dictionary.Add throw.
                    string id = (string)rowPosition["id"] + "_fieldstrength";

                    posIDs_ReferenceMap.Add(id, r);
                    // Each position gets a running index in row order, e.g. the third position row
                    // maps to 2.
                    traceNo_ColsIndexMap.Add(id, id_cols_Index++);
                }
            }
            else
            {
                Log.log.Error("Positions data Table not found in the dataset !!!");
                Messages.Error("Positions data Table not found in the dataset !!!");
            }
            #endregion

            // Both the info list and the data table are replaced so they describe only the curves
            // drawn in this call.
            this.chartPanel.ChartDataInfosFieldStrength.Clear();
            this.chartPanel.FieldStrengthData = new DataTable();
            dataTable = this.chartPanel.FieldStrengthData;
            fldTable = null;

            // Despite their names, xAxisMax collects the largest y value and yAxisMax the
            // smallest; the starting extremes make the first real value win.
            xAxisMax = double.MinValue;
            yAxisMax = double.MaxValue;

            #region Draw the chart
            if (dataset.Tables.Contains("_fieldstrength"))
            {
                fldTable = (DataTable)dataset.Tables["_fieldstrength"];
                fldID = specific_posid;
                // With no specific position, fldID stays null and is passed as null to
                // GetTraceRowsToShow.
                if (specific_posid != null)
                    fldID = fldID + "_fieldstrength";

                foreach (DataRow rowResult in MeasurementChartCreator.GetTraceRowsToShow(traceNo_ColsIndexMap, fldTable, fldID))
                {
                    int no = (int)rowResult["no"];
                    string id = (string)rowResult["id"];
                    string pos_id = (string)id.Replace("_fieldstrength", "");

                    if (fldID != pos_id)
                    {
                        if (fldID == null)
                            fldID = pos_id;
                        else if (fldID.Substring(0, 2) != pos_id.Substring(0, 2))
                            fldID = "false";
                    }

                    if (dataset.Tables.Contains(id))
                    {
                        DataTable dataTableSingleFrequency = (DataTable)dataset.Tables[id];
                        if (dataTableSingleFrequency.Columns.Contains(no.ToString()))
                        {
                            // When all positions are shown, the column is named after the trace
                            // id, for example "P1_fieldstrength". When one position is shown, it
                            // is named after the trace number, for example "3", so traces of the
                            // same position get distinct columns.
                            string columnName = (specific_posid == null) ? id : no.ToString();
                            // fix issue with 1st column having no data on single frequency tests
                            if (dataTable.Rows.Count == 0)
                            {
                                Daltalix.Common.Utility.CopyTableColData(dataTableSingleFrequency, "x", dataTable, "x");
                            }
                            // The copy is made into the shared dataTable, so every trace lines up
                            // against the x column taken from the first copied table.
                            Daltalix.Common.Utility.CopyTableColData(dataTableSingleFrequency, no.ToString(), dataTable, columnName);
                            // The caption comes from the position map; an id missing from
                            // "Positions" throws KeyNotFoundException here.
                            dataTable.Columns[columnName].Caption = posIDs_ReferenceMap[id];

                            try
                            {
                                PointPairList points = new PointPairList();
                                // Reads every row of the shared table for this trace's column
                                // only, so earlier traces' columns are not re-plotted.
                                foreach (DataRow rowXY in dataTable.Rows)
                                {
                                    double x = (double)rowXY["x"];
                                    double y = (double)rowXY[columnName];
                                    // Double.Equals treats NaN as equal to NaN, so rows without a
                                    // value are skipped and add neither a point nor a scale
                                    // extreme.
                                    if (!y.Equals(Double.NaN))
                                    {
                                        xAxisMax = Math.Max(xAxisMax, y);
                                        yAxisMax = Math.Min(yAxisMax, y);
                                        points.Add(x, y);
                                    }
                                }

                                // A trace made only of NaN values produces no curve and no
                                // ChartDataInfo entry.
                                if (points.Count > 0)
                                {
                                    String title = id + " " + no;
                                    Color color = Color.FromArgb((int)rowResult["color"]);
                                    // The row's "stroke" value indexes the panel's Strokes array
                                    // to give the line width.
                                    float strokesWidth = this.chartPanel.Strokes[(int)rowResult["stroke"]];
                                    LineItem currentCurve = new LineItem(title, points, color, SymbolType.Default, strokesWidth);
                                    pane.CurveList.Add(currentCurve);
                                    if (posIDs != null)
                                    {
                                        if (specific_posid == null)
                                        {
                                            string id1 = (string)id.Replace("_fieldstrength", "");
                                            foreach (string id2 in posIDs)
                                            {
                                                // In all-positions mode a trace is highlighted if
                                                // any entry of posIDs starts with its position id.
                                                if (id2.StartsWith(id1))
                                                {
                                                    currentCurve.Line.Width = 2.0f;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // In single-position mode ArrayList.Contains compares
                                            // against the boxed int trace number, so only integer
                                            // entries equal to no match.
                                            if (posIDs.Contains(no))
                                            {
                                                currentCurve.Line.Width = 2.0f;
                                            }

                                        }
                                    }
                                    // Records the same color and width as the curve so the panel's
                                    // info list matches what is drawn.
                                    this.chartPanel.ChartDataInfosFieldStrength.Add(new ChartDataInfo(id, posIDs_ReferenceMap[id],
                                        no, Daltalix.Plugins.GenericSettings.RESULT_DATA, new Pen(color, strokesWidth)));
                                }
                            }
                            catch (Exception e)
                            {
                                // Any failure while building points or the curve, such as a
                                // non-double cell, is rethrown as a plain Exception keeping only
                                // the message.
                                throw new Exception("Can't draw chart propably inconsistent data: " + e.Message);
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
            }
            #endregion

            // Axis scales are touched only when a "_fieldstrength" table existed and the caller
            // did not ask to keep the current zoom.
            if (fldTable != null && !preserveZoom)
            {
                fieldStrengthRowCount = fldTable.Rows.Count;

                #region Set Axis Scale
                // The X range is always the selected frequency range, independent of the plotted
                // data.
                pane.XAxis.Scale.Min = fr.Start;
                pane.XAxis.Scale.Max = fr.Stop;
                if (fieldStrengthRowCount != 0)
                {
                    // The min and max are passed by reference so the helper can adjust them before
                    // they become the Y scale limits.
                    Daltalix.Common.Utility.addAxixMargin(ref xAxisMax, ref yAxisMax);
                    pane.YAxis.Scale.Max = xAxisMax;
                    pane.YAxis.Scale.Min = yAxisMax;
                }
                #endregion

                this.chartPanel.FieldStrengthGraphControl.AxisChange();
            }

            // Runs on every call, including preserved-zoom draws, followed by Invalidate so the
            // control repaints with the new curves.
            this.chartPanel.SetXAxisTitle(pane);
            this.chartPanel.FieldStrengthGraphControl.Invalidate();
        }
    }
}
