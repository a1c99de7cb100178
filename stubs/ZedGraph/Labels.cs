// Stand-in for ZedGraph: titles, legend switch and background fill.
using System.Drawing;

namespace ZedGraph
{
    /// <summary>A text shown on the chart (pane title, curve label).</summary>
    public class Label
    {
        public Label(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    /// <summary>An axis title; IsOmitMag leaves out the "(10^n)" multiple.</summary>
    public class AxisLabel : Label
    {
        public AxisLabel(string text) : base(text) { }

        public bool IsOmitMag { get; set; }
    }

    public class Legend
    {
        public Legend()
        {
            IsVisible = true;
        }

        public bool IsVisible { get; set; }
    }

    /// <summary>A plain background colour.</summary>
    public class Fill
    {
        public Fill(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}
