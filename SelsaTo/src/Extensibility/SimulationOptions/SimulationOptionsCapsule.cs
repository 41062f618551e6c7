/*
 * A ribbon button carrying the settings image that groups the simulation options. It is enabled
 * only while a window is active and the current simulation is activated. Clicking it runs no
 * action of its own.
 */
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class SimulationOptionsCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.ShowSimulationOptions";

    public SimulationOptionsCapsule() : base(CommandName, () => Properties.Resources.SettingsText, Properties.Resources.SettingsImage, () => Properties.Resources.SettingsHint, "Ribbon Simulation", "simulation-settings")
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
      // Marks the command as not taking a write block; its OnExecute changes nothing.
      command.IsWriteBlock = false;
      // This hint is what the user sees while no simulation is active and the button is disabled.
      command.DisabledHint = Properties.Resources.NoActiveSimulationDisabledHint;
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      command.IsEnabled = Window.ActiveWindow != null && SimulationController.IsCurrentActivated();
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
    }
  }
}
