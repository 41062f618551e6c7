/*
 * Drives a developer-only checkbox bound to the active simulation's rigid-conditions flag. Update
 * reads the flag from the wrapper loaded for the active simulation's document. Execute inverts it
 * only while the command is enabled.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class UseRigidConditionsCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.CheckBoxes.UseRigidConditions";

    public UseRigidConditionsCapsule() :
      base(CommandName, () => Properties.Resources.UseRigidConditionsText, () => Properties.Resources.UseRigidConditionsHint)
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      // Visible only under the developer license.
      command.IsVisible = LicenseControl.IsDeveloperEnabled;

      var sim = SimulationController.ActiveSimulationOrNull;
      if (sim != null)
      {
        var simulationWrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
        // Tied to visibility, so it can only be toggled when shown.
        command.IsEnabled = command.IsVisible;
        // Shows the stored flag even while the command is hidden from users without the developer
        // license.
        command.IsChecked = simulationWrapper.UseRigidConditions;
      }
      else
      {
        // With no active simulation the box is cleared and disabled, whatever the license.
        command.IsChecked = false;
        command.IsEnabled = false;
      }
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      if (command.IsEnabled)
      {
        // Null when no simulation wrapper is active, and then the click has no effect.
        var simulationWrapper = StructureUtils.TryGetActiveSimWrapper();
        if (simulationWrapper != null)
          simulationWrapper.UseRigidConditions = !simulationWrapper.UseRigidConditions;
      }
    }
  }
}
