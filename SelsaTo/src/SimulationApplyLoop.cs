/*
 * Runs simulation view updates through an apply loop. Apply stores the dynamics objects before
 * starting the loop, so OnApply has them when it updates the controller's view. The file also
 * defines two small event argument types.
 */
using SpaceClaim.Api.V251;
using System;
namespace SelsaTo
{
	public class SimulationApplyLoop : ApplyLoop
	{
		private SimulationController m_simulationController;
		private DynamicsObjects m_dynamicsObjects;

		public SimulationApplyLoop(SimulationController controller) : base("Simulating")
		{
			m_simulationController = controller;
		}

		public void Apply(DynamicsObjects dos)
		{
			m_dynamicsObjects = dos;
			Apply();
		}
		protected override bool OnApply()
		{
			m_simulationController.UpdateViewAndPush(m_dynamicsObjects, true);
			return true;
		}
	}
	public class ChangedEventArgs : EventArgs
	{
		public bool IsUndoOrRedoStep { get; set; }
	}
	public class ScriptingEnabledChangedEventArgs : EventArgs
	{
		public bool Enabled { get; set; }
	}
}
