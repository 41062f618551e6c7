using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility.GranularOptions
{
    /// <summary> Regulates the granular options box - The box containing various options that regulates the granular simulation. Is either displayed in the Ribbon or in the stand-alone box which pops up when opening the simulation next to the ribbon. This class defines the functionality of the simplified convex hull option. </summary>
    public class UseTemplateConvexDetection : TranslationCommandCapsule
    {
        /// <summary> The name of the command. </summary>
        public const string CommandName = "SelsaTo.GranularOptions.CheckBoxes.UseTemplateConvexDetection";

        /// <summary> Initializes a capsule with the specified properties, including a text, params, an instance of <see cref="Image"/> and <see cref="HintText"/>. </summary>
        public UseTemplateConvexDetection() : base(CommandName, () => Properties.Resources.UseTemplateConvexDetectionText, null, () => Properties.Resources.UseTemplateConvexDetectionHint)
        {
        }

        /// <summary> Determines the behavior when the capsule is updated, whether it should be enabled, visible, checked, have a tooltip etc. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnUpdate(Command command)
        {
            SimulationController c = SimulationController.ActiveSimulationOrNull;

            // Unlike the other check boxes, this one also needs granular simulation to be
            // activated in the document.
            command.IsEnabled = c != null && !c.Document.IsLocked && StructureUtils.IsGranularActivated(c.Document);
            if (c != null)
            {
                // A disabled box always shows unchecked, even when the stored flag is true.
                command.IsChecked = command.IsEnabled && StructureUtils.LoadSimulationWrapper(c.Document).UseTemplateConvexDetection;
            }
        }

        /// <summary> Defines the behavior when clicking on the command. </summary>
        /// <param name="command"> The command of the affected capsule. </param>
        /// <param name="context"> Execution context. </param>
        /// <param name="buttonRect"> Current button rectangle. </param>
        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            // The enabled state from the last update is checked again, because a click can arrive
            // after the conditions changed.
            if (command.IsEnabled)
            {
                SimulationController controller = SimulationController.ActiveSimulationOrNull;
                if (controller != null)
                {
                    SimulationWrapper wrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
                    wrapper.UseTemplateConvexDetection = !wrapper.UseTemplateConvexDetection;
                    // Template geometries are marked dirty after the flip, so they are rebuilt
                    // under the new detection mode instead of reusing the old result.
                    GranularUtils.SetTemplateGeometriesAsDirty(StructureUtils.LoadDynamicsObjects(controller.Document));
                }
            }
        }
    }
}
