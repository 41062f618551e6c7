/*
 * Converts linear stiffness between the stored number and text of the form value
 * force-unit/length-unit. The force part comes from a ForceMeasurementUnit built on the same
 * Units, and the length part comes from Units.Length. Format scales the value by the force factor
 * over the length factor and joins the two symbols with a slash. TryParse reads the number, then
 * either takes a bare number in the display units or resolves each named unit on its own.
 */
using SpaceClaim.Api.V251;
using System;
using System.Web;

namespace SelsaTo
{
	/// <summary>
	/// Helper class to handle adding unit to numerical entry fields.
	/// </summary>
	public class LinearElasticityMeasurementUnit : INumericPresentation
	{
		private Units m_units;
		private ForceMeasurementUnit m_force;

		public LinearElasticityMeasurementUnit(Units units)
		{
			m_units = units;
			m_force = new ForceMeasurementUnit(units);
		}

		public string Format(double d)
		{
			MeasurementUnit length = m_units.Length;
			return UnitHelper.Format(d * (double)m_force.ConversionFactor / length.ConversionFactor,
				m_force.Symbol + "/" + length.Symbol);
		}

		public bool TryParse(string s, out double result)
		{
			int integerLength = 0;
			double integerValue = 0;
			// Keeps the longest prefix that parses as a number; the rest, trimmed, is split on
			// slashes, and more than one slash fails.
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
			string[] unitsCombined = s.Substring(integerLength, s.Length - integerLength).Trim()
				.Split('/');

			if (unitsCombined.Length > 2)
			{
				result = 0;
				return false;
			}

			double conversionLength, conversionForce;

			if (unitsCombined.Length == 1)
			{
				if (unitsCombined[0] == "")
				{
					// A bare number is in display units: dividing 1/force factor by 1/length
					// factor gives length factor over force factor, which undoes Format.
					conversionLength = 1 / m_units.Length.ConversionFactor;
					conversionForce = 1 / m_force.ConversionFactor;
					result = integerValue * conversionForce / conversionLength;
					return true;
				}
				// Unit text with no slash is rejected.
				result = 0;
				return false;

			}
			unitsCombined[0] = unitsCombined[0].Trim();
			unitsCombined[1] = unitsCombined[1].Trim();
			// Each named unit is parsed as "1" plus its text, and that parser's value for one unit
			// is used as its factor; the length comes after the slash, the force before it.
			if (!m_units.Length.TryParse("1" + unitsCombined[1], out conversionLength))
			{
				result = 0;
				return false;
			}
			if (!m_force.TryParse("1" + unitsCombined[0], out conversionForce))
			{
				result = 0;
				return false;
			}

			result = integerValue * conversionForce / conversionLength;
			return true;
		}
	}
}
