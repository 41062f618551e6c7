/*
 * Context command that deletes the operation selected in the sequence editor from the object that
 * owns it. The owner is found by looking up the master of its custom object among the document's
 * buffered constraints, conveyor belts, emitters and sensors, in that order. The first match
 * removes the operation by its index. The command is enabled only while an operation is selected
 * and a simulation is active.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System;
using System.Windows.Media;
using SelsaTo.Wrappers.V1;
using SelsaTo.TimelineControlImp;

namespace SelsaTo.Extensibility
{
	public class RemoveCurrentOperationCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.RemoveCurrentOperation";
		double m_currentTime = 0;

		public RemoveCurrentOperationCapsule()
			: base(CommandName,
			() => { return Properties.Resources.RemoveCurrentOperationText; },
			null,
			() => { return Properties.Resources.RemoveCurrentOperationHint; })
		{ }

		public double CurrentTime
		{
			set
			{
				m_currentTime = value;
			}

		}

		protected override void OnUpdate(Command command)
		{
			base.OnUpdate(command);
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;

			command.IsChecked = false;
			// Both conditions are needed because execution reads the selected operation and the
			// active simulation's document.
			command.IsEnabled = (SequenceEditor.GetSequenceEditor().SelectedOperation != null) && (simulationController != null);
			command.IsVisible = true;
		}

		protected override void OnExecute(Command command,
			ExecutionContext context, System.Drawing.Rectangle buttonRect)
		{
			DynamicsObjects data = StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document);
			Operation operation = SequenceEditor.GetSequenceEditor().SelectedOperation;
			// Three Parent steps lead from the operation up to the element whose custom object
			// holds the owner's master.
			ICustomObject customObject = operation.Parent.Parent.Parent.CustomObject;

			var constraintWrapper = data.GetBufferedConstraintWrapper(customObject.Master);
			var conveyorBeltWrapper = data.GetBufferedConveyorBeltWrapper(customObject.Master);
			var emitterWrapper = data.GetBufferedEmitter(customObject.Master);
			var sensorWrapper = data.GetBufferedSensor(customObject.Master);

			// Only the first wrapper found is used. If the master matches none of the four kinds,
			// nothing is removed.
			if (constraintWrapper != null)
			{
				constraintWrapper.RemoveOperation(data, operation.Index);
			}
			else if (conveyorBeltWrapper != null)
			{
				conveyorBeltWrapper.RemoveOperation(data, operation.Index);
			}
			else if (emitterWrapper != null)
			{
				emitterWrapper.RemoveOperation(data, operation.Index);
			}
			else if (sensorWrapper != null)
			{
				sensorWrapper.RemoveOperation(data, operation.Index);
			}
		}
	}
}
