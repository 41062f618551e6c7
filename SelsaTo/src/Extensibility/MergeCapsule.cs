/*
 * Ribbon command that merges the current selection within the active simulation. Every update
 * reloads the simulation's dynamics objects from its document and enables the button only when the
 * controller says that selection can be merged. A click reloads the objects again and hands them
 * to the merge.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;



namespace SelsaTo.Extensibility
{
	class MergeCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.Merge";

		public MergeCapsule()
			: base(CommandName, () => Properties.Resources.MergeNewBodyText, Properties.Resources.MergeImage, () => Properties.Resources.MergeNewBodyHint, "Ribbon Edit", "merge")
		{ }

		protected override void OnInitialize(Command command)
		{
			base.OnInitialize(command);
		}

		protected override void OnUpdate(Command command)
		{
			base.OnUpdate(command);
			// Runs after the base update, so the enabled state chosen here is the last one this
			// method writes.
			SetEnabled();
		}

		protected override void OnExecute(Command command,
			ExecutionContext context, System.Drawing.Rectangle buttonRect)
		{
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			if (simulationController != null)
			{
				DynamicsObjects data = StructureUtils.LoadDynamicsObjects(simulationController.Document);
				simulationController.MergeSelection(data);
			}
		}

		void SetEnabled()
		{
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			if (simulationController != null)
			{
				DynamicsObjects data = StructureUtils.LoadDynamicsObjects(simulationController.Document);
				Command.IsEnabled = simulationController.CanMergeSelection(data);
			}
			else
				Command.IsEnabled = false;
		}
	}
}
