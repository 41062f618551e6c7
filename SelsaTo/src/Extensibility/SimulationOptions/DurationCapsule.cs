/*
 * A text box that shows and edits the simulation duration in the document's time units. Each
 * update re-reads the stored duration and formats it. Typing raises TextChanged, which parses the
 * text with the same unit. Only a value inside Interval.TimeInterval is accepted, and it is
 * written inside a named task. The box is then refilled from the stored value, so rejected input
 * snaps back.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class DurationCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.TextBoxes.Duration";

    public DurationCapsule() :
      base(CommandName, null, () => Properties.Resources.DurationHint, "Ribbon Simulation", "Settings")
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
      // The handler is attached once, at initialization, and stays for the life of the command.
      command.TextChanged += Command_TextChanged;
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      var sim = SimulationController.ActiveSimulationOrNull;
      command.IsEnabled = sim != null;

      if (command.IsEnabled)
      {
        var simulationWrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
        SetText(command, sim.Document, simulationWrapper);
      }
    }

    private void Command_TextChanged(object sender, CommandTextChangedEventArgs e)
    {
      var sim = SimulationController.ActiveSimulationOrNull;
      var simulationWrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
      TimeMeasurementUnit measurementPresentation = new TimeMeasurementUnit(sim.Document.Units, false);
      // Parses the capsule's Command text. Values outside Interval.TimeInterval fail here and are
      // never written.
      if (UnitHelper.TryParse(Command.Text, measurementPresentation, out double value, Interval.TimeInterval))
      {
        SpaceClaimUtils.ExecuteTask(Properties.Resources.ChangeDuration, new Task(delegate
        {
          simulationWrapper.Duration = value;
        }), false);
      }
      // Runs whether or not parsing succeeded. An out-of-range entry is therefore replaced by the
      // duration that is still stored.
      SetText(Command, sim.Document, simulationWrapper);
    }

    /// <summary>
    /// Builds a fresh time unit from the document's units, so the shown text follows the current
    /// unit settings.
    /// </summary>
    private void SetText(Command command, Document doc, SimulationWrapper wrapper)
    {
      TimeMeasurementUnit measurementPresentation = new TimeMeasurementUnit(doc.Units, false);
      command.Text = measurementPresentation.Format(wrapper.Duration);
    }
  }
}
