/*
 * A text box that edits the simulation speed factor as a percentage of real time. Updates format
 * the stored factor in the document's percent unit. On text change, the input is parsed against
 * Interval.SpeedFactorInterval and stored inside a named task. The stored factor is then checked
 * against the slowest playback the journal frequency allows, and the box is refilled from the
 * stored value.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Utils.Physics;
using System;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class SpeedControllerCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.TextBoxes.SpeedController";

    public SpeedControllerCapsule() :
      base(CommandName, null, () => Properties.Resources.OfRealTimeHint, "Ribbon Simulation", "Settings")
    {
    }

    protected override void OnInitialize(Command command)
    {
      // Only attaches the text handler; base initialization is not called here.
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
        command.IsEnabled |= simulationWrapper.RealTime;

        if (command.IsEnabled)
          SetText(command, simulationWrapper);
      }
    }

    private void Command_TextChanged(object sender, CommandTextChangedEventArgs e)
    {
      var sim = SimulationController.ActiveSimulationOrNull;
      if (sim != null)
      {
        var simulationWrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
        var measurementPresentation = new PercentMeasurementUnit(sim.Document.Units, false);

        // Values outside Interval.SpeedFactorInterval fail to parse and leave the stored factor
        // unchanged.
        if (UnitHelper.TryParse(Command.Text, measurementPresentation, out double value, Interval.SpeedFactorInterval))
        {
          SpaceClaimUtils.ExecuteTask(Properties.Resources.ChangeSpeedFactor, new Task(delegate
          {
            simulationWrapper.SpeedFactor = value;
          }), false);

          // The lowest speed factor the journal frequency supports. For example, a
          // JournalFrequency of 60 gives 1/60 ≈ 0.0167, which the warning shows as
          // Math.Round(1.667, 2) = 1.67 percent.
          var minValidSpeedFactor = 1.0 / simulationWrapper.JournalFrequency;

          // Compares against the wrapper's SpeedFactor as read after the task is submitted.
          if (simulationWrapper.SpeedFactor < minValidSpeedFactor)
            Logger.WarnUser(sim.Document, Properties.Resources.TooSlowPlaybackWarning, Math.Round(minValidSpeedFactor * 100, 2));
        }

        // Always refilled, so rejected text is replaced by the stored factor.
        SetText(Command, simulationWrapper);
      }
    }

    /// <summary>
    /// Looks up the active simulation on its own to get the units, and leaves the text untouched
    /// when there is none.
    /// </summary>
    private void SetText(Command command, SimulationWrapper wrapper)
    {
      var simulation = SimulationController.ActiveSimulationOrNull;

      if (simulation != null)
      {
        var measurementPresentation = new PercentMeasurementUnit(simulation.Document.Units, false);
        command.Text = measurementPresentation.Format(wrapper.SpeedFactor);
      }
    }
  }
}
