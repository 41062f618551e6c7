// Stand-in for the ColorPicker of Xceed's Extended WPF Toolkit (assembly Xceed.Wpf.Toolkit). A button
// shows the selected colour; pressing it opens a palette of colours to pick from.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A control to pick a colour from a palette.
    /// </summary>
    public class ColorPicker : Control
    {
        /// <summary>
        /// This stub offers only these sixteen fixed colours; the Xceed ColorPicker also shows
        /// standard and recent colours and has an advanced mode for choosing any colour.
        /// </summary>
        private static readonly Color[] s_palette =
        {
            Colors.Black, Colors.DimGray, Colors.Gray, Colors.White,
            Colors.Red, Colors.Orange, Colors.Yellow, Colors.Brown,
            Colors.Green, Colors.LimeGreen, Colors.Cyan, Colors.Teal,
            Colors.Blue, Colors.Navy, Colors.Purple, Colors.Magenta,
        };

        private readonly Grid m_root;
        private readonly ToggleButton m_button;
        private readonly Border m_swatch;
        private readonly Popup m_popup;
        private Color m_selectedColor = Colors.Black;

        /// <summary>
        /// Creates the picker with black selected.
        /// </summary>
        public ColorPicker()
        {
            m_swatch = new Border { Width = 32, Height = 14, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Background = new SolidColorBrush(m_selectedColor) };
            m_button = new ToggleButton { Content = m_swatch, HorizontalContentAlignment = HorizontalAlignment.Left, Padding = new Thickness(2) };

            var palette = new UniformGrid { Columns = 4 };
            foreach (Color color in s_palette)
            {
                var swatch = new Button { Width = 20, Height = 20, Margin = new Thickness(1), Background = new SolidColorBrush(color) };
                swatch.Click += (s, e) =>
                {
                    SelectedColor = color;
                    m_popup.IsOpen = false;
                };
                palette.Children.Add(swatch);
            }
            m_popup = new Popup
            {
                Child = new Border { Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = palette },
                PlacementTarget = m_button,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
            };
            m_button.SetBinding(ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("IsOpen") { Source = m_popup, Mode = System.Windows.Data.BindingMode.TwoWay });

            var root = new Grid();
            root.Children.Add(m_button);
            root.Children.Add(m_popup);
            AddVisualChild(root);
            m_root = root;
        }

        /// <summary>
        /// The selected colour. Setting a different colour raises <see cref="SelectedColorChanged"/>.
        /// </summary>
        public Color SelectedColor
        {
            get { return m_selectedColor; }
            // This is a plain property and not a dependency property, so XAML bindings to
            // SelectedColor cannot target it in this stub, unlike the Xceed control, which
            // registers a SelectedColorProperty.
            set
            {
                if (value == m_selectedColor)
                    return;
                Color old = m_selectedColor;
                m_selectedColor = value;
                m_swatch.Background = new SolidColorBrush(value);
                SelectedColorChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<Color>(old, value));
            }
        }

        /// <summary>
        /// Raised when the selected colour changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged;

        /// <inheritdoc/>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <inheritdoc/>
        protected override Visual GetVisualChild(int index)
        {
            return m_root;
        }

        /// <inheritdoc/>
        protected override Size MeasureOverride(Size constraint)
        {
            m_root.Measure(constraint);
            return m_root.DesiredSize;
        }

        /// <inheritdoc/>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            m_root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
