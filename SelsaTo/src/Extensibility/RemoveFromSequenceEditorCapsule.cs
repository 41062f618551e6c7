/*
 * Takes the selected sequence's object out of the sequence editor by clearing its wrapper's
 * SequenceEditorEnabled flag, then rebuilds the editor from the dynamics data. The wrapper is
 * found by looking up the custom object's master among buffered constraints, conveyor belts,
 * emitters and sensors, in that order. The command is enabled only while a sequence with a custom
 * object is selected and a simulation is active.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Windows.Media;
using SelsaTo.Wrappers.V1;
using SelsaTo.TimelineControlImp;

namespace SelsaTo.Extensibility
{
	public class RemoveFromSequenceEditorCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.RemoveFromSequenceEditor";
		double m_currentTime = 0;

		public RemoveFromSequenceEditorCapsule()
			: base(CommandName,
			() => { return Properties.Resources.RemoveFromSequenceEditorText; },
			() => { return Properties.Resources.RemoveFromSequenceEditorHint; })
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
			SequenceObject seq = SequenceEditor.GetSequenceEditor().SelectedSequence;
			// The custom object must exist, because execution looks up its master.
			command.IsEnabled = (seq != null) && (simulationController != null) && (seq.CustomObject != null);
			command.IsVisible = true;
		}

		protected override void OnExecute(Command command,
			ExecutionContext context, System.Drawing.Rectangle buttonRect)
		{
			SequenceObject seq = SequenceEditor.GetSequenceEditor().SelectedSequence;
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			// Checked again at click time, because the editor selection or the active simulation
			// can change after the last update.
			if (seq != null && simulationController != null)
			{
				ICustomObject co = seq.CustomObject;
				DynamicsObjects data = StructureUtils.LoadDynamicsObjects(simulationController.Document);
				var constraintWrapper = data.GetBufferedConstraintWrapper(co.Master);
				var conveyorBeltWrapper = data.GetBufferedConveyorBeltWrapper(co.Master);
				var emitterWrapper = data.GetBufferedEmitter(co.Master);
				var sensorWrapper = data.GetBufferedSensor(co.Master);

				// The first matching wrapper wins. If none matches, no flag changes but the editor
				// is still rebuilt.
				if (constraintWrapper != null)
				{
					constraintWrapper.SequenceEditorEnabled = false;
				}
				else if (conveyorBeltWrapper != null)
				{
					conveyorBeltWrapper.SequenceEditorEnabled = false;
				}
				else if (emitterWrapper != null)
				{
					emitterWrapper.SequenceEditorEnabled = false;
				}
				else if (sensorWrapper != null)
				{
					sensorWrapper.SequenceEditorEnabled = false;
				}
				// The editor is rebuilt from the same data object whose flag was just cleared, so
				// it reflects the change at once.
				SequenceEditor.GetSequenceEditor().SetFromData(simulationController, data);
			}
		}
	}
}
