/*
 * Holds up to three double values, each with its own unit string; any value a constructor does not
 * set starts as NaN and any unit not set starts as an empty string.
 */
namespace Daltalix.Measurement.Settings
{
	public class ValuesPair
	{
		public double A { get; set; }
		public double B { get; set; }
		public double C { get; set; }

		public string UnitA { get; set; }
		public string UnitB { get; set; }
		public string UnitC { get; set; }


		public ValuesPair()
		{
			A = double.NaN;
			B = double.NaN;
			C = double.NaN;

			UnitA = string.Empty;
			UnitB = string.Empty;
			UnitC = string.Empty;
		}

		public ValuesPair(double a, double b)
		{
			A = a;
			B = b;
			// No constructor takes C, so C stays NaN until it is set through its property.
			C = double.NaN;

			UnitA = string.Empty;
			UnitB = string.Empty;
			UnitC = string.Empty;
		}

		public ValuesPair(double a, double b, string unitA, string unitB)
		{
			A = a;
			B = b;
			C = double.NaN;

			UnitA = unitA;
			UnitB = unitB;
			UnitC = string.Empty;
		}

	}
}
