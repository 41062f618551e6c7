using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility.GranularOptions
{
    /// <summary> Regulates the granular options box - The box containing various options that regulates the granular simulation. Is either displayed in the Ribbon or in the stand-alone box which pops up when opening the simulation next to the ribbon. This class defines the functionality of the float solver option. </summary>
    public class UseFloatSolverCapsule : TranslationCommandCapsule
    {
        /// <summary> The name of the command. </summary>
        public const string CommandName = "SelsaTo.GranularOptions.CheckBoxes.UseFloatSolver";

        /// <summary> Initializes a capsule with the specified properties, including a text, params, an instance of <see cref="Image"/> and <see cref="HintText"/>. </summary>
        public UseFloatSolverCapsule() : base(CommandName, () => Properties.Resources.UseFloatSolverText, null, () => Properties.Resources.UseFloatSolverHint)
        {
        }

        /// <summary> Determines the behavior when the capsule is updated, whether it should be enabled, visible, checked, have a tooltip etc. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnUpdate(Command command)
        {
            SimulationController c = SimulationController.ActiveSimulationOrNull;
            // A locked document cannot take the change, so the check box is disabled.
            command.IsEnabled = c != null && !c.Document.IsLocked;

            // With no simulation the checked state is left as it was, because there is no document
            // to read it from.
            if (c != null)
            {
                // A disabled box always shows unchecked, whatever the stored flag holds.
                command.IsChecked = command.IsEnabled && StructureUtils.LoadSimulationWrapper(c.Document).UseFloatSolver;
            }
        }

        /// <summary> Defines the behavior when clicking on the command. </summary>
        /// <param name="command"> The command of the affected capsule. </param>
        /// <param name="context"> Execution context. </param>
        /// <param name="buttonRect"> Current button rectangle. </param>
        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            Logger.Info(null, "User clicked 'UseParallelSolver'");
            // The enabled state from the last update is checked again, because a click can arrive
            // after the document became locked.
            if (command.IsEnabled)
            {
                SimulationController controller = SimulationController.ActiveSimulationOrNull;
                if (controller != null)
                {
                    SimulationWrapper wrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
                    // The flag is flipped in place rather than set from IsChecked, so the result
                    // depends only on the stored value.
                    wrapper.UseFloatSolver = !wrapper.UseFloatSolver;
                }
            }
        }
    }
}
