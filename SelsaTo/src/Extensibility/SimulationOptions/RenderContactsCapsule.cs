/*
 * A checkbox that toggles contact rendering. It mirrors the stored RenderContacts flag during
 * updates. It inverts that flag on a click when the command is enabled and a simulation is active,
 * and logs each click.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class RenderContactsCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.CheckBoxes.RenderContacts";

    public RenderContactsCapsule() :
      base(CommandName, () => Properties.Resources.RenderContactsText, () => Properties.Resources.RenderContactsHint, "Ribbon Simulation", "Settings")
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
      // IsEnabled was just set to sim != null, so the short-circuit keeps sim.Document from being
      // read when there is no simulation.
      command.IsChecked = command.IsEnabled && StructureUtils.LoadSimulationWrapper(sim.Document).RenderContacts;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      // Logged ahead of the enabled check, so every click is recorded.
      Logger.Info(null, "User clicked 'RenderContacts'");
      if (command.IsEnabled)
      {
        var sim = SimulationController.ActiveSimulationOrNull;
        if (sim != null)
        {
          var simulationWrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
          simulationWrapper.RenderContacts = !simulationWrapper.RenderContacts;
        }
      }
    }
  }
}
