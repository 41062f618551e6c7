/*
 * The unit label shown after the speed-factor box. Like the speed label, it is enabled only with
 * an active simulation in real-time mode and does nothing on click. ForceUpdate refreshes its
 * state on demand.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class SpeedControllerOfRealTimeCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.TextBoxes.SpeedControllerOfRealTime";

    public SpeedControllerOfRealTimeCapsule() :
      base(CommandName, () => Properties.Resources.SimulationSpeedFactorUnitText, () => Properties.Resources.SimulationSpeedFactorHint, "Ribbon Simulation", "Settings")
    {
    }

    /// <summary>
    /// Re-evaluates the enabled state at once by calling OnUpdate with this capsule's Command.
    /// </summary>
    public void ForceUpdate()
    {
      OnUpdate(Command);
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      var sim = SimulationController.ActiveSimulationOrNull;
      // Evaluation stops at sim != null, so no wrapper is loaded without a simulation.
      command.IsEnabled = sim != null && StructureUtils.LoadSimulationWrapper(sim.Document).RealTime;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
    }
  }
}
