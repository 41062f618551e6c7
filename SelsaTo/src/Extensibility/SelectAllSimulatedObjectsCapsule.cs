/*
 * Replaces the selection with every simulated object of the window's document that is enabled
 * through its hierarchy. OnUpdate enables the command when the current selection resolves to a
 * simulation wrapper. OnExecute then ignores that selection, loads all dynamics objects of the
 * document, and collects each key whose sub rigid body value reports GetHierarchicalEnable as
 * true, plus each constraint that does.
 */
using System.Collections.Generic;
using System.Drawing;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Extensibility;

namespace SelsaTo.Extensibility
{
	class SelectAllSimulatedObjectsCapsule : TranslationCommandCapsule
	{
		public static string CommandName = "SelsaTo.SelectAllSimulatedObjects";

		public SelectAllSimulatedObjectsCapsule() : base(
			CommandName,
			() => Properties.Resources.SelectAllSimulatedObjectsText,
			() => Properties.Resources.SelectAllSimulatedObjectsHint)
		{ }

		protected override void OnInitialize(Command command)
		{
			base.OnInitialize(command);
		}

		protected override void OnUpdate(Command command)
		{
			base.OnUpdate(command);
			SpaceClaim.Api.V251.Window window = Window.ActiveWindow;
			if (window != null)
			{
				DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);

				bool hasSelection = false;
				if (selection.SimulationWrapper != null)
				{
					hasSelection = true;
				}

				command.IsEnabled = window != null && hasSelection;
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
			if (window != null)
			{
				var newSelection = new List<IDocObject>();
				DynamicsObjects objects = StructureUtils.LoadDynamicsObjects(window.Document);

				// The key is what gets selected; the value only decides whether it is enabled.
				foreach (var pair in objects.ICompToSubRigidBodies)
				{
					if (pair.Value.GetHierarchicalEnable(objects))
					{
						newSelection.Add(pair.Key);
					}
				}
				foreach (ConstraintWrapper constraint in objects.Constraints)
				{
					if (constraint.GetHierarchicalEnable(objects))
					{
						// Constraints contribute their subject objects rather than the wrappers.
						newSelection.Add(constraint.Subject);
					}
				}
				window.ActiveContext.Selection = newSelection;
			}
		}
	}
}
