/*
 * Resets the positions of selected joints when any of them is violated. OnUpdate enables the
 * command only with an active window and simulation, while the simulation is stopped or at frame
 * zero, and when at least one selected constraint reports IsViolated against the document's
 * dynamics objects. OnExecute resets every selected constraint, violated or not, without
 * rechecking the simulation state.
 */
using System.Drawing;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
	class ResetJointViolationCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.ResetJointViolation";

		public ResetJointViolationCapsule() : base(
			commandName: CommandName,
			label: () => Properties.Resources.ResetJointViolationText,
			hint: () => Properties.Resources.ResetJointViolationHint)
		{ }

		protected override void OnUpdate(Command command)
		{
			base.OnUpdate(command);
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			SpaceClaim.Api.V251.Window window = Window.ActiveWindow;

			if (window != null && simulationController != null)
			{
				// Either the simulation is not running, or it is running but still at frame 0; any
				// later frame disables the command.
				if (!simulationController.IsSimulating ||
					simulationController.CurrentFrame == 0)
				{
					DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
					DynamicsObjects objects = StructureUtils.LoadDynamicsObjects(simulationController.Document);
					bool hasViolatedJoints = false;
					foreach (ConstraintWrapper constraint in selection.Constraints)
					{
						if (constraint.IsViolated(objects))
						{
							hasViolatedJoints = true;
						}
					}
					command.IsEnabled = hasViolatedJoints;
				}
				else
				{
					command.IsEnabled = false;
				}
			}
			else
			{
				command.IsEnabled = false;
			}
		}

		protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
		{
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			SpaceClaim.Api.V251.Window window = Window.ActiveWindow;
			if (window != null && simulationController != null)
			{
				DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
				DynamicsObjects objects = StructureUtils.LoadDynamicsObjects(simulationController.Document);
				foreach (ConstraintWrapper constraint in selection.Constraints)
				{
					// Each constraint gets both resets in this order, the second with the full set
					// of dynamics objects loaded above.
					constraint.ResetLinearAndAngularPosition();
					constraint.ResetPositions(objects, true);
				}
			}
		}
	}
}
