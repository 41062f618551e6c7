/*
 * A checkbox that toggles video capture for the active simulation. Its stored flag is also read by
 * RealTimeCapsule, which disables itself while capture is on. Updates mirror the flag, and a click
 * inverts it.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class VideoCaptureCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.CheckBoxes.VideoCapture";

    public VideoCaptureCapsule() :
      base(CommandName, () => Properties.Resources.VideoCaptureText, () => Properties.Resources.VideoCaptureHint)
    {
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      var sim = SimulationController.ActiveSimulationOrNull;
      command.IsEnabled = sim != null;
      // Checked only when enabled, which here means a simulation is active.
      command.IsChecked = command.IsEnabled && StructureUtils.LoadSimulationWrapper(sim.Document).VideoCapture;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      if (command.IsEnabled)
      {
        var simulationWrapper = StructureUtils.LoadSimulationWrapper(SimulationController.ActiveSimulationOrNull.Document);
        // Inverted directly on the wrapper, without a task. RealTimeCapsule sees the new value on
        // its next update.
        simulationWrapper.VideoCapture = !simulationWrapper.VideoCapture;
      }
    }
  }
}
