using System.Drawing;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Starts the tool that sets the initial velocities of rigid bodies.
    /// </summary>
    public class ShowInitialVelocityCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.ShowInitialVelocity";

        public ShowInitialVelocityCapsule()
            : base(CommandName, () => Resources.ShowInitialVelocityText, Resources.InitialVelocityImage, () => Resources.ShowInitialVelocityHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            Window window = Window.ActiveWindow;
            command.IsEnabled = window != null && SimulationController.IsCurrentActivated();
            // Checked while the tool is the active one, so it clears when another tool replaces it.
            command.IsChecked = window != null && window.ActiveTool is InitialVelocityTool;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (Window.ActiveWindow != null && simulationController != null)
            {
                Window.ActiveWindow.SetTool(new InitialVelocityTool(StructureUtils.LoadDynamicsObjects(simulationController.Document)));
            }
        }
    }
}
