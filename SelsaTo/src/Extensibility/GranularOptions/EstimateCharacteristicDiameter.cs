/*
 * A check box that toggles EstimateCharacteristicDiameter on the document's simulation wrapper. It
 * appears only while manual impact threshold is on. When it is checked, the diameter input and
 * label are disabled, because they require estimation to be off. The toggle runs inside a named
 * task.
 */
using SelsaTo.Utils;
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.GranularOptions
{
    public class EstimateCharacteristicDiameter : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.GranularOptions.ImpactSettings.CheckBoxes.EstimateCharacteristicDiameter";
        public EstimateCharacteristicDiameter()
            : base(CommandName, () => Properties.Resources.EstimateCharacteristicDiameterText, null, () => Properties.Resources.EstimateCharacteristicDiameterHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            var controller = SimulationController.ActiveSimulationOrNull;
            command.IsEnabled = controller != null && !controller.Document.IsLocked;
            if (controller != null)
            {
                // The wrapper is loaded once here for the visibility and threshold checks below.
                var wrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
                // Uses the lock state from the line above, before the threshold narrows IsEnabled,
                // so a locked document shows unchecked.
                command.IsChecked = command.IsEnabled && StructureUtils.LoadSimulationWrapper(controller.Document).EstimateCharacteristicDiameter;
                // Combines the lock-based IsEnabled with the threshold, so the box stays
                // disabled on a locked document.
                command.IsVisible = wrapper.EnableManualImpactThreshold;
                command.IsEnabled = command.IsEnabled && wrapper.EnableManualImpactThreshold;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // By this point IsEnabled already combines the lock state with the threshold flag, so
            // a locked or hidden box cannot toggle.
            if (command.IsEnabled)
            {
                var controller = SimulationController.ActiveSimulationOrNull;
                if (controller != null)
                {
                    var options = StructureUtils.LoadSimulationWrapper(controller.Document);
                    SpaceClaimUtils.ExecuteTask("Enable Estimation of Characteristic Diameter", new Task(() =>
                    {
                        options.EstimateCharacteristicDiameter = !options.EstimateCharacteristicDiameter;
                    }));
                }
            }
        }
    }
}
