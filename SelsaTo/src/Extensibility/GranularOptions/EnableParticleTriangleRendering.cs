/*
 * A check box that toggles UseParticleTriangleRendering on the first particle system of the active
 * simulation. OnUpdate enables it for any unlocked active simulation and reads the flag only when
 * at least one particle system exists. OnExecute flips the flag under the same existence guard.
 */
using SelsaTo.Utils;
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.GranularOptions
{
    public class EnableParticleTriangleRendering : TranslationCommandCapsule
    {
        /// <summary>
        /// new hides the CommandName inherited from the base class.
        /// </summary>
        public new const string CommandName = "SelsaTo.GranularOptions.CheckBoxes.ParticleTriangleRendering";
        public EnableParticleTriangleRendering()
            : base(CommandName, () => Properties.Resources.ExternalParticleTriangleRenderingText, null, () => Properties.Resources.UseParticleTriangleRenderingHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            var controller = SimulationController.ActiveSimulationOrNull;
            command.IsEnabled = controller != null && !controller.Document.IsLocked;
            if (controller != null)
            {
                // With no particle systems, IsChecked is left at its previous value.
                if (StructureUtils.LoadDynamicsObjects(controller.Document).ParticleSystems.Count > 0)
                {
                    command.IsChecked = StructureUtils.LoadDynamicsObjects(controller.Document).ParticleSystems[0].UseParticleTriangleRendering;
                }
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            Logger.Info(null, "User clicked 'EnableTaskProfiling'");
            var controller = SimulationController.ActiveSimulationOrNull;
            // Requires the command to be enabled and visible, with an active simulation, before
            // any change.
            if (command.IsEnabled && Command.IsVisible && controller != null)
            {
                if (StructureUtils.LoadDynamicsObjects(controller.Document).ParticleSystems.Count > 0)
                {
                    var options = StructureUtils.LoadDynamicsObjects(controller.Document).ParticleSystems[0];
                    // The flag is written directly on the particle system wrapper, not through
                    // ExecuteTask.
                    options.UseParticleTriangleRendering = !options.UseParticleTriangleRendering;
                }
            }
        }
    }
}
