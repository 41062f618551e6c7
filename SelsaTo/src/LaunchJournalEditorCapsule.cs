/*
 * Toggles the journal viewer. The command is checked while JournalEditor reports it open.
 * Executing it reloads the shared journal Manager and then opens or closes the editor just below
 * the clicked button.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Drawing;


using SelsaTo.Extensibility;
using SelsaTo.Properties;
using static SelsaTo.Extensibility.JournalManager;

namespace SelsaTo
{
    class LaunchJournalEditorCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.Granular.LaunchExternalSimulationJournal";

    public LaunchJournalEditorCapsule()
      : base(CommandName, () => "Journal Viewer", Resources.JournalViewer32x32, () => "Load journal files and watch recorded sessions of your simulations.")
    {
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      command.IsChecked = JournalEditor.IsOpen();
      UpdateEnabled();
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      Manager.ReloadJournal();
      JournalEditor.LaunchOrCloseActiveJournalEditor(Manager, new System.Drawing.Point(buttonRect.Left, buttonRect.Bottom));
    }

    /// <summary>
    /// Static so the ribbon can refresh enablement without an instance; the command is enabled only
    /// with the granular license and an active window, and needs no simulation.
    /// </summary>
    public static void UpdateEnabled()
    {
      Command fr = Command.GetCommand(CommandName);
      fr.IsEnabled = LicenseControl.IsGranularEnabled && Window.ActiveWindow != null;
    }
  }
}
