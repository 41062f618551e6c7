/*
 * Wraps SpaceClaim custom objects for a dynamics simulation and manages collision groups and the
 * pairs of groups built from them. The generic base skips a commit when the document is locked,
 * and it can restore the update state recorded in the simulation controller's OldUpdateStates
 * after committing an object that was up to date. Static helpers on the base resolve a document
 * object to its master custom object and then to a typed wrapper, and TryToDelete picks the
 * wrapper type by comparing custom object types. GeometryGroupManagerWrapper keeps lists of group
 * and pair custom objects, creates entries through the GroupWrapper and GroupPairWrapper Create
 * factories, and ends each change with SafeCommit, which prunes dead entries from both lists
 * before committing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251;

namespace SelsaTo.Wrappers.V1
{
	/// <summary>
	/// This is a specialized CustomWrapper that for our library for each of our wrappers.
	/// Currently provides a function to Commit() a wrapper to the document,
    /// but overriding the method itself should be done in the derived class 
	/// </summary>
	public abstract class DynamicsCustomWrapper<T> : CustomWrapper<T>, IDynamicsCustomWrapper where T : DynamicsCustomWrapper<T>
	{
		/// <summary>
		/// Wraps an existing custom object; the other constructor passes a parent master to the
		/// base class instead.
		/// </summary>
		public DynamicsCustomWrapper(CustomObject cObj) : base(cObj)
		{
		}

		public DynamicsCustomWrapper(ICustomObjectParentMaster part) : base(part)
		{
		}

		/// <summary>
		/// This hides CustomWrapper.Commit instead of overriding it, so the lock check runs only
		/// when the call is bound through this type or a derived type, not through a
		/// CustomWrapper-typed reference.
		/// </summary>
		public new void Commit()
		{
			// If the helper reports the document as locked, the commit is dropped and nothing is
			// reported to the caller.
			if (SpaceClaimUtils.CheckAndJumpBackIfLocked(Subject.Document))
			{
				return;
			}
			base.Commit();
		}

        /// <summary>
        /// Custom Objects are given a new UpdateState whenever they are committed to the document. 
        /// This occurs based on the CommitChanges settings of the Custom Wrapper.
        /// Comitting new changes to a Custom Object that is up to date can cause Object Data Fidelity loss
        /// This function works to preserve Object Data Fidelity after committing changes
        /// This function should be used ALWAYS when a Custom Object is updated for the reasons of ODF, example PhysicsWrapper.UpdateWithCo()
        /// </summary>
        protected void CommitWithoutDestroyingUpdateState()
        {
            // The unlocker scope covers both the commit and the update-state restore, and it is
            // disposed when the block exits, including on an exception.
            using (new ScopeDocumentUnlocker(Controller))
            {
                // IsUpToDate must be read before Commit, because the commit gives the object a new
                // UpdateState and the check would then fail.
                if (IsUpToDate)
                {
                    Commit();
                    SimulationController controller = Controller;
                    if (controller != null)
                    {
                        // The dictionary holds the update states recorded by the controller, and
                        // the helper uses it to put the recorded state back on Subject after the
                        // commit.
                        Dictionary<CustomObject, UpdateState> dictionary = controller.SimulationData.OldUpdateStates;
                        StructureUtils.UpdateStateInCustomObject(Subject, dictionary);
                    }
                }
                else
                {
                    // An object that was already out of date keeps the new UpdateState that the
                    // commit gave it.
                    Commit();
                }
            }
        }

        /// <summary>
        /// True when there is no controller; otherwise true only if Subject has a recorded state
        /// that equals its current UpdateState, so an object that was never recorded counts as not
        /// up to date.
        /// </summary>
        protected bool IsUpToDate
        {
            get
            {
                SimulationController controller = Controller;
                if (controller == null) return true;
                return controller.SimulationData.OldUpdateStates.ContainsKey(Subject) &&
                       controller.SimulationData.OldUpdateStates[Subject] == Subject.UpdateState;
            }
        }

        /// <summary>
        /// Returns the SimulationController of the document associated with the wrapper.
        /// Can be null.
        /// </summary>
        public SimulationController Controller => StructureUtils.TryGetSimulationController(Subject.Document);

        // Provides dumb access to IsAlive
        public bool PublicIsAlive
        {
            // Public read access to the protected IsAlive property, which derived classes may
            // override.
            get => IsAlive;
        }

        /// <summary>
        /// The default does nothing; wrappers that sync with simulation objects override it.
        /// </summary>
        public virtual void UpdateWithCO(DynamicsObjects dos)
        {
        }

        /// <summary>
        /// Returns the wrapper associated with the ido as type T.  If conversion fails, returns null.
        /// </summary>
        /// <param name="ido"></param>
        /// <param name="hookToConstraint">Used to link a constraint wrapper to another object.</param>
        public static T TryGetWrapper(IDocObject ido, bool hookToConstraint = false)
        {
            // Constraint lookups go through ConstraintWrapper's own resolver, and the "as T" cast
            // yields null if the result isn't a T.
            if (hookToConstraint && typeof(T) == typeof(ConstraintWrapper))
            {
                return ConstraintWrapper.TryGetConstraintWrapper(ido) as T;
            }
            // Any exception during the lookup is logged as a warning and turned into a null
            // result.
            try
            {
                if (ido == null) return null;
                // Only custom objects qualify, and Master maps the object to the master custom
                // object behind it.
                if (!(ido is ICustomObject co)) return null;
                CustomObject cObj = co.Master;
                // A deleted master yields null instead of a wrapper.
                if (cObj.IsDeleted) return null;
                return GetWrapper(cObj);
            }
            catch (Exception e)
            {
                Logger.Warning(null, $"TryGetWrapper got exception: {e}");
            }
            return null;
        }

        /// <summary>
        /// This a lambda function that takes a generic wrapper and a function T => ()
        /// where T is a wrapper, for example an TryToCall(body, w => w.Delete())
        /// which deletes the wrapper and the underlying custom object
        /// </summary>
        /// <param name="ido"></param>
        /// <param name="action"></param>
        public static void TryToCall(IDocObject ido, Action<T> action)
        {
            // Resolves without the constraint hook and runs the action only when a wrapper is
            // found; otherwise the call does nothing.
            T m = TryGetWrapper(ido);
            if (m == null)
                return;
            action(m);
        }

        /// <summary>
        /// Applies the same null, non-custom-object and deleted checks as TryGetWrapper, then
        /// matches the object's Type against each listed wrapper's registered Type; an object whose
        /// type isn't listed is left untouched.
        /// </summary>
        public static void TryToDelete(IDocObject ido)
        {
            if (ido == null) return;
            if (!(ido is ICustomObject co)) return;
            CustomObject cObj = co.Master;
            if (cObj.IsDeleted) return;

            // For example, a cable custom object fails this test, matches the CableWrapper branch,
            // and TryToCall then resolves it again as a CableWrapper before calling Delete.
            if (cObj.Type == CustomWrapper<RigidBodyWrapper>.Type)
            {
                DynamicsCustomWrapper<RigidBodyWrapper>.TryToCall(ido, (RigidBodyWrapper w) => w.Delete());
            }
            else if(cObj.Type == CustomWrapper<HookWrapper>.Type)
            {
                DynamicsCustomWrapper<HookWrapper>.TryToCall(ido, (HookWrapper w) => w.Delete());
            }
            else if (cObj.Type == CustomWrapper<CableWrapper>.Type)
            {
                DynamicsCustomWrapper<CableWrapper>.TryToCall(ido, (CableWrapper w) => w.Delete());
            }
            else if (cObj.Type == CustomWrapper<ConstraintWrapper>.Type)
            {
                DynamicsCustomWrapper<ConstraintWrapper>.TryToCall(ido, (ConstraintWrapper w) => w.Delete());
            }
            else if (cObj.Type == CustomWrapper<ConveyorBeltWrapper>.Type)
            {
                DynamicsCustomWrapper<ConveyorBeltWrapper>.TryToCall(ido, (ConveyorBeltWrapper w) => w.Delete());
            }
            else if (cObj.Type == CustomWrapper<ObserverWrapper>.Type)
            {
                DynamicsCustomWrapper<ObserverWrapper>.TryToCall(ido, (ObserverWrapper w) => w.Delete());
            }
            else if (cObj.Type == CustomWrapper<SubRigidBodyWrapper>.Type)
            {
                DynamicsCustomWrapper<SubRigidBodyWrapper>.TryToCall(ido, (SubRigidBodyWrapper w) => w.Delete());
            }
            else if (cObj.Type == CustomWrapper<GeometryWrapper>.Type)
            {
                DynamicsCustomWrapper<GeometryWrapper>.TryToCall(ido, (GeometryWrapper w) => w.Delete());
            }
            else if (cObj.Type == CustomWrapper<MaterialPairWrapper>.Type)
            {
                DynamicsCustomWrapper<MaterialPairWrapper>.TryToCall(ido, (MaterialPairWrapper w) => w.Delete());
            }
            else if (cObj.Type == CustomWrapper<BodyGroupWrapper>.Type)
            {
                DynamicsCustomWrapper<BodyGroupWrapper>.TryToCall(ido, (BodyGroupWrapper w) => w.Delete());
            }
            else if(cObj.Type == CustomWrapper<PythonScriptWrapper>.Type)
            {
                DynamicsCustomWrapper<PythonScriptWrapper>.TryToCall(ido, (PythonScriptWrapper w) => w.Delete());
            }
            else if (cObj.Type == CustomWrapper<EmitterWrapper>.Type)
            {
                DynamicsCustomWrapper<EmitterWrapper>.TryToCall(ido, (EmitterWrapper w) => w.Delete());
            }
            else if (cObj.Type == CustomWrapper<SensorWrapper>.Type)
            {
                DynamicsCustomWrapper<SensorWrapper>.TryToCall(ido, (SensorWrapper w) => w.Delete());
            }
            else if (cObj.Type == CustomWrapper<SurfaceModifierWrapper>.Type)
            {
                DynamicsCustomWrapper<SurfaceModifierWrapper>.TryToCall(ido, (SurfaceModifierWrapper w) => w.Delete());
            }
            else if (cObj.Type == CustomWrapper<ParticleSystemWrapper>.Type)
            {
                DynamicsCustomWrapper<ParticleSystemWrapper>.TryToCall(ido, (ParticleSystemWrapper w) => w.Delete());
            }
            else if(cObj.Type == CustomWrapper<TemplateWrapper>.Type)
            {
                DynamicsCustomWrapper<TemplateWrapper>.TryToCall(ido, (TemplateWrapper w) => w.Delete());
            }
            else if(cObj.Type == CustomWrapper<BodyDistributionWrapper>.Type)
            {
                DynamicsCustomWrapper<BodyDistributionWrapper>.TryToCall(ido, (BodyDistributionWrapper w) => w.Delete());
            }
            else if(cObj.Type == CustomWrapper<BodyModelWrapper>.Type)
            {
                DynamicsCustomWrapper<BodyModelWrapper>.TryToCall(ido, (BodyModelWrapper w) => w.Delete());
            }
            
        }

        /// <summary>
        /// The UUID is derived from Subject's moniker and root by PhysicsUtils; derived classes may
        /// override it.
        /// </summary>
        public virtual string GetExportUUID()
        {
            return PhysicsUtils.GetUuidFromMonikerAndRoot(Subject);
        }

        /// <summary>
        /// The default gives an empty string; derived wrappers override it to provide their
        /// drag-and-drop script text.
        /// </summary>
        public virtual string PythonScriptDragDropString()
        {
            return "";
        }


        /// <summary>
        /// This property returns the name of the type of object in AGX Python.  Given an instance of a  ConveyorBeltWrapper object it will
        /// return 'ConveyorBelt', which corresponds to the Python API class name.  
        /// </summary>
        public string AgXNameFromType
        {
            // Resolved from Subject through SpaceClaimUtils, not from the wrapper's C# type.
            get => SpaceClaimUtils.AgXNameFromType(Subject);
        }

        protected string PythonScriptDragDropPrefix
        {
            // The prefix that drag-and-drop Python strings start with.
            get => "v1.getSimulation().";
        }
    }

    /// <summary>
    /// Links two group custom objects with a collision flag; every property setter commits straight
    /// away.
    /// </summary>
    public class GroupPairWrapper : DynamicsCustomWrapper<GroupPairWrapper>
    {
        
        #region privates
        /// <summary>
        /// Assigned only by the private Part constructor; UpdateWithCO treats a null parent as
        /// dead.
        /// </summary>
        private Part m_parent;
        private ICustomObject m_group1;
        private ICustomObject m_group2;
        /// <summary>
        /// Starts as true and is recomputed only in UpdateWithCO; it backs the IsAlive override.
        /// </summary>
        private bool m_isAlive = true;
        private bool m_ShouldCollide;
        #endregion privates

        public GroupPairWrapper(CustomObject cObj) : base(cObj)
        {
        }

        private GroupPairWrapper(Part part) : base(part)
        {
            m_parent = part;
        }

        /// <summary>
        /// The object initializer runs the Group1 setter and then the Group2 setter, and each one
        /// commits; the explicit DoCommit adds a third commit. After the Group1 setter, Group2 is
        /// still null, so the name is set only once both groups are assigned.
        /// </summary>
        public static GroupPairWrapper Create(Part parent, ICustomObject g1, ICustomObject g2)
        {
            GroupPairWrapper gPair = new GroupPairWrapper(parent)
            {
                Group1 = g1,
                Group2 = g2
            };
            gPair.DoCommit();
            return gPair;
        }

        public override void UpdateWithCO(DynamicsObjects dos)
        {
            // The pair stays alive only while it has a parent and both groups are valid, and it is
            // committed whether or not it is alive.
            m_isAlive = m_parent != null && SpaceClaimUtils.IsValid(m_group1) && SpaceClaimUtils.IsValid(m_group2);
            Commit();
        }

        private void UpdateSubjectName()
        {
            // Renames only when both groups are valid; for groups named A and B the subject name
            // becomes "GroupPair: A :: B".
            if (SpaceClaimUtils.IsValid(m_group1) && SpaceClaimUtils.IsValid(m_group2))
            {
                GroupWrapper g1 =
                    GroupWrapper.TryGetWrapper(m_group1 as CustomObject);
                GroupWrapper g2 =
                    GroupWrapper.TryGetWrapper(m_group2 as CustomObject);
                Subject.Name = "GroupPair: " + g1.Name + " :: " + g2.Name;
            }
        }

        /// <summary>
        /// The rename comes before Commit so that the commit includes the new name.
        /// </summary>
        private void DoCommit()
        {
            UpdateSubjectName();
            Commit();
        }

        protected override bool IsAlive => m_isAlive;

        #region public Properties

        /// <summary>
        /// Setting a group renames the subject and commits at once.
        /// </summary>
        public ICustomObject Group1
        {
            get => m_group1;
            set
            {
                m_group1 = value;
                DoCommit();
            }
        }

        public ICustomObject Group2
        {
            get => m_group2;
            set
            {
                m_group2 = value;
                DoCommit();
            }
        }

        /// <summary>
        /// Stored in the wrapper and committed through DoCommit, which renames the subject again.
        /// </summary>
        public bool ShouldCollide
        {
            get => m_ShouldCollide;
            set
            {
                m_ShouldCollide = value;
                DoCommit();
            }

        }

        /// <summary>
        /// Built on every read as "A : B" from the two groups' wrappers, a format that differs from
        /// the subject name.
        /// </summary>
        public string Name
        {
            get
            {
                GroupWrapper g1 =
                    GroupWrapper.TryGetWrapper(m_group1 as CustomObject);
                GroupWrapper g2 =
                    GroupWrapper.TryGetWrapper(m_group2 as CustomObject);
                return g1.Name + " : " + g2.Name;
            }
        }
        #endregion public Properties
    }

    public class GroupWrapper : DynamicsCustomWrapper<GroupWrapper>
    {
        #region privates

        /// <summary>
        /// The plain group name; the subject itself is named with a "Group: " prefix.
        /// </summary>
        private string m_name;

        private Part m_parent;
        #endregion privates

        public GroupWrapper(CustomObject cObj) : base(cObj)
        {
        }

        private GroupWrapper(Part part) : base(part)
        {
            m_parent = part;
        }

        /// <summary>
        /// The Name initializer already commits, and the explicit Commit runs a second one.
        /// </summary>
        public static GroupWrapper Create(Part parent, string name)
        {
            GroupWrapper group = new GroupWrapper(parent)
            {
                Name = name
            };
            group.Commit();
            return group;
        }

        public override void UpdateWithCO(DynamicsObjects dos)
        {
        }

        #region public Properties

        public string Name
        {
            get => m_name;
            set
            {
                m_name = value;
                // For example, the name Wheels gives the subject name "Group: Wheels", while Name
                // still returns Wheels.
                Subject.Name = "Group: " + m_name;
                Commit();
            }
        }

        #endregion public Properties

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Derives from CustomWrapper directly, so it has none of the locked-document checks or static
    /// lookup helpers of DynamicsCustomWrapper, and its UpdateWithCO is not an override.
    /// </summary>
    public class GeometryGroupManagerWrapper : CustomWrapper<GeometryGroupManagerWrapper>
    {

        /// <summary>
        /// When an existing object is wrapped, both lists start out empty here.
        /// </summary>
        public GeometryGroupManagerWrapper(CustomObject cObj) : base(cObj)
        {
            m_Groups = new List<ICustomObject>();
            m_GroupPairs = new List<ICustomObject>();
        }



        /// <summary>
        /// Initialize runs before the first Commit, and Create then calls SafeCommit once more.
        /// </summary>
        private GeometryGroupManagerWrapper(Part part) : base(part)
        {
            m_parent = part;
            m_Groups = new List<ICustomObject>();
            m_GroupPairs = new List<ICustomObject>();
            Initialize();
            Commit();
        }

        public static GeometryGroupManagerWrapper Create(Part part)
        {
            GeometryGroupManagerWrapper ggw = new GeometryGroupManagerWrapper(part);
            ggw.SafeCommit();
            return ggw;
        }

        public void UpdateWithCO(DynamicsObjects dos)
        {

        }

        /// <summary>
        /// A case-sensitive match against the current group names; invalid groups contribute null
        /// to that list.
        /// </summary>
        public bool CollisionGroupExists(string name)
        {
            return ExistingGroupNames.Contains(name);
        }

        #region groups

        #region addition
        /// <summary>
        /// Returns false and leaves group as null if the name is already in use; otherwise it
        /// creates the group under the manager's parent, records its subject and commits.
        /// </summary>
        public bool AddGroup(string groupName, out GroupWrapper group)
        {
            group = null;
            if (CollisionGroupExists(groupName))
            {
                return false;
            }
            GroupWrapper gw = GroupWrapper.Create(m_parent, groupName);
            m_Groups.Add(gw.Subject);
            SafeCommit();
            group = gw;
            return true;
        }
        #endregion addition

        #region removal

        /// <summary>
        /// GroupPairWrappers builds a new list, so deleting pairs inside the loop does not change
        /// the sequence being iterated. Null entries are skipped, and a pair is deleted if either
        /// of its groups is invalid.
        /// </summary>
        public void RemoveInvalidGroupPairs()
        {
            foreach (GroupPairWrapper gpw in GroupPairWrappers)
            {
                if (gpw != null && (!SpaceClaimUtils.IsValid(gpw.Group1) || !SpaceClaimUtils.IsValid(gpw.Group2)))
                {
                    gpw.Delete();
                }
            }
            RemoveDeadGroupPairs();
            SafeCommit();
        }

        /// <summary>
        /// Deleting the group leaves its pairs pointing at an invalid object, and
        /// RemoveInvalidGroupPairs then deletes them; removing A therefore also removes the pair
        /// (A, B).
        /// </summary>
        public void RemoveGroup(string groupName)
        {
            if (!ExistingGroupNames.Contains(groupName))
            {
                return;
            }
            GroupWrapper g = GetGroupByName(groupName);
            if (SpaceClaimUtils.IsValid(g))
            {
                g.Delete();
            }
            RemoveInvalidGroupPairs();
            SafeCommit();
        }

        /// <summary>
        /// Returns false for a pair this manager doesn't list; otherwise the pair is deleted and
        /// SafeCommit prunes it from the list.
        /// </summary>
        public bool RemoveGroupPair(GroupPairWrapper gpw)
        {
            if (!m_GroupPairs.Contains(gpw.Subject))
            {
                return false;
            }
            if (SpaceClaimUtils.IsValid(gpw))
            {
                gpw.Delete();
            }
            SafeCommit();
            return true;

        }

        #endregion removal

        #region Pair Existance
        /// <summary>
        /// Compares the pair's group objects by reference, in either order.
        /// </summary>
        public bool GroupPairExists(GroupPairWrapper groupPairWrapper)
        {
            return CheckIfPairExists(groupPairWrapper.Group1, groupPairWrapper.Group2);
        }

        public bool GroupPairExists(GroupWrapper g1, GroupWrapper g2)
        {
            if (g1 != null && g2 != null)
            {
                return CheckIfPairExists(g1.Subject, g2.Subject);
            }
            return false;
        }

        #endregion Pair Existance

        #region Group Getters
        /// <summary>
        /// The foreach casts each entry to CustomObject, skips invalid entries and returns the
        /// first group with an exactly matching name, or null if none matches.
        /// </summary>
        public GroupWrapper GetGroupByName(string name)
        {
            foreach(CustomObject cObj  in m_Groups)
            {
                if (SpaceClaimUtils.IsValid(cObj))
                {
                    GroupWrapper gw = GroupWrapper.GetWrapper(cObj);
                    if (gw.Name == name)
                    {
                        return gw;
                    }
                }
            }
            return null;
        }

        #region Name Helpers
        /// <summary>
        /// Gives null for an invalid group, so the result can be passed straight to ConvertAll.
        /// </summary>
        public static String GroupToString(ICustomObject cobj)
        {
            if (SpaceClaimUtils.IsValid(cobj))
            {
                return GroupWrapper.GetWrapper(cobj.Master).Name;
            }
            return null;
        }
        #endregion Name Helpers

        #endregion Group Getters


        /// <summary>
        /// Deletes every group object but leaves the pair list alone; pairs that reference those
        /// groups are removed only by RemoveInvalidGroupPairs.
        /// </summary>
        public void ClearGroups()
        {
            foreach (ICustomObject co in m_Groups)
            {
                if (co != null) co.Delete();
            }

            m_Groups.Clear();
            SafeCommit(); // Have to commit here, in the case of having no groups left
        }

        private void RemoveDeadGroups()
        {
            SpaceClaimUtils.removeDeadObjectsFromList(ref m_Groups);
        }

        #endregion groups

        #region Group Pairs

        #region Addition

        /// <summary>
        /// Both names must belong to existing groups: an unknown name makes GetGroupByName return
        /// null, and that null is dereferenced here.
        /// </summary>
        public bool AddGroupPair(string name1, string name2, out GroupPairWrapper gwp)
        {
            gwp = null;
            GroupWrapper g1 = GetGroupByName(name1);
            GroupWrapper g2 = GetGroupByName(name2);
            gwp = AddPairFromObjects(g1.Subject, g2.Subject);
            if (gwp != null)
            {
                return true;
            }
            return false;
            
        }

        /// <summary>
        /// Returns null when an equal pair exists in either order; for example, with (A, B) already
        /// present, a request for (B, A) gives null. Otherwise the new pair is created, recorded
        /// and committed.
        /// </summary>
        private GroupPairWrapper AddPairFromObjects(ICustomObject g1, ICustomObject g2)
        {
            if (!m_Groups.Contains(g1) && m_Groups.Contains(g2))
            {
                return null;
            }
            if (CheckIfPairExists(g1, g2))
            {
                return null;
            }
            GroupPairWrapper groupWrapper = GroupPairWrapper.Create(m_parent, g1, g2);
            m_GroupPairs.Add(groupWrapper.Subject);
            SafeCommit();
            return groupWrapper;
        }
        #endregion Addition

        #region Get Pairs
        /// <summary>
        /// Matches the two names in either order and returns the first matching pair, or null.
        /// </summary>
        public GroupPairWrapper GetGroupPairByName(string g1, string g2)
        {
            foreach (CustomObject cObj in m_GroupPairs)
            {
                if(cObj != null)
                {
                    GroupPairWrapper pw = GroupPairWrapper.GetWrapper(cObj);
                    GroupWrapper gw1 = GroupWrapper.GetWrapper(pw.Group1 as CustomObject);
                    GroupWrapper gw2 = GroupWrapper.GetWrapper(pw.Group2 as CustomObject);

                    if ((gw1.Name == g1 && gw2.Name == g2) || (gw1.Name == g2 && gw2.Name == g1))
                    {
                        return pw;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Compares group objects by reference and ignores the order of the two groups.
        /// </summary>
        private bool CheckIfPairExists(ICustomObject g1, ICustomObject g2)
        {
            foreach (CustomObject cObj in m_GroupPairs)
            {
                if (cObj != null)
                {
                    GroupPairWrapper pw = GroupPairWrapper.GetWrapper(cObj);
                    GroupWrapper gw1 = GroupWrapper.GetWrapper(pw.Group1 as CustomObject);

                    if ((pw.Group1 == g1 && pw.Group2 == g2) || (pw.Group1 == g2 && pw.Group2 == g1))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion Get Pairs

        /// <summary>
        /// Deletes every pair object and then empties the list.
        /// </summary>
        public void ClearGroupPairs()
        {
            foreach (CustomObject co in m_GroupPairs)
            {
                if (co != null) co.Delete();
            }

            m_GroupPairs.Clear();
            SafeCommit(); // Have to commit here, in the case of having no groups left
        }

        #endregion Group Pairs

        /// <summary>
        /// Both lists are pruned before committing so that the committed data holds no dead
        /// entries, and the commit is skipped once the manager itself has been deleted.
        /// </summary>
        private void SafeCommit()
        {
            RemoveDeadGroups();
            RemoveDeadGroupPairs();
            if (!IsDeleted)
            {
                Commit();
            }
        }

        private void RemoveDeadGroupPairs()
        {
            SpaceClaimUtils.removeDeadObjectsFromList(ref m_GroupPairs);
        }

        #region public Properties

        #region Properties
        /// <summary>
        /// Built again on every read and holds one entry per listed group, with null for each
        /// invalid group.
        /// </summary>
        public List<String> ExistingGroupNames
        {
            get => m_Groups.ConvertAll(GroupToString);
        }
        #endregion Properties

        #region Groups
        /// <summary>
        /// Returns the live list rather than a copy, so changes made through it skip SafeCommit.
        /// </summary>
        public List<ICustomObject> Groups
        {
            get => m_Groups;
        }
        public List<GroupWrapper> GroupWrappers
        {
            // Invalid entries are filtered out before the wrappers are resolved.
            get => m_Groups.Where(x => SpaceClaimUtils.IsValid(x)).Select(x => GroupWrapper.TryGetWrapper(x)).ToList();
        }
        #endregion Groups

        #region Group Pairs
        public List<ICustomObject> GroupPairs
        {
            get => m_GroupPairs;
        }

        public List<GroupPairWrapper> GroupPairWrappers
        {
            // Not filtered, so an entry can be null wherever TryGetWrapper fails.
            get => m_GroupPairs.Select(x => GroupPairWrapper.TryGetWrapper(x)).ToList();
        }
        #endregion Group Pairs

        #endregion public Properties

        #region privates
        /// <summary>
        /// Assigned only by the private constructor and used as the parent of each new group and
        /// pair.
        /// </summary>
        private Part m_parent;
        private List<ICustomObject> m_Groups;
        private List<ICustomObject> m_GroupPairs;
        #endregion privates

    }
}
