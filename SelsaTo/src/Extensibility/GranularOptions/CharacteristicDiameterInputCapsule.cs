/*
 * A text box for the characteristic diameter stored on the document's simulation wrapper. It is
 * shown and enabled only while manual impact threshold is on and estimation is off. OnUpdate
 * reapplies those flags and rewrites the text from the stored value on every pass. TextChanged
 * parses the input in the document's distance unit within a length interval, stores it in a named
 * task, and reformats the stored value back into the box, so a rejected entry returns to the
 * previous diameter.
 */
using SelsaTo.Utils;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility.GranularOptions
{
    public class CharacteristicDiameterInputCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.GranularOptions.ImpactSettings.TextBoxes.CharacteristicDiameterInput";
        public CharacteristicDiameterInputCapsule()
            : base(CommandName, null, null, () => Properties.Resources.CharacteristicDiameterInputHint)
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            command.TextChanged += Command_TextChanged;
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            var controller = SimulationController.ActiveSimulationOrNull;
            if (controller != null)
            {
                var wrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
                // The manual diameter is editable only when it is not being estimated: with
                // EstimateCharacteristicDiameter true the box is hidden even if the threshold is
                // on.
                command.IsEnabled = !wrapper.EstimateCharacteristicDiameter && wrapper.EnableManualImpactThreshold;
                command.IsVisible = command.IsEnabled;
                SetText(command, controller.Document, wrapper);
            }
            else
            {
                // With no active simulation there is no wrapper to read, so the box is both hidden
                // and disabled.
                command.IsEnabled = false;
                command.IsVisible = false;
            }
        }

        void Command_TextChanged(object sender, CommandTextChangedEventArgs e)
        {
            double parsedValue;
            var controller = SimulationController.ActiveSimulationOrNull;
            var wrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
            // Parsing is bounded by Interval.LengthInterval, so text that fails the parse or falls
            // outside that range is not stored.
            if (UnitHelper.TryParse(Command.Text, new DistanceMeasurementUnit(controller.Document.Units), out parsedValue, Interval.LengthInterval))
            {
                // Store the new value.
                SpaceClaimUtils.ExecuteTask("Change Characteristic Diameter", new Task(() =>
                {
                    wrapper.CharacteristicDiameter = (double)parsedValue;
                }));
            }
            // Update the text.
            SetText(Command, controller.Document, wrapper);
        }

        void SetText(Command command, Document doc, SelsaTo.Wrappers.V1.SimulationWrapper wrapper)
        {
            var measureUnit = new DistanceMeasurementUnit(doc.Units);
            // The text is derived from the stored value, so after an edit the box shows the
            // unit-formatted diameter rather than the raw input.
            command.Text = measureUnit.Format(wrapper.CharacteristicDiameter);
        }
    }
}
