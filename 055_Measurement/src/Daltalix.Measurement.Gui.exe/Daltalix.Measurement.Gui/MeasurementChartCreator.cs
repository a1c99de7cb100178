/*
 * Draws measurement traces from a DataSet into the ZedGraph pane of a chart panel. The constructor
 * styles the pane once. DrawChartMeasurement then uses the "Positions" table to map position ids
 * to names and display order, and picks trace rows with GetTraceRowsToShow. For each picked trace
 * it copies the data column into the panel's MeasurementData table and builds a curve from it.
 * Finally it sets the axis ranges unless zoom is to be kept. The panel's MeasurementData and
 * ChartDataInfosMeasurement, and the YDataUnit value, are rebuilt on each draw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using ZedGraph;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Plugins;
using System.Resources;
namespace Daltalix.Measurement.Gui
{
	public class MeasurementChartCreator : IChartRenderer
	{
		/// <summary>
		/// All drawing goes through this panel's MeasurementGraphControl, and the panel also
		/// receives the copied data and the per-curve info.
		/// </summary>
		public pChartBase chartPanel = null;
		protected ResourceManager resourceManager;
		public MeasurementChartCreator(pChartBase chartPanel)
		{
			resourceManager = Loader.getLanguageResource();
			this.chartPanel = chartPanel;
			// The method is virtual and runs from the constructor, so an override runs before any
			// derived constructor body.
			InitializeMeasurementChart();
		}
		
		protected virtual void InitializeMeasurementChart()
		{
			GraphPane pane = chartPanel.MeasurementGraphControl.GraphPane;
			pane.Fill = new Fill(chartPanel.BackColor);
			pane.XAxis.MajorGrid.IsVisible = true;
			pane.YAxis.MajorGrid.IsVisible = true;
			pane.YAxis.MinorGrid.IsVisible = true;
			//Выключем отображение легенды на графике
			pane.Legend.IsVisible = false;
			// Recomputes the axis scales so the new grid and legend settings take effect.
			this.chartPanel.MeasurementGraphControl.AxisChange();
		}
		#region IChartRenderer Members
		public void DrawChart()
		{
		}
		#endregion
		/// <summary>
		/// Set from the drawn trace rows on each draw where a "Traces" table exists, and empty
		/// until then.
		/// </summary>
		public string YDataUnit { get { return yDataUnit; } }
		public void DrawChartMeasurement(
			string specific_posid,
			ArrayList posIDs,
			DataSet dataset,
			FrequencyRangeWrapper fr,
			bool preserveZoom)
		{
			GraphPane pane = (GraphPane)chartPanel.MeasurementGraphControl.GraphPane;
			pane.CurveList.Clear();
			Dictionary<string, string> positionID2nameMap = new Dictionary<string, string>();
			// Keeps each position's row order in "Positions", which later orders the traces. A
			// duplicate id makes Dictionary.Add throw.
			Dictionary<string, int> posIdsIndexes = new Dictionary<string, int>();
			int counter = 0;
			// These start at the opposite extremes, so the first plotted y value replaces both.
			double ytt_max = double.MinValue;
			double ytt_min = double.MaxValue;
			List<DataRow> tracerows=null;
			DataTable tracesTable = null;
			if (!dataset.Tables.Contains("Positions"))
			{
				Log.log.Error("Positions data Table not found in the dataset !!!");
				Messages.Error("Positions data Table not found in the dataset !!!");
			}
			else
			{
				foreach (DataRow _r in dataset.Tables["Positions"].Rows)
				{					
					//Пришлось сделать преобразование в строку, потому-то иначе в случае, если ID документа начинается с нуля 
					//это значение отбрасывается
					string posID = (string)_r["id"];
					positionID2nameMap.Add(posID, (string)_r["position"]);
					posIdsIndexes.Add(posID, counter++);
				}
			}
			// Cleared on every call so only the traces of this draw remain.
			chartPanel.ChartDataInfosMeasurement.Clear();
			chartPanel.MeasurementData = new DataTablesView();

			//We find the nesessary traces to show in the chart.
			if (dataset.Tables.Contains("Traces"))
			{
				tracesTable = (DataTable)dataset.Tables["Traces"];
				tracerows = GetTraceRowsToShow(posIdsIndexes, tracesTable, specific_posid);
				yDataUnit = UnitDeterminator.determineUnit(tracerows);
			
				//If any data should be drawn, we draw them now.
				foreach (DataRow row in tracerows)			
				{
					
					// "no" names the column in the position's own table that holds this trace's y
					// values.
					int curveLineNumber = (int)row["no"];				
					string positionId = (string)row["id"];
					if (dataset.Tables.Contains(positionId))
					{
						DataTable dt = (DataTable)dataset.Tables[positionId];
						//Drawing the data...
						if (dt.Columns.Contains(curveLineNumber.ToString()))
						{
							if (dt.Rows.Count > 0)
							{
								string curveLineName;
								string curveLineCaption;
								// With no specific position, there is one curve per position,
								// keyed by position id. Otherwise the curves of one position are
								// keyed by trace number; for example, trace 3 gives column "3".
								if (specific_posid == null)
								{
									curveLineName = positionId;
									curveLineCaption = ShowPositionNames ? positionID2nameMap[curveLineName] : curveLineName;
								}else{
									curveLineName = curveLineNumber.ToString();
									curveLineCaption = curveLineName;
								}
								
								// The x column is copied only for the first drawn trace. Later
								// traces are paired with those x values by row index.
								if (chartPanel.MeasurementData.Rows.Count == 0)
									Daltalix.Common.Utility.CopyTableColData(dt, "x", chartPanel.MeasurementData, "x");
								Daltalix.Common.Utility.CopyTableColData(dt, 
								                         curveLineNumber.ToString(), chartPanel.MeasurementData, curveLineName);
								chartPanel.MeasurementData.Columns[curveLineName].Caption = curveLineCaption;
								try
								{
									PointPairList list = new PointPairList();
									// A DBNull or non-double cell makes the cast throw, which the
									// catch below handles.
									foreach (DataRow dr in chartPanel.MeasurementData.Rows)
									{
										double x = (double)dr["x"];
										double y = (double)dr[curveLineName];
										ytt_max = Math.Max(ytt_max, y);
										ytt_min = Math.Min(ytt_min, y);
										list.Add(x, y);
									}
									
									
									string lineType = positionId + " " + curveLineNumber;
									// The "color" column holds a packed ARGB integer.
									Color lineColor = Color.FromArgb((int)row["color"]);
									// The "stroke" value indexes the panel's Strokes, and the
									// result is used as the width of both the curve and the Pen.
									float lineLength = chartPanel.Strokes[(int)row["stroke"]];
									LineItem myCurve = new LineItem(lineType,
									                                list,
									                                lineColor,
									                                SymbolType.Default,
									                                lineLength);
									pane.CurveList.Add(myCurve);
									//If trace is selected to show, we will highligt this line.
									if (posIDs != null)
									{
										if (specific_posid == null)
										{
											if(posIDs.Contains(positionId)){
												myCurve.Line.Width = 2;
											}
										}else{
											if(posIDs.Contains(curveLineNumber))
											myCurve.Line.Width = 2;
										}
									}
									ChartDataInfo chDataInfo = new ChartDataInfo(positionId, positionID2nameMap[positionId], curveLineNumber,
									                                             GenericSettings.MEASUREMENT_DATA,
									                                             new Pen(lineColor, lineLength));
									chartPanel.ChartDataInfosMeasurement.Add(chDataInfo);
								}
								catch (Exception e)
								{
									string msg = "Can't draw chart propably inconsistent data: "+e.Message;
									Messages.Error(msg);
									Log.log.Fatal(msg, e);
									// Returning here skips axis scaling and the redraw below.
									return;
								}
							}
						}
						else
						{
							Log.log.Error("MeasurementChartCreator: Measurement data Column is missing!!!");
							// Drops the trace row from its table so later draws no longer pick it.
							// The loop walks the separate tracerows list, so this removal does not
							// disturb it.
							row.Table.Rows.Remove(row);
						}
					}
					else
					{
						Log.log.Error("MeasurementChartCreator: Measurement data Table not found in the dataset !!!");
						Messages.Error("Measurement data Table not found in the dataset !!!");
					}
				}
			}

			if (tracesTable != null && !preserveZoom)
			{
				// This counts every trace row, selected or not. When there are none, the y axis
				// falls back to a fixed -4 to 4 range.
				traceRowCount = tracesTable.Rows.Count;
				pane.XAxis.Scale.Min = fr.Start;
				pane.XAxis.Scale.Max = fr.Stop;
				if (traceRowCount == 0)
				{
					pane.YAxis.Scale.Max = 4;
					pane.YAxis.Scale.Min = -4;
				}
				else
				{
					// Widens the collected y range in place before it is applied.
					Daltalix.Common.Utility.addAxixMargin(ref ytt_max, ref ytt_min);
					pane.YAxis.Scale.Max = ytt_max;
					pane.YAxis.Scale.Min = ytt_min;
				}
				chartPanel.MeasurementGraphControl.AxisChange();
			}
			// Runs even when zoom is kept, so the title and repaint always reflect the new curves.
			chartPanel.SetXAxisTitle(pane);
			chartPanel.MeasurementGraphControl.Invalidate();
			
		}
		
		/// <summary>
		/// With no specific position, returns the selected rows in "Positions" order. For example,
		/// positions A, B, C with C then A selected gives A's row, then C's row. An id missing from
		/// posIdsIndexes throws, and so do two selected rows for one position. With a specific
		/// position, returns all of that position's rows in table order, ignoring "selected".
		/// </summary>
		public static List<DataRow> GetTraceRowsToShow(Dictionary<string, int> posIdsIndexes, DataTable tracestable, string specific_posid){
			
			Dictionary<int, DataRow> rowsToShow = new Dictionary<int, DataRow>();
			List<DataRow> tracerows = new List<DataRow>();
			foreach (DataRow _r in tracestable.Rows)
				{					
					//Пришлось сделать преобразование в строку, потому-то иначе в случае, если ID документа начинается с нуля 
					//это значение отбрасывается
				string posID = (string)_r["id"];
				if(specific_posid==null){
					if((bool)_r["selected"]){
						rowsToShow.Add(posIdsIndexes[posID], _r);
					}
				}else{
					// Equals on the boxed string compares by value, so ids with leading zeros
					// match exactly.
					if(_r["id"].Equals(specific_posid)){
						tracerows.Add(_r);
					}
				}
				}
				if(specific_posid==null){
				for(int i=0; i< posIdsIndexes.Count; i++){
					if (rowsToShow.ContainsKey(i)){
						tracerows.Add(rowsToShow[i]);
					}
				}
				}
			return tracerows;
		}
		
		private int traceRowCount;
		bool _showPositionNames;
		/// <summary>
		/// Only affects curve captions in whole-chart mode, where the position name replaces the
		/// id.
		/// </summary>
		public bool ShowPositionNames{
			get{return this._showPositionNames;}
			set
			{
				this._showPositionNames = value;
			}
		}
		private string yDataUnit = "";
	}


}
