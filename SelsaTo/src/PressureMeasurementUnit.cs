/*
 * Presents pressure in pascals with no scaling. TryParse trims the text, lowercases it, removes
 * one trailing "pa" and parses the rest, so "101325 Pa" gives 101325. Format appends Pa, and the
 * constructor ignores units.
 */
using SpaceClaim.Api.V251;
using System;

namespace SelsaTo
{
	/// <summary>
	/// Helper class to handle adding unit to numerical entry fields.
	/// </summary>
	public class PressureMeasurementUnit : INumericPresentation
	{
		public PressureMeasurementUnit(Units units)
		{
		}

		public string Format(double d)
		{
			return UnitHelper.Format(d, this.Symbol);
		}

		public bool TryParse(string s, out double result)
		{
			s = s.Trim().ToLower();
			if (s.EndsWith("pa"))
				s = s.Substring(0, s.Length - 2).Trim();

			return double.TryParse(s, out result);
		}

		public string Symbol
		{
			get { return "Pa"; }
		}

		public double ConversionFactor
		{
			get { return 1.0; }
		}
	}
}
