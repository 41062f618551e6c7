/*
 * Runs the granular activation command inside a test window, then checks that the document holds
 * exactly one particle system and that the first undo step carries the activation text.
 */
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Activating granular creates the document's particle system in one undo step.
    /// </summary>
    [Collection("WinForms")]
    public class ActivateGranularCapsuleTests
    {
        [Fact]
        public void ActivationCreatesTheParticleSystem()
        {
            Document document = Document.Create();
            var capsule = new ActivateGranularCapsule();
            capsule.Initialize();
            using (new TestWindow(document))
            {
                // Called directly, past the licence gate.
                CapsuleGate.Execute(capsule);
            }

            Assert.Single(StructureUtils.LoadDynamicsObjects(document).ParticleSystems);
            Assert.Equal(Properties.Resources.ActivateGranularText, Application.UndoSteps[0]);
        }
    }
}
