/*
 * A checkbox command that toggles the shared LaunchExternalSimulationCapsule.UseJournal flag,
 * which makes the next external launch record a journal. It is enabled only with an active window
 * and an active simulation.
 */
using System.Drawing;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using SelsaTo.Properties;

namespace SelsaTo
{
  public class UseJournalCapsule : CommandCapsule
  {
    public const string CommandName = "SelsaTo.Granular.LaunchExternalSimulation.CheckBoxes.RecordJournal";

    public UseJournalCapsule()
      : base(CommandName, "Record Journal", null, "Check this to record the journal to a file")
    {
    }

    // Little hack to enable update of button state until we figure out better way.
    public void ForceUpdate()
    {
      // Runs the same state logic on this capsule's own command, so other code can refresh it on
      // demand.
      OnUpdate(base.Command);
    }

    protected override void OnUpdate(Command command)
    {
      Window w = Window.ActiveWindow;
      SimulationController controller = SimulationController.ActiveSimulationOrNull;
      command.IsEnabled = w != null && controller != null;
      // Shown unchecked whenever disabled, regardless of the stored flag.
      command.IsChecked = command.IsEnabled && LaunchExternalSimulationCapsule.UseJournal;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      LaunchExternalSimulationCapsule.UseJournal = !LaunchExternalSimulationCapsule.UseJournal;
    }
  }
}
