// Stand-in for the TimelineControl of the WPF timeline library Org.Dna.Aurora.UIFramework.Wpf.Timeline.
// An ItemsControl that lays its items out on a time axis: an item's Start and End (DateTime) give its
// horizontal extent (see Timeline.DateToOffset), its DisplayOrder its row, and IsCollapsed hides it.
// Items are read through bindings by those property names, so any item class that has them can be shown.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Org.Dna.Aurora.UIFramework.Wpf.Timeline
{
    /// <summary>
    /// A Gantt-like control that shows its items on a time axis inside a scroll viewer.
    /// </summary>
    public class TimelineControl : ItemsControl
    {
        private const string ScrollViewerPartName = "PART_ScrollViewer";

        private TimeSpan m_tickTimeSpan = TimeSpan.FromMinutes(1);
        private DateTime? m_minimumDate;
        private DateTime? m_maximumDate;

        static TimelineControl()
        {
            var scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer), ScrollViewerPartName);
            scrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scrollViewer.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            TemplateProperty.OverrideMetadata(typeof(TimelineControl), new FrameworkPropertyMetadata(new ControlTemplate(typeof(TimelineControl)) { VisualTree = scrollViewer }));
            ItemsPanelProperty.OverrideMetadata(typeof(TimelineControl), new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(TimelinePanel)))));
        }

        /// <summary>
        /// The time one tick of the axis stands for; a tick is <see cref="Timeline.TickWidth"/> pixels wide.
        /// </summary>
        public TimeSpan TickTimeSpan
        {
            get { return m_tickTimeSpan; }
            set
            {
                m_tickTimeSpan = value;
                RelayoutItems();
            }
        }

        /// <summary>
        /// The date at the left edge of the axis.
        /// </summary>
        public DateTime? MinimumDate
        {
            get { return m_minimumDate; }
            set
            {
                m_minimumDate = value;
                RelayoutItems();
            }
        }

        /// <summary>
        /// The last date of the axis.
        /// </summary>
        public DateTime? MaximumDate
        {
            get { return m_maximumDate; }
            set
            {
                m_maximumDate = value;
                RelayoutItems();
            }
        }

        /// <summary>
        /// The scroll viewer of the control's template; null until the template is applied.
        /// </summary>
        public ScrollViewer ScrollViewer { get; private set; }

        internal TimelinePanel ItemsHost { get; set; }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ScrollViewer = GetTemplateChild(ScrollViewerPartName) as ScrollViewer;
        }

        /// <inheritdoc/>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TimelineItem;
        }

        /// <inheritdoc/>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TimelineItem();
        }

        /// <inheritdoc/>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((TimelineItem)element).Bind(item);
        }

        private void RelayoutItems()
        {
            ItemsHost?.InvalidateMeasure();
        }
    }

    /// <summary>
    /// The container of one item on the time axis.
    /// </summary>
    internal class TimelineItem : ContentControl
    {
        public static readonly DependencyProperty StartProperty = DependencyProperty.Register(
            "Start", typeof(DateTime), typeof(TimelineItem), new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static readonly DependencyProperty EndProperty = DependencyProperty.Register(
            "End", typeof(DateTime), typeof(TimelineItem), new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static readonly DependencyProperty DisplayOrderProperty = DependencyProperty.Register(
            "DisplayOrder", typeof(int), typeof(TimelineItem), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static readonly DependencyProperty IsCollapsedProperty = DependencyProperty.Register(
            "IsCollapsed", typeof(bool), typeof(TimelineItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                (d, e) => ((TimelineItem)d).Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible));

        static TimelineItem()
        {
            // A block: a bordered bar, highlighted while its item is selected, with the item's name.
            var border = new FrameworkElementFactory(typeof(System.Windows.Controls.Border));
            border.SetValue(System.Windows.Controls.Border.BorderBrushProperty, System.Windows.Media.Brushes.SteelBlue);
            border.SetValue(System.Windows.Controls.Border.BorderThicknessProperty, new Thickness(1));
            border.SetBinding(System.Windows.Controls.Border.BackgroundProperty, new System.Windows.Data.Binding("IsSelected") { Converter = new SelectionBrushConverter() });
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Name"));
            text.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            border.AppendChild(text);
            TemplateProperty.OverrideMetadata(typeof(TimelineItem), new FrameworkPropertyMetadata(new ControlTemplate(typeof(TimelineItem)) { VisualTree = border }));
        }

        public DateTime Start => (DateTime)GetValue(StartProperty);

        public DateTime End => (DateTime)GetValue(EndProperty);

        public int DisplayOrder => (int)GetValue(DisplayOrderProperty);

        /// <summary>
        /// Reads the item's Start, End, DisplayOrder and IsCollapsed through one-way bindings.
        /// </summary>
        public void Bind(object item)
        {
            SetBinding(StartProperty, new System.Windows.Data.Binding("Start") { Source = item });
            SetBinding(EndProperty, new System.Windows.Data.Binding("End") { Source = item });
            SetBinding(DisplayOrderProperty, new System.Windows.Data.Binding("DisplayOrder") { Source = item });
            SetBinding(IsCollapsedProperty, new System.Windows.Data.Binding("IsCollapsed") { Source = item });
        }

        /// <summary>
        /// A press on the block goes to the item when it is clickable.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (DataContext is IClickableTimelineItem clickable)
                clickable.MouseDown(this, e);
        }

        private sealed class SelectionBrushConverter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value is bool selected && selected ? System.Windows.Media.Brushes.Orange : System.Windows.Media.Brushes.LightSteelBlue;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
