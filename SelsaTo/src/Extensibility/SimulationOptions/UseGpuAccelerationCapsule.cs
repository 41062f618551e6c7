/*
 * A checkbox that toggles GPU acceleration for the active simulation. It needs an active
 * simulation and the granular licence. A click inverts the stored flag inside a named task, then
 * refreshes the play/stop command so that command reflects the change.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class UseGpuAccelerationCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.CheckBoxes.GpuAcceleration";

    public UseGpuAccelerationCapsule() :
      base(CommandName, () => Properties.Resources.GpuAccelerationText, () => Hint(), "Ribbon Simulation", "Settings")
    {
    }

    /// <summary>
    /// Joins the two resource strings with a newline, giving a headline and a details line. It is
    /// public and static, so other code can reuse the same hint.
    /// </summary>
    public static string Hint()
    {
      return Properties.Resources.GpuAccelerationHintFirstLine + '\n' + Properties.Resources.GpuAccelerationHintDetails;
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      var sim = SimulationController.ActiveSimulationOrNull;
      command.IsEnabled = sim != null && LicenseControl.IsGranularEnabled;
      // Because IsEnabled already includes sim != null, sim.Document is only read when a
      // simulation exists.
      command.IsChecked = command.IsEnabled && StructureUtils.LoadSimulationWrapper(sim.Document).UseGpuAcceleration;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      if (command.IsEnabled)
      {
        var sim = SimulationController.ActiveSimulationOrNull;
        if (sim != null)
        {
          var simulationWrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
          SpaceClaimUtils.ExecuteTask(Properties.Resources.ChangeGpuAcceleration, new Task(delegate
          {
            simulationWrapper.UseGpuAcceleration = !simulationWrapper.UseGpuAcceleration;
          }), false);
          // Updates the play/stop command right away, so its state follows the new GPU setting
          // without waiting for the next update pass.
          ModificationManager.PlayStopCapsule.ForceUpdate();
        }
      }
    }
  }
}
