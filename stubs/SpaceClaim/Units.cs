// Stands in for the CAD host's API (SpaceClaim.Api.V251): the units a document shows values in, with symbols and
// conversion factors from SI; written from the add-in's callers only.
using System;
using System.Globalization;

namespace SpaceClaim.Api.V251
{
    /// <summary>
    /// Turns SI values into text and back.
    /// </summary>
    public interface INumericPresentation
    {
        /// <summary>The SI value as text.</summary>
        string Format(double value);

        /// <summary>Reads text as an SI value; false when it is not a number.</summary>
        bool TryParse(string text, out double value);
    }

    /// <summary>
    /// A display unit: shown value = SI value * ConversionFactor, followed by Symbol.
    /// </summary>
    public sealed class MeasurementUnit : INumericPresentation
    {
        internal MeasurementUnit(string symbol, double conversionFactor)
        {
            Symbol = symbol;
            ConversionFactor = conversionFactor;
        }

        /// <summary>Plain numbers without a unit.</summary>
        public static INumericPresentation System { get; } = new MeasurementUnit("", 1.0);

        /// <summary>The unit's symbol.</summary>
        public string Symbol { get; }

        /// <summary>Display units per SI unit.</summary>
        public double ConversionFactor { get; }

        /// <summary>The SI value in this unit, with the symbol.</summary>
        public string Format(double value)
        {
            return (value * ConversionFactor).ToString("0.######", CultureInfo.CurrentCulture) + Symbol;
        }

        /// <summary>Reads a number in this unit (the symbol may follow) as an SI value.</summary>
        public bool TryParse(string text, out double value)
        {
            value = 0;
            if (text == null)
            {
                return false;
            }
            string s = text.Trim();
            if (Symbol.Length > 0 && s.EndsWith(Symbol, StringComparison.OrdinalIgnoreCase))
            {
                s = s.Substring(0, s.Length - Symbol.Length).Trim();
            }
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out double shown))
            {
                return false;
            }
            value = shown / ConversionFactor;
            return true;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Symbol;
        }
    }

    /// <summary>
    /// The units of a document: millimetres, degrees, kilograms and cubic millimetres.
    /// </summary>
    public sealed class Units
    {
        internal Units()
        {
        }

        /// <summary>Length unit.</summary>
        public MeasurementUnit Length { get; } = new MeasurementUnit("mm", 1000.0);

        /// <summary>Angle unit.</summary>
        public MeasurementUnit Angle { get; } = new MeasurementUnit("°", 180.0 / Math.PI);

        /// <summary>Mass unit.</summary>
        public MeasurementUnit Mass { get; } = new MeasurementUnit("kg", 1.0);

        /// <summary>Volume unit.</summary>
        public MeasurementUnit Volume { get; } = new MeasurementUnit("mm³", 1e9);
    }
}
