/*
 * Shows live monitoring data on the chart panel's ZedGraph pane as three curves: current values,
 * max-hold values and ideal values. The constructor loads the language resources, then builds the
 * curves and adds a matching entry for each one to the panel's monitor chart info list. Each
 * DrawChartMonitor call sets the X range from the data's start and stop frequencies and appends
 * the current points. When a new sweep starts again at the first point already plotted, it clears
 * the current curve and redraws the max-hold curve. The ideal curve is rebuilt on every call, and
 * ClearChart empties all three curves.
 */
using System.Drawing;
using System.Text;
using ZedGraph;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using Daltalix.Common;

namespace Daltalix.Measurement.Gui
{
    /// <summary>  
    /// 生成监视数据图表
    /// </summary>
    public class MonitorChartCreator : IChartRenderer
    {
        #region 成员变量
        /// <summary>
        /// Supplies the graph control, background color, X axis title helper and monitor chart info
        /// list; it is set once, in the constructor.
        /// </summary>
        private readonly pChartBase chartPanel;  //图表面板

        private readonly Color currentLineColor = Color.Black; //当前值曲线的颜色
        private readonly Color idealLineColor = Color.Blue; //理想值曲线的颜色
        private readonly Color maxholdLineColor = Color.Red; //最大保持值曲线的颜色

        /// <summary>
        /// Stays empty until the first DrawChartMonitor call, which copies the data's YUnit here.
        /// </summary>
        private string _yDataUnit = ""; //Y轴数据的单位

        /// <summary>
        /// The three curves stay null until InitializeMonitorChart has run; every method that uses
        /// them checks for null first.
        /// </summary>
        private LineItem currentLine;
        private LineItem maxholdLine;
        private LineItem idealLine;

        protected System.Resources.ResourceManager resourceManager;
        /// <summary>
        /// Holds the most recent data passed to DrawChartMonitor.
        /// </summary>
        private IntermediateDataEventArgs intermediateData;	//中间数据
        #endregion

        #region 初始化
        public MonitorChartCreator(pChartBase chartPanel)
        {
            this.chartPanel = chartPanel;
            // The resources must be loaded before InitializeMonitorChart, because the curve names
            // come from them.
            resourceManager = Loader.getLanguageResource( );
            //初始化图表控件的相关内容
            this.InitializeMonitorChart();
        }
        #endregion

        #region 公共成员方法
        /// <summary>
        /// Y轴数据的单位
        /// </summary>
        public string YDataUnit
        {
            get
            {
                return _yDataUnit;
            }
        }

        /// <summary>
        /// 初始化曲线
        /// </summary>
        protected virtual void InitializeMonitorChart()
        {
            GraphPane myPane = chartPanel.MonitorGraphControl.GraphPane;

            //设置背景色
            myPane.Fill = new Fill(chartPanel.BackColor);
            myPane.Legend.IsVisible = false;	//设置图例不可见

            //创建相关的曲线对象 
            PointPairList spl1 = new PointPairList();
            PointPairList spl2 = new PointPairList();
            PointPairList spl3 = new PointPairList();

            //当前值曲线
            currentLine = (LineItem)myPane.AddCurve(resourceManager.GetString("Current"), spl1, currentLineColor, SymbolType.None);

            //最大保持值曲线
            maxholdLine = (LineItem)myPane.AddCurve(resourceManager.GetString("Maxhold"), spl2, maxholdLineColor, SymbolType.None);

            //理想值曲线
            idealLine = (LineItem)myPane.AddCurve(resourceManager.GetString("Ideal"), spl3, idealLineColor, SymbolType.None);

            //设置网格线
            myPane.XAxis.MajorGrid.IsVisible = true;
            myPane.YAxis.MajorGrid.IsVisible = true;
            myPane.YAxis.MinorGrid.IsVisible = true;

            // Recomputes the axis scales once the curves have been added to the pane.
            chartPanel.MonitorGraphControl.AxisChange();

            //将曲线添加到曲线管理器中
            chartPanel.ChartDataInfosMonitor.Add(new ChartDataInfo("", (string)resourceManager.GetString( "Current"), -1,
                GenericSettings.MONITOR_DATA, new Pen(currentLineColor, 1)));
            // The three info entries use the same names, colors and order as the three curves,
            // with pen width 1.
            chartPanel.ChartDataInfosMonitor.Add(new ChartDataInfo("", (string)resourceManager.GetString("Maxhold"), -1,
                GenericSettings.MONITOR_DATA, new Pen(maxholdLineColor, 1)));
            chartPanel.ChartDataInfosMonitor.Add(new ChartDataInfo("", (string)resourceManager.GetString("Ideal"), -1,
                GenericSettings.MONITOR_DATA, new Pen(idealLineColor, 1)));
        }

        /// <summary>
        /// 清空图表
        /// </summary>
        public void ClearChart()
        {
            //清除上次数据
            IPointListEdit listPointsValue = currentLine == null ? null : currentLine.Points as IPointListEdit;
            // This is null if the curve is missing or its points cannot be edited; clearing is
            // then skipped for that curve.
            if (listPointsValue != null)
            {
                listPointsValue.Clear();
            }
            IPointListEdit listPointsMaxhold = maxholdLine == null ? null : maxholdLine.Points as IPointListEdit;
            if (listPointsMaxhold != null)
            {
                listPointsMaxhold.Clear();
            }
            IPointListEdit listPointsValueIdeal = idealLine == null ? null : idealLine.Points as IPointListEdit;
            if (listPointsValueIdeal != null)
            {
                listPointsValueIdeal.Clear();
            }
            // Asks for a repaint so the emptied curves disappear from the screen.
            chartPanel.MonitorGraphControl.Invalidate();
        }

        /// <summary>
        /// 绘制曲线
        /// </summary>
        public void DrawChart()
        { 
        }

        /// <summary>
        /// 在线监视
        /// </summary>
        public void DrawChartMonitor(IntermediateDataEventArgs data)
        {
            // Stores the latest data; the rest of the method reads from the parameter directly.
            intermediateData = data;

            // If the current curve is missing, the axis range and current points are skipped, but
            // the unit, title and ideal curve are still updated.
            if (currentLine != null)
            {
                //设置坐标轴的最大值最小值
                chartPanel.MonitorGraphControl.GraphPane.XAxis.Scale.Min = data.StartFrequency;
                chartPanel.MonitorGraphControl.GraphPane.XAxis.Scale.Max = data.StopFrequency;

                //当前值曲线
                IPointListEdit listPointsValue = currentLine.Points as IPointListEdit;
                if (listPointsValue != null)
                {
                    //新一轮数据从首个频率点开始时，清除上次数据并更新最大保持值曲线
                    if (data.XData.Count > 0 && listPointsValue.Count > 0
                        && data.XData[0] == listPointsValue[0].X)
                    {
                        // A sweep restart is detected by its first X value. For example, the first
                        // call starts at 100 on an empty list, so nothing is cleared. A later call
                        // that again starts at 100 matches point 0, so the list is cleared and
                        // max-hold is redrawn. A call starting at 200 just appends. Max-hold is
                        // therefore not drawn during the first sweep.
                        listPointsValue.Clear();

                        //最大保持值曲线 
                        DrawMaxholdLine(data);
                    }

                    //生成数据
                    for (int i = 0; i < data.Count; i++)
                    {
                        // The loop runs up to data.Count and reads XData and YData at the same
                        // index.
                        listPointsValue.Add(data.XData[i], data.YData[i]);
                    }
                }
            }

            // The unit is updated even when no current curve exists.
            _yDataUnit = data.YUnit;
            chartPanel.SetXAxisTitle(chartPanel.MonitorGraphControl.GraphPane);	//生成X坐标轴标题

            //理想值曲线
            DrawIdealLine(data);

            // Rescales the axes to the new points before the repaint is requested.
            chartPanel.MonitorGraphControl.AxisChange();
            chartPanel.MonitorGraphControl.Invalidate();
        }
        #endregion

        #region 绘图的核心函数
        private void DrawMaxholdLine( IntermediateDataEventArgs e)
        {
            // Called only when DrawChartMonitor detects a new sweep; it replaces the whole
            // max-hold curve.
            if (maxholdLine == null || e == null)
            {
                return;
            }

            IPointListEdit listPointsValueMaxhold = maxholdLine.Points as IPointListEdit;
            if (listPointsValueMaxhold == null)
            {
                return;
            }

            //清除上次数据
            listPointsValueMaxhold.Clear();

            //生成数据
            for (int i = 0; i < e.MaxholdXData.Count; i++)
            {
                // The loop bound comes from MaxholdXData.Count, and MaxholdYData is read at the
                // same index.
                listPointsValueMaxhold.Add(e.MaxholdXData[i], e.MaxholdYData[i]);
            }
        }

        /// <summary>
        /// Unlike max-hold, this curve is cleared and rebuilt on every DrawChartMonitor call.
        /// </summary>
        private void DrawIdealLine(IntermediateDataEventArgs e)
        {
            if (idealLine == null || e == null)
            {
                return;
            }

            IPointListEdit listPointsValueIdeal = idealLine.Points as IPointListEdit;
            if (listPointsValueIdeal == null)
            {
                return;
            }

            //清除上次数据
            listPointsValueIdeal.Clear();

            //生成数据
            for (int itemp = 0; itemp < e.IdealMeasurementXData.Count; itemp++)
            {
                // The loop bound comes from IdealMeasurementXData.Count, and IdealMeasurementYData
                // is read at the same index.
                listPointsValueIdeal.Add(e.IdealMeasurementXData[itemp], e.IdealMeasurementYData[itemp]);
            }
        }
        #endregion
    }
}
