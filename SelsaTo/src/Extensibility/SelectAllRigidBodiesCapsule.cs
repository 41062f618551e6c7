/*
 * Selects the rigid body objects contained, at any depth, in the selected body groups. The
 * rigidBodies flag is false, so directly selected rigid bodies neither enable the command nor get
 * added; only groups lead to bodies, and each body subject enters the new selection once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Extensibility;

namespace SelsaTo.Extensibility
{
	class SelectAllRigidBodiesCapsule : SelectAllCapsule
	{
		const string CommandName = "SelsaTo.SelectAllRigidBodies";

		public SelectAllRigidBodiesCapsule() : base(
			commandName: CommandName,
			text: Properties.Resources.SelectAllRigidBodiesText,
			image: null,
			hint: Properties.Resources.SelectAllRigidBodiesHint,
			rigidBodies: false,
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
			if (!alreadyAdded.Contains(rb.Subject))
			{
				// The subject goes both into the selection and into the shared list that keeps it
				// from being added again.
				newSelection.Add(rb.Subject);
				alreadyAdded.Add(rb.Subject);
			}
		}
	}
}
