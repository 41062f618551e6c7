using System.Reflection;
using System.Windows.Forms;

namespace SelsaTo
{
    /// <summary>
    /// Helpers for Windows Forms controls.
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// Turns double buffering of the control on or off, so that a list that is filled often
        /// does not flicker. The property is protected, so it is set through reflection.
        /// </summary>
        public static void DoubleBuffered(this Control control, bool enable)
        {
            PropertyInfo property = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            property.SetValue(control, enable, null);
        }
    }
}
