// Stand-in for ZedGraph: axes, their scales and grids.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZedGraph
{
    public enum AxisType
    {
        Linear,
        Log
    }

    public class MajorGrid
    {
        public bool IsVisible { get; set; }
    }

    public class MinorGrid
    {
        public bool IsVisible { get; set; }
    }

    /// <summary>The range of an axis. Setting Min or Max fixes it; AxisChange fills the ones left auto.</summary>
    public class Scale
    {
        private double min = 0, max = 1;
        internal double MajorStep = 0.2;

        public Scale()
        {
            MinAuto = true;
            MaxAuto = true;
            MinGrace = 0.1;
            MaxGrace = 0.1;
        }

        public double Min
        {
            get { return min; }
            set { min = value; MinAuto = false; }
        }

        public double Max
        {
            get { return max; }
            set { max = value; MaxAuto = false; }
        }

        internal bool MinAuto { get; set; }
        internal bool MaxAuto { get; set; }
        public double MinGrace { get; set; }
        public double MaxGrace { get; set; }

        /// <summary>Power of ten (a multiple of 3) by which the tick labels are divided.</summary>
        public int Mag { get; private set; }

        /// <summary>Picks Min/Max (where auto), the tick step and Mag from the data range.</summary>
        internal void PickScale(AxisType type, double dataMin, double dataMax)
        {
            if (type == AxisType.Log)
            {
                if (!(dataMin > 0) || !(dataMax >= dataMin)) { dataMin = 1; dataMax = 10; }
                if (MinAuto) min = Math.Pow(10, Math.Floor(Math.Log10(dataMin)));
                if (MaxAuto) max = Math.Pow(10, Math.Ceiling(Math.Log10(dataMax)));
                if (MaxAuto && max <= min) max = min * 10;
                MajorStep = 1;
                Mag = 0;
                return;
            }

            if (double.IsInfinity(dataMin) || double.IsNaN(dataMin) || dataMax < dataMin) { dataMin = 0; dataMax = 1; }
            double lo = MinAuto ? dataMin : min;
            double hi = MaxAuto ? dataMax : max;
            if (hi <= lo)
            {
                double d = lo == 0 ? 1 : Math.Abs(lo) * 0.2;
                if (MaxAuto) hi = lo + d;
                else if (MinAuto) lo = hi - d;
            }
            double range = hi - lo;
            if (MinAuto)
            {
                lo -= MinGrace * range;
                if (lo < 0 && dataMin >= 0) lo = 0;
            }
            if (MaxAuto)
            {
                hi += MaxGrace * range;
                if (hi > 0 && dataMax <= 0) hi = 0;
            }
            MajorStep = NiceStep(hi - lo, 7);
            if (MinAuto) lo = Math.Floor(lo / MajorStep) * MajorStep;
            if (MaxAuto) hi = Math.Ceiling(hi / MajorStep) * MajorStep;
            min = lo;
            max = hi;

            // as ZedGraph: magnitudes of 3 or less get no multiple, else a power of 1000
            double m1 = -100, m2 = -100;
            if (Math.Abs(min) > 1e-30) m1 = Math.Floor(Math.Log10(Math.Abs(min)));
            if (Math.Abs(max) > 1e-30) m2 = Math.Floor(Math.Log10(Math.Abs(max)));
            double mag = Math.Max(m1, m2);
            if (mag == -100 || Math.Abs(mag) <= 3) mag = 0;
            Mag = (int)(Math.Floor(mag / 3.0) * 3.0);
        }

        internal static double NiceStep(double range, int targetSteps)
        {
            if (!(range > 0) || double.IsInfinity(range)) return 1;
            double raw = range / targetSteps;
            double p = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double f = raw / p;
            double nice = f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10;
            return nice * p;
        }

        /// <summary>The values at which major ticks go.</summary>
        internal List<double> MajorValues(AxisType type)
        {
            var list = new List<double>();
            if (!(max > min)) return list;
            if (type == AxisType.Log)
            {
                if (!(min > 0)) return list;
                for (double e = Math.Ceiling(Math.Log10(min) - 1e-9); e <= Math.Log10(max) + 1e-9 && list.Count < 50; e++)
                    list.Add(Math.Pow(10, e));
                return list;
            }
            double step = MajorStep > 0 && (max - min) / MajorStep <= 50 ? MajorStep : NiceStep(max - min, 7);
            for (double v = Math.Ceiling(min / step - 1e-9) * step; v <= max + step * 1e-9 && list.Count < 60; v += step)
                list.Add(Math.Abs(v) < step * 1e-9 ? 0 : v);
            return list;
        }

        /// <summary>The values at which minor ticks / minor grid lines go.</summary>
        internal List<double> MinorValues(AxisType type)
        {
            var list = new List<double>();
            var major = MajorValues(type);
            if (type == AxisType.Log)
            {
                if (!(min > 0) || !(max > min)) return list;
                for (double e = Math.Floor(Math.Log10(min)); e < Math.Log10(max) && list.Count < 500; e++)
                    for (int k = 2; k <= 9; k++)
                    {
                        double v = k * Math.Pow(10, e);
                        if (v > min && v < max) list.Add(v);
                    }
                return list;
            }
            if (major.Count < 2) return list;
            double minor = (major[1] - major[0]) / 5;
            for (double v = Math.Ceiling(min / minor) * minor; v < max && list.Count < 400; v += minor)
                list.Add(v);
            return list;
        }

        internal string Format(double value, AxisType type)
        {
            double v = type == AxisType.Log ? value : value / Math.Pow(10, Mag);
            return Math.Round(v, 10).ToString("g", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>An axis: title, scale, grids, linear or log, and the tick label hook.</summary>
    public abstract class Axis
    {
        public delegate string ScaleFormatHandler(GraphPane pane, Axis axis, double val, int index);

        public event ScaleFormatHandler ScaleFormatEvent;

        protected Axis(string title)
        {
            Title = new AxisLabel(title);
            Scale = new Scale();
            MajorGrid = new MajorGrid();
            MinorGrid = new MinorGrid();
            Type = AxisType.Linear;
        }

        public AxisLabel Title { get; private set; }
        public Scale Scale { get; private set; }
        public MajorGrid MajorGrid { get; private set; }
        public MinorGrid MinorGrid { get; private set; }
        public AxisType Type { get; set; }

        internal string TickLabel(GraphPane pane, double value, int index)
        {
            var handler = ScaleFormatEvent;
            if (handler != null)
            {
                string s = handler(pane, this, value, index);
                if (s != null) return s;
            }
            return Scale.Format(value, Type);
        }

        /// <summary>The title as painted: with the "(10^n)" multiple unless IsOmitMag.</summary>
        internal string TitleText()
        {
            string t = Title.Text ?? "";
            if (!Title.IsOmitMag && Scale.Mag != 0 && Type == AxisType.Linear)
                t += " (10^" + Scale.Mag + ")";
            return t;
        }
    }

    public class XAxis : Axis
    {
        public XAxis() : base("X Axis") { }
    }

    public class YAxis : Axis
    {
        public YAxis() : base("Y Axis") { }
    }
}
