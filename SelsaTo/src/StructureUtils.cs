/*
 * Keeps a document's simulation custom objects in step with its component structure, and caches
 * loaded views of those objects. Change detection compares each object's and component's current
 * UpdateState with snapshots kept in SimulationData: OldUpdateStates, OldComponentUpdateStates,
 * OldSolidsInComponents and OldDensities. For each change it records the new state and drops
 * cached mass properties or buffered rendering. UpdateOldStatesInPart rebuilds those snapshots,
 * and UpdateSubsAndGeometriesFromStructure walks the component tree to create or refresh
 * sub-rigid-body and geometry wrappers. Pre-run checks ask the user about root-level bodies,
 * dependent components and enabled mating conditions. Static dictionaries keyed by document or
 * window hold buffered DynamicsObjects and selections, which the Load* methods prefer over
 * building a fresh instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;

using SelsaTo;
using SelsaTo.Wrappers.V1;
using System.Windows.Media;

using ScopeLogger = SelsaTo.ScopeLogger;

namespace SelsaTo {
    public static class StructureUtils {
        /// <summary>
        /// Returns true when the component tree or any tracked dynamics object is new, changed or
        /// gone since the last snapshot. The out flag nonDestructiveChangesToStructure reports only
        /// body-group changes, and dynamicsObjectRemoved is set when a snapshot entry had no live
        /// object. With firstSync true, rigid-body mass properties are kept and
        /// CheckUpdateStatesInPart clears only child mass properties. Each branch writes the
        /// current state back into data.OldUpdateStates, so a second call with no edits in between
        /// returns false.
        /// </summary>
        public static bool CheckUpdateStates(IPart part, SimulationData data, MassPropertiesManager massPropertiesManager, DynamicsObjects dos, bool firstSync, out bool nonDestructiveChangesToStructure, out bool dynamicsObjectRemoved) {

            Dictionary<CustomObject, UpdateState> oldStates = data.OldUpdateStates;
            bool componentUpdate = false;
            // Starts as a copy of every snapshot key. Each object visited below is removed from
            // it, so whatever is left at the end is a snapshot entry that no longer matches any
            // walked object.
            List<CustomObject> notUpdated = oldStates.Keys.ToList();
            // The component tree is checked first and uses its own dictionary,
            // OldComponentUpdateStates, so it never touches notUpdated.
            componentUpdate = CheckUpdateStatesInPart(part, data, massPropertiesManager, dos, !firstSync);
            { // SimWrapper:
                // SimWrapper is dereferenced without a null test, so dos must already hold a
                // simulation wrapper when this runs.
                CustomObject cObj = dos.SimWrapper.Subject;
                if (oldStates.ContainsKey(cObj)) {
                    if (cObj.UpdateState != oldStates[cObj]) {
                        oldStates[cObj] = cObj.UpdateState;
                        componentUpdate = true;
                    }
                } else {
                    oldStates[cObj] = cObj.UpdateState;
                    componentUpdate = true;
                }
                notUpdated.Remove(cObj);
            }
            foreach (var rigidBody in dos.RigidBodies) {
                // A missing key means the rigid body is new to the snapshot; a differing state
                // means it was edited. Both cases are handled the same way.
                if (!oldStates.ContainsKey(rigidBody.Subject) || rigidBody.Subject.UpdateState != oldStates[rigidBody.Subject]) {
                    oldStates[rigidBody.Subject] = rigidBody.Subject.UpdateState;
                    if (!firstSync) {
                        // On the first sync the mass properties are left in place, but buffered
                        // rendering is still discarded below.
                        massPropertiesManager.Remove(rigidBody, false);
                    }
                    rigidBody.RemoveBufferedRendering(dos);

                    componentUpdate = true;
                }
                notUpdated.Remove(rigidBody.Subject);
            }
            foreach (var constraint in dos.Constraints) {
                if (!oldStates.ContainsKey(constraint.Subject) || constraint.Subject.UpdateState != oldStates[constraint.Subject]) {
                    // Setting OldName to the current name here means
                    // UpdateConstraintsFromStructure will not report a rename for this constraint
                    // a second time.
                    constraint.OldName = constraint.Name;
                    oldStates[constraint.Subject] = constraint.Subject.UpdateState;
                    componentUpdate = true;
                }
                // Hook masters are kept in the same snapshot as constraints, so editing only a
                // hook still counts as a component update and keeps the hook out of notUpdated.
                if (constraint.GetBaseHook(true) != null) {
                    var master = constraint.GetBaseHook(true).Master;
                    if (!oldStates.ContainsKey(master) || master.UpdateState != oldStates[master]) {
                        oldStates[master] = master.UpdateState;
                        componentUpdate = true;
                    }
                    notUpdated.Remove(master);
                }
                if (constraint.GetAttachHook(true) != null) {
                    var master = constraint.GetAttachHook(true).Master;
                    if (!oldStates.ContainsKey(master) || master.UpdateState != oldStates[master]) {
                        oldStates[master] = master.UpdateState;
                        componentUpdate = true;
                    }
                    notUpdated.Remove(master);
                }
                notUpdated.Remove(constraint.Subject);
            }
            foreach (var subrigidbody in dos.ICompToSubRigidBodies.Values) {
                bool hasChanged = false;

                // This is the set of keys for the meshes the component's master content holds
                // right now. It is compared below against the mesh list stored by the last
                // snapshot.
                var desMeshKeys = new HashSet<DesignBodyKey>(subrigidbody.Component.Master.Content.BodyMeshes().Select(d => new DesignBodyKey(d)));
                ICollection<DesignBodyKey> oldMeshKeys = new List<DesignBodyKey>();
                // A component master with no stored mesh list counts as changed, so its list is
                // written below.
                if (!data.OldSolidsInComponents.ContainsKey(subrigidbody.Component.Master)) {
                    hasChanged = true;
                } else {
                    foreach (var oldKeys in data.OldSolidsInComponents[subrigidbody.Component.Master].Select(d => new DesignBodyKey(d))) {
                        if (!desMeshKeys.Contains(oldKeys)) {
                            hasChanged = true;
                        } else {
                            oldMeshKeys.Add(oldKeys);
                        }
                    }
                }
                // Catches meshes added since the snapshot. For example, a stored list {A, B}
                // against a current {A, B, C} finds both old keys, but 2 is not 3, so it has
                // changed. A stored list {A, B} against {A} is flagged earlier, because B is
                // missing.
                hasChanged |= !(desMeshKeys.Count == oldMeshKeys.Count);

                if (hasChanged) {
                    // Replaces the stored list with the current meshes, so the next call compares
                    // against this state.
                    data.OldSolidsInComponents[subrigidbody.Component.Master] = new List<DesignBodyMesh>();
                    foreach (var keys in desMeshKeys) {
                        data.OldSolidsInComponents[subrigidbody.Component.Master].Add(keys.DesignBodyMesh);
                    }
                }
                if (!oldStates.ContainsKey(subrigidbody.Subject) || subrigidbody.Subject.UpdateState != oldStates[subrigidbody.Subject] || hasChanged) {
                    oldStates[subrigidbody.Subject] = (subrigidbody.Subject).UpdateState;
                    // Mass properties are removed only when the wrapper reports them stale or the
                    // meshes changed. A plain state change with up-to-date mass properties keeps
                    // the cached values.
                    if (!subrigidbody.MassPropertiesUpToDate || hasChanged) {
                        massPropertiesManager.Remove(subrigidbody, dos, true, !firstSync, false);
                    }
                    // Records the state the mass properties now correspond to, which is the state
                    // after any removal above.
                    subrigidbody.MassPropertiesUpdateStates = subrigidbody.Subject.UpdateState;
                    subrigidbody.RemoveBufferedRendering(dos);
                    componentUpdate = true;
                }
                notUpdated.Remove(subrigidbody.Subject);
            }
            foreach (var geometry in dos.DesignBodyMeshesToGeoms.Values) {
                if (!oldStates.ContainsKey(geometry.Subject) || geometry.Subject.UpdateState != oldStates[geometry.Subject]) {
                    oldStates[geometry.Subject] = geometry.Subject.UpdateState;
                    // When the geometry's design body is not alive up its hierarchy, the new state
                    // is recorded but nothing is invalidated and no update is reported.
                    if (geometry.GetDBodyAliveHierarchical()) {
                        // Two parents up from the design body mesh is the owning component. When
                        // that is not an IComponent, the sub-rigid-body step is skipped.
                        var subrigidbody = geometry.DesignBodyMesh.Parent.Parent as IComponent;
                        if (subrigidbody != null) {
                            SubRigidBodyWrapper subRigidBodyWrapper = dos.GetSubRigidBodyFromComponent(subrigidbody);
                            massPropertiesManager.Remove(subRigidBodyWrapper, dos, true, !firstSync, false);
                        }
                        // Drops the per-body cache entry, keyed by DesignBodyKey, only when the
                        // geometry reports its own mass properties as stale.
                        if (!geometry.MassPropertiesUpToDate) {
                            DesignBodyKey dbodyKey = new DesignBodyKey(geometry.DesignBodyMesh);
                            massPropertiesManager.Cache.Remove(dbodyKey);
                        }
                        geometry.MassPropertiesUpdateState = geometry.Subject.UpdateState;
                        geometry.RemoveBufferedRendering();
                        componentUpdate = true;
                    }
                }
                notUpdated.Remove(geometry.Subject);
            }
            // The remaining kinds are tracked for change detection only. Their changes flag a
            // component update but invalidate no cache.
            foreach (var matpair in dos.MaterialPairs) {
                componentUpdate |= UpdateStates(matpair.Subject, notUpdated, oldStates);
            }
            foreach (var cable in dos.Cables) {
                componentUpdate |= UpdateStates(cable.Subject, notUpdated, oldStates);
            }
            foreach (var belt in dos.ConveyorBelts) {
                componentUpdate |= UpdateStates(belt.Subject, notUpdated, oldStates);
            }
            foreach (var observer in dos.Observers) {
                componentUpdate |= UpdateStates(observer.Subject, notUpdated, oldStates);
            }
            // Only scripts that are not read-only are visited. Any read-only script present in the
            // snapshot therefore stays in notUpdated and takes the removal branch below.
            foreach (var script in dos.PythonScripts.WithReadOnly(false)) {
                componentUpdate |= UpdateStates(script.Subject, notUpdated, oldStates);
            }
            { // Geometry group manager
                componentUpdate |= UpdateStates(dos.GeomGroupManager.Subject, notUpdated, oldStates);
            }
            foreach (CustomObject group in dos.GeomGroupManager.Groups) {
                componentUpdate |= UpdateStates(group, notUpdated, oldStates);
            }
            foreach (CustomObject group in dos.GeomGroupManager.GroupPairs) {
                componentUpdate |= UpdateStates(group, notUpdated, oldStates);
            }
            foreach (var emitter in dos.DesignBodyMeshesToEmitters) {
                componentUpdate |= UpdateStates(emitter.Value.Subject, notUpdated, oldStates);
            }
            foreach (var sensor in dos.DesignBodyMeshesToSensors) {
                componentUpdate |= UpdateStates(sensor.Value.Subject, notUpdated, oldStates);
            }
            foreach (var particleSystem in dos.ParticleSystems) {
                componentUpdate |= UpdateStates(particleSystem.Subject, notUpdated, oldStates);
            }
            foreach (var particleModel in dos.ParticleModels) {
                componentUpdate |= UpdateStates(particleModel.Subject, notUpdated, oldStates);
            }
            foreach (var particleDistribution in dos.ParticleDistributions) {
                componentUpdate |= UpdateStates(particleDistribution.Subject, notUpdated, oldStates);
            }
            foreach (var surfaceModifier in dos.DesignBodyMeshesToSurfaceModifiers) {
                componentUpdate |= UpdateStates(surfaceModifier.Value.Subject, notUpdated, oldStates);
            }
            foreach (var template in dos.Templates) {
                componentUpdate |= UpdateStates(template.Subject, notUpdated, oldStates);
            }
            foreach (var bodyDistribution in dos.BodyDistributions) {
                componentUpdate |= UpdateStates(bodyDistribution.Subject, notUpdated, oldStates);
            }
            foreach (var bodyModel in dos.BodyModels) {
                componentUpdate |= UpdateStates(bodyModel.Subject, notUpdated, oldStates);
            }

            // Every leftover entry is dropped from the snapshot. A live, non-deleted simulation
            // object that was not dos.SimWrapper is deleted without counting as a change. Any
            // other leftover marks both a removal and a component update.
            dynamicsObjectRemoved = false;
            if(notUpdated.Count > 0) {
                foreach (var customObject in notUpdated) {
                    if (!customObject.IsDeleted && customObject.Type == CustomWrapper<SelsaTo.Wrappers.V1.SimulationWrapper>.Type) {
                        customObject.Delete();
                    } else {
                        dynamicsObjectRemoved = true;
                        componentUpdate = true;
                    }
                    oldStates.Remove(customObject);
                }
            }

            // Body groups have their own snapshot. Their result feeds only the out flag
            // nonDestructiveChangesToStructure, never the return value.
            Dictionary<CustomObject, UpdateState> oldGroupStates = data.OldGroupUpdateStates;
            List<CustomObject> notUpdatedGroups = oldGroupStates.Keys.ToList();
            bool groupUpdate = false;

            foreach (var group in dos.BodyGroups) {
                groupUpdate |= UpdateStates(group.Subject, notUpdatedGroups, oldGroupStates);
            }
            if(notUpdatedGroups.Count > 0) {
                // A group present in the last snapshot but not walked now counts as a change and
                // is dropped from the group snapshot.
                groupUpdate = true;
                foreach (var staleGroup in notUpdatedGroups) {
                    oldGroupStates.Remove(staleGroup);
                }
            }

            nonDestructiveChangesToStructure = groupUpdate;
            return componentUpdate;
        }
        /// <summary>
        /// A shared check-and-record step. It returns true when the object is missing from the
        /// dictionary or its state differs, and stores the current state in both cases. It always
        /// removes the object from notUpdated, and that removal does nothing if the object is not
        /// in the list.
        /// </summary>
        private static bool UpdateStates(CustomObject momentumObject, List<CustomObject> notUpdated, Dictionary<CustomObject, UpdateState> oldUpdateStates) {
            bool componentUpdate = false;
            if (!oldUpdateStates.ContainsKey(momentumObject) || momentumObject.UpdateState != oldUpdateStates[momentumObject]) {
                oldUpdateStates[momentumObject] = momentumObject.UpdateState;
                componentUpdate = true;
            }
            notUpdated.Remove(momentumObject);
            return componentUpdate;
        }
        /// <summary>
        /// Walks part.Master.Components depth-first, handling children before their parent
        /// component. A component whose master is new or whose state changed gets its state
        /// recorded. Its mass properties are then cleared: RemoveAll when onUpdateRemoveRigidBody
        /// is true, RemoveChildrenNoRigidBody otherwise. Returns true when anything in the subtree
        /// changed.
        /// </summary>
        public static bool CheckUpdateStatesInPart(IPart part, SimulationData data, MassPropertiesManager massPropertiesManager, DynamicsObjects dos, bool onUpdateRemoveRigidBody) {
            Dictionary<Component, UpdateState> oldStates = data.OldComponentUpdateStates;
            bool contentMasterUpdated = false;
            foreach (Component contentMaster in part.Master.Components) {
                if (contentMaster.Content?.Components?.Count > 0) {
                    // The recursive call is the left operand, so it runs even after an earlier
                    // sibling has already set contentMasterUpdated. Putting the flag first would
                    // cut the recursion short.
                    contentMasterUpdated = CheckUpdateStatesInPart(contentMaster.Content, data, massPropertiesManager, dos, onUpdateRemoveRigidBody) || contentMasterUpdated;
                }
                // A component seen for the first time is treated exactly like a changed one,
                // including clearing its mass properties.
                if (!oldStates.ContainsKey(contentMaster)) {
                    oldStates[contentMaster] = contentMaster.UpdateState;
                    if (onUpdateRemoveRigidBody) {
                        massPropertiesManager.RemoveAll(contentMaster, dos);
                    } else {
                        massPropertiesManager.RemoveChildrenNoRigidBody(contentMaster, dos);
                    }
                    contentMasterUpdated = true;
                } else if (contentMaster.UpdateState != oldStates[contentMaster]) {
                    oldStates[contentMaster] = contentMaster.UpdateState;
                    if (onUpdateRemoveRigidBody) {
                        massPropertiesManager.RemoveAll(contentMaster, dos);
                    } else {
                        massPropertiesManager.RemoveChildrenNoRigidBody(contentMaster, dos);
                    }
                    contentMasterUpdated = true;
                }
            }
            return contentMasterUpdated;
        }
        /// <summary>
        /// Returns null when there is no active window or the window has no document. Otherwise it
        /// defers to LoadSimulationWrapper, which prefers the buffered objects.
        /// </summary>
        public static SimulationWrapper TryGetActiveSimWrapper() {
            Window window = Window.ActiveWindow;
            if (window == null) {
                return null;
            } else {
                Document doc = window.Document;
                if (doc == null) {
                    return null;
                } else {
                    return LoadSimulationWrapper(doc);
                }
            }

        }
        /// <summary>
        /// Returns the first non-deleted geometry group manager object whose wrapper can be built.
        /// When GetWrapper throws ArgumentException, the object is deleted only inside an active
        /// write block, and the search goes on.
        /// </summary>
        [Obsolete("Use LoadDynamicsObjectsFromDoc")]
        public static GeometryGroupManagerWrapper GetGeometryGroupManagerWrapper(Part part) {
            foreach (var cObj in part.CustomObjects) {
                if (!cObj.IsDeleted && cObj.Type == CustomWrapper<GeometryGroupManagerWrapper>.Type) {
                    try {
                        return CustomWrapper<GeometryGroupManagerWrapper>.GetWrapper(cObj);
                    } catch (ArgumentException e1) {
                        if (WriteBlock.IsActive) {
                            cObj.Delete();
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// The new body is registered in dos right away, so later lookups in the same pass, such as
        /// the RigidBodies count check in UpdateSubsAndGeometriesFromStructure, include it.
        /// </summary>
        public static RigidBodyWrapper NewBody(Part mainPart, DynamicsObjects dos, string suggestedName) {
            RigidBodyWrapper body = RigidBodyWrapper.Create(mainPart);
            body.Name = suggestedName;
            dos.AddRigidBody(body);
            return body;
        }
        /// <summary>
        /// Refreshes the alive state of every constraint, even after a rename has been found.
        /// Returns true when any name differs from the one recorded in OldName, and records the new
        /// name so each rename is reported only once.
        /// </summary>
        public static bool UpdateConstraintsFromStructure(DynamicsObjects dos) {
            ICollection<ConstraintWrapper> constraints = dos.Constraints;
            bool nonDestructiveChangesToStructure = false;

            foreach (var constraint in constraints) {
                constraint.UpdateAlive(dos);
                if (constraint.OldName != constraint.Name) {
                    constraint.OldName = constraint.Name;
                    nonDestructiveChangesToStructure = true;
                }
            }
            return nonDestructiveChangesToStructure;

        }
        /// <summary>
        /// Same rename detection as for constraints, but with no alive update. Every observer is
        /// visited, and true means at least one was renamed.
        /// </summary>
        public static bool UpdateObserversFromStructure(DynamicsObjects dos) {
            ICollection<ObserverWrapper> observers = dos.Observers;
            bool nonDestructiveChangesToStructure = false;
            foreach (var observer in observers) {
              if (observer.OldName != observer.Name) {
                    observer.OldName = observer.Name;
                    nonDestructiveChangesToStructure = true;
                }

            }
            return nonDestructiveChangesToStructure;

        }


        /// <summary>
        /// Matches geometries to the material by name rather than by object identity. For each
        /// match it removes the mass properties of the owning sub-rigid body. Returns true when at
        /// least one geometry uses the material.
        /// </summary>
        private static bool UpdateGeomsWithMaterial(Material material, DynamicsObjects dos, MassPropertiesManager massPropertiesManager, bool firstSync) {
            bool componentUpdate = false;
            foreach (var geometry in dos.Geometries) {
                var mat = MaterialManager.GetMaterialFromDesignBodyMesh(geometry.DesignBodyMesh);
                if (mat != null && mat.Name == material.Name) {
                    componentUpdate = true;
                    massPropertiesManager.Remove(dos.GetSubRigidBodyFromComponent(geometry.DesignBodyMesh.Parent.Parent as IComponent), dos, true, !firstSync, false);
                }
            }
            return componentUpdate;
        }
        /// <summary>
        /// Compares each document material's density with the value stored under its key. A
        /// material seen for the first time is treated as changed. For example, a stored density of
        /// 7850 that now reads 2700 invalidates every geometry using that material and stores 2700.
        /// Entries with a null material value are skipped and not recorded. The return value is
        /// true only when some geometry used a changed material.
        /// </summary>
        public static bool UpdateMaterials(Document doc, DynamicsObjects dos, SimulationData data, MassPropertiesManager massPropertiesManager, bool firstSync) {
            bool componentUpdate = false;
            foreach (var materialPair in doc.Materials) {
                if (data.OldDensities.ContainsKey(materialPair.Key)) {
                    if ((materialPair.Value) != null && materialPair.Value.Density != data.OldDensities[materialPair.Key]) {
                        if (UpdateGeomsWithMaterial(new Material(materialPair.Value), dos, massPropertiesManager, firstSync)) {
                            componentUpdate = true;
                        }
                        data.OldDensities[materialPair.Key] = materialPair.Value.Density;
                    }
                } else {
                    if ((materialPair.Value) != null) {
                        if (UpdateGeomsWithMaterial(new Material(materialPair.Value), dos, massPropertiesManager, firstSync)) {
                            componentUpdate = true;
                        }
                        data.OldDensities[materialPair.Key] = materialPair.Value.Density;
                    }
                }
            }
            return componentUpdate;
        }
        /// <summary>
        /// Reuses the first particle system in the document's dynamics objects, buffered or freshly
        /// loaded, and creates one in the part only when none exist.
        /// </summary>
        public static ParticleSystemWrapper GetOrCreateParticleSystem(Part part) {
            var dos = StructureUtils.LoadDynamicsObjects(part.Document);
            if (dos.ParticleSystems.Count > 0) {
                return dos.ParticleSystems.First();
            } else {
                return ParticleSystemWrapper.Create(part);
            }
        }
        /// <summary>
        /// Recursively syncs sub-rigid bodies and geometries with the component tree. A deleted
        /// component has its sub-rigid body deleted and is skipped. An existing sub-rigid body gets
        /// its name, material and, if needed, its structure refreshed. A live component with body
        /// meshes but no sub-rigid body gets a new one attached to destinationBody. Components with
        /// no body meshes and no sub-rigid body are ignored, apart from recursing into their
        /// children.
        /// </summary>
        public static bool UpdateSubsAndGeometriesFromStructure(Part mainPart, ref RigidBodyWrapper destinationBody, IPart currentPart, Dictionary<Component, UpdateState> oldComponentUpdateState, DynamicsObjects dos) {
            bool componentUpdate = false;

            if (currentPart.IsDeleted) {
                return componentUpdate;
            }

            foreach (IComponent component in currentPart.Components) {
                if (component.IsDeleted) {
                    if (dos.ICompToSubRigidBodies.ContainsKey(component)) {
                        dos.ICompToSubRigidBodies[component].Delete();
                        componentUpdate = true;
                    }
                    continue;
                }
                SubRigidBodyWrapper subRigidBody = null;
                if (component.Content != null && component.Content.Components.Count > 0) {
                    // Children are handled first, with the same ref destinationBody, so subs
                    // created anywhere in the subtree join the same rigid body.
                    componentUpdate = StructureUtils.UpdateSubsAndGeometriesFromStructure(mainPart, ref destinationBody, component.Content, oldComponentUpdateState, dos) || componentUpdate;
                }

                if (dos.ICompToSubRigidBodies.ContainsKey(component)) {
                    subRigidBody = dos.ICompToSubRigidBodies[component];
                    // The sub-rigid-body name follows the name of the component's content master.
                    if (subRigidBody.Name != component.Content.Master.Name) {
                        subRigidBody.Name = component.Content.Master.Name;
                        componentUpdate = true;
                    }
                    // A different assigned material on the content master refreshes the cached
                    // material name.
                    if (subRigidBody.CachedMaterialName != Material.NameOrEmptyString(component.Content.Master.Material)) {
                        subRigidBody.CacheComponentMaterial();
                        componentUpdate = true;
                    }
                    // ComponentNeedsUpdating also checks ancestors, so a change to an enclosing
                    // assembly refreshes this sub-rigid body even when its own master is
                    // unchanged.
                    if (ComponentNeedsUpdating(component, oldComponentUpdateState)) {
                        subRigidBody.Update(component, dos.Constraints);
                        // Recording the master state after Update makes the next pass see this
                        // component as current.
                        oldComponentUpdateState[component.Master] = component.Master.UpdateState;
                        subRigidBody.CachedUpdateState = component.Master.UpdateState;
                        componentUpdate = true;
                    }
                } else if (component.BodyMeshes().Count > 0) {
                    subRigidBody = SubRigidBodyWrapper.Create(mainPart, component);
                    // The destination body is created lazily, once per walk. If the document has
                    // no rigid bodies yet, it takes the main part's name; otherwise it takes the
                    // first new sub's name. For example, an empty document whose main part is
                    // named Crane gets a body named Crane.
                    if (destinationBody == null) {
                        string suggestedName = subRigidBody.Name;
                        if(dos.RigidBodies.Count == 0) {
                            suggestedName = mainPart.Name;
                        }
                        destinationBody = StructureUtils.NewBody(mainPart, dos, suggestedName);
                    }
                    // The new sub is attached to the body and entered into all three lookup maps
                    // before Update runs, so code reached from Update can find its owning rigid
                    // body.
                    destinationBody.AddSubRigidBody(subRigidBody.Subject, dos);
                    dos.ICompToSubRigidBodies.Add(component, subRigidBody);
                    dos.SubsToRigidBody[subRigidBody] = destinationBody;
                    dos.SubRigidBodyToRigidBody[subRigidBody.Subject] = destinationBody.Subject;
                    subRigidBody.Update(component, dos.Constraints);
                    oldComponentUpdateState[component.Master] = component.Master.UpdateState;
                    componentUpdate = true;
                }

                if (subRigidBody != null) {
                    // Geometry sync runs only for components that ended up with a sub-rigid body,
                    // either existing or just created.
                    componentUpdate = StructureUtils.UpdateGeometriesFromComponent(mainPart, component.Content, subRigidBody, dos) || componentUpdate;
                }
            }
            return componentUpdate;

        }
        /// <summary>
        /// Refreshes only objects that are already tracked. An untracked object is ignored, so this
        /// never adds snapshot entries.
        /// </summary>
        public static void UpdateStateInCustomObject(CustomObject cObj, Dictionary<CustomObject, UpdateState> updateStates) {
            if (updateStates.ContainsKey(cObj)) {
                updateStates[cObj] = cObj.UpdateState;
            }
        }

        /// <summary>
        /// Climbs from the component to its parent part, then to that part's parent when it is an
        /// IComponent, checking each master on the way. Returns true at the first master that is
        /// untracked or whose state differs. Returns false once a part has no parent or its parent
        /// is not a component. For example, an unchanged leaf under a changed grandparent assembly
        /// returns true.
        /// </summary>
        private static bool ComponentNeedsUpdating(IComponent component, Dictionary<Component, UpdateState> oldComponentUpdateStates) {
            while(component != null)
            {
                if (!oldComponentUpdateStates.ContainsKey(component.Master) || oldComponentUpdateStates[component.Master] != component.Master.UpdateState) {
                    return true;
                }
                var parent = component.Parent;
                if (parent==null) {
                    return false;
                }
                component = parent.Parent as IComponent;
            }
            return false;
        }
        /// <summary>
        /// For each body mesh in the component part: an existing geometry gets its name synced, and
        /// when the mesh state changed it is resynchronized, its state recorded, and the owning
        /// sub's constraints regenerated. A mesh with no geometry gets a new one with its state
        /// recorded. Geometries whose meshes left the part are not touched here.
        /// </summary>
        private static bool UpdateGeometriesFromComponent(Part mainPart, IPart componentPart, SubRigidBodyWrapper subRigidBody, DynamicsObjects dos) {
            bool componentUpdate = false;
            foreach (var designBodyMesh in (componentPart).BodyMeshes()) {
                GeometryWrapper geometry = null;
                var key = new DesignBodyKey(designBodyMesh);
                if (dos.DesignBodyMeshesToGeoms.ContainsKey(key)) {
                    geometry = dos.DesignBodyMeshesToGeoms[key];
                    if (geometry.Name != designBodyMesh.Name) {
                        geometry.Name = designBodyMesh.Name;
                        componentUpdate = true;
                    }
                    if (geometry.OldUpdateState != designBodyMesh.UpdateState) {
                        geometry.Synchronize(designBodyMesh);
                        geometry.OldUpdateState = designBodyMesh.UpdateState;
                        // componentPart.Parent is the component that owns this content part, so
                        // these are the constraints attached to its sub-rigid body.
                        foreach (var constraint in dos.GetConstraintsFromSubRigidBody(dos.GetSubRigidBodyFromComponent(componentPart.Parent as IComponent).Subject)) {
                            // Constraints flagged HasMovedFromOriginal keep their current
                            // placement. Only the others are rebuilt from the changed design.
                            if (!constraint.HasMovedFromOriginal) {
                                constraint.GenerateFromOriginal(dos, true);
                            }
                        }
                        // The simulation controller may be absent. TryGetSimulationController
                        // returns null instead of throwing, and the null-conditional call then
                        // skips the notification.
                        var controller = mainPart.Document.TryGetSimulationController();
                        controller?.SetChangedDesignBody(designBodyMesh);

                        componentUpdate = true;
                    }
                } else {
                    geometry = GeometryWrapper.Create(mainPart, designBodyMesh);
                    dos.DesignBodyMeshesToGeoms.Add(key, geometry);
                    geometry.OldUpdateState = designBodyMesh.UpdateState;
                    componentUpdate = true;
                }
            }
            return componentUpdate;
        }
        /// <summary>
        /// Maps every valid sub-rigid body that has a wrapper to its rigid body. Dictionary.Add
        /// throws ArgumentException if the same sub appears under two bodies.
        /// </summary>
        [Obsolete("Use DynamicsObjects.SubsToRigidBody instead")]
        public static Dictionary<SubRigidBodyWrapper, RigidBodyWrapper> GetSubsToRigidBody(List<RigidBodyWrapper> rigidBodies) {
            Dictionary<SubRigidBodyWrapper, RigidBodyWrapper> result = new Dictionary<SubRigidBodyWrapper, RigidBodyWrapper>();
            foreach (var rigidBody in rigidBodies) {
                foreach (var subRigidBodyCustomObject in rigidBody.SubRigidBodies(true)) {
                    if (subRigidBodyCustomObject.IsValid()) {
                        var subRigidBodyWrapper = CustomWrapper<SubRigidBodyWrapper>.GetWrapper(subRigidBodyCustomObject);
                        if (subRigidBodyWrapper != null) {
                            result.Add(subRigidBodyWrapper, rigidBody);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Gives each rigid body a list of its valid sub-rigid-body wrappers, which can be empty. A
        /// rigid body listed twice in the input makes Dictionary.Add throw.
        /// </summary>
        [Obsolete("Use individual RigidBodyWrapper.SubRigidBodies instead")]
        public static Dictionary<RigidBodyWrapper, List<SubRigidBodyWrapper>> GetRigidBodiesToSubs(List<RigidBodyWrapper> rigidBodies) {
            Dictionary<RigidBodyWrapper, List<SubRigidBodyWrapper>> result = new Dictionary<RigidBodyWrapper, List<SubRigidBodyWrapper>>();
            foreach (var rigidBody in rigidBodies) {
                List<SubRigidBodyWrapper> subRigidBodyWrappers = new List<SubRigidBodyWrapper>();
                foreach (var subRigidBodyCustomObject in rigidBody.SubRigidBodies(true)) {
                    if (subRigidBodyCustomObject.IsValid()) {
                        var subRigidBodyWrapper = CustomWrapper<SubRigidBodyWrapper>.GetWrapper(subRigidBodyCustomObject);
                        if (subRigidBodyWrapper != null) {
                            subRigidBodyWrappers.Add(subRigidBodyWrapper);
                        }
                    }
                }
                result.Add(rigidBody, subRigidBodyWrappers);
            }

            return result;
        }
        /// <summary>
        /// Returns the subject of the first body in list order that owns the sub-rigid body, or
        /// null when none does.
        /// </summary>
        [Obsolete("Use DynamicsObjects.GetRigidBodyFromSubRigidBody")]
        public static ICustomObject GetRigidBodyFromSubRigidBody(ICustomObject subRigidBody, List<RigidBodyWrapper> rigidBodies) {
            foreach (var rigidBody in rigidBodies) {
                if (rigidBody.HasSubRigidBody(subRigidBody, true)) {
                    return rigidBody.Subject;
                }
            }
            return null;
        }
        /// <summary>
        /// Resolves both sides to their Original when one exists and then compares masters, so two
        /// occurrences of the same master match. Returns the first match in key order, or null; a
        /// null component returns null at once.
        /// </summary>
        [Obsolete("Use DynamicsObjects.GetSubRigidBodyFromComponent")]
        public static SubRigidBodyWrapper GetSubRigidBodyFromComponent(IComponent component, Dictionary<IComponent, SubRigidBodyWrapper> bodies) {
            if (component == null) return null;
            foreach (var subBodyComponent in bodies.Keys) {
                var component1 = component.Original == null ? component : component.Original;
                var component2 = subBodyComponent.Original == null ? subBodyComponent : subBodyComponent.Original;
                if (component1.Master == component2.Master) {
                    return bodies[subBodyComponent];
                }
            }
            return null;
        }
        /// <summary>
        /// Collects the geometries of the meshes of the sub-rigid body's component, looked up by
        /// DesignBodyKey. Meshes without a geometry wrapper are skipped.
        /// </summary>
        public static List<GeometryWrapper> GetGeometriesFromSubRigidBody(ICustomObject subRigidBody, Dictionary<DesignBodyKey, GeometryWrapper> geometries) {
            var subRigidBodyWrapper = CustomWrapper<SubRigidBodyWrapper>.GetWrapper(subRigidBody.Master);
            List<GeometryWrapper> attachedGeometries = new List<GeometryWrapper>();
            foreach (var designBodyMesh in subRigidBodyWrapper.Component.BodyMeshes().Select(bm => new DesignBodyKey(bm))) {
                if (geometries.ContainsKey(designBodyMesh)) {
                    attachedGeometries.Add(geometries[designBodyMesh]);
                }
            }
            return attachedGeometries;
        }
        public static EmitterWrapper GetEmitterFromSolid(IDesignBody dbody, Dictionary<IDesignBody, EmitterWrapper> DesignBodyMeshesToEmitters) {
            if (DesignBodyMeshesToEmitters.ContainsKey(dbody)) {
                return DesignBodyMeshesToEmitters[dbody];
            }
            return null;
        }
        public static SensorWrapper GetSensorFromSolid(IDesignBody dbody, Dictionary<IDesignBody, SensorWrapper> DesignBodyMeshesToSensors) {
            if (DesignBodyMeshesToSensors.ContainsKey(dbody)) {
                return DesignBodyMeshesToSensors[dbody];
            }
            return null;
        }
        /// <summary>
        /// Collects constraints whose base or attachment component shares the sub's component
        /// master. A constraint with both ends on that component is added twice.
        /// </summary>
        public static List<ConstraintWrapper> GetConstraintsFromSubRigidBody(ICustomObject subRigidBody, List<ConstraintWrapper> constraints) {
            var softComponent = CustomWrapper<SubRigidBodyWrapper>.GetWrapper(subRigidBody.Master).Component;
            var component = softComponent.Master;

            List<ConstraintWrapper> attachedConstraints = new List<ConstraintWrapper>();
            foreach (var constraint in constraints) {
                IComponent constraintBase = constraint.Base;
                if (constraintBase != null && component == constraintBase.Master) {
                    attachedConstraints.Add(constraint);
                }
                IComponent constraintBaseAttach = constraint.Attachment;
                if (constraintBaseAttach != null && component == constraintBaseAttach.Master)
                    attachedConstraints.Add(constraint);
            }
            return attachedConstraints;
        }
        /// <summary>
        /// Same matching as the list overload, but it scans the main part's non-deleted constraint
        /// objects directly. Returns an empty list when the sub has no component.
        /// </summary>
        public static List<ConstraintWrapper> GetConstraintsFromSubRigidBody(ICustomObject subRigidBody, Document doc) {
            var attachedConstraints = new List<ConstraintWrapper>();
            var softComponent = CustomWrapper<SubRigidBodyWrapper>.GetWrapper(subRigidBody.Master).Component;
            if (softComponent != null) {
                var component = softComponent.Master;
                foreach (var cObj in doc.MainPart.CustomObjects) {
                    if (cObj.Type == CustomWrapper<ConstraintWrapper>.Type && !cObj.IsDeleted) {
                        ConstraintWrapper constraint = CustomWrapper<ConstraintWrapper>.GetWrapper(cObj);
                        IComponent constraintBase = constraint.Base;
                        if (constraintBase != null && component == constraintBase.Master) {
                            attachedConstraints.Add(constraint);
                        }
                        IComponent constraintBaseAttach = constraint.Attachment;
                        if (constraintBaseAttach != null && component == constraintBaseAttach.Master) {
                            attachedConstraints.Add(constraint);
                        }
                    }
                }
            }
            return attachedConstraints;

        }
        /// <summary>
        /// A rigid body counts as part of a template exactly when RigidBodyToTemplate has an entry
        /// for it.
        /// </summary>
        public static bool RigidBodyIsInTemplate(RigidBodyWrapper rb, DynamicsObjects dos) {
            return dos.RigidBodyToTemplate.ContainsKey(rb);
        }
        /// <summary>
        /// Filters the selection's rigid bodies, including those reached through selected design
        /// objects, down to the ones that belong to a template.
        /// </summary>
        public static List<RigidBodyWrapper> GetTemplateBodiesInSelection(DynamicsObjectsSelection doss, DynamicsObjects dos) {
            return new List<RigidBodyWrapper>(doss.RigidBodiesWithRigidBodiesFromDesignObjects.Where(x => dos.RigidBodyToTemplate.ContainsKey(x)));
        }
        /// <summary>
        /// A null or empty name leaves the body untouched. Every occurrence of "Component" is
        /// replaced, so Component12 becomes the default rigid-body name followed by 12.
        /// </summary>
        public static void SetRigidBodyNameFromComponentName(RigidBodyWrapper rb, string name) {
            if (rb == null || name == null || name == "")
                return;
            rb.Name = name.Replace("Component", Properties.Resources.DefaultRigidBodyName);
        }
        /// <summary>
        /// Only for the document's main part, rebuilds the custom-object snapshot: untracked
        /// objects of the listed types are added, tracked objects are refreshed, and tracked
        /// entries with no live object are dropped. Then, for every component at every depth, it
        /// records the component state and replaces the stored mesh list with the current meshes.
        /// </summary>
        public static void UpdateOldStatesInPart(IPart part, Dictionary<CustomObject, UpdateState> oldUpdateStates, Dictionary<Component, UpdateState> oldComponentUpdateStates, Dictionary<Component, ICollection<DesignBodyMesh>> oldSolidsInComponents) {
            // Makes sure that all custom objects are referenced from the OldUpdateStates so we can detect changes made to them. (It's an optimization.)
            if (part.Document.MainPart == part) {
                // Holds entries that were not confirmed below. These are removed at the end, so
                // deleted or vanished objects leave the snapshot.
                List<CustomObject> notUpdated = oldUpdateStates.Keys.ToList();
                foreach (var customObject in part.CustomObjects) {
                    if (!customObject.IsDeleted) {
                        // Occurrences are reduced to their master, so the key matches the
                        // master-based keys used by CheckUpdateStates.
                        CustomObject cObj = customObject.Master;
                        if (!oldUpdateStates.ContainsKey(cObj)) {
                            // Only these wrapper types are added as new entries; custom objects of
                            // other types stay untracked.
                            if (cObj.Type == CustomWrapper<ConstraintWrapper>.Type || cObj.Type == CustomWrapper<HookWrapper>.Type || cObj.Type == CustomWrapper<GeometryWrapper>.Type || cObj.Type == CustomWrapper<SubRigidBodyWrapper>.Type || cObj.Type == CustomWrapper<RigidBodyWrapper>.Type || cObj.Type == CustomWrapper<SimulationWrapper>.Type || cObj.Type == CustomWrapper<MaterialPairWrapper>.Type || cObj.Type == CustomWrapper<ObserverWrapper>.Type || cObj.Type == CustomWrapper<MaterialPairWrapper>.Type || cObj.Type == CustomWrapper<EmitterWrapper>.Type || cObj.Type == CustomWrapper<ParticleModelWrapper>.Type || cObj.Type == CustomWrapper<ParticleDistributionWrapper>.Type || cObj.Type == CustomWrapper<SensorWrapper>.Type || cObj.Type == CustomWrapper<SurfaceModifierWrapper>.Type || cObj.Type == CustomWrapper<GroupWrapper>.Type || cObj.Type == CustomWrapper<GroupPairWrapper>.Type || cObj.Type == CustomWrapper<BodyModelWrapper>.Type || cObj.Type == CustomWrapper<BodyDistributionWrapper>.Type || cObj.Type == CustomWrapper<TemplateWrapper>.Type || cObj.Type == CustomWrapper<GeometryGroupManagerWrapper>.Type) {
                                oldUpdateStates[cObj] = cObj.UpdateState;
                            } if (cObj.Type == CustomWrapper<PythonScriptWrapper>.Type && !PythonScriptWrapper.TryGetIfReadOnly(cObj)) {
                                oldUpdateStates[cObj] = cObj.UpdateState;
                            }
                        } else { // It exists
                            if (cObj.UpdateState != oldUpdateStates[cObj]) {
                                oldUpdateStates[cObj] = cObj.UpdateState;
                            }
                            // Only entries that were already tracked are confirmed here; newly
                            // added entries were never in notUpdated.
                            notUpdated.Remove(cObj);
                        }
                    }
                }
                foreach (var customObject in notUpdated) {
                    oldUpdateStates.Remove(customObject);
                }
            }

            // Recurses before recording, so nested components are snapshotted before the component
            // that holds them.
            foreach (Component componentMaster in part.Master.Components) {
                if (componentMaster.Content?.Components?.Count > 0) {
                    StructureUtils.UpdateOldStatesInPart(componentMaster.Content, oldUpdateStates, oldComponentUpdateStates, oldSolidsInComponents);
                }

                if (!oldComponentUpdateStates.ContainsKey(componentMaster)) {
                    oldComponentUpdateStates[componentMaster] = componentMaster.UpdateState;
                } else if (componentMaster.UpdateState != oldComponentUpdateStates[componentMaster]) {
                    oldComponentUpdateStates[componentMaster] = componentMaster.UpdateState;
                }
                ICollection<DesignBodyMesh> bodyMeshes = (componentMaster as IComponent).BodyMeshes();
                // A fresh list each time means the stored meshes equal the current ones after this
                // call, which is the baseline the mesh comparison in CheckUpdateStates reads.
                oldSolidsInComponents[componentMaster] = new List<DesignBodyMesh>();
                foreach (var bodyMesh in bodyMeshes) {
                    oldSolidsInComponents[componentMaster].Add(bodyMesh);
                }
            }
        }
        /// <summary>
        /// Deletes every dynamics custom object anywhere under the main part, then drops the
        /// document's buffered dynamics objects so the next load reflects the deletions. A null
        /// document does nothing.
        /// </summary>
        public static void ClearDynamicsObjectsFromDocument(this Document document) {
            if (document == null) { return; }
            foreach (var cObj in document.MainPart.GetDescendants<ICustomObject>()) {
                if (cObj.IsDynamicsObject()) {
                    cObj.Delete();
                }
            }
            document.BufferDynamicsObjects(false);
        }
        /// <summary>
        /// Finds an existing constraint that has not moved from its original and follows the same
        /// design object with the same attachment component. When the design object is mesh
        /// topology whose index equals a constraint's edge index, it is replaced by its parent, and
        /// that replacement stays in effect for the remaining constraints.
        /// </summary>
        public static ICustomObject GetSameConstraint(IDocObject originalAttachment, IComponent attachment, ICollection<ConstraintWrapper> constraints) {
            foreach (var constraint in constraints) {
                if (originalAttachment is IDesignMeshTopology && (((IDesignMeshTopology)originalAttachment).Topology.Index == constraint.MeshEdgeIndex)) {
                    originalAttachment = ((IDesignMeshTopology)originalAttachment).Parent;
                }
                if (!constraint.HasMovedFromOriginal) {
                    if (constraint.DesignToFollow == originalAttachment) {
                        // The attachments match when both are null or both refer to the same
                        // component.
                        if ((constraint.Attachment == null && attachment == null) || (constraint.Attachment != null && attachment != null && constraint.Attachment == attachment)) {
                            return constraint.Subject;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Finds every repeated use of a component master and asks the user. Cancel returns Abort.
        /// OK makes those components independent through the MakeIndependent command, restores the
        /// earlier selection, and starts a structure sync. Returns Continue when nothing is
        /// dependent and after OK.
        /// </summary>
        public static Result CheckForDependentComponents(this Document doc) {
            List<IDocObject> selectionN = SelectDependentComponents(doc.MainPart, new HashSet<Component>());
            if (selectionN.Count != 0) {
                DialogResult dialogResult = MessageBox.Show(Properties.Resources.DependentWarningText, Properties.Resources.DependentWarningCaption, MessageBoxButtons.OKCancel);
                if (dialogResult == DialogResult.Cancel) {
                    return Result.Abort;
                } else if (dialogResult == DialogResult.OK) {
                    using (new ScopeLogger(doc, "Making {0} components independent", selectionN.Count))
                    {
                      // The command acts on the current selection, so the user's selection is
                      // saved and replaced by the dependent components first.
                      ICollection<IDocObject> previousSelection = Window.ActiveWindow.ActiveContext.Selection;
                        Window.ActiveWindow.ActiveContext.Selection = selectionN;
                        using (new ScopeLogger(doc, "MakeIndependent"))
                        {
                          Command.Execute("MakeIndependent");
                        }
                        ICollection<IDocObject> newSelection = new List<IDocObject>();
                        // Objects the command deleted are left out of the restored selection.
                        foreach (var component in previousSelection) {
                            if (!component.IsDeleted) {
                                newSelection.Add(component);
                            }
                        }
                        Window.ActiveWindow.ActiveContext.Selection = newSelection;
                        // Loads the dynamics objects after the change. The result may be the
                        // buffered instance, and the sync runs only when a simulation wrapper
                        // exists.
                        DynamicsObjects dos = doc.LoadDynamicsObjects();
                        if (dos.SimWrapper != null) {
                            dos.SimWrapper.Controller.TaskStructSync();
                        }
                    }
                }
            }
            return Result.Continue;
        }
        /// <summary>
        /// Depth-first walk sharing one set of masters across the whole recursion. The first
        /// occurrence of a master is only recorded; each later occurrence adds the result of
        /// GetAncestor&lt;IComponent&gt;() for that component. For example, master A used in two
        /// subassemblies yields one entry, for the second use.
        /// </summary>
        public static List<IDocObject> SelectDependentComponents(IPart part, HashSet<Component> masters) {
            List<IDocObject> dependentComponents = new List<IDocObject>();
            if (part.IsDeleted) {
                return dependentComponents;
            }
            foreach (var component in part.Components) {
                if (!component.IsDeleted) {
                    if (masters.Contains(component.Master)){ 
                        dependentComponents.Add(component.GetAncestor<IComponent>());
                    }
                    masters.Add(component.Master);
                    if (component.Content != null && component.Content.Components.Count > 0) {
                        var deps = StructureUtils.SelectDependentComponents(component.Content, masters);
                        dependentComponents.AddRange(deps);
                    }
                }
            }
            return dependentComponents;
        }
        /// <summary>
        /// Same walk as SelectDependentComponents, but it stops at the first repeated master. The
        /// caller's list is filled with the masters seen and is never cleared.
        /// </summary>
        public static bool HasDependentComponents(IPart part, List<Component> components) {
            if (!part.IsDeleted) {
                foreach (var component in part.Components) {
                    if (!component.IsDeleted) {
                        if (components.Contains(component.Master)) {
                            return true;
                        }
                        components.Add(component.Master);
                        if (component.Content?.Components?.Count > 0 && HasDependentComponents(component.Content, components)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Gathers enabled mating conditions across the whole tree. When there are any, the user is
        /// asked: Cancel returns Abort, and OK disables every collected condition before returning
        /// Continue.
        /// </summary>
        public static Result CheckForConditions(this Document doc) {
            List<IMatingCondition> enabledConditions = new List<IMatingCondition>();
            CollectEnabledConditions(ref enabledConditions, doc.MainPart);
            if (enabledConditions.Count != 0) {
                DialogResult dialogResult = MessageBox.Show(Properties.Resources.ConditionMessage, Properties.Resources.ConditionCaption, MessageBoxButtons.OKCancel);
                if (dialogResult == DialogResult.Cancel) {
                    return Result.Abort;
                } else if (dialogResult == DialogResult.OK) {
                    foreach (var condition in enabledConditions) {
                        condition.IsEnabled = false;
                    }
                }
            }
            return Result.Continue;
        }
        /// <summary>
        /// Appends to the caller's list the enabled conditions of this part and of each non-deleted
        /// component's content, recursively. An invalid part adds nothing.
        /// </summary>
        public static void CollectEnabledConditions(ref List<IMatingCondition> outConds, IPart part) {
            if (!SpaceClaimUtils.IsValid(part)) {
                return;
            }
            foreach (var MatingCondition in part.MatingConditions) {
                if (MatingCondition.IsEnabled) {
                    outConds.Add(MatingCondition);
                }
            }
            foreach (var component in part.Components) {
                if (!component.IsDeleted) {
                    StructureUtils.CollectEnabledConditions(ref outConds, component.Content);
                }
            }
        }
        /// <summary>
        /// Acts only when the main part has body meshes and no components. A missing
        /// CreateSeparateComponents command or more than 100 bodies shows an error and returns
        /// Abort; for example, 150 bodies abort while 3 bodies prompt. On OK it selects all bodies,
        /// runs the command, clears the selection and notifies any active simulation.
        /// </summary>
        public static  Result CheckForNonComponentBodies(this Document doc) {
            var mainPart = doc.MainPart;
            var dbodies = mainPart.BodyMeshes();
            if (mainPart.Components.Count > 0 || dbodies.Count == 0) {
                return Result.Continue;
            }
            var command = Command.GetCommand("CreateSeparateComponents");
            if (command == null || dbodies.Count > 100) {
                var message = Properties.Resources.ManualComponentAssignMessage;
                var caption = Properties.Resources.ManualComponentAssignCaption;
                Logger.ShowErrorPopup(doc, message, caption);
                return Result.Abort;
            }
            var msg = String.Format(Properties.Resources.AutoCreateComponentsAndRigidBodiesMessage, dbodies.Count);
            var cp = Properties.Resources.AutoCreateComponentsAndRigidBodiesCaption;
            var res = MessageBox.Show(msg, cp, MessageBoxButtons.OKCancel);
            if (res == DialogResult.OK) {
                var selctx = Window.ActiveWindow.ActiveContext;
                selctx.Selection = new List<IDocObject>(dbodies.Select((b) => b.DocObject));
                command.Execute();
                selctx.Selection = new List<IDocObject>();
                var simController = SimulationController.ActiveSimulationOrNull;
                if (simController != null) {
                    var args = new SessionChangedEventArgs();
                    args.Name = "Manual_CreateSeparateComponents";
                    // The simulation controller is told about the structural change before
                    // SplitRoot runs.
                    simController.SessionChanged(null, args);
                    simController.SplitRoot();
                }
                return Result.Continue;
            }
            return Result.Abort;
        }
        /// <summary>
        /// Runs the three checks in order and stops at the first Abort, so later prompts are not
        /// shown. A null document means the active window's document.
        /// </summary>
        public static Result CheckDocument(Document doc = null) {
            if (doc == null) {
                doc = Window.ActiveWindow.Document;
            }
            if (doc.CheckForNonComponentBodies() == Result.Abort ||
                doc.CheckForDependentComponents() == Result.Abort ||
                doc.CheckForConditions() == Result.Abort) {
                return Result.Abort;
            }

            return Result.Continue;
        }

        /// <summary>
        /// Compares counts, then checks membership both ways. Multiplicity is not compared: [x, x,
        /// y] and [x, y, y] have equal counts and mutual membership, so they count as equal.
        /// </summary>
        public static bool SetsAreEqual<T>(ICollection<T> a, ICollection<T> b) {
            if (a.Count != b.Count) {
                return false;
            }
            foreach (T i in a) {
                if (!b.Contains(i)) {
                    return false;
                }
            }
            foreach (T i in b) {
                if (!a.Contains(i)) {
                    return false;
                }
            }
            return true;
        }
        // This function is used to find all particle models in opened docs. These particle models are pointed 
        // to by particle distribution objects. This function is used to make sure that a used particle model 
        // is defined before its referenced from a distribution
        public static List<ParticleModelWrapper> GetParticleModelsFromDocument(Document document) {
            // Only main-part custom objects are scanned, and TryGetWrapper yields null for any
            // object that is not a particle model, so those are skipped.
            var particleModels = new List<ParticleModelWrapper>();
            foreach (var customObject in document.MainPart.CustomObjects) {
                var particleModelWrapper = DynamicsCustomWrapper<ParticleModelWrapper>.TryGetWrapper(customObject, false);
                if (particleModelWrapper != null) {
                    particleModels.Add(particleModelWrapper);
                }
            }
            return particleModels;
        }
        /// <summary>
        /// Same scan as for particle models, applied to particle distributions.
        /// </summary>
        public static List<ParticleDistributionWrapper> GetParticleDistributionsFromDocument(Document document) {
            var particleDistributions = new List<ParticleDistributionWrapper>();
            foreach (var customObject in document.MainPart.CustomObjects) {
                var particleDistributionWrapper = DynamicsCustomWrapper<ParticleDistributionWrapper>.TryGetWrapper(customObject, false);
                if (particleDistributionWrapper != null) {
                    particleDistributions.Add(particleDistributionWrapper);
                }
            }
            return particleDistributions;
        }
        /// <summary>
        /// Returns whichever non-null name is longer; on equal lengths b wins, so BestNameOf("A1",
        /// "B2") gives "B2". Two nulls give null.
        /// </summary>
        public static String BestNameOf(string a, string b) {
            if (a == null)
                return b;
            if (b == null)
                return a;
            if (a.Length > b.Length) {
                return a;
            }
            return b;
        }
        /// <summary>
        /// Never throws. It returns a fixed label for a null document or main part, or when reading
        /// the name raises an exception.
        /// </summary>
        public static String FindGoodName(this Document doc) {
            try {
                if (doc == null)
                    return "null Document";
                if (doc.MainPart == null)
                    return "null MainPart";
                return doc.MainPart.Name;
            } catch (Exception e) {
                return "nameless document";
            }
        }
        /// <summary>
        /// Matches by a substring of the custom object's type string and deletes every non-deleted
        /// match in the main part.
        /// </summary>
        public static void RemoveShapeModelWrappers(this Document document) {
            foreach (var customObject in document.MainPart.CustomObjects) {
                if (customObject.Type.Contains("SelsaTo.Wrappers.V1.ShapeModelWrapper") && !customObject.IsDeleted) {
                    customObject.Delete();
                }
            }
        }

        /// <summary>
        /// A per-document cache of loaded dynamics objects. An entry lives until
        /// BufferDynamicsObjects(false) removes it or an invalid document clears the whole cache.
        /// </summary>
        private static ConcurrentDictionary<Document, DynamicsObjects> s_dos_buffer = new ConcurrentDictionary<Document, DynamicsObjects>();
        /// <summary>
        /// With doBuffer true, loads a fresh instance and replaces any earlier entry. With false,
        /// it removes this document's entry, or clears every entry when the document is invalid and
        /// cannot be used as a key.
        /// </summary>
        public static void BufferDynamicsObjects(this Document doc, bool doBuffer) {
            if (doBuffer) {
                DynamicsObjects dos = new DynamicsObjects();
                dos.Load(doc);
                s_dos_buffer[doc] = dos;
            } else if (!SpaceClaimUtils.IsValid(doc)) {
                Logger.Warning(null, "Can't access invalid document");
                s_dos_buffer.Clear();
            } else {
                s_dos_buffer.TryRemove(doc, out var _);
            }
        }
        /// <summary>
        /// True only when this document has a non-null buffered instance.
        /// </summary>
        public static bool IsDynamicsObjectsBuffered(this Document doc) {
            if (doc == null) {
                return false;
            }
            return s_dos_buffer.TryGetValue(doc, out var dos) && dos != null;
        }
        /// <summary>
        /// Returns the shared buffered instance when there is one, so changes made through it are
        /// visible to every caller until the buffer is dropped. Otherwise it builds a new instance
        /// on each call and does not cache it.
        /// </summary>
        public static DynamicsObjects LoadDynamicsObjects(this Document doc) {
            if (doc != null && s_dos_buffer.TryGetValue(doc, out var dos) && dos != null) {
                return dos;
            } else {
                dos = new DynamicsObjects();
                dos.Load(doc);
                return dos;
            }
        }
        /// <summary>
        /// Granular mode is on exactly when the document has at least one particle system.
        /// </summary>
        public static bool IsGranularActivated(this Document doc) {
            return doc.HasParticleSystem();
        }
        /// <summary>
        /// Uses the buffered wrapper when present. Otherwise it returns the first non-deleted
        /// simulation object in the main part whose wrapper can be built. An ArgumentException
        /// leads to deletion only inside an active write block, and the scan continues. Null
        /// document or main part gives null.
        /// </summary>
        public static SimulationWrapper LoadSimulationWrapper(this Document doc) {
            if (doc != null && s_dos_buffer.TryGetValue(doc, out var dos) && dos != null) {
                return dos.SimWrapper;
            } else {
                if (doc == null || doc.MainPart == null) {
                    return null;
                }

                foreach (var cObj in doc.MainPart.CustomObjects) {
                    if (!cObj.IsDeleted && cObj.Type == CustomWrapper<SimulationWrapper>.Type) {
                        try {
                            return CustomWrapper<SimulationWrapper>.GetWrapper(cObj);
                        } catch (ArgumentException e1) {
                            if (WriteBlock.IsActive) {
                                cObj.Delete();
                            }
                        }
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// True when any emitter runs in RIGID_BODIES mode. A null document gives false.
        /// </summary>
        public static bool HasRigidBodyEmitter(this Document doc) {
            if (doc != null) {
                var dos = doc.LoadDynamicsObjects();
                if (dos != null) {
                    return dos.Emitters.Any(x => x.Mode == EmitterWrapper.EmitterMode.RIGID_BODIES);
                }
            }
            return false;
        }
        /// <summary>
        /// Reads the particle-system count from the buffered or freshly loaded dynamics objects. A
        /// null document gives false.
        /// </summary>
        public static bool HasParticleSystem(this Document doc) {
            if (doc != null) {
                var dos = doc.LoadDynamicsObjects();
                if (dos != null) {
                    return dos.ParticleSystems.Count > 0;
                }
            }
            return false;
        }
        /// <summary>
        /// Goes through the active simulation's document, so the result may be buffered. Returns
        /// null when no simulation is active.
        /// </summary>
        public static DynamicsObjects LoadActiveDynamicsObjects() {
            var ctrl = SimulationController.ActiveSimulationOrNull;
            if (ctrl != null) {
                return ctrl.Document.LoadDynamicsObjects();
            }
            return null;
        }
        public static SimulationWrapper LoadActiveSimulationWrapper() {
            var ctrl = SimulationController.ActiveSimulationOrNull;
            if (ctrl != null) {
                return ctrl.Document.LoadSimulationWrapper();
            }
            return null;
        }

        /// <summary>
        /// With doBuffer true, a valid window gets a fresh selection stored, while an invalid one
        /// is only logged and nothing is buffered. With false, an invalid window clears every
        /// window's entry; otherwise only this window's entry is removed.
        /// </summary>
        public static void BufferDynamicsObjectsSelection(this Window window, bool doBuffer) {
            if (doBuffer) {
                if (!window.IsValid()) {
                    Logger.Warning(null, "Invalid Window found in DynamicsObjectsSelection. Can't buffer dynamic object selection.");
                    return;
                }
                var doss = new DynamicsObjectsSelection();
                doss.Load(window, false);
                s_doss_buffer[window] = doss;
            } else if (!window.IsValid()) {
                Logger.Warning(null, "Invalid Window found in DynamicsObjectsSelection. Clear all windows");
                s_doss_buffer.Clear();
            } else {
                s_doss_buffer.TryRemove(window, out var _);
            }
        }
        public static bool IsDynamicsObjectsSelectionBuffered(this Window window) {
            if (window == null) {
                return false;
            }
            return s_doss_buffer.TryGetValue(window, out var doss) && doss != null;
        }
        /// <summary>
        /// A per-window cache of selections, filled by BufferDynamicsObjectsSelection(true).
        /// </summary>
        private static ConcurrentDictionary<Window, DynamicsObjectsSelection> s_doss_buffer = new ConcurrentDictionary<Window, DynamicsObjectsSelection>();
        /// <summary>
        /// Returns the buffered selection when there is one; otherwise it builds an unbuffered one
        /// from the window's selection, loaded with the false flag.
        /// </summary>
        public static DynamicsObjectsSelection LoadDynamicsObjectsSelection(this Window window) {
            if (window != null && s_doss_buffer.TryGetValue(window, out var doss) && doss != null) {
                return doss;
            } else {
                doss = new DynamicsObjectsSelection();
                doss.Load(window, false);
                return doss;
            }
        }
        /// <summary>
        /// Same pattern as the selection buffer, but loaded with the true flag and without a window
        /// validity check.
        /// </summary>
        public static void BufferDynamicsObjectsPreselection(this Window window, bool doBuffer) {
            if (doBuffer) {
                DynamicsObjectsSelection dops = new DynamicsObjectsSelection();
                dops.Load(window, true);
                s_dops_buffer[window] = dops;
            } else {
                s_dops_buffer.Remove(window);
            }
        }

        public static bool IsDynamicsObjectsPreselectionBuffered(this Window window) {
            if (window == null) {
                return false;
            }
            return s_dops_buffer.TryGetValue(window, out var doss) && doss != null;
        }

        /// <summary>
        /// A per-window cache of preselections, filled by BufferDynamicsObjectsPreselection(true).
        /// </summary>
        private static Dictionary<Window, DynamicsObjectsSelection> s_dops_buffer = new Dictionary<Window, DynamicsObjectsSelection>();
        /// <summary>
        /// Falls back to a fresh, unbuffered load with the true flag when nothing is buffered or
        /// the window is null.
        /// </summary>
        public static DynamicsObjectsSelection LoadDynamicsObjectsPreselection(this Window window) {
            if (window != null && s_dops_buffer.TryGetValue(window, out var doss) && doss != null) {
                return doss;
            } else {
                doss = new DynamicsObjectsSelection();
                doss.Load(window, true);
                return doss;
            }
        }
        /// <summary>
        /// Uses whatever window is active. A null active window skips the buffer and loads fresh.
        /// </summary>
        public static DynamicsObjectsSelection LoadActiveDynamicsObjectsSelection() {
            return Window.ActiveWindow.LoadDynamicsObjectsSelection();
        }
        public static DynamicsObjectsSelection LoadActiveDynamicsObjectsPreselection() {
            return Window.ActiveWindow.LoadDynamicsObjectsPreselection();

        }
        /// <summary>
        /// Loads many objects into one selection, skipping any object whose master was already
        /// loaded. For example, occurrences o1 and o2 of master M plus o3 of master N call Load for
        /// o1 and o3 only.
        /// </summary>
        public static DynamicsObjectsSelection LoadDynamicsObjectMultipleSelection(ICollection<IDocObject> docObjects) {
            DynamicsObjectsSelection dos = new DynamicsObjectsSelection();

            ICollection<DocObject> masters = new List<DocObject>();
            foreach (IDocObject docObject in docObjects) {
                if (!masters.Contains(docObject.Master)) {
                    {
                        dos.Load(docObject);
                        masters.Add(docObject.Master);
                    }
                }
            }


            return dos;
        }
        /// <summary>
        /// Builds a new selection holding just this object; the buffers are not consulted.
        /// </summary>
        public static DynamicsObjectsSelection LoadDynamicsObjectsSingleSelection(this IDocObject docObject) {
            DynamicsObjectsSelection dos = new DynamicsObjectsSelection();
            {
                dos.Load(docObject);
            }
            return dos;
        }

        /// <summary>
        /// Splits the curve into equal arc-length segments no longer than maxSegmentLength. It
        /// returns one entry per segment start, pointing toward the next point, with the last one
        /// pointing at the end point. For example, a length of 10 with a maximum of 3 gives 4
        /// divisions of 2.5 and entries at 0, 2.5, 5 and 7.5.
        /// </summary>
        public static IList<PositionDirection> GetPositionDirections(this IDesignCurve designCurve, double maxSegmentLength, out double segmentLength) {
            List<PositionDirection> output = new List<PositionDirection>();
            //Splitting curve into segments:
            ITrimmedCurve trimmedCurve = designCurve.Shape;
            Curve curve = trimmedCurve.Geometry;
            double arcLength = trimmedCurve.Length;
            // Rounding up keeps each segment at or below the maximum length while spreading the
            // length evenly.
            double divisions = Math.Ceiling(arcLength / maxSegmentLength);
            segmentLength = arcLength / divisions;
            PositionDirection pd = new PositionDirection(trimmedCurve.StartPoint);
            // When segmentLength counts as zero, the loop is skipped and a single entry from the
            // start point toward the end point is returned.
            if (!Accuracy.LengthIsZero(segmentLength)) {
                double currentParam = 0;
                // TryOffsetParam is evaluated before the count test, so the last call still
                // advances currentParam without producing an entry. The loop also ends early if
                // the offset cannot be applied.
                while (curve.TryOffsetParam(currentParam, segmentLength, out currentParam) && output.Count + 1 < divisions) {
                    var evaluation = curve.Evaluate(currentParam);
                    Point nextPoint = evaluation.Point;
                    pd.CalculateDirection(nextPoint);
                    output.Add(pd);
                    pd = new PositionDirection(nextPoint);
                }
            }

            // The final pending point is always aimed at the curve's end point and appended, which
            // gives the divisions-th entry.
            pd.CalculateDirection(trimmedCurve.EndPoint);
            output.Add(pd);
            return output;
        }
        /// <summary>
        /// A null window gives null. Otherwise the lookup goes through the window's document.
        /// </summary>
        public static SimulationController TryGetSimulationController(this Window window) {
            if (window == null) {
                return null;
            }
            return window.Document.TryGetSimulationController();
        }

        public static SimulationController TryGetSimulationController(this Document document) {
            // Does not throw
            return SimulationController.TryGetSimulationFromDocument(document);
        }

        /// <summary>
        /// Deleted objects never count. Besides the listed types, any type whose name contains
        /// "SelsaTo" counts.
        /// </summary>
        public static bool IsDynamicsObject(this ICustomObject cObj) {
            if (cObj.IsDeleted) {
                return false;
            }
            return (
                cObj.Type==CustomWrapper<SimulationWrapper>.Type
                || cObj.Type==CustomWrapper<RigidBodyWrapper>.Type
                || cObj.Type==CustomWrapper<ConstraintWrapper>.Type
                || cObj.Type==CustomWrapper<HookWrapper>.Type
                || cObj.Type==CustomWrapper<SubRigidBodyWrapper>.Type
                || cObj.Type==CustomWrapper<GeometryWrapper>.Type
                || cObj.Type==CustomWrapper<GroupWrapper>.Type
                || cObj.Type==CustomWrapper<GroupPairWrapper>.Type
                || cObj.Type==CustomWrapper<GeometryGroupManagerWrapper>.Type
                || cObj.Type==CustomWrapper<MaterialPairWrapper>.Type
                || cObj.Type==CustomWrapper<FMIWrapper>.Type
                || cObj.Type == CustomWrapper<ExcelWrapper>.Type
                || cObj.Type==CustomWrapper<EmitterWrapper>.Type
                || cObj.Type==CustomWrapper<ParticleSystemWrapper>.Type
                || cObj.Type==CustomWrapper<SensorWrapper>.Type
                || cObj.Type==CustomWrapper<SurfaceModifierWrapper>.Type
                || cObj.Type==CustomWrapper<BodyModelWrapper>.Type
                || cObj.Type==CustomWrapper<BodyDistributionWrapper>.Type
                || cObj.Type==CustomWrapper<TemplateWrapper>.Type
                || cObj.Type.Contains("SelsaTo")
                );
        }
        /// <summary>
        /// Wraps the object in a single-object selection and uses the first dynamics wrapper found.
        /// No wrapper means the object is treated as not alive.
        /// </summary>
        public static bool DynamicsObjectIsAlive(this ICustomObject cObj) {
            var doss = cObj.LoadDynamicsObjectsSingleSelection();
            IDynamicsCustomWrapper wrapper = null;
            if (doss.IDynamicsCustomWrappers.Count > 0) {
                wrapper = doss.IDynamicsCustomWrappers.First();
            }
            return (wrapper != null && wrapper.PublicIsAlive);
        }
        /// <summary>
        /// Filters by which modifiers were requested, not by the constraint's own settings. NONE
        /// keeps every constraint. Cylindrical constraints match when ANGULAR or LINEAR is
        /// requested, and hinge or prismatic ones when MOTOR, RANGE or SPRING is requested; other
        /// constraint types never match. For example, MOTOR|ANGULAR keeps cylindrical, hinge and
        /// prismatic constraints.
        /// </summary>
        public static HashSet<ConstraintWrapper> WithModifiers(this HashSet<ConstraintWrapper> constraints, ConstraintWrapper.Modifier modifiersToMatch) {
            return new HashSet<ConstraintWrapper>(constraints.Where(constraint => {
                if (modifiersToMatch == ConstraintWrapper.Modifier.NONE) {
                    return true;
                }
                if (constraint.CType == (ConstraintWrapper.ConstraintType.CYLINDRICAL)) {
                    if (modifiersToMatch.HasFlag(ConstraintWrapper.Modifier.ANGULAR) || modifiersToMatch.HasFlag(ConstraintWrapper.Modifier.LINEAR)) {
                        return true;
                    }
                }
                if (constraint.CType == (ConstraintWrapper.ConstraintType.HINGE) ||
                    constraint.CType == (ConstraintWrapper.ConstraintType.PRISMATIC)) {
                    if (modifiersToMatch.HasFlag(ConstraintWrapper.Modifier.MOTOR) || modifiersToMatch.HasFlag(ConstraintWrapper.Modifier.RANGE) || modifiersToMatch.HasFlag(ConstraintWrapper.Modifier.SPRING)) {
                        return true;
                    }
                }
                return false;
            }));
        }

        /// <summary>
        /// Keeps scripts whose ReadOnly flag equals the argument. The result is a new HashSet, so
        /// duplicates collapse.
        /// </summary>
        public static ICollection<PythonScriptWrapper> WithReadOnly(this ICollection<PythonScriptWrapper> scripts, bool readOnly) {
            return new HashSet<PythonScriptWrapper>(scripts.Where(script => {
                if (script.ReadOnly == readOnly) {
                    return true;
                }
                return false;
            }));
        }
        /// <summary>
        /// Copies the alpha, red, green and blue byte channels unchanged into a System.Drawing
        /// color.
        /// </summary>
        public static System.Drawing.Color ToDrawingColor(this Color color) {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        /// <summary>
        /// The reverse conversion, again copying the four byte channels as they are.
        /// </summary>
        public static Color ToMediaColor(this System.Drawing.Color color) {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
