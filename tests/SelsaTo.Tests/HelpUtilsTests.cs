using System.IO;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Help buttons and F1 help open a page of the user manual shipped beside the add-in, at the
    /// topic's anchor; a page that is not there gives no address.
    /// </summary>
    public class HelpUtilsTests
    {
        [Fact]
        public void AHelpTopicPointsAtItsPageInTheShippedManual()
        {
            string documentation = Path.Combine(Path.GetDirectoryName(typeof(HelpUtils).Assembly.Location), "documentation");
            string pages = Path.Combine(documentation, "UserManual", "source");
            Assert.Equal("", HelpUtils.GetHelpId("Add-In Options", "simulation-recording"));

            Directory.CreateDirectory(pages);
            File.WriteAllText(Path.Combine(pages, "Add-In Options.html"), "<html></html>");
            try
            {
                string address = HelpUtils.GetHelpId("Add-In Options", "simulation-recording");

                Assert.StartsWith("file:///", address);
                Assert.EndsWith("/documentation/UserManual/source/Add-In Options.html#simulation-recording", address);
                Assert.DoesNotContain("\\", address);
            }
            finally
            {
                Directory.Delete(documentation, true);
            }
        }
    }
}
