using System.Windows.Forms;

namespace SelsaTo
{
    /// <summary>
    /// Empty editor control for property rows whose editing happens in a dialog that the row opens
    /// itself; the property grid gets this control so that it shows no editor of its own.
    /// </summary>
    public class DummyControl : Control
    {
    }
}
