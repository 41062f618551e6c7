using System;

namespace SelsaTo.Gui
{
    /// <summary>
    /// A rich text view whose text is set from a view model and whose hyperlinks are reported back.
    /// </summary>
    public interface IRichTextBoxManipulator
    {
        /// <summary>
        /// Raised when the user clicks a hyperlink in the text.
        /// </summary>
        event EventHandler<LinkEventArgs> HyperLinkPressed;

        /// <summary>
        /// Replaces the shown text.
        /// </summary>
        void SetText(string text);
    }
}
