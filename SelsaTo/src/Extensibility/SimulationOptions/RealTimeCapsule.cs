/*
 * A checkbox that toggles real-time playback for the active simulation. It is disabled while video
 * capture is on, and with no active simulation it is both cleared and disabled. OnExecute flips
 * the stored flag only when the command is enabled.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class RealTimeCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.CheckBoxes.RealTime";

    public RealTimeCapsule() :
      base(CommandName, () => Properties.Resources.RealTimeText, () => Properties.Resources.RealTimeHint, "Ribbon Simulation", "Settings")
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
      if (sim != null)
      {
        var simulationWrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
        // Video capture takes precedence: while it is on, this option cannot be changed.
        command.IsEnabled = !simulationWrapper.VideoCapture;
        // Requires IsEnabled, so during capture the box shows unchecked even though the stored
        // RealTime flag is unchanged.
        command.IsChecked = command.IsEnabled && simulationWrapper.RealTime;
      }
      else
      {
        command.IsChecked = false;
        command.IsEnabled = false;
      }
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      if (command.IsEnabled)
      {
        // This lookup may yield null, so the toggle is guarded.
        var simulationWrapper = StructureUtils.TryGetActiveSimWrapper();
        if (simulationWrapper != null)
          simulationWrapper.RealTime = !simulationWrapper.RealTime;
      }
    }
  }
}
