/*
 * A command button for the interaction tool. It is visible only in developer mode, enabled only
 * when there is both a window and an active simulation, and checked while the tool is active or an
 * interaction wrapper is in the selection.
 */
using System.Drawing;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
  public class InteractionToolCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.InteractionTool";

    public InteractionToolCapsule()
      : base(CommandName,
        () => "Interaction Tool",
        Resources.InteractionImage,
        () => "This is only available in Developer mode. Move rigid bodies with dynamics.")
    {
    }
    protected override void OnUpdate(Command command)
    {
      Window window = Window.ActiveWindow;
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      DynamicsObjectsSelection dos = StructureUtils.LoadActiveDynamicsObjectsSelection();

      command.IsVisible =  LicenseControl.IsDeveloperEnabled;
      command.IsEnabled = LicenseControl.IsDeveloperEnabled && window != null && simulationController != null;
      // Because && binds tighter than ||, this is checked when the window's active tool is an
      // InteractionTool or when the selection holds an interaction wrapper.
      command.IsChecked = window != null && window.ActiveTool is InteractionTool || dos.InteractionWrapper != null;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      // Each execution creates a new tool instance.
      Window.ActiveWindow.SetTool(new InteractionTool());
    }
  }
}
