/*
 * Represents the ribbon tab offered while the granular license is not enabled. Its visibility and
 * enablement are set once at initialization from the license flag, and its updates only defer to
 * the base class. CloseGranularLicenseTabCapsule also resets its visibility when executed.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using SelsaTo.Properties;

namespace SelsaTo
{
    class UnlockMomentumGranularTabCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.UnlockMomentumGranularRibbonTab";

        public UnlockMomentumGranularTabCapsule()
          : base(CommandName, () => Resources.GranularRibbonTabText)
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            command.IsVisible = command.IsEnabled = !LicenseControl.IsGranularEnabled;
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
        }

    } // UnlockMomentumGranularTabCapsule

} // namespace
