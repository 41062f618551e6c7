// Stand-in for the time-axis helpers, item interface and scrolling helpers of the WPF timeline library
// Org.Dna.Aurora.UIFramework.Wpf.Timeline.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Org.Dna.Aurora.UIFramework.Wpf.Timeline
{
    /// <summary>
    /// Converts between dates and horizontal offsets of a <see cref="TimelineControl"/>. The offset is
    /// measured in pixels from the control's minimum date; one <see cref="TimelineControl.TickTimeSpan"/>
    /// is <see cref="TickWidth"/> pixels.
    /// </summary>
    public static class Timeline
    {
        /// <summary>
        /// The width of one tick in pixels.
        /// </summary>
        internal const double TickWidth = 3000;

        /// <summary>
        /// The date at the left edge of the control's axis.
        /// </summary>
        public static DateTime? GetMinimumDate(TimelineControl timeline)
        {
            return timeline.MinimumDate;
        }

        /// <summary>
        /// The horizontal offset of a date; 0 when the control has no minimum date.
        /// </summary>
        public static double DateToOffset(DateTime date, TimelineControl timeline)
        {
            if (!timeline.MinimumDate.HasValue)
                return 0;
            return (date - timeline.MinimumDate.Value).Ticks / (double)timeline.TickTimeSpan.Ticks * TickWidth;
        }

        /// <summary>
        /// The date at a horizontal offset; the inverse of <see cref="DateToOffset"/>.
        /// </summary>
        public static DateTime OffsetToDate(double offset, TimelineControl timeline)
        {
            DateTime origin = timeline.MinimumDate ?? DateTime.MinValue;
            return origin + TimeSpan.FromTicks((long)Math.Round(offset / TickWidth * timeline.TickTimeSpan.Ticks));
        }
    }

    /// <summary>
    /// An item of a <see cref="TimelineControl"/> that reacts when its block is pressed.
    /// </summary>
    public interface IClickableTimelineItem
    {
        /// <summary>
        /// Called when a mouse button is pressed on the item's block.
        /// </summary>
        void MouseDown(object sender, MouseButtonEventArgs e);
    }

    /// <summary>
    /// Keeps the vertical offsets of two scroll viewers equal, so that two panes scroll together.
    /// </summary>
    public class ScrollViewerSyncer
    {
        private readonly ScrollViewer m_first;
        private readonly ScrollViewer m_second;

        /// <summary>
        /// Starts syncing the two viewers.
        /// </summary>
        public ScrollViewerSyncer(ScrollViewer first, ScrollViewer second)
        {
            m_first = first;
            m_second = second;
            m_first.ScrollChanged += (s, e) => Follow(m_second, m_first);
            m_second.ScrollChanged += (s, e) => Follow(m_first, m_second);
        }

        private static void Follow(ScrollViewer follower, ScrollViewer leader)
        {
            if (follower.VerticalOffset != leader.VerticalOffset)
                follower.ScrollToVerticalOffset(leader.VerticalOffset);
        }
    }

    /// <summary>
    /// Visual tree helpers.
    /// </summary>
    public static class WpfUtility
    {
        /// <summary>
        /// The first descendant of the given type, searching the visual tree level by level; null if none.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is T found)
                        return found;
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
