/*
 * Implements INumericPresentation for many physical quantities, each turning a stored double into
 * display text and typed text back into a stored double. Format scales by a factor and passes the
 * result and a symbol to UnitHelper.Format. TryParse splits the input into the longest prefix that
 * parses as a number and a suffix, maps the suffix to a factor through a fixed table or through
 * the document's Units, and scales the number. Compound units such as speed, density and damping
 * split the suffix at '/' and parse "1" plus each part through a component presentation to get its
 * factor. Most classes read a bare number with no suffix in the same unit that Format displays.
 */
using System;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;

namespace SelsaTo
{
	
	/// <summary>
	/// A fixed unit that does not depend on the document; m_factor is the stored value of one
	/// displayed unit.
	/// </summary>
	public class SimpleUnit : INumericPresentation
	{
		private String m_symbol;
		private double m_factor;

		public SimpleUnit(String symbol, double factor)
		{
			m_symbol = symbol;
			m_factor = factor;
		}

		/// <summary>
		/// Divides out the factor: Millimeter (factor 0.001) shows 0.0125 as "12.5 mm".
		/// </summary>
		public String Format(double value)
		{
			return UnitHelper.Format(value / m_factor, m_symbol);
		}

		public Boolean TryParse(String text, out double value)
		{
			// Strips the symbol and parses, then multiplies by the factor, the inverse of Format:
			// "12.5 mm" becomes 0.0125.
			var parsed = UnitHelper.TryParse(text, m_symbol, out value);
			value = value * m_factor;
			return parsed;
		}
	}

	/// <summary>
	/// Angle presentation in degrees.
	/// </summary>
	public class Degree : SimpleUnit
	{
		/// <summary>
		/// The degree sign is appended with no space before it, since UnitHelper.Format exempts "°"
		/// from spacing.
		/// </summary>
		public Degree()
			: base("°", 0.017453292519943295)
		{
		}
	}

	/// <summary>
	/// Length presentation in millimeters.
	/// </summary>
	public class Millimeter : SimpleUnit
	{
		public Millimeter()
			: base("mm", 0.001)
		{
		}
	}

	/// <summary>
	/// Time presentation in seconds.
	/// </summary>
	public class Second : SimpleUnit
	{
		public Second()
			: base("s", 1.0)
		{
		}
	}

	/// <summary>
	/// Frequency is shown and parsed with no scaling. The "Hz" symbol is stripped only when it
	/// matches exactly at the end of the text.
	/// </summary>
	public class Hz : INumericPresentation
	{
		private String m_symbol = "Hz";

		public String Format(double value)
		{
			return UnitHelper.Format(value, m_symbol);
		}

		public Boolean TryParse(String text, out double value)
		{
			return UnitHelper.TryParse(text, m_symbol, out value);
		}
	}

    /// <summary>
    /// Every call goes through m_units.Angle, so the text follows the document's angle unit rather
    /// than a fixed one. Only Format lowercases.
    /// </summary>
    public class AngleMeasurementUnit : INumericPresentation
    {
        private Units m_units;

        public AngleMeasurementUnit(Units units)
        {
            m_units = units;
		}

        public String Format(double d)
        {
            return m_units.Angle.Format(d).ToLower();
        }

        public Boolean TryParse(String s, out double result)
        {
            return m_units.Angle.TryParse(s, out result);
        }
    }

	public class DensityMeasurementUnit : INumericPresentation
	{
        private Units m_units;
		private MeasurementUnit m_massUnit;
		private MeasurementUnit m_lengthUnit;
		private double m_volumeConversionFactor;

		/// <summary>
		/// The mass unit, the length unit and the cubed length factor are all taken from units
		/// once, here, rather than looked up on each call.
		/// </summary>
		public DensityMeasurementUnit(Units units)
		{
            m_units = units;
			m_massUnit = units.Mass;
			m_lengthUnit = units.Length;
			// The volume factor is the length factor cubed: a length factor of 1000 gives 1e9.
			m_volumeConversionFactor = Math.Pow(m_lengthUnit.ConversionFactor, 3);
		}

		public String Format(double d)
		{
			// The shown value is the stored value times the mass factor divided by the volume
			// factor. With factors 1 and 1000 for mass and length, 7850 is shown as 7.85e-06
			// followed by the mass symbol, "/", the length symbol and "^3".
			return UnitHelper.Format(d * m_massUnit.ConversionFactor / m_volumeConversionFactor, m_massUnit.Symbol + "/" + m_lengthUnit.Symbol + "^3");
		}

		public Boolean TryParse(String s, out double result)
		{
			Int32 index = 0;
			Double value = 0.0;
			// Tries every prefix of s as a number and keeps the last one that parses, which is the
			// longest, so "7850 kg/m^3" gives 7850 and leaves the rest as unit text. Empty text,
			// or text with no parseable prefix, leaves index at 0 and fails.
			for (int i = 1; i < s.Length + 1; i++)
			{
				if (Double.TryParse(s.Substring(0, i), out var Value))
				{
					index = i;
					value = Value;
				}
			}
			if (index == 0)
			{
				result = 0.0;
				return false;
			}

			String unit = s.Substring(index, s.Length - index).Trim();
			// More than one '/' is rejected; having no '/' is allowed only when nothing follows
			// the number.
			var units = unit.Split(new [] {'/'});
			if (units.Length > 2)
			{
				result = 0.0;
				return false;
			}
			
			double massFactor;
			double lenghtFactor;
			if (units.Length == 1)
			{
				// A bare number is in displayed units: the result is value times the volume factor
				// divided by the mass factor, the inverse of Format.
				if (units[0] == "")
				{
					massFactor = 1 / m_massUnit.ConversionFactor;
					lenghtFactor = 1 / m_volumeConversionFactor;
				}
				else
				{
					result = 0.0;
					return false;
				}
			}
			else
			{
				units[0] = units[0].Trim();
				units[1] = units[1].Trim();
				// Prefixing "1" lets the document's unit parse a lone symbol. The parsed result is
				// the stored value of one such unit: it multiplies the number for the mass and
				// divides it for the denominator, which is parsed as a length.
				if (!m_massUnit.TryParse("1" + units[0], out massFactor))
				{
					result = 0.0;
					return false;
				}
				if (!m_lengthUnit.TryParse("1" + units[1], out lenghtFactor))
				{
					result = 0.0;
					return false;
				}
			}

			result = value * massFactor / lenghtFactor;
			return true;
		}
	}

	public class VolumeMeasurementUnit : INumericPresentation
	{
        private Units m_units;
		private MeasurementUnit m_volumeUnit;

		/// <summary>
		/// Format multiplies by the document's volume factor, but TryParse knows only the fixed
		/// suffixes below.
		/// </summary>
		public VolumeMeasurementUnit(Units units)
		{
            m_units = units;
			m_volumeUnit = m_units.Volume;
		}

		public String Format(double d)
		{
			return UnitHelper.Format(d * m_volumeUnit.ConversionFactor, m_volumeUnit.Symbol);
		}

		public Boolean TryParse(String s, out double result)
		{
			Int32 index = 0;
			Double value = 0.0;
			for (int i = 1; i < s.Length + 1; i++)
			{
				if (Double.TryParse(s.Substring(0, i), out var Value))
				{
					index = i;
					value = Value;
				}
			}
			if (index == 0)
			{
				result = 0.0;
				return false;
			}

			String unit = s.Substring(index, s.Length - index);

			var factor = 0.0;
			unit = unit.Trim();
			if (unit.Length > 0)
			{
                string lowerUnit = unit.ToLower();
                // Suffixes are compared lowercased: the m^3 spellings keep the number, mm^3 scales
                // by 1e-9 (so "2000 mm^3" gives 2e-6), and anything else fails.
                if (lowerUnit=="m^3" || lowerUnit == "meter^3" || lowerUnit == "meters^3")
                {
					factor = value;
				}
                else if (lowerUnit == "mm^3")
                {
					factor = value * 1e-9;
				}
				else
				{
					result = 0.0;
					return false;
				}
			}
			else
			{
				// A bare number is taken as the stored value, without the volume factor that
				// Format applies.
				factor = value;
			}

			result = factor;
			return true;
		}
	}

	public class DistanceMeasurementUnit : INumericPresentation
	{
        private Units m_units;
		
		public DistanceMeasurementUnit(Units units)
		{
            m_units = units;
        }

        /// <summary>
        /// Finds the system's text for positive infinity, ignoring case. When other text follows it
        /// with no space, one space is inserted so that infinity and the length symbol do not run
        /// together. Text without that form comes back unchanged.
        /// </summary>
        private String InsertInfinitySpace(String value)
        {
            var valueUp = value.ToUpper();
            var infinity = MeasurementUnit.System.Format(Double.PositiveInfinity);
            int pos = valueUp.IndexOf(infinity.ToUpper(), 0);
            if (pos != -1 && value.Length > pos + infinity.Length && value[pos + infinity.Length] != ' ')
            {
                string first = value.Substring(0, pos);
                int left = pos + infinity.Length;
                string last = value.Substring(left, value.Length - left);
                return first + value.Substring(pos, infinity.Length) + " " + last;
            }
            return value;
        }

		public String Format(double d)
		{
            return InsertInfinitySpace(m_units.Length.Format(d));
        }

		public Boolean TryParse(String s, out double result)
		{
			// Parsing is left entirely to the document's length unit; only Format adjusts the
			// text.
			return m_units.Length.TryParse(s, out result);
		}
	}

	public class TimeMeasurementUnit : INumericPresentation
	{
		private Boolean m_defaultHz;

        /// <summary>
        /// The Units argument is not stored. defaultHz changes only how TryParse reads a bare
        /// number; values are stored and shown in seconds.
        /// </summary>
        public TimeMeasurementUnit(Units units, Boolean defaultHz = false)
		{
			m_defaultHz = defaultHz;
		}

		public String Format(double d)
		{

			return UnitHelper.Format(d, Symbol);
		}

		public Boolean TryParse(String s, out double result)
		{
			Int32 index = 0;
			Double value = 0.0;
			for (int i = 1; i < s.Length + 1; i++)
			{
				if (Double.TryParse(s.Substring(0, i), out var Value))
				{
					index = i;
					value = Value;
				}
			}
			if (index == 0)
			{
				result = 0.0;
				return false;
			}

			String unit = s.Substring(index, s.Length - index);

			var factor = 0.0;
			unit = unit.Trim();
			if (unit.Length > 0)
			{
                String lowerUnit = unit.ToLower();
                // Suffixes are converted to seconds: "ms" multiplies by 0.001 and the hour
                // spellings by 3600, so "1.5 h" gives 5400.
                if (lowerUnit == "s" || lowerUnit == "second" || lowerUnit == "seconds")
                {
					factor = value;
				}
                else if (lowerUnit == "ms")
                {
					factor = value * 0.001;
				}
                else if (lowerUnit == "frame" || lowerUnit == "frames" || lowerUnit == "#")
				{
					// Frames are divided by the simulation frequency of the dynamics objects
					// loaded from the active window's document, so 120 frames at 60 gives 2. This
					// branch reads Window.ActiveWindow.
					var objects = StructureUtils.LoadDynamicsObjects(Window.ActiveWindow.Document);
					factor = value / objects.SimWrapper.Frequency;
				}
                else if (lowerUnit == "hz" || lowerUnit == "hzs" || lowerUnit == "hertz")
				{
					// A frequency becomes its period, so "50 hz" gives 0.02. Zero is rejected,
					// since it has no finite period.
					if (value != 0)
					{
						factor = 1 / value;
					}
					else
					{
						result = 0.0;
						return false;
					}
				}
                else if (lowerUnit == "h" || lowerUnit == "hour" || lowerUnit == "hours")
				{
					factor = value * 3600;
				}
				else
				{
					result = 0.0;
					return false;
				}
			}
			else if (m_defaultHz)
			{
				// With defaultHz, a bare number is a frequency, so "50" gives 0.02. Because this
				// is floating-point division, a bare 0 gives an infinite period here instead of
				// failing.
				factor = 1 / value; //DefaultHz
			}
			else
			{
				factor = value;
			}

			result = factor;
			return true;
		}

		/// <summary>
		/// Symbol and ConversionFactor are read by the speed and acceleration classes to compose
		/// their symbols and to read bare numbers; a factor of 1 leaves time unscaled.
		/// </summary>
		public String Symbol { get { return "s"; } }
		public double ConversionFactor { get { return 1.0; } }
		
	}

    public class TimeHourMeasurementUnit : INumericPresentation
    {
        /// <summary>
        /// Seconds are stored but shown as hours: ConversionFactor 1/3600 turns 7200 into "2 h".
        /// Positive infinity is printed as "inf" with no symbol.
        /// </summary>
        public String Format(double d)
        {
            if (d == double.PositiveInfinity)
            {
                return "inf";
            }
            else
            {
                return UnitHelper.Format(d * ConversionFactor, Symbol);
            }            
        }

        public Boolean TryParse(String s, out double result)
        {
            Int32 index = 0;
            Double value = 0.0;
            for (int i = 1; i < s.Length + 1; i++)
            {
                if (Double.TryParse(s.Substring(0, i), out var Value))
                {
                    index = i;
                    value = Value;
                }
            }
            if (index == 0)
            {
                result = 0.0;
                return false;
            }

            String unit = s.Substring(index, s.Length - index);

            double factor = 0.0;
            unit = unit.Trim();
            if (unit.Length > 0)
            {
                String lowerUnit = unit.ToLower();

                if (lowerUnit == "s" || lowerUnit == "second" || lowerUnit == "seconds")
                {
					factor = value;
				}
                else if (lowerUnit == "ms")
				{
					factor = value * 0.001;
                }
                else if (lowerUnit == "frame" || lowerUnit == "frames" || lowerUnit == "#")
                {
                    // Unlike TimeMeasurementUnit, frames are read from the active simulation's
                    // document rather than the active window's.
                    var objects = StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document);
                    var fq = 1.0 / objects.SimWrapper.Frequency;
                    factor = value * fq;
                }
                else if (lowerUnit == "hz" || lowerUnit == "hzs" || lowerUnit == "hertz")
                {
                    if (value != 0)
                    {
                        factor = 1 / value;
                    }
                    else
                    {
                        result = 0.0;
                        return false;
                    }
                }
                else if (lowerUnit == "h" || lowerUnit == "hour" || lowerUnit == "hours")
                {
					factor = value * 3600;
                }
                else
                {
                    result = 0.0;
                    return false;
                }
            }
            else
            {
                // A bare number is in hours: dividing by 1/3600 turns "2" into 7200 seconds.
                factor = value / ConversionFactor;
            }

            result = factor;
            return true;
        }

        public String Symbol { get { return "h"; } }
        public double ConversionFactor
        {
            get { return 1.0 / 3600; }
        }
    }

    public class MassKgMeasuremntUnit : INumericPresentation
    {
        /// <summary>
        /// Kilograms are shown without scaling. TryParse also accepts ton (×1000) and g (÷1000) in
        /// any case, so "500 g" gives 0.5.
        /// </summary>
        public String Format(double d)
        {
            return UnitHelper.Format(d * ConversionFactor, Symbol);
        }

        public Boolean TryParse(String s, out double result)
        {
            Int32 index = 0;
            Double value = 0.0;
            for (int i = 1; i < s.Length + 1; i++)
            {
                if (Double.TryParse(s.Substring(0, i), out var Value))
                {
                    index = i;
                    value = Value;
                }
            }
            if (index == 0)
            {
                result = 0.0;
                return false;
            }

            String unit = s.Substring(index, s.Length - index);

            double factor = 0.0;
			var gramsPerKilogram = 1000.0;
			var ton = 1000.0;
			unit = unit.Trim();
            if (unit.Length > 0)
            {
                String lowerUnit = unit.ToLower();

                if (lowerUnit == "ton")
                {
                    factor = value * ton;
                }
                else if (lowerUnit == "kg")
                {
                    factor = value;
                }
                else if (lowerUnit == "g")
                {
                    factor = value / gramsPerKilogram;
                }
                else
                {
                    result = 0.0;
                    return false;
                }
            }
            else
            {
                factor = value / ConversionFactor;
            }

            result = factor;
            return true;
        }

        public String Symbol { get { return "kg"; } }
        public double ConversionFactor
        {
            get { return 1.0; }
        }
    }

    public class MassFlowHourMeasurementUnit : INumericPresentation
    {
        private TimeHourMeasurementUnit m_timeUnit;
        private MassKgMeasuremntUnit m_massUnit;
        private Units m_units;

        /// <summary>
        /// Kilograms per second are stored and kilograms per hour shown: ConversionFactor is 1 ÷
        /// (1/3600) = 3600, so 0.5 is shown as "1800 kg/h".
        /// </summary>
        public MassFlowHourMeasurementUnit(Units units)
        {
            m_timeUnit = new TimeHourMeasurementUnit();
            m_massUnit = new MassKgMeasuremntUnit();
            m_units = units;
        }

        public String Format(double d)
        {
            return UnitHelper.Format(d * ConversionFactor, m_massUnit.Symbol + "/" + m_timeUnit.Symbol);
        }

        public Boolean TryParse(String s, out double result)
        {
            Int32 index = 0;
            Double value = 0.0;
            for (int i = 1; i < s.Length + 1; i++)
            {
                if (Double.TryParse(s.Substring(0, i), out var Value))
                {
                    index = i;
                    value = Value;
                }
            }
            if (index == 0)
            {
                result = 0.0;
                return false;
            }

            String unit = s.Substring(index, s.Length - index);

            double factor = 0.0;
			var hour = 3600.0;
			var gramsPerKilogram = 1000.0;
			var ton = 1000.0;
			unit = unit.Trim();
            if (unit.Length > 0)
            {
                String lowerUnit = unit.ToLower();
                
                // Each suffix is converted to kg/s: "1800 kg/h" gives 0.5, "3 g/s" gives 0.003 and
                // "2 ton/h" gives 2000/3600 ≈ 0.556.
                if (lowerUnit == "g/s")
                {
                    factor = value / gramsPerKilogram;
                }
                else if (lowerUnit == "kg/s")
                {
                    factor = value;
                }
				else if (lowerUnit == "ton/s")
				{
                    factor = value * ton;
                }
                else if (lowerUnit == "g/h")
                {
                    factor = value / gramsPerKilogram / hour;
                }
                else if (lowerUnit == "kg/h")
                {
                    factor = value / hour;
                }
                else if (lowerUnit == "ton/h")
                {
                    factor = value * ton / hour;
                }
                else
                {
                    result = 0.0;
                    return false;
                }
            }
            else
            {
                // A bare number is read in kg/h, the inverse of Format: "1800" gives 0.5.
                factor = value / ConversionFactor;
            }

            result = factor;
            return true;
        }

        public String Symbol { get { return m_massUnit.Symbol + "/" + m_timeUnit.Symbol; } }
        public double ConversionFactor
        {
            get { return m_massUnit.ConversionFactor / m_timeUnit.ConversionFactor; }
        }
    }

    public class LinearSpeedMeasurementUnit : INumericPresentation
    {
		private Units m_units;
		private TimeMeasurementUnit m_time;

		/// <summary>
		/// The document's length unit over seconds. The time part is a private TimeMeasurementUnit,
		/// so the denominator accepts every time suffix that class knows, including frames and Hz.
		/// </summary>
		public LinearSpeedMeasurementUnit(Units units)
		{			
			m_units = units;
			m_time = new TimeMeasurementUnit(units);
		}

        public String Format(double d)
        {
            var length = m_units.Length;
            // Only the length part is scaled, since the time factor is 1.
            return UnitHelper.Format(length.ConversionFactor * d, length.Symbol + "/" + m_time.Symbol);
        }

        public Boolean TryParse(String s, out double result)
        {
            Int32 index = 0;
            double value = 0.0;
            for (int i = 1; i < s.Length + 1; i++)
            {
                if (Double.TryParse(s.Substring(0, i), out var Value))
                {
                    index = i;
                    value = Value;
                }
            }
            if (index == 0)
            {
                result = 0.0;
                return false;
            }

            String unit = s.Substring(index, s.Length - index);
            var units = unit.Trim().Split(new [] { '/' });
            if (units.Length > 2)
            {
                result = 0.0;
                return false;
            }

            double lenghtFactor;
            double timeFactor;
            if (units.Length == 1)
            {
                // A bare number is in displayed units: value × (1 / length factor) ÷ 1, the
                // inverse of Format.
                if (units[0] == "")
                {
                    var length = m_units.Length;
                    lenghtFactor = 1 / length.ConversionFactor;
                    timeFactor = 1 / m_time.ConversionFactor;
                }
                else
                {
                    result = 0.0;
                    return false;
                }
            }
            else
            {
                units[0] = units[0].Trim();
                units[1] = units[1].Trim();
                // Numerator and denominator each parse "1" plus their symbol to get the stored
                // size of one unit, so "5 mm/ms" becomes 5 × (stored value of 1 mm) ÷ 0.001.
                if (!m_units.Length.TryParse("1" + units[0], out lenghtFactor))
                {
                    result = 0.0;
                    return false;
                }
                if (!m_time.TryParse("1" + units[1], out timeFactor))
                {
                    result = 0.0;
                    return false;
                }
            }

            result = value * lenghtFactor / timeFactor;
            return true;
        }
    }

    public class AngularSpeedMeasurementUnit : INumericPresentation
    {
		private Units m_units;
		private TimeMeasurementUnit m_time;
        
		/// <summary>
		/// Follows the same pattern as the linear speed class, using the document's angle unit in
		/// place of length.
		/// </summary>
		public AngularSpeedMeasurementUnit(Units units)
		{
			m_units = units;
			m_time = new TimeMeasurementUnit(units);
		}
        
        public String Format(double d)
        {
            var angle = m_units.Angle;
            return UnitHelper.Format(angle.ConversionFactor * d, angle.Symbol + "/" + m_time.Symbol);
        }

        public Boolean TryParse(String s, out double result)
        {
            Int32 index = 0;
            Double value = 0.0;
            for (int i = 1; i < s.Length + 1; i++)
            {
                if (Double.TryParse(s.Substring(0, i), out var Value))
                {
                    index = i;
                    value = Value;
                }
            }
            if (index == 0)
            {
                result = 0.0;
                return false;
            }

            String unit = s.Substring(index, s.Length - index);
            var units = unit.Trim().Split(new [] { '/' });
            if (units.Length > 2)
            {
                result = 0.0;
                return false;
            }

            double angleFactor;
            double timeFactor;
            if (units.Length == 1)
            {
                if (units[0] == "")
                {
                    var angle = m_units.Angle;
                    angleFactor = 1 / angle.ConversionFactor;
                    timeFactor = 1 / m_time.ConversionFactor;
                }
                else if (units[0].ToLower() == "rpm")
                {
                    timeFactor = 60;
                    angleFactor = 2 * Math.PI;
                }
                else
                {
                    result = 0.0;
                    return false;
                }
            }
            else
            {
                units[0] = units[0].Trim();
                units[1] = units[1].Trim();
                // The angle is parsed through the document's angle unit and the time through the
                // private seconds-based parser.
                if (!m_units.Angle.TryParse("1" + units[0], out angleFactor))
                {
                    result = 0.0;
                    return false;
                }
                if (!m_time.TryParse("1" + units[1], out timeFactor))
                {
                    result = 0.0;
                    return false;
                }
            }

            result = value * angleFactor / timeFactor;
            return true;
        }
    }

    public class AccelerationMeasurementUnit : INumericPresentation
    {
        private Units m_units;
        private TimeMeasurementUnit m_time;

        public AccelerationMeasurementUnit(Units units)
        {
            m_units = units;
            m_time = new TimeMeasurementUnit(units);
        }

        /// <summary>
        /// The symbol is the length symbol over seconds squared; only the length factor scales the
        /// value.
        /// </summary>
        public String Format(double d)
        {
            var length = m_units.Length;
            return UnitHelper.Format(d * length.ConversionFactor, length.Symbol + "/" + m_time.Symbol + "²");
        }

        public Boolean TryParse(String s, out double result)
        {
            // result is set up front so that every early return of false leaves it at 0.
            result = 0;
            Int32 index = 0;
            Double value = 0.0;
            for (int i = 1; i < s.Length + 1; i++)
            {
                if (Double.TryParse(s.Substring(0, i), out var Value))
                {
                    index = i;
                    value = Value;
                }
            }
            if (index == 0)
            {
                return false;
            }

            String unit = s.Substring(index, s.Length - index);
            var units = unit.Trim().Split(new [] { '/' });

            // These defaults make a bare number the inverse of Format; the compound branch below
            // overwrites both.
            double lengthFactor = 1 / m_units.Length.ConversionFactor;
            double timeFactor = 1 / m_time.ConversionFactor;
            if (units.Length > 2)
            {
                return false;
            }
            else if (units.Length == 1)
            {
                if (units[0].Trim() != "")
                {
                    return false;
                }
            }
            else
            {
                String lengthString = units[0].Trim();
                String timeString = units[1].Trim();
                if (!m_units.Length.TryParse("1" + lengthString, out lengthFactor))
                {
                    return false;
                }
                String timeUnit;
                // The denominator must carry a square, written "²" or "^2", which is stripped
                // before the time parse. The time factor is squared at the end, so "2 m/ms^2"
                // gives 2 × (stored value of 1 m) ÷ 1e-6.
                if (timeString.EndsWith("²"))
                {
                    timeUnit = timeString.Substring(0, timeString.Length - 1);
                }
                else if (timeString.EndsWith("^2"))
                {
                    timeUnit = timeString.Substring(0, timeString.Length - 2);
                }
                else
                {
                    return false;
                }
                if (!m_units.Length.TryParse("1" + lengthString, out lengthFactor))
                {
                    return false;
                }
                if (!m_time.TryParse("1" + timeUnit, out timeFactor))
                {
                    result = 0.0;
                    return false;
                }
            }

            result = value * lengthFactor / (timeFactor * timeFactor);
            return true;
        }
    }

    public class ForceMeasurementUnit : INumericPresentation
	{
		/// <summary>
		/// Newtons are stored and shown with no scaling; the Units argument is not kept.
		/// </summary>
		public ForceMeasurementUnit(Units units)
		{			
		}

		public String Format(double d)
		{
			return UnitHelper.Format(d, Symbol);
		}

		public Boolean TryParse(String s, out double result)
		{
			Int32 index = 0;
			Double value = 0.0;
			for (int i = 1; i < s.Length + 1; i++)
			{
				if (Double.TryParse(s.Substring(0, i), out var Value))
				{
					index = i;
					value = Value;
				}
			}
			if (index == 0)
			{
				result = 0.0;
				return false;
			}

			String unit = s.Substring(index, s.Length - index);

			var factor = 0.0;
			unit = unit.Trim();
			if (unit.Length > 0)
			{
				// Suffixes are lowercased before comparison, so "kN" and "KN" both reach the ×1000
				// branch. Each imperial suffix multiplies by its own constant to give newtons, and
				// a bare number is taken as newtons.
				var lowerUnit = unit.ToLower();
				if (lowerUnit == "n" || lowerUnit == "newton" || lowerUnit == "newtons")
				{
					factor = value;
				}
				else if (lowerUnit == "mn")
				{
					factor = value * 1e-3;
				}
				else if (lowerUnit == "kn")
				{
					factor = value * 1000;
				}
				else if (lowerUnit == "lb")
				{
					factor = value * 4.4482216152605;
				}
				else if (lowerUnit == "pdl")
				{
					factor = value * 0.138255;				
				}
				else
				{
					result = 0.0;
					return false;
				}
			}
			else
			{
				factor = value;
			}

			result = factor;
			return true;
		}

		public String Symbol { get { return "N"; } }
		public double ConversionFactor { get { return 1.0; } }
	}

    public class TorqueMeasurementUnit : INumericPresentation
	{
		/// <summary>
		/// Follows the same pattern in newton-metres. The imperial spellings are accepted with or
		/// without '*', so "lbft" and "lb*ft" give the same result.
		/// </summary>
		public TorqueMeasurementUnit(Units units)
		{			
		}

		public String Format(double d)
		{
			return UnitHelper.Format(d, Symbol);
		}

		public Boolean TryParse(String s, out double result)
		{
			Int32 index = 0;
			Double value = 0.0;
			for (int i = 1; i < s.Length + 1; i++)
			{
				if (Double.TryParse(s.Substring(0, i), out var Value))
				{
					index = i;
					value = Value;
				}
			}
			if (index == 0)
			{
				result = 0.0;
				return false;
			}

			String unit = s.Substring(index, s.Length - index);

			var factor = 0.0;
			unit = unit.Trim();
			if (unit.Length > 0)
			{
				var lowerUnit = unit.ToLower();
				if (lowerUnit == "nm")
				{
					factor = value;
				}
				else if (lowerUnit == "mnm")
				{
					factor = value * 1e-3;
				}
				else if (lowerUnit == "knm")
				{
					factor = value * 1000;
				}
				else if (lowerUnit == "lbft" || lowerUnit == "lb*ft")
				{
					factor = value * 1.3558179483314003;
				}
				else if (lowerUnit == "lbin" || lowerUnit == "lb*in")
				{
					factor = value * 0.112984829;
				}
				else if (lowerUnit == "ozin" || lowerUnit == "oz*in")
				{
					factor = value * 0.00706155181;				
				}
				else
				{
					result = 0.0;
					return false;
				}
			}
			else
			{
				factor = value;
			}

			result = factor;
			return true;
		}

		public String Symbol { get { return "Nm"; } }
		public double ConversionFactor { get { return 1.0; } }
	}
	
    public class ImpulseMeasurementUnit : INumericPresentation
	{
		/// <summary>
		/// Newton-seconds: only ns, mns and kns (in any case) or no suffix are accepted. Its
		/// ConversionFactor of 1 is the one LinearDampingMeasurementUnit divides out.
		/// </summary>
		public ImpulseMeasurementUnit(Units units)
		{			
		}

		public String Format(double d)
		{
			return UnitHelper.Format(d, Symbol);
		}

		public Boolean TryParse(String s, out double result)
		{
			Int32 index = 0;
			Double value = 0.0;
			for (int i = 1; i < s.Length + 1; i++)
			{
				if (Double.TryParse(s.Substring(0, i), out var Value))
				{
					index = i;
					value = Value;
				}
			}
			if (index == 0)
			{
				result = 0.0;
				return false;
			}

			String unit = s.Substring(index, s.Length - index);

			var factor = 0.0;
			unit = unit.Trim();
			if (unit.Length > 0)
			{
				var lowerUnit = unit.ToLower();
				if (lowerUnit == "ns")
				{
					factor = value;
				}
				else if (lowerUnit == "mns")
				{
					factor = value * 1e-3;
				}
				else if (lowerUnit == "kns")
				{
					factor = value * 1000;
				}
				else
				{
					result = 0.0;
					return false;
				}
			}
			else
			{
				factor = value;
			}

			result = factor;
			return true;
		}

		public String Symbol { get { return "Ns"; } }
		public double ConversionFactor { get { return 1.0; } }
	}
	
    public class AngularImpulseMeasurementUnit : INumericPresentation
	{
		/// <summary>
		/// Follows the impulse pattern with nms, mnms and knms; AngularDampingMeasurementUnit uses
		/// it as its numerator.
		/// </summary>
		public AngularImpulseMeasurementUnit(Units units)
		{			
		}

		public String Format(double d)
		{
			return UnitHelper.Format(d, Symbol);
		}

		public Boolean TryParse(String s, out double result)
		{
			Int32 index = 0;
			Double value = 0.0;
			for (int i = 1; i < s.Length + 1; i++)
			{
				if (Double.TryParse(s.Substring(0, i), out var Value))
				{
					index = i;
					value = Value;
				}
			}
			if (index == 0)
			{
				result = 0.0;
				return false;
			}

			String unit = s.Substring(index, s.Length - index);

			var factor = 0.0;
			unit = unit.Trim();
			if (unit.Length > 0)
			{
				var lowerUnit = unit.ToLower();
				if (lowerUnit == "nms")
				{
					factor = value;
				}
				else if (lowerUnit == "mnms")
				{
					factor = value * 1e-3;
				}
				else if (lowerUnit == "knms")
				{
					factor = value * 1000;
				}
				else
				{
					result = 0.0;
					return false;
				}
			}
			else
			{
				factor = value;
			}

			result = factor;
			return true;
		}

		public String Symbol { get { return "Nms"; } }
		public double ConversionFactor { get { return 1.0; } }
	}

	/// <summary>
	/// Dimensional damping.
	/// </summary>
	public class LinearDampingMeasurementUnit : INumericPresentation
    {
		private Units m_units;
		private ImpulseMeasurementUnit m_impulse;
		
		/// <summary>
		/// Impulse over the document's length unit. The impulse part has fixed suffixes, while the
		/// length part follows the document.
		/// </summary>
		public LinearDampingMeasurementUnit(Units units)
		{			
			m_units = units;
			m_impulse = new ImpulseMeasurementUnit(units);
		}

        public String Format(double d)
        {
            var length = m_units.Length;
            // The shown value is the stored value divided by the length factor. With a length
            // factor of 1000, 5 is shown as 0.005 with the symbol "Ns/" plus the length symbol.
            return UnitHelper.Format(d * m_impulse.ConversionFactor / length.ConversionFactor, m_impulse.Symbol + "/" + length.Symbol);
        }

        public Boolean TryParse(String s, out double result)
        {
            Int32 index = 0;
            Double value = 0.0;
            for (int i = 1; i < s.Length + 1; i++)
            {
                if (Double.TryParse(s.Substring(0, i), out var Value))
                {
                    index = i;
                    value = Value;
                }
            }
            if (index == 0)
            {
                result = 0.0;
                return false;
            }

            String unit = s.Substring(index, s.Length - index);
            var units = unit.Trim().Split(new [] { '/' });
            if (units.Length > 2)
            {
                result = 0.0;
                return false;
            }

            double impulseFactor;
            double lengthFactor;
            if (units.Length == 1)
            {
                if (units[0] == "")
                {
                    var length = m_units.Length;
                    // A bare number gives value × length factor, the inverse of Format.
                    lengthFactor = 1 / length.ConversionFactor;
                    impulseFactor = 1 / m_impulse.ConversionFactor;
                }
                else
                {
                    result = 0.0;
                    return false;
                }
            }
            else
            {
                units[0] = units[0].Trim();
                units[1] = units[1].Trim();
                // The order is reversed from the speed classes: the length after '/' divides and
                // the impulse before it multiplies, so "5 Ns/mm" gives 5 ÷ (stored value of 1 mm).
                if (!m_units.Length.TryParse("1" + units[1], out lengthFactor))
                {
                    result = 0.0;
                    return false;
                }
                if (!m_impulse.TryParse("1" + units[0], out impulseFactor))
                {
                    result = 0.0;
                    return false;
                }
            }

            result = value * impulseFactor / lengthFactor;
            return true;
        }
    }

	/// <summary>
	/// Dimensional damping.
	/// </summary>
	public class AngularDampingMeasurementUnit : INumericPresentation
    {
		private Units m_units;
		private AngularImpulseMeasurementUnit m_impulse;

		/// <summary>
		/// Angular impulse over the document's angle unit, built the same way as the linear damping
		/// class.
		/// </summary>
		public AngularDampingMeasurementUnit(Units units)
		{			
			m_units = units;
			m_impulse = new AngularImpulseMeasurementUnit(units);
		}

        public String Format(double d)
        {
            var angle = m_units.Angle;
            // The shown value is the stored value divided by the document's angle factor, with the
            // symbol "Nms/" plus the angle symbol.
            return UnitHelper.Format(d * m_impulse.ConversionFactor / angle.ConversionFactor, m_impulse.Symbol + "/" + angle.Symbol);
        }

        public Boolean TryParse(String s, out double result)
        {
            Int32 index = 0;
            Double value = 0.0;
            for (int i = 1; i < s.Length + 1; i++)
            {
                if (Double.TryParse(s.Substring(0, i), out var Value))
                {
                    index = i;
                    value = Value;
                }
            }
            if (index == 0)
            {
                result = 0.0;
                return false;
            }

            String unit = s.Substring(index, s.Length - index);
            var units = unit.Trim().Split(new [] { '/' });
            if (units.Length > 2)
            {
                result = 0.0;
                return false;
            }

            double impulseFactor;
            double angleFactor;
            if (units.Length == 1)
            {
                if (units[0] == "")
                {
                    var angle = m_units.Angle;
                    // A bare number gives value × angle factor, the inverse of Format.
                    angleFactor = 1 / angle.ConversionFactor;
                    impulseFactor = 1 / m_impulse.ConversionFactor;
                }
                else
                {
                    result = 0.0;
                    return false;
                }
            }
            else
            {
                units[0] = units[0].Trim();
                units[1] = units[1].Trim();
                // The angle after '/' is parsed through the document's angle unit and divides; the
                // angular impulse before it multiplies.
                if (!m_units.Angle.TryParse("1" + units[1], out angleFactor))
                {
                    result = 0.0;
                    return false;
                }
                if (!m_impulse.TryParse("1" + units[0], out impulseFactor))
                {
                    result = 0.0;
                    return false;
                }
            }

            result = value * impulseFactor / angleFactor;
            return true;
        }
    }
}
