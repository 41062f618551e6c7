/*
 * Converts a stored fraction to percent text for WPF binding and back. Convert multiplies by 100
 * and formats with a percent unit. ConvertBack parses the text within the percent interval and
 * divides by 100.
 */
namespace SelsaTo.BodyDistributionConverters
{
    using SpaceClaim.Api.V251;
    using System;
    using System.Windows.Data;

    public class FractionConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a boxed double: any other type makes the cast throw, and so does null.
        /// The parameter and culture are ignored.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // 0.1 -> 10%
            return UnitHelper.Format(
                (double)value * 100,
                "%");
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // 10% -> 0.1
            string stringValue = value.ToString();
            double result = 0.0;
            // For example, text meaning 10 percent parses to 10 and is returned as 0.1.
            if (UnitHelper.TryParse(stringValue, null, out result, Utils.Physics.Interval.PrecentInterval))
            {
                return result / 100;
            }
            else
            {
                // When parsing fails, null is handed back to the binding rather than a number.
                return null;
            }
        }
    }
}
