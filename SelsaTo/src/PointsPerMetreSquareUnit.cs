/*
 * Presents an areal count with the symbol dimples/m^2 and no scaling. Format prints three
 * significant digits, a space and the symbol. TryParse keeps the longest numeric prefix and
 * ignores any text after it, so "120 dimples/m^2" gives 120.
 */
using SpaceClaim.Api.V251;

namespace SelsaTo
{
	/// <summary>
	/// Helper class to be used in numerical entry fields.
	/// </summary>
	public class PointsPerMetreSquareUnit : INumericPresentation
	{
		public PointsPerMetreSquareUnit()
		{
		}

		public string Format(double d)
		{
			return d.ToString("g3").ToLower() + " " + this.Symbol;
		}

		public bool TryParse(string s, out double result)
		{
			int integerLength = 0;
			double integerValue = 0;
			for (int n = 1; n < s.Length + 1; n++)
			{
				double d;
				if (double.TryParse(s.Substring(0, n), out d))
				{
					integerLength = n;
					integerValue = d;
				}
			}
			if (integerLength == 0)
			{
				result = 0;
				return false;
			}
			result = integerValue;
			return true;
		}

		public string Symbol
		{
			get { return "dimples/m^2"; }
		}
	}
}
