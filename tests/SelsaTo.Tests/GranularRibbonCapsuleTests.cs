using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Without a granular licence the granular tab is hidden and the unlock tab is shown; its close
    /// button switches the ribbon to the host's Design tab.
    /// </summary>
    [Collection("WinForms")]
    public class GranularRibbonCapsuleTests
    {
        [Fact]
        public void WithoutALicenceTheUnlockTabStandsInForTheGranularTab()
        {
            var granularTab = new GranularRibbonCapsule();
            var unlockTab = new UnlockMomentumGranularTabCapsule();
            var closeButton = new CloseGranularLicenseTabCapsule();
            granularTab.Initialize();
            unlockTab.Initialize();
            closeButton.Initialize();
            int designTabShown = 0;
            Command.GetCommand("DesignRibbonTab").Executed += (sender, e) => designTabShown++;

            granularTab.Command.Update();
            Assert.False(granularTab.Command.IsVisible);
            Assert.False(granularTab.Command.IsEnabled);
            Assert.True(unlockTab.Command.IsVisible);

            closeButton.Command.Execute();
            Assert.Equal(1, designTabShown);
        }
    }
}
