/*
 * Drives a checkable button that marks the selection for use in the sequence editor on the active
 * simulation. OnUpdate shows the button only when the simulation allows this. It enables the
 * button only while the document is unlocked, and checks it when the simulation reports controls
 * as selected. OnExecute repeats the permission check before applying the setting.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility
{
    internal class UseInSequenceEditorSelectedCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.UseControlsSelected";

        public UseInSequenceEditorSelectedCapsule()
            : base(CommandName, () => Properties.Resources.UseControlsSelectedText, null, () => Properties.Resources.UseControlsSelectedHint)
        {
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            var sim = SimulationController.ActiveSimulationOrNull;
            // The permission is checked again at execution, so the setter runs only when the
            // simulation allows it at that moment.
            if (sim != null && sim.CanSetUseInSequenceEditorSelected())
            {
                sim.SetUseInSequenceEditorSelected();
            }
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            var sim = SimulationController.ActiveSimulationOrNull;
            if (sim != null)
            {
                Command.IsEnabled = !sim.Document.IsLocked;
                // Visibility and enabling are set separately, so the button can be visible yet
                // disabled on a locked document.
                Command.IsVisible = sim.CanSetUseInSequenceEditorSelected();
                if (Command.IsVisible)
                {
                    Command.IsChecked = sim.IsUseControlsSelected();
                }
                else
                {
                    // A hidden button is also unchecked, so it never keeps a stale checked state.
                    Command.IsChecked = false;
                }
            }
            else
            {
                Command.IsEnabled = false;
                Command.IsVisible = false;
                Command.IsChecked = false;
            }
        }
    }
}
