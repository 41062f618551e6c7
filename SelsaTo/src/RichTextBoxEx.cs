using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaTo
{
    /// <summary>
    /// A rich text box that can hold links with a hidden target. A link shows only its text; a
    /// click on it raises LinkClickedEx with the text and the target.
    /// </summary>
    public class RichTextBoxEx : RichTextBox
    {
        /// <summary>
        /// Start and length of a link in the text, with its visible text and hidden target.
        /// </summary>
        private class Link
        {
            public int Start;
            public string Text;
            public string Hyperlink;
        }

        private readonly List<Link> m_links = new List<Link>();

        /// <summary>
        /// Arguments of a click on a link.
        /// </summary>
        public class LinkClickedEventArgs : EventArgs
        {
            public LinkClickedEventArgs(string linkText, string hiddenText)
            {
                LinkText = linkText;
                HiddenText = hiddenText;
            }

            /// <summary>
            /// The visible text of the link.
            /// </summary>
            public string LinkText { get; private set; }

            /// <summary>
            /// The whole link as "text#target", e.g. "t=1.2 s#Time#1.2".
            /// </summary>
            public string HiddenText { get; private set; }
        }

        /// <summary>
        /// Raised when the user clicks a link inserted with InsertLink.
        /// </summary>
        public event EventHandler<LinkClickedEventArgs> LinkClickedEx;

        /// <summary>
        /// Inserts text at the caret as a link to the given target; the text that follows is
        /// written in the normal colour and font again.
        /// </summary>
        public void InsertLink(string text, string hyperlink)
        {
            int start = SelectionStart;
            // Links after the caret move along with the inserted text.
            foreach (Link link in m_links)
            {
                if (link.Start >= start)
                {
                    link.Start += text.Length;
                }
            }

            Font font = SelectionFont ?? Font;
            SelectedText = text;
            Select(start, text.Length);
            SelectionColor = Color.Blue;
            SelectionFont = new Font(font, font.Style | FontStyle.Underline);
            Select(start + text.Length, 0);
            SelectionColor = ForeColor;
            SelectionFont = font;

            m_links.Add(new Link { Start = start, Text = text, Hyperlink = hyperlink });
        }

        /// <summary>
        /// Links that no longer fit in the text, e.g. after the text was cleared, are dropped.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            m_links.RemoveAll(link => link.Start + link.Text.Length > TextLength);
            base.OnTextChanged(e);
        }

        /// <summary>
        /// A left click that selects no text and lands on a link raises LinkClickedEx.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left || LinkClickedEx == null || TextLength == 0 || SelectionLength > 0)
            {
                return;
            }

            int index = GetCharIndexFromPosition(e.Location);
            foreach (Link link in m_links)
            {
                if (index >= link.Start && index < link.Start + link.Text.Length)
                {
                    LinkClickedEx(this, new LinkClickedEventArgs(link.Text, link.Text + "#" + link.Hyperlink));
                    return;
                }
            }
        }
    }
}
