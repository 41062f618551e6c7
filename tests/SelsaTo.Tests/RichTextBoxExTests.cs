/*
 * Writes plain text, a link and a newline into a shown box. It then simulates left mouse-ups at
 * character positions through the protected OnMouseUp. A click inside "Length: " raises no
 * LinkClickedEx, while a click inside the link reports its visible and hidden text. The box's Text
 * shows that the hidden target is not part of the visible text.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The simulation report writes links whose hidden target tells what a click selects.
    /// </summary>
    [Collection("WinForms")]
    public class RichTextBoxExTests
    {
        private class ClickableBox : RichTextBoxEx
        {
            public void ClickAt(int charIndex)
            {
                // GetPositionFromCharIndex gives the top-left corner of the character; the small
                // offset puts the click inside it.
                Point point = GetPositionFromCharIndex(charIndex);
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, point.X + 1, point.Y + 2, 0));
            }
        }

        [Fact]
        public void ClickOnLinkGivesTextAndTargetAndClickBesideItGivesNothing()
        {
            using (Form form = new Form())
            {
                ClickableBox box = new ClickableBox { Dock = DockStyle.Fill };
                form.Controls.Add(box);
                form.Show();
                box.SelectedText = "Length: ";
                box.InsertLink("t=1.5 s", "Time#1.5");
                box.SelectedText = "\n";
                RichTextBoxEx.LinkClickedEventArgs clicked = null;
                box.LinkClickedEx += (sender, e) => clicked = e;

                box.ClickAt(2);
                Assert.Null(clicked);

                box.ClickAt(10);
                Assert.NotNull(clicked);
                Assert.Equal("t=1.5 s", clicked.LinkText);
                // The report splits this at '#': the type and argument follow the text.
                Assert.Equal("t=1.5 s#Time#1.5", clicked.HiddenText);
                Assert.Equal("Length: t=1.5 s\n", box.Text);
            }
        }
    }
}
