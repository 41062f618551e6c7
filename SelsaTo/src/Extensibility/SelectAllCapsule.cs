/*
 * Base for commands that replace the current selection with objects reached from the selected
 * rigid bodies and body groups. Two constructor flags choose whether directly selected rigid
 * bodies, groups or both count, and subclasses decide through AddRigidBody and AddGroup what each
 * body or group adds. Both hooks share one list of already handled subjects, so one run adds each
 * rigid body once even when it is reached both directly and through a group.
 */
using System.Collections.Generic;
using System.Drawing;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
	public abstract class SelectAllCapsule : TranslationCommandCapsule
	{
		/// <summary>
		/// When set, selected rigid bodies enable the command and are passed to AddRigidBody.
		/// </summary>
		private bool m_rigidBodies;
		/// <summary>
		/// When set, selected body groups enable the command and are passed to AddGroup.
		/// </summary>
		private bool m_groups;
		protected abstract void AddRigidBody(RigidBodyWrapper body, List<CustomObject> alreadyFound, List<IDocObject> selection);
		protected abstract void AddGroup(BodyGroupWrapper group, List<CustomObject> alreadyFound, List<IDocObject> selection);
		public SelectAllCapsule(string commandName, string text, Image image, string hint, bool rigidBodies, bool groups) : base(
			commandName: commandName,
			label: () => text,
			image: image,
			hint: () => hint)
		{
			m_rigidBodies = rigidBodies;
			m_groups = groups;
		}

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
				bool hasSelection = false;
				if (m_rigidBodies)
				{
					hasSelection = selection.RigidBodies.Count > 0;
				}
				// Groups are checked only when the rigid-body check found nothing; with both flags
				// set and two bodies selected, the group count is never read.
				if (!hasSelection && m_groups)
				{
					hasSelection = selection.BodyGroups.Count > 0;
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
				List<IDocObject> newSelection = new List<IDocObject>();
				DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
				List<CustomObject> alreadyAdded = new List<CustomObject>();
				if (m_rigidBodies)
				{
					foreach (RigidBodyWrapper body in selection.RigidBodies)
					{
						AddRigidBody(body, alreadyAdded, newSelection);
					}
				}
				if (m_groups)
				{
					foreach (BodyGroupWrapper group in selection.BodyGroups)
					{
						AddGroup(group, alreadyAdded, newSelection);
					}
				}

				SimulationController controller = SimulationController.ActiveSimulationOrNull;
				if (controller != null)
				{
					// Total mass and combined center of mass are flagged as not calculated before
					// the selection is replaced.
					controller.HasCalculatedTotalMass = false;
					controller.HasCalculatedCombinedCenterOfMass = false;
				}

				window.ActiveContext.Selection = newSelection;
			}
		}
	}
}
