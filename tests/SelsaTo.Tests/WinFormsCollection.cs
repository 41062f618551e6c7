using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Tests that show forms run one after the other and apart from all other tests: Mono's
    /// Windows Forms is not safe across threads, and some of them set the host's active window.
    /// </summary>
    [CollectionDefinition("WinForms", DisableParallelization = true)]
    public class WinFormsCollection
    {
    }
}
