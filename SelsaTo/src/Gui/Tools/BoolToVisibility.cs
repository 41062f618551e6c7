/*
 * Two WPF value converters that turn a bool into a display string and back.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace SelsaTo.Gui.Tools
{
  public class BoolToVisibility : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Null or any value that is not a bool gives "Hidden"; only true gives "Visible".
      bool? bvalue = value as bool?;
      if (bvalue != null && bvalue.Value == true)
      {
        return "Visible";
      }
      return "Hidden";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Only the exact string "Hidden" maps back to false; null or any other value gives true.
      if (value as string == "Hidden")
      {
        return false;
      }
      return true;
    }
  }

  public class BoolToString : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      bool? bvalue = value as bool?;
      if (bvalue != null && bvalue.Value == true)
      {
        return "True";
      }
      return "False";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Only "False" maps back to false; any other value, null included, gives true.
      if (value as string == "False")
      {
        return false;
      }
      return true;
    }
  }

}
