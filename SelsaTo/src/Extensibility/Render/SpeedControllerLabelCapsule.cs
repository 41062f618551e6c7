using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility.Render
{
    /// <summary> Class which handles the setting for playback speed, specifically the label. </summary>
    public class SpeedControllerLabelCapsule : TranslationCommandCapsule
    {
        /// <summary> The name of the command. </summary>
        public const string CommandName = "SelsaTo.Render.SpeedControllerLabel";

        /// <summary> Initializes a capsule with the specified properties, including a name, title, an instance of <see cref="Image"/> and <see cref="HintText"/>. </summary>
        public SpeedControllerLabelCapsule() : base(CommandName, () => Properties.Resources.RenderSpeedFactorText, () => Properties.Resources.RenderSpeedFactorHint)
        {
        }

        /// <summary> Forces an update of the capsule.</summary>
        public void ForceUpdate()
        {
            // Lets other code refresh the enabled state without waiting for the next update cycle.
            OnUpdate(Command);
        }

        /// <summary> Determines the behavior when the capsule is updated, whether it should be enabled, visible, checked, have a tooltip etc. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            SimulationController c = SimulationController.ActiveSimulationOrNull;
            // The enabled state follows only whether a simulation is active.
            command.IsEnabled = c != null;
        }

        /// <summary> Defines the behavior when clicking on the command. </summary>
        /// <param name="command"> The command of the affected capsule. </param>
        /// <param name="context"> Execution context. </param>
        /// <param name="buttonRect"> Current button rectangle. </param>
        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
        }
    }
}
