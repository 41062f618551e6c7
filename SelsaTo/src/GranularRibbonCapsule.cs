/*
 * Represents the granular ribbon tab, which is shown and enabled only while the granular license
 * is enabled. The static UpdateVisibility pushes the license state to the tab and to its dependent
 * commands in one call. It serves callers that change license or simulation state outside the
 * host's update cycle.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;


using SelsaTo.Properties;
using SelsaTo.Extensibility;
using SelsaTo.GranularColoring;
using SelsaTo.Extensibility.GranularOptions;

namespace SelsaTo
{
    class GranularRibbonCapsule : TranslationCommandCapsule
  {
    /// <summary>
    /// Hides the base CommandName with a static, non-const field; UpdateVisibility looks up the tab
    /// command by this value.
    /// </summary>
    new public static string CommandName = "SelsaTo.Granular.RibbonTab";

    public GranularRibbonCapsule()
      : base(CommandName, () => Resources.GranularRibbonTabText)
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      command.IsVisible = command.IsEnabled = LicenseControl.IsGranularEnabled;
    }

    // Two Commands are dependent on more states and thus need s static update on change of this state
    // Update the visibility of the entire tab and for the launch and ColoringSettings button.
    public static void UpdateVisibility()
    {
      Command rc = Command.GetCommand(GranularRibbonCapsule.CommandName);
      rc.IsVisible = rc.IsEnabled = LicenseControl.IsGranularEnabled;
      // The activate and simulation-control commands also need an active simulation; the other
      // tools recompute their own enablement through their UpdateEnabled methods.
      Command.GetCommand("SelsaTo.Granular.ActivateGranular").IsEnabled = LicenseControl.IsGranularEnabled && SimulationController.ActiveSimulationOrNull != null;
      Command.GetCommand(LaunchSimulationControlCapsule.CommandName).IsEnabled = LicenseControl.IsGranularEnabled && SimulationController.ActiveSimulationOrNull != null;
      EmitterToolCapsule.UpdateEnabled();
      SensorToolCapsule.UpdateEnabled();
      OpenParticleEditorCapsule.UpdateEnabled();
      SelsaTo.Extensibility.SurfaceModifierToolCapsule.UpdateEnabled();
      LaunchJournalEditorCapsule.UpdateEnabled();
      SelsaTo.Extensibility.GranularOptions.GranularOptionsCapsule.UpdateEnabled();
      SettingsCapsule.UpdateEnabled();
    }
  } // GranularRibbonCapsule
} // namespace
