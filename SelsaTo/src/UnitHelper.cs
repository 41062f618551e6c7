/*
 * Converts doubles to and from display text for the program's unit presentations. Format renders a
 * bare number compactly and can append a unit symbol, while the TryParse overloads strip a symbol
 * or recognise special words before handing the text to a unit's own parser. The static properties
 * build an INumericPresentation for each quantity from the active window's Units when there is
 * one, and otherwise fall back to a fixed unit or to null. SafeFormat covers the null case by
 * formatting the bare number. Each property read creates a new presentation object from the units
 * current at that moment.
 */
using System;
using SpaceClaim.Api.V251;
using SelsaTo.Utils.Physics;

namespace SelsaTo
{
    public static class UnitHelper
    {
        /// <summary>
        /// Lets callers format with whatever the properties below return, including their null
        /// fallbacks, without checking first; a null unit yields the bare number with no symbol.
        /// </summary>
        public static string SafeFormat(this INumericPresentation unit, double value)
        {
            if (unit != null)
            {
                return unit.Format(value);
            }
            else
            {
                return Format(value);
            }
        }

        /// <summary>
        /// Single parameter is for coding configs in xml only. Where representation
        /// in grid do not need support of the units
        /// </summary>
        public static String Format(double d)
        {
            // Zero is handled separately; whole values print without a decimal part (42.0 gives
            // "42"), and other values use five significant digits, so 3.14159265 gives "3.1416"
            // and 0.0000001 gives "1e-07" after lowercasing.
            if (d == 0)
                return "0";
            else if (Double.IsInfinity(d) || Double.IsNaN(d))
                return d.ToString().ToLower();
            else if (((int)d) == d)
                return ((int)d).ToString();
            else
                return d.ToString("g5").ToLower();
        }

        /// <summary>
        /// Returns a string with double formatted as a string with a unit after it
        /// </summary>
        public static String Format(double d, String unit)
        {
            // Every symbol except the degree sign gets one separating space, so (2.5, "mm") gives
            // "2.5 mm" while (90, "°") gives "90°"; an empty symbol adds nothing.
            if (unit != "" && unit != "°")
                unit = " " + unit.Trim();

            return Format(d) + unit;
        }

        public static Boolean TryParse(String text, String unit, out Double value)
        {
            text = text.Trim();
            // Only a trailing symbol is removed: "12 mm" with "mm" leaves "12". Text without that
            // exact ending is passed on as it is, apart from trimming.
            if (text.EndsWith(unit))
            {
                text = text.Substring(0, text.Length - unit.Length).Trim();
            }

            return MeasurementUnit.System.TryParse(text, out value);
        }

        /// <summary>
        /// Tries, in order: a literal zero, infinity words, the unit's parser (or the system unit
        /// when unit is null), and finally true/false. The first three must also satisfy
        /// interval.InInterval. The boolean case returns before that check, giving 1 for true and
        /// -1 for false.
        /// </summary>
        public static Boolean TryParse(String value, INumericPresentation unit, out Double result, Interval interval)
        {
            Boolean parsed = false;
            value = value.Trim().ToLower();

            // Preprocess plus
            if (value.StartsWith("+"))
            {
                value = value.Substring(1);
            }

            result = 0;
            // Parse if it is literaly 0
            if (Double.TryParse(value, out result) && result == 0)
                parsed = true;

            // Resetting here means a failed zero probe and a zero both leave 0 for the later
            // branches to overwrite.
            result = 0;
            if (!parsed)
            {
                // Input is already lowercased and stripped of a leading "+", so "INF", "Infinity"
                // and "+inf" all reach the first branch.
                if (value.StartsWith("inf")
                    || value.StartsWith("+inf")
                    || value.StartsWith("∞"))
                {
                    result = Double.PositiveInfinity;
                    parsed = true;
                }
                else if (value.StartsWith("-inf")
                    || value.StartsWith("-∞"))
                {
                    result = Double.NegativeInfinity;
                    parsed = true;
                }
            }

            if (!parsed)
            {
                // The null branch is needed because LinearSpeed, AngularSpeed, Acceleration and
                // Density return null when no window is open.
                if (unit == null)
                {
                    parsed = MeasurementUnit.System.TryParse(value, out result);
                }
                else
                {
                    parsed = unit.TryParse(value, out result);
                }
            }

            //True/False convert to 1/-1
            if (!parsed)
            {
                Boolean val;
                parsed = Boolean.TryParse(value, out val);
                if (parsed)
                {
                    if (val) { result = 1; } else { result = -1; }
                    return true;
                }
            }
            return parsed && interval.InInterval(result);
        }

        /// <summary>
        /// Returns null when there is no active window or it has no Units; each window-dependent
        /// property below starts from this.
        /// </summary>
        private static Units GetUnits()
        {
            if (Window.ActiveWindow != null && Window.ActiveWindow.Units != null)
            {
                    return Window.ActiveWindow.Units;
            }

            return null;
        }

        public static INumericPresentation Angle
        {
            get
            {
                var units = GetUnits();
                if (units != null)
                {
                        return new AngleMeasurementUnit(units);
                }

                // Without a window, angles fall back to the fixed Degree presentation and lengths
                // to Millimeter.
                return new Degree();
            }
        }

        public static INumericPresentation LinearSpeed
        {
            get
            {
                var units = GetUnits();
                if (units != null)
                {
                        return new LinearSpeedMeasurementUnit(units);
                }

                // There is no default unit messages like this one: "Meter/Second". Return 'null'.
                return null;
            }
        }

        public static INumericPresentation AngularSpeed
        {
            get
            {
                var units = GetUnits();
                if (units != null)
                {
                        return new AngularSpeedMeasurementUnit(units);
                }

                // There is no default unit messages like this one: "Angle /  Second"(to agx in degrees/s). Return 'null'.
                return null;
            }
        }

        public static INumericPresentation Acceleration
        {
            get
            {
                Units units = GetUnits();
                if (units != null)
                    return new AccelerationMeasurementUnit(units);

                return null;
            }
        }

        public static INumericPresentation Length
        {
            get
            {
                var units = GetUnits();
                if (units != null)
                {
                    return new DistanceMeasurementUnit(units);
                }

                return new Millimeter();
            }
        }

        /// <summary>
        /// Time and Frequency do not depend on the window at all.
        /// </summary>
        public static INumericPresentation Time
        {
            get { return new Second(); }
        }

        public static INumericPresentation Frequency
        {
            get { return new Hz(); }
        }

        public static INumericPresentation Density
        {
            get
            {
                Units units = GetUnits();
                if (units != null)
                {
                    return new DensityMeasurementUnit(units);
                }
                return null;
            }
        }
    }
}
