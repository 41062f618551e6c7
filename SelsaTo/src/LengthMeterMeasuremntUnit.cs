/*
 * Shows and reads lengths in metres with a factor of 1. Format prints three significant digits,
 * lowercased, and appends m with no space, so 0.0123 becomes "0.0123m".
 */
using SpaceClaim.Api.V251;

namespace SelsaTo
{
	/// <summary>
	/// Helper class to handle adding unit to numerical entry fields.
	/// </summary>
	public class LengthMeterMeasuremntUnit : INumericPresentation
	{
		public LengthMeterMeasuremntUnit()
		{
		}

		public string Format(double d)
		{
			return (d * this.ConversionFactor).ToString("g3").ToLower() + Symbol;
		}

		public bool TryParse(string s, out double result)
		{
			int integerLength = 0;
			double integerValue = 0;
			// Keeps the longest numeric prefix; the trimmed remainder must be empty, m or mm in
			// any case, or parsing fails.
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
			string unit = s.Substring(integerLength, s.Length - integerLength);
			double resultM = 0;

			unit = unit.Trim();
			if (unit.Length > 0)
			{
				if (unit.ToLower() == "m")
				{
					resultM = integerValue;
				}
				else if (unit.ToLower() == "mm")
				{
					// Millimetres are divided by 1000, so "250mm" gives 0.25.
					resultM = integerValue / 1000;
				}
				else
				{
					result = 0;
					return false;
				}
			}
			else
			{
				resultM = integerValue / this.ConversionFactor;
			}

			result = resultM;
			return true;
		}

		public string Symbol
		{
			get { return "m"; }
		}

		public double ConversionFactor
		{
			get { return 1; }
		}
	}
}
