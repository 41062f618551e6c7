/*
 * A check box that toggles EnableManualImpactThreshold on the document's simulation wrapper. The
 * characteristic diameter input and label and the estimate check box read this flag to decide
 * whether they are shown or enabled, so toggling it reveals or hides them on their next update.
 * The box is enabled for any active, unlocked simulation, and the toggle runs inside a named task.
 */
using SelsaTo.Utils;
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.GranularOptions
{
    public class EnableManualImpactThresholdCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.GranularOptions.ImpactSettings.CheckBoxes.EnableImpactThreshold";
        public EnableManualImpactThresholdCapsule()
            : base(CommandName, () => Properties.Resources.EnableImpactThresholdText, null, () => Properties.Resources.EnableImpactThresholdHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            var controller = SimulationController.ActiveSimulationOrNull;
            command.IsEnabled = controller != null && !controller.Document.IsLocked;
            if (controller != null)
            {
                // On a locked document IsEnabled is false, so the box shows unchecked whatever
                // flag is stored.
                command.IsChecked = command.IsEnabled && StructureUtils.LoadSimulationWrapper(controller.Document).EnableManualImpactThreshold;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // IsEnabled is checked again so that a disabled command makes no change.
            if (command.IsEnabled)
            {
                var controller = SimulationController.ActiveSimulationOrNull;
                if (controller != null)
                {
                    var options = StructureUtils.LoadSimulationWrapper(controller.Document);
                    SpaceClaimUtils.ExecuteTask("Enable Impact threshold", new Task(() =>
                    {
                        options.EnableManualImpactThreshold = !options.EnableManualImpactThreshold;
                    }));
                }
            }
        }
    }
}
