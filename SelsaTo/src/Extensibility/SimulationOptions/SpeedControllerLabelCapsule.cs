/*
 * A label beside the speed-factor box. It is enabled only while a simulation is active and
 * real-time playback is on, and it has no click action. ForceUpdate lets other code refresh that
 * state on demand.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class SpeedControllerLabelCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.TextBoxes.SpeedControllerLabel";

    public SpeedControllerLabelCapsule() :
      base(CommandName, () => Properties.Resources.SimulationSpeedFactorText, () => Properties.Resources.SimulationSpeedFactorHint, "Ribbon Simulation", "Settings")
    {
    }

    /// <summary>
    /// Runs OnUpdate on the capsule's own Command immediately, instead of waiting for the host's
    /// next update pass.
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
      // LoadSimulationWrapper is reached only when sim is non-null, because of the short-circuit.
      command.IsEnabled = sim != null && StructureUtils.LoadSimulationWrapper(sim.Document).RealTime;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
    }
  }
}
