/*
 * Renames the single selected dynamics object to the text passed in the execution context's Data.
 * The selection is tried against each wrapper type, and the first match in the order rigid body,
 * constraint, group, emitter, sensor is renamed inside a SpaceClaim task. A selection that matches
 * none of them, or the lack of an active simulation, leaves everything unchanged.
 */
using System.Drawing;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
	class DoRenameCapsule : CommandCapsule
	{
		public const string CommandName = "SelsaTo.DoRename";
		public DoRenameCapsule() : base(CommandName, "Rename selection") { }

		protected override void OnInitialize(Command command)
		{
			// Marked as a write block and enabled from initialization on.
			command.IsWriteBlock = true;
			command.IsEnabled = true;
		}

		protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
		{
			if (SimulationController.ActiveSimulationOrNull != null)
			{
				IDocObject selectedObject = Window.ActiveWindow.ActiveContext.SingleSelection;
				Wrappers.V1.RigidBodyWrapper body;
				Wrappers.V1.ConstraintWrapper constraint;
				Wrappers.V1.BodyGroupWrapper group;
				Wrappers.V1.EmitterWrapper emitter;
				SensorWrapper sensor;
				body = Wrappers.V1.RigidBodyWrapper.TryGetWrapper(selectedObject);
				constraint = Wrappers.V1.ConstraintWrapper.TryGetConstraintWrapper(selectedObject);
				group = Wrappers.V1.BodyGroupWrapper.TryGetWrapper(selectedObject);
				emitter = Wrappers.V1.EmitterWrapper.TryGetWrapper(selectedObject);
				sensor = SensorWrapper.TryGetWrapper(selectedObject);

				// An empty or duplicate string is assigned as given.
				string newName = context.Data;
				if (body != null)
				{
					// The task label is built before ExecuteTask runs, so it holds the old name:
					// renaming 'Body1' to 'Arm' gives "RigidBody Name Change from 'Body1' to
					// 'Arm'".
					SpaceClaimUtils.ExecuteTask("RigidBody Name Change from '" + body.Name + "' to '" + newName + "'", () =>
					{
						body.Name = newName;
					});
				}
				else if (constraint != null)
				{
					SpaceClaimUtils.ExecuteTask("Joint Name Change from '" + constraint.Name + "' to '" + newName + "'", () =>
					{
						constraint.Name = newName;
					});
				}
				else if (group != null)
				{
					SpaceClaimUtils.ExecuteTask("Group Name Change from '" + group.Name + "' to '" + newName + "'", () =>
					{
						group.Name = newName;
					});
				}

				else if (emitter != null)
				{
					SpaceClaimUtils.ExecuteTask("Emitter Name Change from '" + emitter.Name + "' to '" + newName + "'", () =>
					{
						emitter.Name = newName;
					});
				}
				else if (sensor != null)
				{
					SpaceClaimUtils.ExecuteTask("Sensor Name Change from '" + sensor.Name + "' to '" + newName + "'", () =>
					{
						sensor.Name = newName;
					});
				}
			}
		}
	}
}
