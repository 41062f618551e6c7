using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// A setup window opened under its ribbon button is moved back onto the host window's screen
    /// when it would stick out of it.
    /// </summary>
    [Collection("WinForms")]
    public class SpaceClaimFormUtilsTests
    {
        [Fact]
        public void WindowOpenedNearTheScreenCornerIsMovedFullyOntoTheScreen()
        {
            Rectangle area = Screen.FromHandle(SpaceClaim.Api.V251.Application.MainWindow.Handle).WorkingArea;
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Size = new Size(400, 300) })
            {
                form.Location = new Point(area.Right - 100, area.Bottom - 100);

                SpaceClaimFormUtils.MoveClippedFormToSpaceClaimScreen(form);

                Assert.True(area.Contains(form.Bounds));
            }
        }
    }
}
