using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SelsaTo
{
    public class FMIControlUtils
    {
        /// <summary>
        /// Searches direct children only; if several match, the last matching ScrollViewer is
        /// returned, or null if none does.
        /// </summary>
        private static ScrollViewer FindScrollViewer(DependencyObject rootObject)
        {
            // Find ScrollViewer
            var childCount = VisualTreeHelper.GetChildrenCount(rootObject);
            ScrollViewer scroller = null;

            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(rootObject, i);
                // This is an exact type match, so subclasses of ScrollViewer are not found.
                if (child != null && child.GetType() == typeof(ScrollViewer))
                {
                    scroller = child as ScrollViewer;
                }
            }
            return scroller;
        }
        public static ItemsControl FindItemsControl(DependencyObject rootObject)
        {
            var sv = FindScrollViewer(rootObject);
            // Get ItemsControl from ScrollViewer
            return sv.Content as ItemsControl;
        }
        public static ListBox FindListBox(DependencyObject rootObject)
        {
            // Assumes the ListBox is the first visual child; otherwise null, and GetChild throws
            // if there are no children.
            var child = VisualTreeHelper.GetChild(rootObject, 0);
            return child as ListBox;
        }
        /// <summary>
        /// Returns the item count when no match is found, so a result equal to Items.Count means
        /// not found.
        /// </summary>
        public static int FindIndexOfRadioButton(ItemsControl itemsControl, FMITextBoxWithCallstring button)
        {
            int index = 0;
            foreach (var item in itemsControl.Items)
            {
                var stackPanel = item as StackPanel;
                // Only the first two children of each item are inspected; each item must be a
                // StackPanel with at least two visual children.
                for (int i = 0; i < 2; i++)
                {
                    var child = VisualTreeHelper.GetChild(stackPanel, i);
                    if (child.GetType() == typeof(FMITextBoxWithCallstring) && button.Callstring == (child as FMITextBoxWithCallstring).Callstring)
                    {
                        return index;
                    }
                }
                ++index;
            }
            return index;
        }
        /// <summary>
        /// This is really, really stupid, but all controls trying to figure out what they are
        /// inside of either a stackpanel or listbox seems to fail and return null.
        /// Therefore, we need to go through virtually everything, and save the results.
        /// </summary>
        public static void GetItemFromStackPanel<T>(StackPanel stackPanel, List<T> items) where T : DependencyObject
        {
            int childCount = VisualTreeHelper.GetChildrenCount(stackPanel);

            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(stackPanel, i);
                // This is an exact type match, so subclasses of T are skipped; nested StackPanels
                // are searched recursively.
                if (child.GetType() == typeof(T))
                {
                    items.Add(child as T);
                }
                else if (child.GetType() == typeof(StackPanel))
                {
                    GetItemFromStackPanel(child as StackPanel, items);
                }
            }
        }
        public static ICollection<T> GetItemsFromItemsControlChildElement<T>(DependencyObject rootObject) where T : DependencyObject
        {
            /* Find titles at index 0 (next enum)
              0 will be a border, and not a ScrollViewer if its the settings panel. */
            List<T> items = new List<T>();
            ListBox listBox = FindListBox(rootObject);
            if (listBox == null)
            {
                return items;
            }
            // Items that are not StackPanels are skipped.
            foreach (var item in listBox.Items)
            {
                var stackPanel = item as StackPanel;
                if (stackPanel != null)
                {
                    GetItemFromStackPanel(stackPanel, items);
                }
            }
            return items;
        }
    }
}
