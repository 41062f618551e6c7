/*
 * Defines a ribbon command that is shown only while the granular license is not enabled. Executing
 * it re-evaluates the visibility of the unlock-tab command. If that command exists, it then runs
 * the built-in design ribbon tab command, moving the user off this tab.
 */
using System.Drawing;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using SelsaTo.Properties;

namespace SelsaTo
{
    class CloseGranularLicenseTabCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.CloseGranularLicenseTab";

        public CloseGranularLicenseTabCapsule()
          : base(CommandName, () => Resources.CloseMomentumGranularTabText, Resources.CloseImage32x32, () => Resources.CloseMomentumGranularTabHint)
        { }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            Window window = Window.ActiveWindow;
            SimulationController controller = SimulationController.ActiveSimulationOrNull;

            // Visibility and enablement both follow the license flag, so the button disappears
            // once granular is enabled; it is never shown checked.
            command.IsVisible = command.IsEnabled = !LicenseControl.IsGranularEnabled;
            command.IsChecked = false;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            Command cmd = Command.GetCommand(UnlockMomentumGranularTabCapsule.CommandName);
            if (cmd != null)
            {
                cmd.IsVisible = !LicenseControl.IsGranularEnabled;
                // This is reached only when the unlock command is registered; the design tab
                // command is looked up by name and skipped if absent.
                Command designRibbonTabCommand = Command.GetCommand("DesignRibbonTab");
                if (designRibbonTabCommand != null)
                {
                    designRibbonTabCommand.Execute();
                }
            }
        }
    } // CloseGranularLicenseTabCapsule

} // namespace
