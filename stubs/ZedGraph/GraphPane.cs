// Stand-in for ZedGraph: one graph pane; keeps title, axes and curves, computes ranges and paints plain lines.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZedGraph
{
    public class GraphPane
    {
        public GraphPane()
        {
            Title = new Label("");
            XAxis = new XAxis();
            YAxis = new YAxis();
            Legend = new Legend();
            Fill = new Fill(Color.White);
            CurveList = new CurveList();
        }

        public Label Title { get; private set; }
        public XAxis XAxis { get; private set; }
        public YAxis YAxis { get; private set; }
        public Legend Legend { get; private set; }
        public Fill Fill { get; set; }
        public CurveList CurveList { get; private set; }

        public LineItem AddCurve(string label, IPointList points, Color color, SymbolType symbolType)
        {
            var curve = new LineItem(label, points, color, symbolType, 1f);
            CurveList.Add(curve);
            return curve;
        }

        /// <summary>Sets the axis ranges left auto from the curves' points, and the tick steps.</summary>
        public void AxisChange()
        {
            double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
            foreach (var p in AllPoints())
            {
                if (Usable(p.X, XAxis.Type)) { xMin = Math.Min(xMin, p.X); xMax = Math.Max(xMax, p.X); }
                if (Usable(p.Y, YAxis.Type)) { yMin = Math.Min(yMin, p.Y); yMax = Math.Max(yMax, p.Y); }
            }
            XAxis.Scale.PickScale(XAxis.Type, xMin, xMax);
            YAxis.Scale.PickScale(YAxis.Type, yMin, yMax);
        }

        private static bool Usable(double v, AxisType type)
        {
            return !double.IsNaN(v) && !double.IsInfinity(v) && (type != AxisType.Log || v > 0);
        }

        // Points are read by index: a worker thread may fill a list while the pane paints.
        private static List<PointPair> Snapshot(IPointList points)
        {
            var list = new List<PointPair>();
            if (points == null) return list;
            try
            {
                int n = points.Count;
                for (int i = 0; i < n; i++)
                {
                    var p = points[i];
                    if (p != null) list.Add(p);
                }
            }
            catch (ArgumentOutOfRangeException) { }
            return list;
        }

        private IEnumerable<PointPair> AllPoints()
        {
            foreach (var curve in CurveList.ToArray())
                if (curve != null)
                    foreach (var p in Snapshot(curve.Points))
                        yield return p;
        }

        /// <summary>Paints the pane into rect: title, axes with tick labels, grids, curves, legend.</summary>
        internal void Draw(Graphics g, Rectangle rect)
        {
            using (var bg = new SolidBrush(Fill != null ? Fill.Color : Color.White))
                g.FillRectangle(bg, rect);
            if (rect.Width < 40 || rect.Height < 40) return;

            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (var font = new Font(FontFamily.GenericSansSerif, 8.25f))
            using (var titleFont = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold))
            using (var axisFont = new Font(FontFamily.GenericSansSerif, 8.25f, FontStyle.Bold))
            {
                var curves = CurveList.ToArray();
                float lineH = font.GetHeight(g);
                float top = rect.Top + 4;

                if (!string.IsNullOrEmpty(Title.Text))
                {
                    var size = g.MeasureString(Title.Text, titleFont);
                    g.DrawString(Title.Text, titleFont, Brushes.Black, rect.Left + (rect.Width - size.Width) / 2, top);
                    top += size.Height + 4;
                }
                else top += lineH / 2;

                var legendCurves = new List<CurveItem>();
                if (Legend.IsVisible)
                    foreach (var c in curves)
                        if (c != null && !string.IsNullOrEmpty(c.Label.Text)) legendCurves.Add(c);
                float bottom = rect.Bottom - 4 - (legendCurves.Count > 0 ? lineH + 6 : 0);

                var xValues = XAxis.Scale.MajorValues(XAxis.Type);
                var yValues = YAxis.Scale.MajorValues(YAxis.Type);
                var yLabels = new List<string>();
                float yLabelW = 0;
                for (int i = 0; i < yValues.Count; i++)
                {
                    string s = YAxis.TickLabel(this, yValues[i], i);
                    yLabels.Add(s);
                    yLabelW = Math.Max(yLabelW, g.MeasureString(s, font).Width);
                }
                var xLabels = new List<string>();
                for (int i = 0; i < xValues.Count; i++) xLabels.Add(XAxis.TickLabel(this, xValues[i], i));

                string xTitle = XAxis.TitleText();
                string yTitle = YAxis.TitleText();
                float axisTitleH = axisFont.GetHeight(g);

                var chart = RectangleF.FromLTRB(
                    rect.Left + 6 + (yTitle.Length > 0 ? axisTitleH + 4 : 0) + yLabelW + 6,
                    top + lineH / 2,
                    rect.Right - 16,
                    bottom - lineH - 6 - (xTitle.Length > 0 ? axisTitleH + 4 : 0));
                if (chart.Width < 10 || chart.Height < 10) return;

                g.FillRectangle(Brushes.White, chart);

                // grids
                using (var minorPen = new Pen(Color.FromArgb(225, 225, 225)))
                using (var majorPen = new Pen(Color.FromArgb(170, 170, 170)) { DashStyle = DashStyle.Dash })
                {
                    if (XAxis.MinorGrid.IsVisible)
                        foreach (var v in XAxis.Scale.MinorValues(XAxis.Type)) { float x = MapX(v, chart); g.DrawLine(minorPen, x, chart.Top, x, chart.Bottom); }
                    if (YAxis.MinorGrid.IsVisible)
                        foreach (var v in YAxis.Scale.MinorValues(YAxis.Type)) { float y = MapY(v, chart); g.DrawLine(minorPen, chart.Left, y, chart.Right, y); }
                    if (XAxis.MajorGrid.IsVisible)
                        foreach (var v in xValues) { float x = MapX(v, chart); g.DrawLine(majorPen, x, chart.Top, x, chart.Bottom); }
                    if (YAxis.MajorGrid.IsVisible)
                        foreach (var v in yValues) { float y = MapY(v, chart); g.DrawLine(majorPen, chart.Left, y, chart.Right, y); }
                }

                // ticks and tick labels
                for (int i = 0; i < xValues.Count; i++)
                {
                    float x = MapX(xValues[i], chart);
                    g.DrawLine(Pens.Black, x, chart.Bottom, x, chart.Bottom + 4);
                    float w = g.MeasureString(xLabels[i], font).Width;
                    g.DrawString(xLabels[i], font, Brushes.Black, x - w / 2, chart.Bottom + 5);
                }
                for (int i = 0; i < yValues.Count; i++)
                {
                    float y = MapY(yValues[i], chart);
                    g.DrawLine(Pens.Black, chart.Left - 4, y, chart.Left, y);
                    float w = g.MeasureString(yLabels[i], font).Width;
                    g.DrawString(yLabels[i], font, Brushes.Black, chart.Left - 5 - w, y - lineH / 2);
                }

                // axis titles
                if (xTitle.Length > 0)
                {
                    float w = g.MeasureString(xTitle, axisFont).Width;
                    g.DrawString(xTitle, axisFont, Brushes.Black, chart.Left + (chart.Width - w) / 2, chart.Bottom + lineH + 8);
                }
                if (yTitle.Length > 0)
                {
                    var state = g.Save();
                    float w = g.MeasureString(yTitle, axisFont).Width;
                    g.TranslateTransform(rect.Left + 6, chart.Top + (chart.Height + w) / 2);
                    g.RotateTransform(-90);
                    g.DrawString(yTitle, axisFont, Brushes.Black, 0, 0);
                    g.Restore(state);
                }

                // curves, clipped to the chart area
                var clip = g.Clip;
                g.SetClip(chart);
                foreach (var curve in curves)
                {
                    if (curve == null) continue;
                    float width = curve is LineItem ? ((LineItem)curve).Line.Width : 1f;
                    using (var pen = new Pen(curve.Color, width > 0 ? width : 1f))
                    {
                        var run = new List<PointF>();
                        foreach (var p in Snapshot(curve.Points))
                        {
                            if (Usable(p.X, XAxis.Type) && Usable(p.Y, YAxis.Type))
                            {
                                run.Add(new PointF(Clamp(MapX(p.X, chart)), Clamp(MapY(p.Y, chart))));
                                continue;
                            }
                            DrawRun(g, pen, run);
                            run.Clear();
                        }
                        DrawRun(g, pen, run);
                    }
                }
                g.Clip = clip;
                g.DrawRectangle(Pens.Black, chart.X, chart.Y, chart.Width, chart.Height);

                // legend: a line sample and the label of each curve, in one row under the chart
                float lx = rect.Left + 10, ly = bottom + 2;
                foreach (var c in legendCurves)
                {
                    using (var pen = new Pen(c.Color, 2f))
                        g.DrawLine(pen, lx, ly + lineH / 2, lx + 20, ly + lineH / 2);
                    g.DrawString(c.Label.Text, font, Brushes.Black, lx + 24, ly);
                    lx += 24 + g.MeasureString(c.Label.Text, font).Width + 12;
                }
            }
        }

        private static void DrawRun(Graphics g, Pen pen, List<PointF> run)
        {
            if (run.Count >= 2) g.DrawLines(pen, run.ToArray());
            else if (run.Count == 1) g.DrawRectangle(pen, run[0].X, run[0].Y, 0.5f, 0.5f);
        }

        private static float Clamp(float v)
        {
            return Math.Max(-100000f, Math.Min(100000f, v));
        }

        private float MapX(double v, RectangleF chart)
        {
            return chart.Left + (float)(Fraction(XAxis, v) * chart.Width);
        }

        private float MapY(double v, RectangleF chart)
        {
            return chart.Bottom - (float)(Fraction(YAxis, v) * chart.Height);
        }

        private static double Fraction(Axis axis, double v)
        {
            double min = axis.Scale.Min, max = axis.Scale.Max;
            if (axis.Type == AxisType.Log)
            {
                if (!(min > 0) || !(max > min) || !(v > 0)) return 0;
                return (Math.Log10(v) - Math.Log10(min)) / (Math.Log10(max) - Math.Log10(min));
            }
            return max > min ? (v - min) / (max - min) : 0;
        }
    }
}
