/*
 * A checkbox that toggles whether constraints are rendered. Each update mirrors the stored
 * RenderConstraints flag of the active simulation. A click logs itself and, when the command is
 * enabled and a simulation is active, inverts that flag.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class RenderConstraintsCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.CheckBoxes.RenderConstraints";

    public RenderConstraintsCapsule() :
      base(CommandName, () => Properties.Resources.RenderConstraintsText, () => Properties.Resources.RenderConstraintsHint, "Ribbon Simulation", "Settings")
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      var sim = SimulationController.ActiveSimulationOrNull;
      command.IsEnabled = sim != null;
      // The sim != null test comes first, so LoadSimulationWrapper is only reached when a document
      // exists.
      command.IsChecked = sim != null && command.IsEnabled && StructureUtils.LoadSimulationWrapper(sim.Document).RenderConstraints;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      // Logged before the IsEnabled check, so clicks on a disabled box are recorded too.
      Logger.Info(null, "User clicked 'RenderConstraints'");
      if (command.IsEnabled)
      {
        var sim = SimulationController.ActiveSimulationOrNull;
        if (sim != null)
        {
          var simulationWrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
          // The flag is inverted directly on the wrapper, not inside a task.
          simulationWrapper.RenderConstraints = !simulationWrapper.RenderConstraints;
        }
      }
    }
  }
}
