/*
 * A UserControl around a templated ListBox, which is looked up each time as the control's first
 * visual child. Once the template is applied, it translates the TextBlocks inside the ListBox's
 * StackPanel items through the callstring map. On that first pass it also hooks the ListBox's
 * selection change and re-raises it as this control's bubbling SelectionChanged event. Callers can
 * select an item by callstring without raising that event, and can read back the selected
 * callstring.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace SelsaTo
{
    public class GeneratedFMIList : UserControl
    {

        /// <summary>
        /// Bubble routing lets ancestors of this control handle the re-raised selection change; the
        /// event's source is the inner ListBox, not this control.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent =
               EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble,
               typeof(RoutedEventHandler), typeof(GeneratedFMIList));

        public static readonly DependencyProperty PreTextProperty =
            DependencyProperty.Register("PreText", typeof(string), typeof(GeneratedFMIList),
                new PropertyMetadata(""));

        /// <summary>
        /// Keeps UpdateComponent from attaching the ListBox handler more than once. It is set
        /// whether or not a ListBox was found, so attaching is tried only on the first call.
        /// </summary>
        bool m_addedCallback = false;

        /// <summary>
        /// Translates a callstring into a displayed string, if a translation exists.
        /// </summary>
        private static string Translate(string source)
        {
            if (CallTree.GetOrCreateStringMap().ContainsKey(source))
            {
                return CallTree.GetOrCreateStringMap()[source];
            }
            return source;
        }

        public GeneratedFMIList()
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
        }

        private void lb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaiseSelectionChangedEvent(sender);
        }

        /// <summary>
        /// This function is meant to update all ui text to the new translation (most of the semi-hard coded ui uses callstrings for titles and translations)
        /// </summary>
        public void UpdateComponent()
        {
            // Find text blocks
            var textBlocks = FMIControlUtils.GetItemsFromItemsControlChildElement<TextBlock>(this);

            if (!m_addedCallback)
            {
                var listBox = FMIControlUtils.FindListBox(this);
                if (listBox != null)
                {
                    listBox.SelectionChanged += lb_SelectionChanged;
                }
                m_addedCallback = true;
            }

            // Check if there was text
            if (textBlocks != null)
            {
                // Update translation for each title
                foreach (var block in textBlocks)
                {
                    // The text is overwritten in place, so a later call looks up the already
                    // translated text, which stays as it is unless it is itself a key in the map.
                    block.Text = Translate(block.Text);
                }
            }
        }

        public void SelectWithCallstring(string callstring)
        {
            ListBox lb = FMIControlUtils.FindListBox(this);
            if (lb == null)
            {
                return;
            }
            foreach (DependencyObject item in lb.Items)
            {
                var item2 = item as FMITextBoxWithCallstring;
                // Only the part after the first '.' is compared, so "Panel.Open" matches "Open";
                // with no dot, IndexOf gives -1 and the whole callstring is compared. The loop
                // does not stop at a match.
                if (item2 != null && item2.Callstring.Substring(item2.Callstring.IndexOf('.') + 1) == callstring)
                {
                    // Do not trigger the callback event for this selection change
                    lb.SelectionChanged -= lb_SelectionChanged;
                    // Detaching around the assignment keeps a programmatic selection from
                    // re-raising SelectionChanged; the handler is re-added even if UpdateComponent
                    // never attached it.
                    lb.SelectedItem = item;
                    lb.SelectionChanged += lb_SelectionChanged;
                }
            }
        }

        public string GetSelectedCallstring()
        {
            ListBox lb = FMIControlUtils.FindListBox(this);
            FMITextBoxWithCallstring item = lb?.SelectedItem as FMITextBoxWithCallstring;
            if (item != null)
            {
                // Returns the full callstring, prefix included, unlike the suffix that
                // SelectWithCallstring compares; "" means there is no ListBox or the selection is
                // not a callstring item.
                return item.Callstring;
            }
            return "";
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs once the template's visual tree exists, which the first-visual-child ListBox
            // lookup depends on.
            UpdateComponent();
        }

        public ListBox ListBox
        {
            get => FMIControlUtils.FindListBox(this);
        }

        public event RoutedEventHandler SelectionChanged
        {
            add { this.AddHandler(SelectionChangedEvent, value); }
            remove { this.RemoveHandler(SelectionChangedEvent, value); }
        }

        private void RaiseSelectionChangedEvent(object sender)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SelectionChangedEvent, sender);
            this.RaiseEvent(newEventArgs);
        }

        public string PreText
        {
            get { return (string)GetValue(PreTextProperty); }
            set { SetValue(PreTextProperty, value); }
        }
    }
}
