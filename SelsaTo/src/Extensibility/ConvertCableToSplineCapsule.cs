/*
 * A ribbon command that turns every currently selected cable into a spline. OnUpdate enables it
 * only when a simulation is active and the selection holds at least one cable. OnExecute re-checks
 * both conditions itself rather than relying on the enabled state.
 */
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility
{
  internal class ConvertCableToSplineCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.ConvertCableToSpline";

    public ConvertCableToSplineCapsule() :
      base(CommandName, () => Properties.Resources.ConvertToSplineText, Properties.Resources.Spline16x16Image, () => Properties.Resources.ConvertToSplineHint)
    {
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      var sim = SimulationController.ActiveSimulationOrNull;
      command.IsEnabled = sim != null && StructureUtils.LoadActiveDynamicsObjectsSelection().Cables.Count > 0;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      var sim = SimulationController.ActiveSimulationOrNull;
      if (sim != null)
      {
        var selection = StructureUtils.LoadActiveDynamicsObjectsSelection();
        if (selection.Cables.Count > 0)
        {
          // The lock check runs once, before the loop, so it comes before any cable is converted.
          SpaceClaimUtils.CheckAndJumpBackIfLocked(sim.Document);
          // Converts cables one by one in selection order.
          foreach (var cable in selection.Cables)
            cable.ConvertToSpline();
        }
      }
    }
  }
}
