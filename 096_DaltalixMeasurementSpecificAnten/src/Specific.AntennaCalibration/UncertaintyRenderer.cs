/*
 * Plots an antenna's uncertainty table as a red stepped line on a ZedGraph chart. Assigning
 * Uncertainty rebuilds the curve and recomputes the data range. DrawChart later replaces the
 * chart's curves with that curve, fits the Y axis to the range plus a margin, and titles the axis
 * with the table's unit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui.Charting;
using Daltalix.Measurement.Specific.AntennaCalibration.antennas;
using ZedGraph;
using System.Resources;

namespace Daltalix.Measurement.Specific.AntennaCalibration
{
    public class UncertaintyRenderer : ChartRenderer
    {
        private LineItem curve;
        private AntennaUncertainty uncertainty;
        private string yAxisTitle;
        private double maxData;
        private double minData;

        public UncertaintyRenderer(AntennaUncertainty uncertainty)
            : base()
        {
            // Defaults come first because the setter replaces the unit only for a non-null
            // uncertainty.
            yAxisTitle = "dB";
            maxData = double.MinValue;
            minData = double.MaxValue;

            Uncertainty = uncertainty;
        }

        public AntennaUncertainty Uncertainty
        {
            get => uncertainty;
            set
            {
                uncertainty = value;
                // A null value drops the curve but keeps the previous unit and data range.
                if (uncertainty != null)
                {
                    yAxisTitle = uncertainty.Unit;
                }
                curve = GetLineItem(value);
            }
        }

        /// <summary>
        /// Column 0 of the table gives X and column 1 the uncertainty; rows whose uncertainty is
        /// NaN are skipped without breaking the line.
        /// </summary>
        private LineItem GetLineItem(AntennaUncertainty d)
        {
            LineItem curve = null;

            if (d == null)
                return curve;

            PointPairList points = new PointPairList();

            // Reset so the range covers only this table's non-NaN values.
            maxData = double.MinValue;
            minData = double.MaxValue;

            double prevUncert = double.NaN;
            double uncert;
            for (int i1 = 0; i1 < d.Uncertainty.GetLength(0); i1++)
            {
                uncert = (double)d.Uncertainty.GetValue(i1, 1);
                if (double.IsNaN(uncert))
                    continue;

                maxData = Math.Max(maxData, uncert);
                minData = Math.Min(minData, uncert);

                // Repeating the old value at the new X draws a vertical step: rows (100, 2) and
                // (200, 3) give points (100, 2), (200, 2), (200, 3).
                if (!double.IsNaN(prevUncert) && prevUncert != uncert)
                    points.Add((double)d.Uncertainty.GetValue(i1, 0), prevUncert);

                points.Add((double)d.Uncertainty.GetValue(i1, 0), uncert);
                prevUncert = uncert;
            }

            curve = new LineItem(d.Name, points, Color.Red, SymbolType.Diamond, 1f);

            return curve;
        }

        public override void DrawChart()
        {
            if (Chart == null) return;

            // Clearing first keeps repeated draws from stacking copies of the curve.
            ClearChart();

            if (curve != null)
                Chart.GraphPane.CurveList.Add(curve);

            // Copies are passed by ref so the stored range stays unpadded for later redraws.
            double max = maxData;
            double min = minData;
            Utility.addAxixMargin(ref max, ref min);

            Chart.GraphPane.YAxis.Scale.Max = max;
            Chart.GraphPane.YAxis.Scale.Min = min;

            SetYAxisTitle(resourceManager.GetString("Uncertainty") + " [" + yAxisTitle + "]");

            // AxisChange makes ZedGraph recompute its axes after the curve and scale changes.
            Chart.AxisChange();

            Chart.Invalidate();
        }

        public override void ClearChart()
        {
            if (Chart != null)
            {
                Chart.GraphPane.CurveList.Clear();
                Chart.Invalidate();
            }
        }
    }
}
