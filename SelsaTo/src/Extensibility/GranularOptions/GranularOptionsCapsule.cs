using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility.GranularOptions
{
    /// <summary> Class which regulates the whole "Granular Options" box. </summary>
    public class GranularOptionsCapsule : CommandCapsule
    {
        /// <summary> The name of the command. </summary>
        public const string CommandName = "SelsaTo.ShowGranularOptions";

        /// <summary> Initializes a capsule with the specified properties, including a name, title, an instance of <see cref="Image"/> and <see cref="HintText"/>. </summary>
        public GranularOptionsCapsule() : base(CommandName, Properties.Resources.GranularOptionsText, Properties.Resources.GranularSettings32x32, Properties.Resources.GranularOptionsHint)
        {
        }

        /// <summary> Determines the behavior when the capsule is updated, whether it should be enabled, visible, checked, have a tooltip etc. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnUpdate(Command command)
        {
            // The enabled state is computed by the static method, so code outside the update cycle
            // can refresh it the same way.
            UpdateEnabled();
        }

        /// <summary> Initializes the command, turning off its block write status. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnInitialize(Command command)
        {
            // Turning off write blocking lets the box be opened on a document without starting a
            // write.
            command.IsWriteBlock = false;

        }

        /// <summary> Defines the behavior when clicking on the command. </summary>
        /// <param name="command"> The command of the affected capsule. </param>
        /// <param name="context"> Execution context. </param>
        /// <param name="buttonRect"> Current button rectangle. </param>
        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
        }

        /// <summary> Enables the "granular options" box depending on whether the simulation is activated or not and missing proper license. </summary>
        public static void UpdateEnabled()
        {
            // The box requires a granular license, an active window, an active simulation and
            // granular activation on the current simulation. If any of these fails, it is
            // disabled.
            Command.GetCommand(CommandName).IsEnabled = LicenseControl.IsGranularEnabled && Window.ActiveWindow != null && SimulationController.ActiveSimulationOrNull != null && SimulationController.IsCurrentGranularActivated();
        }
    }
}
