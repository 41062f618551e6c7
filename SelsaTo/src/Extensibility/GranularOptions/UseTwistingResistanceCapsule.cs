using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
namespace SelsaTo.Extensibility.GranularOptions
{
    /// <summary> Regulates the granular options box - The box containing various options that regulates the granular simulation. Is either displayed in the Ribbon or in the stand-alone box which pops up when opening the simulation next to the ribbon. This class defines the functionality of the twisting resistance option. </summary>
    public class UseTwistingResistanceCapsule : CommandCapsule
    {
        /// <summary> The name of the command. </summary>
        public const string CommandName = "SelsaTo.GranularOptions.CheckBoxes.UseTwistingResistance";

        /// <summary> Initializes a capsule with the specified properties, including a name, title, an instance of <see cref="Image"/> and <see cref="HintText"/>. </summary>
        public UseTwistingResistanceCapsule() : base(CommandName, Properties.Resources.UseTwistingResistanceText, null, Properties.Resources.UseTwistingResistanceHint)
        {
        }

        /// <summary> Determines the behavior when the capsule is updated, whether it should be enabled, visible, checked, have a tooltip etc. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnUpdate(Command command)
        {
            SimulationController c = SimulationController.ActiveSimulationOrNull;
            SimulationWrapper wrapper = null;
            // With no simulation neither state is touched, so the box keeps whatever it showed
            // last.
            if (c != null)
            {
                wrapper = StructureUtils.LoadSimulationWrapper(c.Document);
                // Twisting resistance can only be changed while rolling resistance is on and the
                // document is unlocked.
                command.IsEnabled = c != null && wrapper.UseRollingResistance && !c.Document.IsLocked;
                // The box shows unchecked while rolling resistance is off, even if the twisting
                // flag is still stored as true.
                command.IsChecked = c != null && wrapper.UseTwistingResistance && wrapper.UseRollingResistance;
            }
        }

        /// <summary> Defines the behavior when clicking on the command. </summary>
        /// <param name="command"> The command of the affected capsule. </param>
        /// <param name="context"> Execution context. </param>
        /// <param name="buttonRect"> Current button rectangle. </param>
        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            Logger.Info(null, "User clicked 'UseTwistingResistance'");
            // The enabled state from the last update is checked again, because a click can arrive
            // after rolling resistance was turned off.
            if (command.IsEnabled)
            {
                SimulationController controller = SimulationController.ActiveSimulationOrNull;
                if (controller != null)
                {
                    SimulationWrapper wrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
                    // Only the twisting flag is flipped, and the rolling flag is left alone.
                    wrapper.UseTwistingResistance = !wrapper.UseTwistingResistance;
                }
            }
        }
    }
}
