/*
 * A command that toggles the merge tool. It is enabled only when there is an active simulation
 * whose document is unlocked. Running it while a merge tool is active closes that tool; otherwise
 * it opens a new merge tool seeded with the window's current dynamics selection.
 */
using System.Drawing;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
  public class MergeToolCapsule : TranslationCommandCapsule
  {
    const string CommandName = "SelsaTo.MergeTool";

    public MergeToolCapsule()
      : base(CommandName,
        () => Resources.MergeText,
        Resources.MergeImage,
        () => Resources.MergeHint)
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
      // Set after the base initialization so that this value is the one that remains.
      command.IsWriteBlock = false;
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);

      var simulationController = SimulationController.ActiveSimulationOrNull;

      command.IsVisible = true;

      if(simulationController != null)
      {
        command.IsEnabled = !simulationController.Document.IsLocked;
        command.DisabledHint = Resources.LockedDocumentDisabledHint;
        command.IsChecked = Window.ActiveWindow.ActiveTool is MergeTool;
        return;
      }

      command.IsEnabled = false;
      command.IsChecked = false;
      command.DisabledHint = Resources.NoActiveSimulationDisabledHint;
    }

    /// <summary>
    /// Closes whichever tool is active, not only a merge tool, provided the command is checked and
    /// a window is present.
    /// </summary>
    public void CloseTool()
    {
      var window = Window.ActiveWindow;
      if(Command.IsChecked && window != null && window.ActiveTool != null)
      {
        window.ActiveTool.Close();
        Command.IsChecked = false;
      }
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      var window = Window.ActiveWindow;

      if(window != null)
      {
        if(window.ActiveTool is MergeTool)
        {
          CloseTool();
          return;
        }

        var tool = new MergeTool();
        // The current selection is stored before the tool becomes active.
        tool.StoreSelection(StructureUtils.LoadDynamicsObjectsSelection(window));
        window.SetDynamicsTool(tool, command.Text);
      }
    }
  }
}
