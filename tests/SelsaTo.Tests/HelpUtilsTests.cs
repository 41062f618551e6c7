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
            // A page that does not ship, so the test controls whether it is there.
            string pages = Path.Combine(Path.GetDirectoryName(typeof(HelpUtils).Assembly.Location), "documentation", "UserManual", "source");
            string page = Path.Combine(pages, "Test Page.html");
            Assert.Equal("", HelpUtils.GetHelpId("Test Page", "simulation-recording"));

            Directory.CreateDirectory(pages);
            File.WriteAllText(page, "<html></html>");
            try
            {
                string address = HelpUtils.GetHelpId("Test Page", "simulation-recording");

                Assert.StartsWith("file:///", address);
                Assert.EndsWith("/documentation/UserManual/source/Test Page.html#simulation-recording", address);
                Assert.DoesNotContain("\\", address);
            }
            finally
            {
                File.Delete(page);
            }
        }
    }
}
