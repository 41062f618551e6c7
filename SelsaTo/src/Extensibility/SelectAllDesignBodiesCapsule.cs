/*
 * Selects the design bodies behind the selected rigid bodies and behind the rigid bodies found
 * recursively in the selected groups. Each rigid body not yet handled contributes the DocObject of
 * every body mesh of every sub rigid body's component; a rigid body with two sub rigid bodies of
 * three meshes each adds six objects.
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
	class SelectAllDesignBodiesCapsule : SelectAllCapsule
	{
		const string CommandName = "SelsaTo.SelectAllDesignBodies";

		public SelectAllDesignBodiesCapsule() : base(
			commandName: CommandName,
			text: Properties.Resources.SelectAllDesignBodiesText,
			image: null,
			hint: Properties.Resources.SelectAllDesignBodiesHint,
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
			if (!alreadyAdded.Contains(rb.Subject))
			{
				foreach (SubRigidBodyWrapper subRigidBody in rb.SubRigidBodyWrappers)
				{
					foreach (var body in subRigidBody.Component.BodyMeshes())
					{
						newSelection.Add(body.DocObject);
					}
				}
				// Recorded after its meshes are added, so later paths to the same rigid body add
				// nothing.
				alreadyAdded.Add(rb.Subject);
			}
		}
	}
}
