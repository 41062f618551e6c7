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
            Window window = Window.Create(Document.Create());
            try
            {
                window.SetTool(new EmitterTool());
                Command.GetCommand("SelsaTo.Granular.EmitterTool.ParticleDiameterTextBox").EditText("4 mm");

                Assert.Equal(0.002, EmitterTool.ParticleRadius, 9);
            }
            finally
            {
                window.Close();
                EmitterTool.ParticleRadius = radius;
            }
        }
    }
}
