/*
 * Draws a live spectrum in a ZedGraph pane as two curves: a current trace that grows chunk by
 * chunk and a max-hold trace that is reloaded when a new sweep starts. SetData stores the latest
 * data set. DrawChart then appends its points, refreshes the max-hold and ideal curves, and
 * rescales both axes. The running extremes maxholdDataMaxY and currentDataMinY are shared by all
 * three curve loaders and set the Y range. ClearChart empties the curves and resets those
 * extremes.
 */
using System;
using System.Drawing;
using System.Resources;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Settings;
using ZedGraph;
using Daltalix.Common;

namespace Daltalix.Measurement.Gui.Charting
{
	public class MonitorChartRenderer : ChartRenderer
	{
		// chart colors
		readonly Color currentColor = Color.Blue;
		readonly Color measurementColor = Color.Black;
		readonly Color maxholdColor = Color.Red;

		public MonitorChartRenderer()
		{
		}

		/// <summary>
		/// Adds the current and max-hold curves with empty point lists, then registers a named
		/// one-pixel pen of the same colour for each in ChartDataInfos. The names are looked up
		/// under the resource keys "Current" and "Maxhold". Does nothing when chart is null.
		/// </summary>
		protected override void InitializeChart(pChart chart)
		{
			if (chart != null)
			{
				GraphPane updatechartpane = chart.GraphPane;

				updatechartpane.Fill = new Fill(chart.BackColor);
				updatechartpane.Legend.IsVisible = false;

			    PointPairList spectrumCurrentList = new ZedGraph.PointPairList();
			    PointPairList spectrumMaxholdList = new ZedGraph.PointPairList();

			    currentCurve = (LineItem)updatechartpane.AddCurve(resourceManager.GetString("Current"),
			                                   spectrumCurrentList, currentColor, SymbolType.Default);

			    maxholdCurve = (LineItem)updatechartpane.AddCurve(resourceManager.GetString("Maxhold"),
			                                   spectrumMaxholdList, maxholdColor, SymbolType.Default);

				updatechartpane.XAxis.MajorGrid.IsVisible = true;
				updatechartpane.YAxis.MajorGrid.IsVisible = true;
				updatechartpane.YAxis.MinorGrid.IsVisible = true;

				chart.AxisChange();

				chart.ChartDataInfos.Add(new ChartDataInfo(resourceManager.GetString("Current"), null,
				    new Pen(currentColor, 1f)));
				chart.ChartDataInfos.Add(new ChartDataInfo(resourceManager.GetString("Maxhold"), null,
					new Pen(maxholdColor, 1f)));

				chartPanel.GraphPane.XAxis.ScaleFormatEvent += XAxis_ScaleFormatEvent;
			}
		}

        /// <summary>
        /// The extremes are reset to opposite sentinels so the next points widen them from scratch.
        /// DrawChart reads a maximum still equal to double.MinValue as no data and leaves the Y
        /// scale alone.
        /// </summary>
        public override void ClearChart()
		{
			ClearList(currentCurve.Points as IPointListEdit);
			ClearList(maxholdCurve.Points as IPointListEdit);

			maxholdDataMaxY = double.MinValue;
			currentDataMinY = double.MaxValue;

			chartPanel.Invalidate();
		}

		/// <summary>
		/// Only keeps the reference; nothing is plotted until DrawChart runs.
		/// </summary>
		public void SetData(IntermediateDataEventArgs data)
		{
			this.data = data;
		}

        public override void DrawChart()
        {
            if (this.chartPanel != null && this.data != null)
            {
                if (currentCurve != null)
                {
                    IPointListEdit list = currentCurve.Points as IPointListEdit;

                    if (list != null)
                    {
                        // A chunk whose first X equals the first X already plotted marks a new
                        // sweep. For example, with points from 100 plotted, a chunk starting at
                        // 100 clears the current trace and reloads max-hold, while one starting at
                        // 150 is appended after the existing points.
                        if (data.XData.Count > 0 && list.Count > 0)
                        {
                            if (data.XData[0] == ((PointPair)list[0]).X)
                            {
                                list.Clear();
                                onSpectrumData(data);
                            }
                        }

                        // Each point widens the shared extremes. A new sweep does not reset them,
                        // so the Y range only grows until ClearChart runs.
                        for (int i = 0; i < this.data.Count; i++)
                        {
                            double valueY = data.YData[i];

                            maxholdDataMaxY = Math.Max(maxholdDataMaxY, valueY);
                            currentDataMinY = Math.Min(currentDataMinY, valueY);

                            list.Add(data.XData[i], valueY);
                        }
                    }
                }

                yDataUnit = data.YUnit;
                onIdleProcessFinished(data);

                // addAxixMargin receives both bounds by reference and may adjust them before they
                // are applied to the axis.
                if (maxholdDataMaxY != double.MinValue)
                {
                    double maxY = maxholdDataMaxY;
                    double minY = currentDataMinY;

                    Daltalix.Common.Utility.addAxixMargin(ref maxY, ref minY);
                    chartPanel.GraphPane.YAxis.Scale.Max = maxY;
                    chartPanel.GraphPane.YAxis.Scale.Min = minY;
                }

                // The X range comes from the data's start and stop frequency, not from the plotted
                // points.
                chartPanel.GraphPane.XAxis.Scale.Min = data.StartFrequency;
                chartPanel.GraphPane.XAxis.Scale.Max = data.StopFrequency;
                SetYAxisTitle(chartPanel.GraphPane, yDataUnit);

                chartPanel.AxisChange();
                chartPanel.Invalidate();
            }
        }

	    /// <summary>
	    /// Replaces the whole max-hold trace with e's max-hold points, which also widen the shared
	    /// extremes.
	    /// </summary>
	    private void onSpectrumData(IntermediateDataEventArgs e)
		{
			if (maxholdCurve == null || e == null)
			{
				return;
			}

			IPointListEdit list = maxholdCurve.Points as IPointListEdit;

			if (list == null)
			{
				return;
			}

			list.Clear();

			int i = 0;
			while (i < e.MaxholdXData.Count)
			{
				double y = e.MaxholdYData[i];

                maxholdDataMaxY = Math.Max(maxholdDataMaxY, y);
                currentDataMinY = Math.Min(currentDataMinY, y);

                list.Add(e.MaxholdXData[i], y);
				i++;
			}
		}

		/// <summary>
		/// Same as onSpectrumData but for the ideal measurement points; returns early while
		/// idealCurve is null.
		/// </summary>
		void onIdleProcessFinished(IntermediateDataEventArgs e)
		{
			if (idealCurve == null || e == null)
			{
				return;
			}

            IPointListEdit list = idealCurve.Points as IPointListEdit;

            if (list == null)
			{
			    return;
			}

			list.Clear();

			for (int i = 0; i < e.IdealMeasurementXData.Count; i++)
			{
				double y = e.IdealMeasurementYData[i];

				maxholdDataMaxY = Math.Max(maxholdDataMaxY, y);
				currentDataMinY = Math.Min(currentDataMinY, y);

				list.Add(e.IdealMeasurementXData[i], y);
			}
		}

		IntermediateDataEventArgs data;
		LineItem idealCurve;
		LineItem maxholdCurve;
		LineItem currentCurve;
		/// <summary>
		/// Before ClearChart first runs, both extremes hold zero, so zero stays inside the Y range.
		/// </summary>
		double maxholdDataMaxY;
		double currentDataMinY;
	}
}
