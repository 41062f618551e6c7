using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;

namespace SelsaTo.Extensibility.SimulationOptions
{
    /// <summary> Defines the functionality of the frequency setting found in the simulation options panel, which is responsible for the visualization. </summary>
    public class FrequencyCapsule : TranslationCommandCapsule
    {
        /// <summary> The name of the command. </summary>
        public const string CommandName = "SelsaTo.SimulationOptions.TextBoxes.Frequency";

        /// <summary> Initializes a capsule with the specified properties, including a name, title, an instance of <see cref="Image"/> and <see cref="HintText"/>. </summary>
        public FrequencyCapsule() : base(CommandName, null, () => { return Properties.Resources.FrequencyHint; }, "Ribbon Simulation", "Settings")
        {
        }

        /// <summary> Command initializer, which defines the text change event handler.</summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // The handler is attached after the base initializer so the base setup runs first.
            command.TextChanged += Command_TextChanged;
        }

        /// <summary> Determines the behavior when the capsule is updated, whether it should be enabled, visible, checked, have a tooltip etc. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            SimulationController c = SimulationController.ActiveSimulationOrNull;
            // Unlike the granular boxes, a locked document does not disable this field.
            command.IsEnabled = c != null;
            if (command.IsEnabled)
            {
                SimulationWrapper wrapper = StructureUtils.LoadSimulationWrapper(c.Document);
                // Rewriting the text on every update replaces any half-typed input with the stored
                // frequency.
                SetText(command, c.Document, wrapper);
            }
        }

        /// <summary> Change-of-text event handler. Defines behavior when the field is returned or exits focus. </summary>
        /// <param name="sender"> The affected command. </param>
        /// <param name="e"> Text event arguments. </param>
        private void Command_TextChanged(object sender, CommandTextChangedEventArgs e)
        {
            double temp;

            // Each guard below returns without touching the text, so an edit made with no window,
            // document, simulation or wrapper is left as typed.
            Window w = Window.ActiveWindow;
            if (w == null)
            {
                return;
            }
            Document document = w.Document;
            if (document == null)
            {
                return;
            }
            if (SimulationController.ActiveSimulationOrNull == null)
            {
                return;
            }
            SimulationWrapper wrapper = StructureUtils.LoadSimulationWrapper(document);
            if (wrapper == null)
            {
                return;
            }

            // The input is parsed as a time step within Interval.TimeStepInterval, and the stored
            // value is its inverse. For example, 0.02 s gives 50 Hz.
            if (UnitHelper.TryParse(Command.Text, new TimeMeasurementUnit(document.Units, true), out temp, Interval.TimeStepInterval))
            {
                SpaceClaimUtils.ExecuteTask(Properties.Resources.ChangeFrequency, () =>
                {
                    wrapper.Frequency = 1 / temp;
                    // Recording frequency is clamped so it never exceeds the display frequency.
                    // For example, lowering the display rate to 25 Hz pulls a 50 Hz recording rate
                    // down to 25 Hz.
                    wrapper.JournalFrequency = Math.Min(wrapper.JournalFrequency, wrapper.Frequency);
                });
            }
            // The text is rewritten after a failed parse too, so invalid input is replaced by the
            // stored value.
            SetText(Command, document, wrapper);
        }

        /// <summary> Sets the text of a specified <see cref="Command"/> command, with a numeric value representing the number if frames per second (fps). Make sure to translate the text, i.e. according to the distance unit set by the user. </summary>
        /// <param name="command"> The command whose text is changed. </param>
        /// <param name="document"> The <see cref="Document"/> of the active simulation. </param>
        /// <param name="wrapper"> The <see cref="SimulationWrapper"/> of the active simulation. </param>
        private void SetText(Command command, Document document, SimulationWrapper wrapper)
        {
            // The stored value is shown in Hz, while input is read as a time step.
            command.Text = UnitHelper.Format(wrapper.Frequency, "Hz");
        }
    }
}
