/*
 * A checkbox that toggles rendering of granular objects. It needs an active simulation and the
 * granular licence. Its hint is picked at display time from the licence state, and a click inverts
 * the stored RenderGranularObjects flag.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class RenderGranularObjectsCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.CheckBoxes.RenderGranularObjects";

    /// <summary>
    /// The hint is passed as a delegate, so HintText is evaluated when the hint is requested rather
    /// than once at construction.
    /// </summary>
    public RenderGranularObjectsCapsule() :
      base(CommandName, () => Properties.Resources.RenderParticlesText, null, () => HintText())
    {
    }

    /// <summary>
    /// Without the granular licence, the hint explains why the option is unavailable instead of
    /// describing it.
    /// </summary>
    private static string HintText()
    {
      return LicenseControl.IsGranularEnabled ? Properties.Resources.RenderParticlesHint : Properties.Resources.RenderParticlesNoLicenseHint;
    }

    /// <summary>
    /// The override is empty, so no base initialization runs for this command.
    /// </summary>
    protected override void OnInitialize(Command command)
    {
    }

    /// <summary>
    /// Sets the enabled and checked state without calling base.OnUpdate.
    /// </summary>
    protected override void OnUpdate(Command command)
    {
      var sim = SimulationController.ActiveSimulationOrNull;
      command.IsEnabled = sim != null && LicenseControl.IsGranularEnabled;
      command.IsChecked = sim != null && command.IsEnabled && StructureUtils.LoadSimulationWrapper(sim.Document).RenderGranularObjects;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      if (command.IsEnabled)
      {
        var sim = SimulationController.ActiveSimulationOrNull;
        if (sim != null)
        {
          var simulationWrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
          simulationWrapper.RenderGranularObjects = !simulationWrapper.RenderGranularObjects;
        }
      }
    }
  }
}
