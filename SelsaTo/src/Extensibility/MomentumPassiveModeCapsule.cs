/*
 * Toggle command in the simulation settings that switches the active simulation controller into or
 * out of passive mode; its checked state follows controller.IsInPassiveMode.
 */
using System.Drawing;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using IWin32Window = System.Windows.Forms.IWin32Window;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    public class MomentumPassiveModeCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.MomentumPassiveMode";

        public MomentumPassiveModeCapsule()
            : base(CommandName, () => Resources.MomentumPassiveModeText, () =>Resources.MomentumPassiveModeHint, @"Ribbon Simulation", "Settings")
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            // Enabled exactly when a controller exists; IsChecked then reads the IsEnabled just
            // set, so it is true only for an existing controller that is in passive mode.
            command.IsEnabled = (controller != null) ? true : false;
            command.IsChecked = (controller != null && command.IsEnabled && controller.IsInPassiveMode);
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // The click is logged before any state check, so clicks on a disabled command are
            // logged too.
            Logger.Info(null, "User clicked 'MomentumPassiveModeCapsule'");

            // IsEnabled and the controller are checked again here rather than taken from the last
            // OnUpdate.
            if (command.IsEnabled)
            {
                SimulationController controller = SimulationController.ActiveSimulationOrNull;
                if (controller != null)
                {
                    if (controller.IsInPassiveMode ==true)
                    {
                        controller.DeActivatePassiveMode();
                    }
                    else
                    {
                        controller.ActivatePassiveMode();
                    }
                    // The check mark is read back from the controller after the switch, not set
                    // from the flipped value.
                    command.IsChecked = controller.IsInPassiveMode;
                }
            }
        }
    }
}
