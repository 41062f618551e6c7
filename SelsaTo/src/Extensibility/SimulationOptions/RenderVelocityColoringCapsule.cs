using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility.SimulationOptions
{
    /// <summary> Defines the functionality of the render velocity coloring setting found in the simulation options panel, which is responsible for the visualization. </summary>
    public class RenderVelocityColoringCapsule : TranslationCommandCapsule
    {
        /// <summary> The name of the command. </summary>
        public const string CommandName = "SelsaTo.SimulationOptions.CheckBoxes.RenderVelocityColoring";

        /// <summary> Initializes a capsule with the specified properties, including a name, title, an instance of <see cref="Image"/> and <see cref="HintText"/>. </summary>
        public RenderVelocityColoringCapsule() : base(CommandName, () => "Velocity Coloring", () => { return Properties.Resources.RenderContactsHint; }, "Ribbon Simulation", "Settings")
        {
        }

        /// <summary> Command initializer. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        /// <summary> Determines the behavior when the capsule is updated, whether it should be enabled, visible, checked, have a tooltip etc. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            SimulationController c = SimulationController.ActiveSimulationOrNull;

            // A locked document does not disable this toggle.
            command.IsEnabled = c != null;
            // The && short-circuits, so the wrapper is loaded only when a simulation exists and c
            // is not null.
            command.IsChecked = command.IsEnabled && StructureUtils.LoadSimulationWrapper(c.Document).RenderVelocityColoring;
        }

        /// <summary> Defines the behavior when clicking on the command. </summary>
        /// <param name="command"> The command of the affected capsule. </param>
        /// <param name="context"> Execution context. </param>
        /// <param name="buttonRect"> Current button rectangle. </param>
        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            Logger.Info(null, "User clicked 'Velocity Coloring'");
            // The enabled state from the last update is checked again, because a click can arrive
            // after the simulation closed.
            if (command.IsEnabled)
            {
                SimulationController c = SimulationController.ActiveSimulationOrNull;
                if (c != null)
                {
                    SimulationWrapper wrapper = StructureUtils.LoadSimulationWrapper(c.Document);
                    // The flag is flipped in place rather than set from IsChecked, so the result
                    // depends only on the stored value.
                    wrapper.RenderVelocityColoring = !wrapper.RenderVelocityColoring;
                }
            }
        }
    }
}
