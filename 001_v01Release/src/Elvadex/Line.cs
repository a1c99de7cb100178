/*
 * Straight line y = k*x + q, built from two points or from a slope and an intercept, with
 * evaluation and exact equality.
 */
using System;

namespace Daltalix.Common
{
	public class Line
	{
		protected Double k, q;

		/// <summary>
		/// Parameter order is x1, x2, y1, y2, so (0, 2, 1, 5) gives k = 2 and q = 1; equal x values
		/// give an infinite or NaN slope.
		/// </summary>
		public Line(double x1, double x2, double y1, double y2)
		{
			this.k = (y2-y1)/(x2-x1);
			this.q =  y1 - k * x1;
		}
		public Line(double k, double q)
		{
			this.k = k;
			this.q = q;
		}
		public double K
		{
			get{ return k; }
            set { k = value; }
		}
		public double Q
		{
			get{ return q; }
            set { q = value; }
		}

		public double computeY(double x)
		{
			return this.k * x + this.q;
		}

		public bool equals(Object o)
		{
			if (o != null && typeof(Line).IsAssignableFrom(o.GetType()))
			{
				Line oneLine = (Line)o;
				if (this.k == oneLine.k && this.q == oneLine.q)
				{
					return true;
				}
			}
			return false;
		}
	}
}
