using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using System;
using SelsaTo.Utils.Physics;

namespace SelsaTo.Extensibility.GranularOptions
{
    /// <summary> Regulates the granular options box - The box containing various options that regulates the granular simulation. Is either displayed in the Ribbon or in the stand-alone box which pops up when opening the simulation next to the ribbon. This class defines the functionality of the number of iterations option. </summary>
    public class NumberOfIterationsCapsule : TranslationCommandCapsule
    {
        /// <summary> The name of the command. </summary>
        public const string CommandName = "SelsaTo.GranularOptions.TextBoxes.NumberOfIterations";

        /// <summary> Initializes a capsule with the specified properties, including a text, params, an instance of <see cref="Image"/> and <see cref="HintText"/>. </summary>
        public NumberOfIterationsCapsule()
            : base(CommandName, () => "NumberOfIterationsCapsule", null, () => "") { }

        /// <summary>Command initializer</summary>
        /// <param name="command"></param>
        protected override void OnInitialize(Command command)
        {
            // The handler is attached once per command here, so edits reach the wrapper only
            // through this event.
            command.TextChanged += Command_TextChanged;
        }
        /// <summary> Determines the behavior when the capsule is updated, whether it should be enabled, visible, checked, have a tooltip etc. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnUpdate(Command command)
        {
            // Reading the active simulation each update keeps the box in step when the user
            // switches documents or closes the simulation.
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            // A locked document cannot take the change, so the box is greyed out rather than
            // accepting text that would be thrown away.
            command.IsEnabled = controller != null && !controller.Document.IsLocked;
            if (command.IsEnabled)
            {
                SimulationWrapper wrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
                // Rewriting the text on every update replaces any half-typed input with the stored
                // value.
                SetText(command, controller.Document, wrapper);
            }
        }

        /// <summary> Command text change event handler, which defines logic for when the text written for the command is changed. </summary>
        /// <param name="sender"> The affected command. </param>
        /// <param name="e"> Text arguments. </param>
        private void Command_TextChanged(object sender, CommandTextChangedEventArgs e)
        {
            uint value;

            // Each guard below returns without touching the text, so an edit made with no window,
            // document, simulation or wrapper is simply left as typed.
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

            // TryParse rejects negatives, decimals and values above uint.MaxValue, and in those
            // cases value is 0.
            bool success = UInt32.TryParse(Command.Text, out value);
            // Zero is refused as well, so the stored count is always at least 1 once set through
            // this box.
            if (value != 0 && success)
            {
                // The assignment runs inside a named task so it becomes one undoable step in the
                // document.
                SpaceClaimUtils.ExecuteTask(Properties.Resources.ChangeNumberOfIterationsText, () =>
                {
                    wrapper.NumberOfIterations = value;
                });
            }

            // The stored value is written back even after a rejected entry, so bad input is
            // replaced by the last accepted count.
            SetText(Command, document, wrapper);
        }


        /// <summary> Sets the text of a specified <see cref="Command"/> command, with a numeric value representing the number iterations. Make sure to translate the text, i.e. according to the distance unit set by the user. </summary>
        /// <param name="command"> The command whose text is changed. </param>
        /// <param name="document"> The <see cref="Document"/> of the active simulation. </param>
        /// <param name="wrapper"> The <see cref="SimulationWrapper"/> of the active simulation. </param>
        private void SetText(Command command, Document document, SimulationWrapper wrapper)
        {
            command.Text = wrapper.NumberOfIterations.ToString();
        }
    }

}
