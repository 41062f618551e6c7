using SpaceClaim.Api.V251;

namespace SelsaTo
{
	/// <summary>
	/// Helper class to handle adding unit to numerical entry fields.
	/// </summary>
	public class PercentMeasurementUnit : INumericPresentation
	{
		bool m_canBeNegative; //!< whether values can be negative

		/// <summary>
		/// Constructor for the percentage unit
		/// </summary>
		/// <param name="units">units of given document</param>
		/// <param name="canBeNegative">whether percentages can be negative</param>
		public PercentMeasurementUnit(Units units, bool canBeNegative = false)
		{
			m_canBeNegative = canBeNegative;
		}

		/// <summary>
		/// Formats the provided value to a string, using the set unit string
		/// </summary>
		/// <param name="d">value to be formatted</param>
		/// <returns></returns>
		public string Format(double d)
		{
			return UnitHelper.Format(d * this.ConversionFactor, Symbol);
		}

		/// <summary>
		/// Parses a string into a value
		/// </summary>
		/// <param name="s">string to be parsed</param>
		/// <param name="result">value after parse</param>
		/// <returns>whether parse was successful</returns>
		public bool TryParse(string s, out double result)
		{
			s = s.Trim().ToLower();
			if (s.EndsWith("%"))
			{
				s = s.Substring(0, s.Length - 1).Trim();
			}

			if (double.TryParse(s, out result))
			{
				// Typed "25" or "25%" becomes 0.25.
				result = result / this.ConversionFactor;
				// Zero is rejected unless negatives are allowed, and infinities are always
				// rejected.
				return (result > 0 || m_canBeNegative) && !double.IsInfinity(result);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// unit symbol
		/// </summary>
		public string Symbol
		{
			get
			{
				return "%";
			}
		}

		/// <summary>
		/// conversion factor from SI units to current unit
		/// </summary>
		public double ConversionFactor
		{
			get
			{
				return 100;
			}
		}
	}
}
