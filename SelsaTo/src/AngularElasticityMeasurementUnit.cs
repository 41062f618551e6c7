/*
 * Converts angular stiffness between the stored number and text of the form value
 * torque-unit/angle-unit. The torque part comes from a TorqueMeasurementUnit built on the same
 * Units, and the angle part comes from Units.Angle. Format scales the value by the torque factor
 * over the angle factor and joins the two symbols with a slash. TryParse reads the number, then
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
	public class AngularElasticityMeasurementUnit : INumericPresentation
	{
		private Units m_units;
		private TorqueMeasurementUnit m_torque;

		public AngularElasticityMeasurementUnit(Units units)
		{
			m_units = units;
			m_torque = new TorqueMeasurementUnit(units);
		}

		public string Format(double d)
		{
			MeasurementUnit angle = m_units.Angle;
			return UnitHelper.Format(d * (double)m_torque.ConversionFactor / angle.ConversionFactor,
				m_torque.Symbol + "/" + angle.Symbol);
		}

		public bool TryParse(string s, out double result)
		{
			int integerLength = 0;
			double integerValue = 0;
			// Keeps the longest prefix that parses as a number, so for "2.5x" the value is 2.5 and
			// "x" is left as unit text; empty input leaves the length at 0 and fails.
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

			double conversionAngle, conversionTorque;

			if (unitsCombined.Length == 1)
			{
				if (unitsCombined[0] == "")
				{
					// A bare number is in display units: dividing 1/torque factor by 1/angle
					// factor gives angle factor over torque factor, which undoes Format.
					conversionAngle = 1 / m_units.Angle.ConversionFactor;
					conversionTorque = 1 / m_torque.ConversionFactor;
					result = integerValue * conversionTorque / conversionAngle;
					return true;
				}
				result = 0;
				return false;

			}
			unitsCombined[0] = unitsCombined[0].Trim();
			unitsCombined[1] = unitsCombined[1].Trim();
			// Each named unit is parsed as "1" plus its text, and that parser's value for one unit
			// is used as its factor; the angle comes after the slash, the torque before it.
			if (!m_units.Angle.TryParse("1" + unitsCombined[1], out conversionAngle))
			{
				result = 0;
				return false;
			}
			if (!m_torque.TryParse("1" + unitsCombined[0], out conversionTorque))
			{
				result = 0;
				return false;
			}

			result = integerValue * conversionTorque / conversionAngle;
			return true;
		}
	}
}
