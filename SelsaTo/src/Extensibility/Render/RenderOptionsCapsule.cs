using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility.Render
{
    /// <summary> Class which handles the command for showing the render options. </summary>
    public class RenderOptionsCapsule : TranslationCommandCapsule
    {
        /// <summary> The name of the command. </summary>
        public const string CommandName = "SelsaTo.Render.ShowRenderOptions";

        /// <summary> Initializes a capsule with the specified properties, including a text, params, an instance of <see cref="Image"/> and <see cref="HintText"/>. </summary>
        public RenderOptionsCapsule() : base(CommandName, () => Properties.Resources.RenderOptions, Properties.Resources.RenderImage, () => Properties.Resources.RenderOptions)
        {
        }

        /// <summary> Determines the behavior when the capsule is updated, whether it should be enabled, visible, checked, have a tooltip etc. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            // The button needs both an active window and an activated simulation.
            command.IsEnabled = Window.ActiveWindow != null && SimulationController.IsCurrentActivated();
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
