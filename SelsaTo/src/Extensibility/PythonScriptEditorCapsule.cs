/*
 * Shows the Python script editor tab and loads every Python script of the active simulation's
 * document into it. OnInitialize and OnUpdate enable the command only while a simulation is
 * active, and OnUpdate also requires the command to be visible. Its checked state mirrors
 * IsTabValid on the tab handler, so the button shows as checked while the tab is valid.
 */
using System.Drawing;
using Property=SelsaTo.Properties.Resources;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Extensibility;

namespace SelsaTo.Extensibility
{
	public class PythonScriptEditorCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.OpenPythonScriptEditor";

		public PythonScriptEditorCapsule() : base(
			commandName: CommandName,
			label: () => Property.ScriptEditorText,
			image: Property.ScriptEditorPythonImage,
			hint: () => Property.ScriptEditorHint
		)
		{ }

		protected override void OnInitialize(Command command)
		{
			base.OnInitialize(command);
			command.IsEnabled = SimulationController.ActiveSimulationOrNull != null;
			command.IsWriteBlock = false;
		}

		protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
		{
			// Called before the simulation check; the scripts are opened only if a simulation is
			// active after it.
			ModificationManager.PythonScriptEditorWindowTabHandler.ShowIfActiveSimulation();

			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			if (simulationController != null)
			{
				DynamicsObjects objects = StructureUtils.LoadDynamicsObjects(simulationController.Document);
				ModificationManager.PythonScriptEditorWindowTabHandler.Form.Open(objects.PythonScripts);
			}
		}

		protected override void OnUpdate(Command command)
		{
			base.OnUpdate(command);
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			command.IsEnabled = simulationController != null && command.IsVisible;
			command.IsChecked = ModificationManager.PythonScriptEditorWindowTabHandler.IsTabValid();
		}
	}
}
