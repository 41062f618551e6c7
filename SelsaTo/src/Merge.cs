/*
 * Works out whether a selection of rigid bodies, sub rigid bodies and design objects calls for a
 * merge, then carries it out. Merger.FindMerge gathers the selected sub rigid bodies, plus any
 * already in a target rigid body, and returns null when nothing would change. Otherwise it
 * packages them in a Merge with their shared body group and a proposed name. DoMerge moves every
 * packaged sub rigid body into the target or a newly created rigid body, adds that body to the
 * shared group and notifies the simulation controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows;

using SpaceClaim.Api.V251;

using SelsaTo.Wrappers.V1;
using SelsaTo.TimelineControlImp;

namespace SelsaTo
{
    /// <summary>
    /// Carries the result of FindMerge to DoMerge: the sub rigid bodies to gather, the body group
    /// they share (DoMerge skips it when null) and the proposed name.
    /// </summary>
    public class Merge
    {
        public List<SubRigidBodyWrapper> Subs { get; private set; }
        public BodyGroupWrapper Group { get; private set; }
        public RigidBodyWrapper TargetRigid { get; set; }
        public string Name { get; set; }

        public Merge(IEnumerable<SubRigidBodyWrapper> subRigidBodyWrappers, string name, DynamicsObjects dos)
        {
            Subs = new List<SubRigidBodyWrapper>(subRigidBodyWrappers);
            // Drops null wrappers and those whose subject is missing or deleted, so DoMerge does
            // not add a deleted body.
            Subs.RemoveAll(srbw => srbw == null || srbw.Subject == null || srbw.Subject.IsDeleted);
            Group = dos.GetSharedBodyGroup(subRigidBodyWrappers);
            Name = name;
        }
    }

    public static class Merger
    {
        /// <summary>
        /// Checks if there is anything to merge in the given selection.
        /// </summary>
        public static Merge FindMerge(DynamicsObjectsSelection doss, DynamicsObjects dos, RigidBodyWrapper targetRigidBody = null)
        {
            var srbws = doss.SubRigidBodiesFromRidigBodiesAndDesignObjects;
            if (srbws.Count == 0) { return null; } // Nothing to merge.

            var allSrbws = new HashSet<SubRigidBodyWrapper>();
            if (targetRigidBody != null)
            {
                // Include old SubRigidBodies in the target RigidBody so that they might be removed as well.
                allSrbws.UnionWith(targetRigidBody.SubRigidBodyWrappers);
            }
            allSrbws.UnionWith(srbws);

            // Count the number of RigidBodyWrappers, and count number of SubRigidBodies that would end up in the merge.
            var groups = allSrbws.GroupBy(srbw => dos.GetRigidBodyWrapperFromSubRigidBody(srbw));
            var mergedSrbws = new HashSet<SubRigidBodyWrapper>();
            int rigidBodyCount = 0;
            foreach (var g in groups)
            {
                rigidBodyCount++;
                var rbw = g.Key;
                if (rbw != null)
                {
                    foreach (var srbw in rbw.SubRigidBodyWrappers)
                    {
                        mergedSrbws.Add(srbw);
                    }
                }
            }
            // Example: two selected subs that are the only members of rigid body A give one group
            // and 2 == 2, so null. If A also held a third sub, mergedSrbws is 3 and a Merge is
            // returned; a single free sub gives one null group and 0 != 1, so it is merged too.
            if (rigidBodyCount == 1 && mergedSrbws.Count == allSrbws.Count)
            {
                // Everything already merged.
                return null;
            }

            return new Merge(allSrbws, doss.GoodMergeName, dos);
        }

        public static bool CanMerge(DynamicsObjectsSelection doss, DynamicsObjects dos)
        {
            var info = FindMerge(doss, dos);
            return info != null;
        }

        public static RigidBodyWrapper DoMerge(Document doc, DynamicsObjectsSelection doss, DynamicsObjects dos, RigidBodyWrapper target = null)
        {
            // Passing the target lets FindMerge include its existing subs, so a target that
            // already holds exactly the selection yields null here.
            var info = FindMerge(doss, dos, target);
            if (info == null)
            {
                return null;
            }

            RigidBodyWrapper rbw;
            bool preexistingRigidBody;
            if (target != null)
            {
                rbw = target;
                preexistingRigidBody = true;
            }
            else
            {
                rbw = RigidBodyWrapper.Create(doc.MainPart);
                preexistingRigidBody = false;
            }

            // Add all the sub rigid bodies and compile the merged name
            string name = info.Name;
            // Subs already in rbw are skipped; any other sub is first removed from its current
            // rigid body and then added, so it is not left in two rigid bodies.
            foreach (SubRigidBodyWrapper srbw in info.Subs)
            {
                RigidBodyWrapper srbRbw = dos.GetRigidBodyWrapperFromSubRigidBody(srbw);
                // An empty or null merge name falls back to the name of the first sub.
                if (name == null || name == "")
                {
                    name = srbw.Name;
                }
                if (srbRbw == null || srbRbw.Subject != rbw.Subject)
                {
                    if (srbRbw != null)
                    {
                        srbRbw.RemoveSubRigidBody(srbw.Subject);
                    }
                    rbw.AddSubRigidBody(srbw.Subject, dos);
                }
            }
            // Only a newly created rigid body gets a generated name; an existing target keeps its
            // own.
            if (!preexistingRigidBody)
            {
                rbw.GenerateDefaultNameFromSubs();
            }

            if (info.Group != null)
            {
                info.Group.AddBody(rbw);
            }

            // Do Invalidate
            StructureUtils.TryGetSimulationController(doc).OnRigidBodiesChanged();

            return rbw;
        }
    }
}
