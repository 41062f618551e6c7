/*
 * Runs a developer-only checkbox command that shows and flips the active simulation's automatic
 * damping flag. Update loads the simulation wrapper from the active simulation's document to set
 * the checked state. Execute then inverts that same flag through the wrapper.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class CalculateDampingAutomaticallyCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.CheckBoxes.CalculateDampingAutomatically";

    public CalculateDampingAutomaticallyCapsule() :
      base(CommandName, () => Properties.Resources.CalculateDampingAutomaticallyText, () => Properties.Resources.CalculateDampingAutomaticallyHint)
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      // Shown only with the developer license; it stays hidden otherwise.
      command.IsVisible = LicenseControl.IsDeveloperEnabled;

      var sim = SimulationController.ActiveSimulationOrNull;
      if (sim != null)
      {
        var simulationWrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
        // Enabled exactly when visible, so only developer users can toggle it.
        command.IsEnabled = command.IsVisible;
        // Checked reflects the stored value even when the command is hidden.
        command.IsChecked = simulationWrapper.CalculateDampingAutomatically;
      }
      else
      {
        // Reached when no simulation is active, so the box is cleared and disabled whatever the
        // license.
        command.IsChecked = false;
        command.IsEnabled = false;
      }
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      // Relies on the enabled state set during update, so a hidden command or one without a
      // simulation changes nothing.
      if (command.IsEnabled)
      {
        // Fetches the wrapper separately from update, and a null result makes the click do
        // nothing.
        var simulationWrapper = StructureUtils.TryGetActiveSimWrapper();
        if (simulationWrapper != null)
          simulationWrapper.CalculateDampingAutomatically = !simulationWrapper.CalculateDampingAutomatically;
      }
    }
  }
}
