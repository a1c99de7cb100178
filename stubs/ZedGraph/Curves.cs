// Stand-in for ZedGraph: curves (only line curves) and the list a pane keeps them in.
using System.Collections.Generic;
using System.Drawing;

namespace ZedGraph
{
    public enum SymbolType
    {
        Diamond,
        Default,
        None
    }

    /// <summary>The line of a LineItem: colour and width.</summary>
    public class Line
    {
        public Line(Color color)
        {
            Color = color;
            Width = 1f;
        }

        public Color Color { get; set; }
        public float Width { get; set; }
    }

    /// <summary>A curve: a legend label and its points.</summary>
    public abstract class CurveItem
    {
        protected CurveItem(string label, IPointList points)
        {
            Label = new Label(label);
            Points = points ?? new PointPairList();
        }

        public Label Label { get; private set; }
        public IPointList Points { get; set; }
        public abstract Color Color { get; set; }
    }

    /// <summary>A curve drawn as a polyline.</summary>
    public class LineItem : CurveItem
    {
        public LineItem(string label, IPointList points, Color color, SymbolType symbolType, float lineWidth)
            : base(label, points)
        {
            Line = new Line(color);
            Line.Width = lineWidth;
        }

        public Line Line { get; private set; }

        public override Color Color
        {
            get { return Line.Color; }
            set { Line.Color = value; }
        }
    }

    public class CurveList : List<CurveItem>
    {
    }
}
