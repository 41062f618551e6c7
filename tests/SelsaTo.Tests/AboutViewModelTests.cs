using SelsaTo.Gui;
using SelsaTo.Properties;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The about text tells the user the licence state and the versions.
    /// </summary>
    public class AboutViewModelTests
    {
        [Fact]
        public void WithoutALicenceTheAboutTextShowsTheInvalidLicenceAndTheContact()
        {
            string text = new AboutViewModel().AssemblyDescription;

            Assert.Contains(Resources.InvalidLicenseText + "\r\n" + Resources.EmailContactText, text);
            Assert.DoesNotContain(Resources.AboutValidUntilText, text);
            Assert.Contains(Resources.AboutSerializationText + " " + VersionUtils.CURRENT_SERIALIZATION, text);
        }
    }
}
