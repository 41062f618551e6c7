/*
 * A text box for the template convex detection threshold on the simulation wrapper. It is shown
 * and enabled only while template convex detection is in use. The text is the plain number from
 * double.ToString, with no unit formatting. On an edit, a value that parses within the length
 * interval is stored inside a named task, which also marks the template geometries of the
 * document's dynamics objects as dirty. The box is then rewritten from the stored value.
 */
using SelsaTo.Utils;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility.GranularOptions
{
    public class ConvexDetectionThresholdInputCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.GranularOptions.TemplateConvexDetection.TextBoxes.ConvexDetectionThresholdInput";
        public ConvexDetectionThresholdInputCapsule()
            : base(CommandName, null, null, () => Properties.Resources.ConvexDetectionThresholdHint)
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
                // Visibility follows enablement, so turning template convex detection off hides
                // this box on the next update.
                command.IsEnabled = wrapper.UseTemplateConvexDetection;
                command.IsVisible = command.IsEnabled;
                SetText(command, controller.Document, wrapper);
            }
            else
            {
                command.IsEnabled = false;
                command.IsVisible = false;
            }
        }

        void Command_TextChanged(object sender, CommandTextChangedEventArgs e)
        {
            double parsedValue;
            var controller = SimulationController.ActiveSimulationOrNull;
            var wrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
            // No measurement unit is passed here, unlike the diameter input, and SetText likewise
            // shows the value without a unit.
            if (UnitHelper.TryParse(Command.Text, null, out parsedValue, Interval.LengthInterval))
            {
                // Store the new value.
                SpaceClaimUtils.ExecuteTask("Update Template Convex Detection Threshold", new Task(() =>
                {
                    wrapper.TemplateConvexDetectionThreshold = (double)parsedValue;
                    // The dirty marking runs in the same task as the threshold write, so the two
                    // changes happen together.
                    GranularUtils.SetTemplateGeometriesAsDirty(StructureUtils.LoadDynamicsObjects(controller.Document));
                }));
            }
            // Update the text.
            SetText(Command, controller.Document, wrapper);
        }

        void SetText(Command command, Document doc, SelsaTo.Wrappers.V1.SimulationWrapper wrapper)
        {
            // Plain double.ToString in the current culture; a rejected edit is replaced by this
            // stored value.
            command.Text = wrapper.TemplateConvexDetectionThreshold.ToString();
        }
    }
}
