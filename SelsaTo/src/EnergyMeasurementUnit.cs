/*
 * Presents energy in joules with no scaling. Format appends J, and TryParse trims the text,
 * lowercases it, drops one trailing j and parses the rest, so "12 J" gives 12; the constructor
 * ignores units.
 */
using SpaceClaim.Api.V251;
using System;

namespace SelsaTo
{
	/// <summary>
	/// Helper class to handle adding unit to numerical entry fields.
	/// </summary>
	public class EnergyMeasurementUnit : INumericPresentation
	{
		public EnergyMeasurementUnit(Units units)
		{
		}

		public bool TryParse(string s, out double result)
		{
			s = s.Trim().ToLower();
			if (s.EndsWith("j"))
				s = s.Substring(0, s.Length - 1).Trim();

			return double.TryParse(s, out result);
		}

		public string Format(double d)
		{
			return UnitHelper.Format(d, this.Symbol);
		}

		public string Symbol
		{
			get { return "J"; }
		}

		public double ConversionFactor
		{
			get { return 1; }
		}
	}
}
