// Stand-in for SourceGrid2: a row/column position.
using System;

namespace SourceGrid2
{
    public struct Position : IEquatable<Position>
    {
        private readonly int row;
        private readonly int column;

        public Position(int row, int column)
        {
            this.row = row;
            this.column = column;
        }

        public int Row { get { return row; } }
        public int Column { get { return column; } }

        internal static readonly Position Empty = new Position(-1, -1);
        internal bool IsEmpty { get { return row < 0 || column < 0; } }

        public bool Equals(Position other)
        {
            return row == other.row && column == other.column;
        }

        public override bool Equals(object obj)
        {
            return obj is Position && Equals((Position)obj);
        }

        public override int GetHashCode()
        {
            return row * 397 ^ column;
        }

        public override string ToString()
        {
            return "(" + row + ", " + column + ")";
        }
    }
}
