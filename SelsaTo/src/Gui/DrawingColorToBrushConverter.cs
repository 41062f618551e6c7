using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SelsaTo.Gui
{
    /// <summary>
    /// Turns a System.Drawing.Color into a WPF brush of the same colour, for the legend views.
    /// </summary>
    public class DrawingColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is System.Drawing.Color))
            {
                return Brushes.Transparent;
            }
            System.Drawing.Color color = (System.Drawing.Color)value;
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        /// <summary>
        /// One-way only; nothing is converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
