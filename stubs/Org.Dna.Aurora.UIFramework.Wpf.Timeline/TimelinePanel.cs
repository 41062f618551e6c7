// Stand-in for the item layout of the WPF timeline library Org.Dna.Aurora.UIFramework.Wpf.Timeline:
// the panel that places the timeline's items, one row per DisplayOrder below a header band.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Org.Dna.Aurora.UIFramework.Wpf.Timeline
{
    /// <summary>
    /// Places each visible item at the offset of its Start, as wide as its span (an instant gets a small
    /// fixed width centred on it), in the row of its DisplayOrder. Rows are the distinct DisplayOrders
    /// of the visible items in ascending order.
    /// </summary>
    internal class TimelinePanel : Panel
    {
        private const double HeaderHeight = 16;
        private const double RowHeight = 18;
        private const double InstantWidth = 10;

        private Dictionary<int, int> m_rows = new Dictionary<int, int>();

        /// <inheritdoc/>
        protected override Size MeasureOverride(Size availableSize)
        {
            var owner = ItemsControl.GetItemsOwner(this) as TimelineControl;
            if (owner == null)
                return new Size();
            owner.ItemsHost = this;

            m_rows = InternalChildren.OfType<TimelineItem>()
                .Where(item => item.Visibility != Visibility.Collapsed)
                .Select(item => item.DisplayOrder).Distinct().OrderBy(order => order)
                .Select((order, row) => new { order, row }).ToDictionary(x => x.order, x => x.row);

            double width = owner.MaximumDate.HasValue ? Timeline.DateToOffset(owner.MaximumDate.Value, owner) : 0;
            foreach (UIElement child in InternalChildren)
            {
                Rect place = Place(child, owner);
                child.Measure(place.Size);
                width = Math.Max(width, place.Right);
            }
            return new Size(width, HeaderHeight + m_rows.Count * RowHeight);
        }

        /// <inheritdoc/>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var owner = ItemsControl.GetItemsOwner(this) as TimelineControl;
            foreach (UIElement child in InternalChildren)
                child.Arrange(owner == null ? new Rect() : Place(child, owner));
            return finalSize;
        }

        private Rect Place(UIElement child, TimelineControl owner)
        {
            var item = child as TimelineItem;
            int row;
            if (item == null || item.Visibility == Visibility.Collapsed || !m_rows.TryGetValue(item.DisplayOrder, out row))
                return new Rect();

            double start = Timeline.DateToOffset(item.Start, owner);
            double width = Timeline.DateToOffset(item.End, owner) - start;
            if (width < InstantWidth)
            {
                start -= (InstantWidth - width) / 2;
                width = InstantWidth;
            }
            return new Rect(Math.Max(0, start), HeaderHeight + row * RowHeight + 1, width, RowHeight - 2);
        }
    }
}
