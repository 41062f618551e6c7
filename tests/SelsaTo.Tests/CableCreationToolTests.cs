using SelsaTo.Extensibility;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The cable tool's option panel holds the text boxes the tool listens to: one group for the
    /// cable's size and one per enabled cable direction, each row a label and a text box.
    /// </summary>
    public class CableCreationToolTests
    {
        [Fact]
        public void OptionPanelNamesTheTextBoxesOfTheTool()
        {
            string xml = new CableCreationTool().OptionsXml;

            Assert.Contains("<customUI xmlns=\"http://schemas.spaceclaim.com/customui\"", xml);
            Assert.Contains("command=\"SelsaTo.CableTool.Options.Group\"", xml);
            Assert.Contains("<label command=\"SelsaTo.CableTool.Options.Radius.Label\"", xml);
            Assert.Contains("command=\"SelsaTo.CableTool.Options.Radius\"", xml);
            Assert.Contains("command=\"SelsaTo.CableTool.Options.Tensile.Group\"", xml);
            Assert.Contains("<label command=\"SelsaTo.CableTool.Options.YoungsModulus.Label\"", xml);
            Assert.Contains("command=\"SelsaTo.CableTool.Options.Tensile.YoungsModulus\"", xml);
        }
    }
}
