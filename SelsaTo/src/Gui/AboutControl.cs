/*
 * Shows text in a rich text box and turns every https address in it into a clickable hyperlink.
 * SetText converts the string with ConvertToFlowDocument and replaces the box's document with the
 * result. The control also re-raises hyperlink mouse presses through the HyperLinkPressed event.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SelsaTo.Gui
{
    /// <summary>
    /// Interaction logic for AboutControl.xaml
    /// </summary>

    public partial class AboutControl : UserControl, IRichTextBoxManipulator
    {
        public AboutControl()
        {
            InitializeComponent();
        }

        public void SetText(string text)
        {
            TextBox.Document = ConvertToFlowDocument(text);
        }

        public static FlowDocument ConvertToFlowDocument(string text)
        {
            FlowDocument fd = new FlowDocument();
            // Only https addresses match. Each match runs up to the next whitespace, so trailing
            // punctuation such as a full stop becomes part of the link.
            var regex = new Regex(@"(https:\/\/[^\s]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            var links = regex.Matches(text).Cast<Match>().Select(m => m.Value).ToList();
            Paragraph paragraph = new Paragraph();
            fd.Blocks.Add(paragraph);
            var segments = regex.Split(text);
            for (int i = 0; i < segments.Length; i++)
            {
                var segment = segments[i];
                if (links.Contains(segment))
                {
                    var hyperlink = new Hyperlink(new Run(segment)) { NavigateUri = new Uri(segment) };
                    // The segment variable is declared inside the loop, so each handler captures
                    // and opens its own address.
                    hyperlink.RequestNavigate += (sender, args) =>
                    {
                        Process.Start(segment);
                    };
                    paragraph.Inlines.Add(hyperlink);
                }
                else
                {
                    paragraph.Inlines.Add(new Run(segment));
                }
            }

            return fd;
        }
        private void HyperLinkMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The cast throws if the sender is anything other than a Hyperlink.
            Hyperlink hyperlink = (Hyperlink)sender;
            HyperLinkPressed?.Invoke(this, new LinkEventArgs { Hyperlink = hyperlink });
        }

        public event EventHandler<LinkEventArgs> HyperLinkPressed;
    }

    public class LinkEventArgs : EventArgs
    {
        public Hyperlink Hyperlink { get; set; }
    }
}
