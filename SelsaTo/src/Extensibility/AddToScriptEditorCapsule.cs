/*
 * Opens the selected Python script objects in the script editor tab of the active simulation.
 * OnUpdate enables the command only when a window and an active simulation exist, at least one
 * Python script is among the selected dynamics objects, and the document is not locked. OnExecute
 * repeats the window and simulation check, reloads the selection, opens or activates the editor
 * tab, and then opens each selected script in the tab's form.
 */
using System.Drawing;
using SelsaTo.Extensibility;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
	public class AddToScriptEditorCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.AddToScriptEditor";

		public AddToScriptEditorCapsule() : base(
			commandName: CommandName,
			label: () => Properties.Resources.AddToScriptText,
			hint: () => Properties.Resources.AddToScriptHint)
		{ }

		protected override void OnUpdate(Command command)
		{
			SpaceClaim.Api.V251.Window window = Window.ActiveWindow;
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			if (window != null && simulationController != null)
			{
				DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
				// True for one or more selected scripts, not only for exactly one.
				bool hasSingleSelection = selection.PythonScripts.Count > 0;
				command.IsEnabled = window != null && hasSingleSelection && !window.Document.IsLocked;
			}
			else
			{
				command.IsEnabled = false;
				command.IsChecked = false;
			}
		}

		protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
		{
			SpaceClaim.Api.V251.Window window = Window.ActiveWindow;
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			if (window != null && simulationController != null)
			{
				DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
				ModificationManager.PythonScriptEditorWindowTabHandler.OpenOrActivate(simulationController);
				
				foreach (var script in selection.PythonScripts)
				{
					ModificationManager.PythonScriptEditorWindowTabHandler.Form.Open(script);
				}
			}
		}
	}
}
