/*
 * Selects the components of every sub rigid body reached from the selected rigid bodies and,
 * recursively, from the selected body groups. AddGroup walks nested groups depth first before the
 * group's own bodies, and AddRigidBody skips a body whose subject is already in the shared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
	class SelectAllComponentsCapsule : SelectAllCapsule
	{
		const string CommandName = "SelsaTo.SelectAllComponents";

		public SelectAllComponentsCapsule() : base(
			commandName: CommandName,
			text: Properties.Resources.SelectAllComponentsText,
			image: null,
			hint: Properties.Resources.SelectAllComponentsHint,
			rigidBodies: true,
			groups: true)
		{

		}

		protected override void AddGroup(BodyGroupWrapper group, List<CustomObject> alreadyAdded, List<IDocObject> newSelection)
		{
			foreach (BodyGroupWrapper subGroup in group.GetGroups())
			{
				AddGroup(subGroup, alreadyAdded, newSelection);
			}
			foreach (RigidBodyWrapper body in group.GetRigidBodies())
			{
				AddRigidBody(body, alreadyAdded, newSelection);
			}
		}
		protected override void AddRigidBody(RigidBodyWrapper rb, List<CustomObject> alreadyAdded, List<IDocObject> newSelection)
		{
			// Groups themselves are not tracked, so a group reached twice is walked twice, but its
			// bodies are added once.
			if (!alreadyAdded.Contains(rb.Subject))
			{
				foreach (SubRigidBodyWrapper subRigidBody in rb.SubRigidBodyWrappers)
				{
					newSelection.Add(subRigidBody.Component);
				}
				alreadyAdded.Add(rb.Subject);
			}
		}
	}
}
