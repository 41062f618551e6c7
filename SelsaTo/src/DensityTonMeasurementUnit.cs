/*
 * Handles density shown in tons per cubic metre, taking the symbol and factor from
 * MassTonMeasuremntUnit and LengthMeterMeasuremntUnit. Format multiplies by ConversionFactor.
 * TryParse reads the longest numeric prefix, maps one of five fixed unit strings, matched in any
 * case, to kg/m^3, and otherwise fails.
 */
using SpaceClaim.Api.V251;

namespace SelsaTo
{
	/// <summary>
	/// Helper class to handle adding unit to numerical entry fields.
	/// </summary>
	public class DensityTonMeasurementUnit : INumericPresentation
	{
		LengthMeterMeasuremntUnit m_lengthUnit;
		MassTonMeasuremntUnit m_massUnit;

		public DensityTonMeasurementUnit()
		{
			m_lengthUnit = new LengthMeterMeasuremntUnit();
			m_massUnit = new MassTonMeasuremntUnit();
		}

		public string Format(double d)
		{
			return UnitHelper.Format(d * this.ConversionFactor,
				m_massUnit.Symbol + "/" + m_lengthUnit.Symbol + "^3");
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

			// Three separate factors of 1000 keep each branch readable as its unit: grams to
			// kilograms, tons to kilograms, and per millimetre to per metre.
			double kilo = 1000;
			double ton = 1000;
			double inverseMilli = 1000;

			unit = unit.Trim();
			if (unit.Length > 0)
			{
				if (unit.ToLower() == "g/mm^3")
				{
					// 1 g/mm^3 is 0.001 kg per 1e-9 m^3, which is 1e6 kg/m^3; this line yields
					// integerValue * 1e6.
					resultM = integerValue / kilo * inverseMilli * inverseMilli * inverseMilli;
				}
				else if (unit.ToLower() == "kg/m^3")
				{
					resultM = integerValue;
				}
				else if (unit.ToLower() == "ton/m^3")
				{
					resultM = integerValue * ton;
				}
				else if (unit.ToLower() == "ton/mm^3")
				{
					resultM = integerValue * ton * inverseMilli * inverseMilli * inverseMilli;
				}
				else if (unit.ToLower() == "kg/mm^3")
				{
					resultM = integerValue * inverseMilli * inverseMilli * inverseMilli;
				}
				else
				{
					result = 0;
					return false;
				}
			}
			else
			{
				// A bare number is in ton/m^3: the factor is 0.001 / 1 = 0.001, so entering 7.85
				// gives 7850.
				resultM = integerValue / (m_massUnit.ConversionFactor / m_lengthUnit.ConversionFactor);
			}

			result = resultM;
			return true;
		}

		public string Symbol
		{
			get { return m_massUnit.Symbol + "/" + m_lengthUnit.Symbol + "^3"; }
		}

		public double ConversionFactor
		{
			// 0.001 / 1 = 0.001, so Format shows 7850 as 7.85 followed by ton/m^3.
			get { return m_massUnit.ConversionFactor / m_lengthUnit.ConversionFactor; }
		}
	}
}
