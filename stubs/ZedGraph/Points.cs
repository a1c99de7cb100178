// Stand-in for ZedGraph: points and point lists.
using System.Collections.Generic;

namespace ZedGraph
{
    /// <summary>One (X, Y) data point.</summary>
    public class PointPair
    {
        public PointPair(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>A read-only list of points, as a curve holds it.</summary>
    public interface IPointList
    {
        int Count { get; }
        PointPair this[int index] { get; }
    }

    /// <summary>A point list that can be filled and cleared.</summary>
    public interface IPointListEdit : IPointList
    {
        void Add(double x, double y);
        void Clear();
    }

    /// <summary>The plain list of points.</summary>
    public class PointPairList : List<PointPair>, IPointListEdit
    {
        public void Add(double x, double y)
        {
            Add(new PointPair(x, y));
        }
    }
}
