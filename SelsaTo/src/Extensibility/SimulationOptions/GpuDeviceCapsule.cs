/*
 * A combo box that chooses the GPU device index stored on the simulation. Initialization fills it
 * from SimulationModeManager with the first item selected. Each update enables it only with an
 * active simulation and the granular licence, then syncs the selection to the stored index. A user
 * selection is written straight back to the wrapper.
 */
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;
using System.Linq;

namespace SelsaTo.Extensibility.SimulationOptions
{
  public class GpuDeviceCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.SimulationOptions.GpuAcceleration.Device";

    public GpuDeviceCapsule() :
      base(CommandName, null, () => Properties.Resources.GpuDeviceHint, "Ribbon Simulation", "Settings")
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
      command.ControlState = ComboBoxState.CreateFixed(SimulationModeManager.GetGpuDeviceItems(), 0);
      command.TextChanged += Command_TextChanged;
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      var sim = SimulationController.ActiveSimulationOrNull;
      command.IsEnabled = sim != null && LicenseControl.IsGranularEnabled;
      if (!command.IsEnabled)
        return;
      var simulationWrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
      var list = SimulationModeManager.GetGpuDeviceItems();
      // Clamps the stored index to the last listed device. For example, a stored 3 with two
      // devices gives Math.Min(3, 1) = 1. An empty list yields -1.
      var value = Math.Min(simulationWrapper.GpuAccelerationDeviceIndex, list.Count - 1);
      var comboBoxState = command.ControlState as ComboBoxState;
      // Rebuilds the control state only when it is missing or shows a different index, rather than
      // on every update.
      if (comboBoxState == null || comboBoxState.SelectedIndex != value)
        command.ControlState = ComboBoxState.CreateFixed(list, value);
    }

    private void Command_TextChanged(object sender, CommandTextChangedEventArgs e)
    {
      var sim = SimulationController.ActiveSimulationOrNull;
      if (sim != null)
      {
        var comboBoxState = Command.ControlState as ComboBoxState;
        if (comboBoxState != null)
        {
          var simulationWrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
          // Stores the selected index directly on the wrapper, without wrapping it in a task.
          simulationWrapper.GpuAccelerationDeviceIndex = comboBoxState.SelectedIndex;
        }
      }
    }
  }
}
