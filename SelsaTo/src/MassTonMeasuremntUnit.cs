/*
 * Shows masses in tons while the value is in kilograms: a ConversionFactor of 0.001 makes Format
 * show 1500 as 1.5 ton. TryParse takes the longest numeric prefix and accepts ton, kg or g in any
 * case.
 */
using SpaceClaim.Api.V251;

namespace SelsaTo
{
	/// <summary>
	/// Helper class to handle adding unit to numerical entry fields.
	/// </summary>
	public class MassTonMeasuremntUnit : INumericPresentation
	{
		public MassTonMeasuremntUnit()
		{
		}

		public string Format(double d)
		{
			return UnitHelper.Format(d * this.ConversionFactor, this.Symbol);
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
			string unit = s.Substring(integerLength, s.Length - integerLength);
			double resultM = 0;

			double kilo = 1000;

			unit = unit.Trim();
			if (unit.Length > 0)
			{
				if (unit.ToLower() == "ton")
				{
					// Tons are multiplied by 1000 and grams divided by 1000 to give kilograms.
					resultM = integerValue * kilo;
				}
				else if (unit.ToLower() == "kg")
				{
					resultM = integerValue;
				}
				else if (unit.ToLower() == "g")
				{
					resultM = integerValue / kilo;
				}
				else
				{
					result = 0;
					return false;
				}
			}
			else
			{
				// A bare number counts as tons: 2 / 0.001 = 2000.
				resultM = integerValue / this.ConversionFactor;
			}

			result = resultM;
			return true;
		}

		public string Symbol
		{
			get { return "ton"; }
		}

		public double ConversionFactor
		{
			get { return 0.001; }
		}
	}
}
