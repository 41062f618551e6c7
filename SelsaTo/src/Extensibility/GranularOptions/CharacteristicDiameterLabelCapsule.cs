/*
 * A caption shown beside the characteristic diameter input. It uses the same enable rule: an
 * active simulation whose wrapper has manual impact threshold on and estimation off. Unlike the
 * input it never changes IsVisible, so it greys out instead of disappearing.
 */
using SelsaTo.Utils;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility.GranularOptions
{
    public class CharacteristicDiameterLabelCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.GranularOptions.ImpactSettings.TextBoxes.CharacteristicDiameterLabel";
        /// <summary>
        /// Only the caption comes from resources; the hint provider returns an empty string.
        /// </summary>
        public CharacteristicDiameterLabelCapsule()
            : base(CommandName, () => Properties.Resources.CharacteristicDiameterText, null, () => "")
        {
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            var controller = SimulationController.ActiveSimulationOrNull;
            if (controller != null)
            {
                var wrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
                command.IsEnabled = !wrapper.EstimateCharacteristicDiameter && wrapper.EnableManualImpactThreshold;
            }
            else
            {
                command.IsEnabled = false;
            }
        }
    }
}
