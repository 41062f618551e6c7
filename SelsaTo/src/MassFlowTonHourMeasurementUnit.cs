/*
 * Converts mass-flow values between the kg/s number that TryParse returns and text shown as the
 * mass unit over the time unit. Format scales the value by ConversionFactor and appends the
 * combined symbol. TryParse reads a leading number, then an optional unit, and converts the result
 * to kg/s.
 */
using SpaceClaim.Api.V251;

namespace SelsaTo
{
	/// <summary>
	/// Helper class to handle adding unit to numerical entry fields.
	/// </summary>
	public class MassFlowTonHourMeasurementUnit : INumericPresentation
	{
		TimeHourMeasurementUnit m_timeUnit;
		MassTonMeasuremntUnit m_massUnit;

		public MassFlowTonHourMeasurementUnit()
		{
			m_timeUnit = new TimeHourMeasurementUnit();
			m_massUnit = new MassTonMeasuremntUnit();
		}

		public string Format(double d)
		{
			return UnitHelper.Format(d * this.ConversionFactor,
				m_massUnit.Symbol + "/" + m_timeUnit.Symbol);
		}

		public bool TryParse(string s, out double result)
		{
			int integerLength = 0;
			double integerValue = 0;
			// Every prefix length is tried and the longest one that parses wins, so "12kg/h"
			// splits into 12 and "kg/h".
			for (int n = 1; n < s.Length + 1; n++)
			{
				double d;
				if (double.TryParse(s.Substring(0, n), out d))
				{
					integerLength = n;
					integerValue = d;
				}
			}
			// Empty text, or text with no leading number such as "kg/s", fails with result 0.
			if (integerLength == 0)
			{
				result = 0;
				return false;
			}
			string unit = s.Substring(integerLength, s.Length - integerLength);
			double resultM = 0;

			double secondsPerHour = 3600;
			double kilo = 1000;

			unit = unit.Trim();
			if (unit.Length > 0)
			{
				// Hour units divide by 3600 seconds; "3.6 ton/h" gives 3600/3600 = 1 kg/s.
				if (unit.ToLower() == "g/s")
				{
					resultM = integerValue / kilo;
				}
				else if (unit.ToLower() == "kg/s")
				{
					resultM = integerValue;
				}
				else if (unit.ToLower() == "ton/s")
				{
					resultM = integerValue * kilo;
				}
				else if (unit.ToLower() == "g/h")
				{
					resultM = (integerValue / kilo) / secondsPerHour;
				}
				else if (unit.ToLower() == "kg/h")
				{
					resultM = integerValue / secondsPerHour;
				}
				else if (unit.ToLower() == "ton/h")
				{
					resultM = (integerValue * kilo) / secondsPerHour;
				}
				else
				{
					result = 0;
					return false;
				}
			}
			else
			{
				// With no unit the number is in the display unit, which is the ton factor over the
				// hour unit's factor.
				resultM = integerValue / this.ConversionFactor;
			}

			result = resultM;
			return true;
		}

		public string Symbol
		{
			get { return m_massUnit.Symbol + "/" + m_timeUnit.Symbol; }
		}

		/// <summary>
		/// The ratio of the mass and time factors, used both by Format and by parsing text that has
		/// no unit.
		/// </summary>
		public double ConversionFactor
		{
			get { return m_massUnit.ConversionFactor / m_timeUnit.ConversionFactor; }
		}
	}
}
