using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Text;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using ZedGraph;

namespace Daltalix.Measurement.Gui.Charting
{
    public partial class MeasurementChartRenderer : ChartRenderer
    {
        /// <summary>
        /// Sentinel for SetData's position argument that redraws the position drawn last. It is
        /// compared by string value, so any equal string has the same effect.
        /// </summary>
        public const string DRAW_LAST_POSITION = "DRAW_LAST_POSITION";
        /*******************  Variables needed to draw the chart ****************************/
        /// <summary>
        /// Measurement Dataset
        /// </summary>
        private System.Data.DataSet dataset;
        /// <summary>
        /// The frequency range to be shown
        /// </summary>
        private FrequencyRangeWrapper threadRange;
        /// <summary>
        /// The meta data table of the measurement data
        /// </summary>
        protected string metaDataTableName;
        /// <summary>
        /// The position IDs to highlight, null if none
        /// </summary>
        private ArrayList show_posids;
        /// <summary>
        /// If true the chart will show also the position name (along the id)
        /// </summary>
        private bool show_posname = false;
        /// <summary>
        /// The position whose measurement data is shown, null to show the selected traces
        /// </summary>
        private string specific_posid = null;
        /// <summary>
        /// The last position that was drawn
        /// </summary>
        private string lastPosID = null;

        /// <summary>
        /// Prefix to identify the displayed position id
        /// </summary>
        private string[] positionIdPrefix = null;

        /// <summary>
        /// The number of trace rows found when the chart was last drawn
        /// </summary>
        private int count = 0;

        /// <summary>
        /// Preserve the zoom state of the chart
        /// </summary>
        private bool preserveZoom = false;

        #region constructors
        public MeasurementChartRenderer(string sourceMetaDataTableName)
            : this(sourceMetaDataTableName, (string[])null)
        {
            // empty
        }
        #endregion

        #region public methods
        public bool ShowPositionNames
        {
            get { return show_posname; }
            set { show_posname = value; }
        }
        /// <summary>
        /// If true the axis scales are left unchanged when the chart is drawn
        /// </summary>
        public bool PreserveZoom
        {
            get { return preserveZoom; }
            set { preserveZoom = value; }
        }

        /// <summary>
        /// Id Prefix for positions to be drawn
        /// </summary>
        public string[] PositionIDPrefix
        {
            get { return positionIdPrefix; }
            set { positionIdPrefix = value; }
        }

        /// <summary>
        /// Only stores references, so DrawChart must be called to see the data. A null posIDs means
        /// nothing is highlighted.
        /// </summary>
        public void SetData(string specific_posid, ArrayList posIDs, DataSet dataset, FrequencyRangeWrapper fr)
        {
            this.specific_posid = specific_posid;
            show_posids = posIDs;
            this.dataset = dataset;
            threadRange = fr;
        }

        public override void DrawChart()
        {
            if (chartPanel == null)
            {
                return;
            }
            if (dataset == null)
            {
                return;
            }
            // The sentinel is swapped for the previous position before lastPosID is updated. The
            // field keeps the resolved id, so later draws without SetData reuse it.
            if (specific_posid == DRAW_LAST_POSITION)
            {
                specific_posid = lastPosID;
            }
            lastPosID = specific_posid;

            // chartPanel must be a ZedGraphControl, or this cast throws.
            GraphPane graphPane = ((ZedGraphControl)chartPanel).GraphPane;
            graphPane.CurveList.Clear();
            Dictionary<string, string> posnames = new Dictionary<string, string>();
            Dictionary<string, int> posIdsIndexes = new Dictionary<string, int>();
            GetPositionNamesAndIDIndexes(dataset, posnames, posIdsIndexes);
            // Reset on every draw so the panel's data and infos describe only the curves drawn
            // now.
            chartPanel.ChartDataInfos.Clear();
            chartPanel.MeasurementData = new DataTablesView();
            DataTable tracestable = null;
            // Start inverted, so the first point replaces both bounds.
            double yMax = double.MinValue;
            double yMin = double.MaxValue;

            if (dataset.Tables.Contains(metaDataTableName))
            {
                tracestable = (DataTable)dataset.Tables[metaDataTableName];
                List<DataRow> traceRowsToShow = GetTraceRowsToShow(posIdsIndexes, tracestable, specific_posid, PositionIDPrefix);
                // The unit is derived from all rows to be shown, before any of them is drawn.
                yDataUnit = UnitDeterminator.determineUnit(traceRowsToShow);

                foreach (DataRow traceRow in traceRowsToShow)
                {
                    int no = (int)traceRow["no"];
                    string id = (string)traceRow["id"];
                    if (dataset.Tables.Contains(id))
                    {
                        DataTable data = (DataTable)dataset.Tables[id];
                        if (data.Columns.Contains(no.ToString()))
                        {
                            // Tables without rows are skipped silently, unlike missing tables or
                            // columns, which are reported.
                            if (data.Rows.Count > 0)
                            {
                                string columnName;
                                string caption;
                                // Without a specific position there is one column per position,
                                // named by the id with its data suffix cut. With one position
                                // there is one column per measurement number.
                                if (specific_posid == null)
                                {
                                    columnName = Data.CutDataSuffix(id);
                                    // Falls back to the id when Positions has no name for it.
                                    string positionName = posnames.ContainsKey(columnName) ? posnames[columnName] : columnName;
                                    caption = show_posname ? positionName : columnName;
                                }
                                else
                                {
                                    columnName = no.ToString();
                                    caption = columnName;
                                }

                                // The x column is copied only from the first drawable trace's
                                // table. Every later curve is read against these x values, so all
                                // data tables must share the same x grid.
                                if (chartPanel.MeasurementData.Rows.Count == 0)
                                {
                                    Daltalix.Common.Utility.CopyTableColData(data, "x", chartPanel.MeasurementData, "x");
                                }
                                Daltalix.Common.Utility.CopyTableColData(data, no.ToString(), chartPanel.MeasurementData, columnName);
                                chartPanel.MeasurementData.Columns[columnName].Caption = caption;

                                // Any failure in this block, such as a DBNull cell or a stroke
                                // index outside Strokes, aborts the whole draw. Curves added so
                                // far stay, and axis scaling and Invalidate are skipped.
                                try
                                {
                                    PointPairList pointPairList = new PointPairList();
                                    foreach (DataRow dataRow in chartPanel.MeasurementData.Rows)
                                    {
                                        double pointX = (double)dataRow["x"];
                                        double pointY = (double)dataRow[columnName];
                                        yMax = Math.Max(yMax, pointY);
                                        yMin = Math.Min(yMin, pointY);
                                        pointPairList.Add(pointX, pointY);
                                    }

                                    string label = id + " " + no;
                                    Color color = Color.FromArgb((int)traceRow["color"]);
                                    // The row's stroke value indexes Strokes, so it must be within
                                    // that array's bounds.
                                    float strokeWidth = ChartRenderer.Strokes[(int)traceRow["stroke"]];
                                    LineItem curve = new LineItem(label, pointPairList, color, SymbolType.Default, strokeWidth);
                                    graphPane.CurveList.Add(curve);

                                    // With no specific position, show_posids is matched against
                                    // position ids. Otherwise it is matched against measurement
                                    // numbers, which must be stored as boxed int for Contains to
                                    // find them.
                                    if (show_posids != null)
                                    {
                                        if (specific_posid == null)
                                        {
                                            if (show_posids.Contains(id))
                                            {
                                                curve.Line.Width = 2f;
                                            }
                                        }
                                        else if (show_posids.Contains(no))
                                        {
                                            curve.Line.Width = 2f;
                                        }
                                    }

                                    ChartDataInfo chartDataInfo = new ChartDataInfo(caption, traceRow, new Pen(color, strokeWidth));
                                    chartPanel.ChartDataInfos.Add(chartDataInfo);
                                }
                                catch (Exception ex)
                                {
                                    string text = "Can't draw chart propably inconsistent data: " + ex.Message;
                                    Messages.Error(text);
                                    Log.log.Fatal(text, ex);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            Log.log.Error("MeasurementChartRenderer: Measurement data Column is missing!!!");
                            Messages.Error("Measurement data Column is missing!!!");
                        }
                    }
                    else
                    {
                        Log.log.Error("MeasurementChartRenderer: Measurement data Table not found in the dataset !!!");
                        Messages.Error("Measurement data Table not found in the dataset !!!");
                    }
                }
            }

            // With PreserveZoom set, both axis scales and the stored count keep their previous
            // values.
            if (tracestable != null && !preserveZoom)
            {
                // The count is every row of the trace table, not only the rows drawn.
                count = tracestable.Rows.Count;
                // threadRange is dereferenced here, so SetData must supply a non-null range unless
                // zoom is preserved.
                graphPane.XAxis.Scale.Min = threadRange.Start;
                graphPane.XAxis.Scale.Max = threadRange.Stop;
                // An empty trace table gets a fixed Y range of -4 to 4.
                if (count == 0)
                {
                    graphPane.YAxis.Scale.Max = 4.0;
                    graphPane.YAxis.Scale.Min = -4.0;
                }
                else
                {
                    Daltalix.Common.Utility.addAxixMargin(ref yMax, ref yMin);
                    graphPane.YAxis.Scale.Max = yMax;
                    graphPane.YAxis.Scale.Min = yMin;
                }
                ((ZedGraphControl)chartPanel).AxisChange();
            }

            // The title is refreshed even when the dataset has no trace table.
            SetYAxisTitle(((ZedGraphControl)chartPanel).GraphPane, yDataUnit);
            chartPanel.Invalidate();
        }

        /// <summary>
        /// Only curves are removed. MeasurementData and ChartDataInfos keep the last draw's
        /// content.
        /// </summary>
        public override void ClearChart()
        {
            ((ZedGraphControl)chartPanel).GraphPane.CurveList.Clear();
            chartPanel.Invalidate();
        }

        #endregion

        #region public static methods

        /// <summary>
        /// Get the position names (value) and Id indexes ((key) data order).
        /// Only 1 standard name for each ID. 
        /// </summary>
        /// <param name="dataset">The dataset containing position names</param>
        /// <param name="posnames">The dictionary to populate</param>
        /// <param name="posIdsIndexes">The position id indexes (data order)</param>
        protected static void GetPositionNamesAndIDIndexes(DataSet dataset, Dictionary<string, string> posnames, Dictionary<string, int> posIdsIndexes)
        {
            // Does nothing when any argument is null. The dictionaries are only appended to, so
            // callers pass fresh ones.
            if (dataset != null && posnames != null && posIdsIndexes != null)
            {
                int count = 0;
                if (dataset.Tables.Contains("Positions"))
                {
                    foreach (DataRow row in dataset.Tables["Positions"].Rows)
                    {
                        string positionName = (string)row["position"];
                        string positionid = (string)row["id"];

                        // Dictionary.Add throws on a repeated id, so ids in Positions must be
                        // unique. Each index is the row's position in that table.
                        posnames.Add(positionid, positionName);
                        posIdsIndexes.Add(positionid, count++);
                    }
                }
                else
                {
                    Log.log.Error("Positions data Table not found in the dataset !!!");
                    Messages.Error("Positions data Table not found in the dataset !!!");
                }
            }
        }


        /// <summary>
        /// Get the traces DataRows to show.
        /// If specific_posid is null then only the selected rows (attribute) are returned, 
        /// otherwise all the rows containing posid are returned
        /// </summary>
        /// <param name="tracestable">The table containing the traces (Formelements)</param>
        /// <returns>The list of row data containing the sorted traces</returns>
        public static List<DataRow> GetTraceRowsToShow(Dictionary<string, int> posIdsIndexes, DataTable tracestable, string specific_posid)
        {
            return GetTraceRowsToShow(posIdsIndexes, tracestable, specific_posid, (string[])null);
        }

        /// <summary>
        /// Get the traces DataRows to show.
        /// If specific_posid is null then only the selected rows (attribute) are returned, 
        /// otherwise all the rows containing posid are returned
        /// </summary>
        /// <param name="tracestable">The table containing the traces (Formelements)</param>
        /// <returns>The list of row data containing the sorted traces</returns>
        public static List<DataRow> GetTraceRowsToShow(Dictionary<string, int> posIdsIndexes, DataTable tracestable, string specific_posid, string positionIdPrefix)
        {
            // A null prefix becomes a one-element array, and the filter then uses the pattern '*'.
            return GetTraceRowsToShow(posIdsIndexes, tracestable, specific_posid, new string[] { positionIdPrefix });
        }

        /// <summary>
        /// Get the traces DataRows to show.
        /// If specific_posid is null then only the selected rows (attribute) are returned, 
        /// otherwise all the rows containing posid are returned
        /// </summary>
        /// <param name="tracestable">The table containing the traces (Formelements)</param>
        /// <returns>The list of row data containing the sorted traces</returns>
        public static List<DataRow> GetTraceRowsToShow(Dictionary<string, int> posIdsIndexes, DataTable tracestable, string specific_posid, string[] positionIdPrefix)
        {
            List<DataRow> trace_rows = new List<DataRow>();


            string posPrefixSelect = string.Empty;
            if (positionIdPrefix != null)
            {
                int i = 0;
                // The first prefix opens the group with AND and the rest are joined with OR. For
                // example, {"A","B"} gives " AND (id LIKE 'A*' OR id LIKE 'B*')". A non-null array
                // must hold at least one element, because element 0 is always read.
                for (; i < 1; i++)
                {
                    posPrefixSelect += string.Format(" AND ({0} LIKE '{1}*'", "id", EscapeLikeValue(positionIdPrefix[i]));
                }
                for (; i < positionIdPrefix.Length; i++)
                {
                    posPrefixSelect += string.Format(" OR {0} LIKE '{1}*'", "id", EscapeLikeValue(positionIdPrefix[i]));
                }
                if (posPrefixSelect != string.Empty)
                {
                    posPrefixSelect += ")";
                }
            }

            if (specific_posid != null)
            {
                // Specific position data needed. The traces for every measurement performed for this specific position
                string selectStr = string.Format("{0} = '{1}'", "id", EscapeFilterValue(specific_posid));
                selectStr += posPrefixSelect;
                // Select is called without a sort string, so rows keep table order.
                DataRow[] sortedRows = tracestable.Select(selectStr);
                trace_rows.AddRange(sortedRows);
            }
            else
            {
                // Only the selected ones
                Dictionary<int, DataRow> selected_row_sorted = new Dictionary<int, DataRow>();
                // Formats as "selected = 'True'".
                string selectStr = string.Format("{0} = '{1}'", "selected", true);
                selectStr += posPrefixSelect;
                // Selected rows whose id is missing from Positions come first, in table order.
                // Known ids follow in Positions order. Two selected rows with the same known id
                // make Dictionary.Add throw.
                foreach (DataRow traceRow in tracestable.Select(selectStr))
                {
                    string rowid = (string)traceRow["id"];
                    if (posIdsIndexes.ContainsKey(rowid))
                    {
                        selected_row_sorted.Add(posIdsIndexes[rowid], traceRow);
                    }
                    else
                    {
                        trace_rows.Add(traceRow);
                    }
                }
                // Indexes run from 0 to Count-1 without gaps, because GetPositionNamesAndIDIndexes
                // numbers rows consecutively.
                for (int i = 0; i < posIdsIndexes.Count; i++)
                {
                    if (selected_row_sorted.ContainsKey(i))
                    {
                        trace_rows.Add(selected_row_sorted[i]);
                    }
                }
            }
            return trace_rows;
        }

        /// <summary>
        /// Escapes a value used inside a quoted filter expression literal
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes, as the filter literal syntax requires. For example, a'b
            // becomes a''b.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Escapes a value used inside a quoted LIKE pattern of a filter expression
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            if (value == null)
            {
                return value;
            }
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                // In LIKE, * and % are wildcards and brackets are special. Bracketing makes them
                // literal, so A*1 becomes A[*]1.
                if (c == '*' || c == '%' || c == '[' || c == ']')
                {
                    escaped.Append('[').Append(c).Append(']');
                }
                else if (c == '\'')
                {
                    escaped.Append("''");
                }
                else
                {
                    escaped.Append(c);
                }
            }
            return escaped.ToString();
        }

        #endregion
    }
}
