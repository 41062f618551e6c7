// Stand-in for the AutoCompleteBox of the WPF Toolkit (assembly System.Windows.Controls.Input.Toolkit).
// A text box whose text filters the items of ItemsSource into a drop-down list; picking an item from
// the list selects it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Tells whether an item matches the search text.
    /// </summary>
    public delegate bool AutoCompleteFilterPredicate<T>(string search, T item);

    /// <summary>
    /// How an <see cref="AutoCompleteBox"/> matches its items against the text.
    /// </summary>
    public enum AutoCompleteFilterMode
    {
        /// <summary><see cref="AutoCompleteBox.ItemFilter"/> decides.</summary>
        Custom,
    }

    /// <summary>
    /// A text box that offers the items matching its text in a drop-down list.
    /// </summary>
    public class AutoCompleteBox : Control
    {
        private readonly Grid m_root;
        private readonly TextBox m_textBox;
        private readonly Popup m_popup;
        private readonly ListBox m_list;
        private bool m_committing;

        /// <summary>
        /// Creates an empty box.
        /// </summary>
        public AutoCompleteBox()
        {
            m_textBox = new TextBox();
            m_list = new ListBox { MaxHeight = 200 };
            m_popup = new Popup { Child = m_list, PlacementTarget = m_textBox, Placement = PlacementMode.Bottom, StaysOpen = false };
            m_root = new Grid();
            m_root.Children.Add(m_textBox);
            m_root.Children.Add(m_popup);
            AddVisualChild(m_root);

            m_textBox.TextChanged += (s, e) => UpdateDropDown();
            m_textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            m_list.PreviewMouseLeftButtonUp += (s, e) => Commit();
            m_list.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    Commit();
                    e.Handled = true;
                }
            };
        }

        /// <summary>
        /// The items to search.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }

        /// <summary>
        /// The item last picked from the drop-down list.
        /// </summary>
        public object SelectedItem { get; private set; }

        /// <summary>
        /// The filter used when <see cref="FilterMode"/> is <see cref="AutoCompleteFilterMode.Custom"/>.
        /// </summary>
        public AutoCompleteFilterPredicate<object> ItemFilter { get; set; }

        /// <summary>
        /// How items are matched against the text.
        /// </summary>
        public AutoCompleteFilterMode FilterMode { get; set; }

        /// <summary>
        /// The name of the item property whose value is the item's text; null means the item's ToString.
        /// </summary>
        public string ValueMemberPath { get; set; }

        /// <summary>
        /// Raised when an item is picked.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;

        private string TextOf(object item)
        {
            if (item == null)
                return string.Empty;
            if (!string.IsNullOrEmpty(ValueMemberPath))
            {
                var property = item.GetType().GetProperty(ValueMemberPath);
                if (property != null)
                    return Convert.ToString(property.GetValue(item, null)) ?? string.Empty;
            }
            return item.ToString() ?? string.Empty;
        }

        private bool Matches(string search, object item)
        {
            if (FilterMode == AutoCompleteFilterMode.Custom)
                return ItemFilter == null || ItemFilter(search, item);
            return TextOf(item).StartsWith(search, StringComparison.CurrentCultureIgnoreCase);
        }

        private void UpdateDropDown()
        {
            if (m_committing)
                return;
            string search = m_textBox.Text;
            List<object> matches = string.IsNullOrEmpty(search) || ItemsSource == null
                ? new List<object>()
                : ItemsSource.Cast<object>().Where(item => Matches(search, item)).ToList();
            m_list.DisplayMemberPath = ValueMemberPath;
            m_list.ItemsSource = matches;
            m_popup.MinWidth = m_textBox.ActualWidth;
            m_popup.IsOpen = matches.Count > 0;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!m_popup.IsOpen)
                return;
            if (e.Key == Key.Down)
            {
                m_list.SelectedIndex = Math.Min(m_list.SelectedIndex + 1, m_list.Items.Count - 1);
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                m_list.SelectedIndex = Math.Max(m_list.SelectedIndex - 1, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                Commit();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                m_popup.IsOpen = false;
                e.Handled = true;
            }
        }

        private void Commit()
        {
            object item = m_list.SelectedItem;
            m_popup.IsOpen = false;
            if (item == null)
                return;

            m_committing = true;
            m_textBox.Text = TextOf(item);
            m_textBox.CaretIndex = m_textBox.Text.Length;
            m_committing = false;

            object old = SelectedItem;
            if (Equals(old, item))
                return;
            SelectedItem = item;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent,
                old == null ? new object[0] : new[] { old }, new[] { item }));
        }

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
