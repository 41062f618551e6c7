/*
 * Keeps a form visible by moving it onto the host application's screen whenever no single
 * monitor's working area fully contains it.
 */
namespace SelsaTo
{
    using System.Drawing;
    using System.Windows.Forms;

    internal static class SpaceClaimFormUtils
    {
        public static bool IsContainedInScreen(Form form)
        {
            Rectangle formRect = new Rectangle(form.Left, form.Top, form.Width, form.Height);
            // A form spanning two monitors fails this check, because one working area must hold
            // the whole rectangle.
            return System.Linq.Enumerable.Any(Screen.AllScreens, s => s.WorkingArea.Contains(formRect));
        }

        public static void MoveClippedFormToSpaceClaimScreen(Form form)
        {
            if (!IsContainedInScreen(form))
            {
                Screen scScreen = Screen.FromHandle(SpaceClaim.Api.V251.Application.MainWindow.Handle);
                // The form is placed inside the main window screen's working area on both axes.
                Rectangle area = scScreen.WorkingArea;
                // Example: with area 0–1920, width 400 and X 1700, the result is Min(1700, 1520) =
                // 1520. If the form is wider than the area, Max pins it to the left edge.
                int newX = System.Math.Max(area.Left, System.Math.Min(form.Location.X, area.Right - form.Width));
                int newY = System.Math.Max(area.Top, System.Math.Min(form.Location.Y, area.Bottom - form.Height));
                form.Location = new Point(newX, newY);
            }
        }
    }
}
