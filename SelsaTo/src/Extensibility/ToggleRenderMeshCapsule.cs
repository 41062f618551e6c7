/*
 * Toggles the render-meshes flag stored on the active simulation's dynamics objects. OnUpdate
 * keeps the button hidden unless the developer license is enabled. It shows the button without
 * enabling it when there is no window or simulation. The checked state mirrors the current flag.
 * OnExecute flips the flag, and the next OnUpdate shows the new state.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility
{
    public class ToggleRenderMeshCapsule : TranslationCommandCapsule
    {
        private const string CommandName = "SelsaTo.ToggleRenderMesh";

        public ToggleRenderMeshCapsule() : base(CommandName, () => Properties.Resources.RenderMeshText,  Properties.Resources.ColorByBodyImage, () => Properties.Resources.RenderMeshHint) { }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            Window w = Window.ActiveWindow;
            SimulationController sim = SimulationController.ActiveSimulationOrNull;
            if (!LicenseControl.IsDeveloperEnabled)
            {
                command.IsVisible = false;
                command.IsEnabled = false;
                command.IsChecked = false;
                return;
            }
            if (w != null && sim != null)
            {
                command.IsVisible = true;
                // The button is clickable only when the current simulation is activated and the
                // window's document is not locked.
                command.IsEnabled = w != null && SimulationController.IsCurrentActivated() && !w.Document.IsLocked;
                var dynamicObjects = StructureUtils.LoadDynamicsObjects(sim.Document);
                command.IsChecked = dynamicObjects.SimWrapper.RenderMeshes;
            }
            else
            {
                // With no window or simulation, the button stays visible but greyed out and
                // unchecked.
                command.IsVisible = true;
                command.IsEnabled = false;
                command.IsChecked = false;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            base.OnExecute(command, context, buttonRect);
            Window w = Window.ActiveWindow;
            SimulationController sim = SimulationController.ActiveSimulationOrNull;
            if (w != null && sim != null)
            {
                var dynamicObjects = StructureUtils.LoadDynamicsObjects(sim.Document);
                // The flag is inverted in place, so two clicks bring it back to where it started.
                dynamicObjects.SimWrapper.RenderMeshes = !dynamicObjects.SimWrapper.RenderMeshes;
            }
        }
    }
}
