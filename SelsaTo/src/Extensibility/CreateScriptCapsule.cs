/*
 * Creates a new Python script object in the main part of the active simulation's document and
 * opens it in the script editor tab. OnUpdate enables the command only with an active window and
 * simulation, an unlocked document, and a single selection whose SimulationWrapper is set.
 * OnExecute checks only the window and simulation, then creates the script, opens the editor tab
 * and hands the new script to the tab's form.
 */
using System.Drawing;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
	public class CreateScriptCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.CreateScript";

		public CreateScriptCapsule() : base(
			commandName: CommandName,
			label: () => Properties.Resources.CreateScriptText,
			image: Properties.Resources.ScriptEditorPythonSmallImage,
			hint: () => Properties.Resources.CreateScriptHint)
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
				// Stays false unless the selection is one object that resolves to a simulation
				// wrapper.
				bool hasSingleSelection = false;
				if (selection.HasSingleSelection &&
					selection.SimulationWrapper != null)
				{
					hasSingleSelection = true;
				}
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
				PythonScriptWrapper script = PythonScriptWrapper.Create(simulationController.Document.MainPart, false);
				ModificationManager.PythonScriptEditorWindowTabHandler.Open(simulationController);
				ModificationManager.PythonScriptEditorWindowTabHandler.Form.Open(script);
			}
		}
	}
}
