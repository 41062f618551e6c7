using SelsaTo.Extensibility.Render;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The render speed box sets the realtime factor the KeyShot export divides time by; a value
    /// outside the allowed range leaves it and the box shows the factor again.
    /// </summary>
    [Collection("WinForms")]
    public class SpeedControllerCapsuleTests
    {
        [Fact]
        public void TypedPercentSetsTheFactorAndAnOutOfRangeValueKeepsIt()
        {
            var capsule = new SpeedControllerCapsule();
            capsule.Initialize();
            try
            {
                using (new TestWindow(Document.Create()))
                {
                    capsule.Command.EditText("200 %");
                    Assert.Equal(2.0, RenderOptions.RealtimeFactor, 9);

                    capsule.Command.EditText("5000 %");
                    Assert.Equal(2.0, RenderOptions.RealtimeFactor, 9);
                    Assert.StartsWith("200", capsule.Command.Text);
                }
            }
            finally
            {
                RenderOptions.RealtimeFactor = 1.0;
            }
        }
    }
}
