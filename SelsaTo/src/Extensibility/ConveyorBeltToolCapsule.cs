/*
 * Adds the ribbon command that switches the active window to a new ConveyorBeltTool. OnUpdate
 * recalculates the enabled, checked and visible state from the active window, the current
 * simulation and the license flags. OnExecute installs a fresh tool instance on each click.
 */
using System.Drawing;
using SpaceClaim.Api.V251;
using SelsaTo.Extensibility;

namespace SelsaTo.Extensibility
{
  /// <summary>
  /// A command capsule (command button) which will show up on the user interface.
  /// </summary>
  public class ConveyorBeltToolCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.ConveyorBeltTool";

    public ConveyorBeltToolCapsule()
      : base(CommandName,
      () => Properties.Resources.ConveyorBeltToolText,
      Properties.Resources.ConveyorBelt32x32Image,
      () => Properties.Resources.ConveyorBeltToolHint,
      "Ribbon Conveyor Belt")
      {}

    protected override void OnInitialize(Command command)
    {
        base.OnInitialize(command);
        
    }


    protected override void OnUpdate(Command command)
    {
        base.OnUpdate(command);
        Window window = Window.ActiveWindow;
        // Enabling needs all three conditions: a window, an activated current simulation and
        // granular licensing. Visibility accepts either developer or granular licensing, so with
        // only a developer license the button is shown but disabled.
        command.IsEnabled = window != null && SimulationController.IsCurrentActivated() && LicenseControl.IsGranularEnabled;
        // The button appears pressed while the window's active tool is a ConveyorBeltTool.
        command.IsChecked = (window != null) ? window.ActiveTool is ConveyorBeltTool : false;
        command.IsVisible = LicenseControl.IsDeveloperEnabled || LicenseControl.IsGranularEnabled;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
        Window.ActiveWindow.SetTool(new ConveyorBeltTool());
    }
  }
}
