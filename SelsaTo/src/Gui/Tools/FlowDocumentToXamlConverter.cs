using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace SelsaTo.Gui.Tools
{
  // We need to set the modifier of the class to public,
  // as both the client application and the library will access
  // and instantiate it.
  [ValueConversion(typeof(string), typeof(FlowDocument))]
  public class FlowDocumentToXamlConverter : IValueConverter
  {

    public object Convert(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
    {
      FlowDocument flowDocument = new FlowDocument();

      // the value at this point is the string returned
      // from the Value attribute.
      if (value != null)
      {
        // Throws if the string is not valid XAML or its root is not a FlowDocument. Null gives an
        // empty document.
        flowDocument = (FlowDocument)XamlReader.Parse((string)value);
      }

      #region Overrides
      // The same styling is forced in both directions, so saved XAML always carries these font and
      // colour settings whatever the source had.
      flowDocument.FontSize = 30;
      flowDocument.FontStyle = FontStyles.Italic;
      flowDocument.Foreground = Brushes.Red;
      flowDocument.TextAlignment = System.Windows.TextAlignment.Center;

      #endregion
      return flowDocument;
    }

    public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        return String.Empty;
      }

      FlowDocument fd = (FlowDocument)value;

      #region Overrides for  Conversion Logic
      fd.FontSize = 30;
      fd.FontStyle = FontStyles.Italic;
      fd.Foreground = Brushes.Red;
      fd.TextAlignment = System.Windows.TextAlignment.Center;

      #endregion

      return XamlWriter.Save(fd);
    }
  }
}
