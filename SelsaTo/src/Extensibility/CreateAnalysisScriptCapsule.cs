/*
 * Adds a command that creates a new Python script in the active simulation document's main part
 * with the analysis flag set, then opens it in the editor tab. OnUpdate recomputes the enabled
 * state from the active window, the active simulation and the selection. OnExecute repeats the
 * window and simulation checks but not the selection check.
 */
using System.Drawing;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Extensibility;

namespace SelsaTo.Extensibility
{
	/// <summary>
	/// Creates an analysis script object and opens it in the editor.
	/// </summary>
	public class CreateAnalysisScriptCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.CreateAnalysisScript";

		public CreateAnalysisScriptCapsule() : base(
			commandName: CommandName,
			label: () => Properties.Resources.CreateAnalysisScriptText,
			image: Properties.Resources.ScriptEditorPythonAnalysisSmallImage,
			hint: () => Properties.Resources.CreateAnalysisScriptHint)
		{ }

		protected override void OnInitialize(Command command)
		{
			base.OnInitialize(command);
		}

		protected override void OnUpdate(Command command)
		{
			base.OnUpdate(command);
			SpaceClaim.Api.V251.Window window = Window.ActiveWindow;
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			if (window != null && simulationController != null)
			{
				DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
				bool hasSingleSelection = false;
				// Both conditions must hold: exactly one selected item, and that item resolves to
				// the simulation object.
				if (selection.HasSingleSelection &&
					selection.SimulationWrapper != null)
				{
					hasSingleSelection = true;
				}
				// Unlike CreateScriptCapsule, this does not check whether the document is locked.
				command.IsEnabled = window != null && hasSingleSelection;
			}
			else
			{
				// Without a window or a simulation, the command is disabled and its checked state
				// is cleared.
				command.IsEnabled = false;
				command.IsChecked = false;
			}
		}

		protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
		{
			SpaceClaim.Api.V251.Window window = Window.ActiveWindow;
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			// The selection is not rechecked here, so what is selected at execution time does not
			// affect creation.
			if (window != null && simulationController != null)
			{
				// The true argument is the only difference from CreateScriptCapsule's execution.
				PythonScriptWrapper script = PythonScriptWrapper.Create(simulationController.Document.MainPart, true);
				// The tab is opened before Form is used for the script.
				ModificationManager.PythonScriptEditorWindowTabHandler.Open(simulationController);
				ModificationManager.PythonScriptEditorWindowTabHandler.Form.Open(script);
			}
		}
	}
}
