/*
 * Mirrors the input box's enable rule by reading the stored template convex detection flag on each
 * update. Unlike the input box, it sets no visibility itself, so the label can stay shown while
 * disabled.
 */
using SelsaTo.Utils;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility.GranularOptions
{
    /// <summary>
    /// Label for the convex detection threshold, enabled only while template convex detection is
    /// on.
    /// </summary>
    public class ConvexDetectionThresholdLabelCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.GranularOptions.TemplateConvexDetection.TextBoxes.ConvexDetectionThresholdLabel";
        public ConvexDetectionThresholdLabelCapsule()
            : base(CommandName, () => Properties.Resources.ConvexDetectionThresholdText, null, () => Properties.Resources.ConvexDetectionThresholdHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            // The base update runs first, so the enabled state set below is the one that takes
            // effect.
            base.OnUpdate(command);
            var controller = SimulationController.ActiveSimulationOrNull;
            if (controller != null)
            {
                var wrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
                command.IsEnabled = wrapper.UseTemplateConvexDetection;
            }
            else
            {
                // With no active simulation there is no wrapper to read.
                command.IsEnabled = false;
            }
        }
    }
}
