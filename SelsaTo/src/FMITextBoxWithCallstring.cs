/*
 * A ListBoxItem carrying two string dependency properties, Callstring and Translation, both
 * defaulting to an empty string. GeneratedFMIList selects items by the text after the first '.' of
 * Callstring, and FMIControlUtils matches items by the whole Callstring.
 */
using System.Windows.Controls;
using System.Windows;

namespace SelsaTo
{
    public class FMITextBoxWithCallstring : ListBoxItem
    {

        public static readonly DependencyProperty CallstringProperty =
            DependencyProperty.Register("Callstring", typeof(string), typeof(FMITextBoxWithCallstring),
                new PropertyMetadata(""));

        public static readonly DependencyProperty TranslationProperty =
            DependencyProperty.Register("Translation", typeof(string), typeof(FMITextBoxWithCallstring),
                new PropertyMetadata(""));

        public FMITextBoxWithCallstring() { }

        public string Callstring
        {
            // These accessors only forward to GetValue and SetValue; WPF bindings and styles set
            // the dependency property directly without calling them.
            get { return (string)GetValue(CallstringProperty); }
            set { SetValue(CallstringProperty, value); }
        }

        public string Translation
        {
            get { return (string)GetValue(TranslationProperty); }
            set { SetValue(TranslationProperty, value); }
        }
    }
}
