/*
 * Turns a numeric binding value into a Thickness with only the left side set, e.g. 12 becomes
 * (12,0,0,0); converting back yields null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SelsaTo.Gui
{
	public class LeftMarginConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return new Thickness(System.Convert.ToDouble(value), 0, 0, 0);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
