/*
 * Makes the emitter tool the active tool in a test window and types a diameter into its ribbon
 * command. The static radius is saved first and restored in finally, so other tests see it
 * unchanged.
 */
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The emitter tool's diameter box stores the radius new emitters get.
    /// </summary>
    [Collection("WinForms")]
    public class EmitterToolTests
    {
        [Fact]
        public void TheDiameterBoxSetsHalfOfItAsTheParticleRadius()
        {
            double radius = EmitterTool.ParticleRadius;
            try
            {
                using (var window = new TestWindow(Document.Create()))
                {
                    window.Window.SetTool(new EmitterTool());
                    Command.GetCommand("SelsaTo.Granular.EmitterTool.ParticleDiameterTextBox").EditText("4 mm");
                }

                // 4 mm is 0.004 m, and half of that is 0.002.
                Assert.Equal(0.002, EmitterTool.ParticleRadius, 9);
            }
            finally
            {
                EmitterTool.ParticleRadius = radius;
            }
        }
    }
}
