/*
 * A ribbon command that is visible and enabled only while the granular license is not enabled.
 * Executing it opens the granular home page through HelpUtils, again only if the license is still
 * not enabled.
 */
using System.Drawing;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using SelsaTo.Properties;

namespace SelsaTo
{
    class GotoMomentumGranularCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.GotoMomentumGranularHomepage";

        public GotoMomentumGranularCapsule()
          : base(CommandName, () => Resources.UnlockMomentumGranularText, Resources.MelnevexCircleImage32x32, () => Resources.UnlockMomentumGranularHint)
        {}

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            Window window = Window.ActiveWindow;
            SimulationController controller = SimulationController.ActiveSimulationOrNull;

            // Both flags track the license at each update, so the button hides itself once
            // granular is enabled.
            command.IsVisible = command.IsEnabled = !LicenseControl.IsGranularEnabled;
            command.IsChecked = false;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // The license is re-read at execution rather than relying on the state from the last
            // update.
            if (!LicenseControl.IsGranularEnabled)
            {
                HelpUtils.ShowGranularHomePage();
            }
        }
    } // GotoMomentumGranularCapsule

} // namespace
