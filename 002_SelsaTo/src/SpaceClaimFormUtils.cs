namespace SelsaTo
{
    using System.Drawing;
    using System.Windows.Forms;

    internal static class SpaceClaimFormUtils
    {
        public static bool IsContainedInScreen(Form form)
        {
            Rectangle formRect = new Rectangle(form.Left, form.Top, form.Width, form.Height);
            // True only when one screen's working area holds the whole form; spanning two monitors
            // counts as clipped.
            return System.Linq.Enumerable.Any(Screen.AllScreens, s => s.WorkingArea.Contains(formRect));
        }

        public static void MoveClippedFormToSpaceClaimScreen(Form form)
        {
            if (!IsContainedInScreen(form))
            {
                Screen scScreen = Screen.FromHandle(SpaceClaim.Api.V251.Application.MainWindow.Handle);
                Rectangle clippedRect = new Rectangle(form.Left, form.Top, form.Width, form.Height);
                var clippedWidth = clippedRect.Width;
                clippedRect.Intersect(scScreen.WorkingArea);
                // Example: a 400-wide form with 150 px past the screen edge intersects to 250, so
                // the correction is 150; an intersection that is empty gives 0 width and the full
                // width.
                var correctionWidth = clippedWidth - clippedRect.Width;
                // The shift is always leftward and Y never changes, so clipping on the left or
                // bottom is not corrected.
                form.Location = new Point(form.Location.X - correctionWidth, form.Location.Y);
            }
        }
    }
}
