using System.Drawing;
using System.Windows.Forms;

namespace SelsaTo
{
    /// <summary>
    /// Appends coloured text to a rich text box without changing the formatting of what follows.
    /// </summary>
    public static class RichTextBoxExtensions
    {
        /// <summary>
        /// Appends text in the given colour, in the box's font at the given size in points.
        /// </summary>
        public static void AppendText(this RichTextBox box, string text, Color color, float size)
        {
            AppendText(box, text, new Font(box.Font.FontFamily, size, box.Font.Style), color);
        }

        /// <summary>
        /// Appends text in the given font and colour.
        /// </summary>
        public static void AppendText(this RichTextBox box, string text, Font font, Color color)
        {
            box.Select(box.TextLength, 0);
            box.SelectionColor = color;
            box.SelectionFont = font;
            box.SelectedText = text;
            box.SelectionColor = box.ForeColor;
            box.SelectionFont = box.Font;
        }
    }
}
