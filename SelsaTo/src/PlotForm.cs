using System.Windows.Forms;
using SelsaTo.Properties;

namespace SelsaTo
{
    /// <summary>
    /// A top-level window for plots, with the plot icon.
    /// </summary>
    public class PlotForm : Form
    {
        public PlotForm()
        {
            Icon = Resources.PlotIcon;
            Text = Resources.PlotText;
        }
    }
}
