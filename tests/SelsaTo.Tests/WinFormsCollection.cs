using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

// The add-in keeps much static state (settings, registered commands, the host's active window): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelsaTo.Tests
{
    /// <summary>
    /// Tests that show forms run one after the other and apart from all other tests: Mono's
    /// Windows Forms is not safe across threads, and some of them set the host's active window.
    /// </summary>
    [CollectionDefinition("WinForms", DisableParallelization = true)]
    public class WinFormsCollection
    {
        /// <summary>Every control of a form, depth first.</summary>
        public static IEnumerable<Control> AllControls(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in AllControls(child))
                {
                    yield return grandChild;
                }
            }
        }
    }
}
