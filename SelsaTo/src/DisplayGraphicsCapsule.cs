/*
 * A checkbox command that toggles the shared LaunchExternalSimulationCapsule.UseDisplayWindow
 * flag, which is read when an external launch is built; it is enabled only with an active window
 * and an active simulation.
 */
using System.Drawing;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using SelsaTo.Properties;

namespace SelsaTo
{
  public class DisplayGraphicsCapsule : CommandCapsule
  {
    public const string CommandName = "SelsaTo.Granular.LaunchExternalSimulation.CheckBoxes.DisplayWindow";

    public DisplayGraphicsCapsule()
      : base(CommandName, "Use Display Window", null, "Check this to enable a graphics window")
    {
    }

    // Litle hack to enable update of button state until we figure out better way.
    public void ForceUpdate()
    {
      // Lets other code re-run the checkbox state logic on this capsule's own command outside the
      // host's update cycle.
      OnUpdate(base.Command);
    }

    protected override void OnUpdate(Command command)
    {
      Window w = Window.ActiveWindow;
      SimulationController controller = SimulationController.ActiveSimulationOrNull;
      command.IsEnabled = w != null && controller != null;
      // A disabled checkbox always shows unchecked, even when the flag is set.
      command.IsChecked = command.IsEnabled && LaunchExternalSimulationCapsule.UseDisplayWindow;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      LaunchExternalSimulationCapsule.UseDisplayWindow = !LaunchExternalSimulationCapsule.UseDisplayWindow;
    }
  }
}
