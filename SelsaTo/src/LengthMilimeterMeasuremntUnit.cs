/*
 * Shows lengths in millimetres while the value itself is in metres: Format multiplies by 1000 and
 * appends mm, and TryParse converts back. Text splits into its longest numeric prefix and a
 * trimmed unit, which must be m or mm in any case.
 */
using SpaceClaim.Api.V251;

namespace SelsaTo
{
	/// <summary>
	/// Helper class to handle adding unit to numerical entry fields.
	/// </summary>
	public class LengthMilimeterMeasuremntUnit : INumericPresentation
	{
		public LengthMilimeterMeasuremntUnit()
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
				if (double.TryParse(s.Substring(0, n), out double d))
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
					// An explicit m keeps the number as metres, while mm divides it by 1000.
					resultM = integerValue;
				}
				else if (unit.ToLower() == "mm")
				{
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
				// A bare number counts as millimetres: "25" gives 25 / 1000 = 0.025.
				resultM = integerValue / this.ConversionFactor;
			}

			result = resultM;
			return true;
		}

		public string Symbol
		{
			get { return "mm"; }
		}

		public double ConversionFactor
		{
			get { return 1000; }
		}
	}
}
