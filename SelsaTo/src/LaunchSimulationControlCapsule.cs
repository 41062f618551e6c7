/*
 * A ribbon button that opens the simulation control popup under the clicked button rather than
 * launching directly. It is enabled only with the granular license, an active window and an active
 * simulation.
 */
using System.Drawing;



using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;
using SelsaTo.Extensibility;

namespace SelsaTo
{
    public class LaunchSimulationControlCapsule : CommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.LaunchExternalSimulationWindow";

        public LaunchSimulationControlCapsule()
          : base(CommandName, Resources.SimulateTaskText,
            Resources.ExternalSimulation32x32, Resources.LaunchSimulationHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            Window w = Window.ActiveWindow;
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            command.IsEnabled = LicenseControl.IsGranularEnabled && w != null && controller != null;
            // The image is chosen from the active simulation's wrapper, or from null when none is
            // active, the same rule the launch command uses.
            command.Image = SimulationModeManager.GetExternalLaunchImage(controller == null ? null : StructureUtils.LoadSimulationWrapper(controller.Document));
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            LaunchSimulationControl.ShowSimulationControl(new System.Drawing.Point(buttonRect.Left, buttonRect.Bottom));
        }
    }
}
