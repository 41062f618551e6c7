using System.Windows.Forms;
using SelsaTo.Properties;

namespace SelsaTo.Gui
{
    /// <summary>
    /// Shown in the detect-constraints panel instead of the list when no candidate joint was
    /// found.
    /// </summary>
    public class NoConstraintsFound : UserControl
    {
        public NoConstraintsFound()
        {
            Label label = new Label();
            label.Text = Resources.NoConstraintsFoundText;
            label.AutoSize = true;
            label.Location = new System.Drawing.Point(5, 5);
            Controls.Add(label);
            AutoSize = true;
        }
    }
}
