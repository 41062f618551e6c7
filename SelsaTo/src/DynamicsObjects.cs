/*
 * Builds an in-memory index of the simulation objects stored as custom objects in a SpaceClaim
 * document's main part. Load walks part.CustomObjects once, matches each object's Type against the
 * wrapper types, and fills per-type dictionaries keyed by the custom object. It also fills cross
 * lookups from components, design body meshes, rigid bodies and sub rigid bodies to their
 * wrappers. The name checks, collection properties and lookup methods all read that state. The
 * constraint-by-component and sub-to-rigid-body lookups are built lazily on first use, so they
 * should be read only after Load. The instance counts as valid only when Load found a simulation
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;

namespace SelsaTo
{
    public class DynamicsObjects
    {
        #region Fields

        /// <summary>
        /// Set by Load to the document it is given, even when that document or its main part then
        /// turns out to be invalid.
        /// </summary>
        public Document Document;
        /// <summary>
        /// Null until Load wraps a simulation object; its presence alone decides IsValid. If the
        /// part holds several, the last one that wraps without error is kept.
        /// </summary>
        public SimulationWrapper SimWrapper;
        /// <summary>
        /// Assigned by Load only when a geometry group manager object wraps to non-null; Load does
        /// not reset it, so otherwise it keeps any earlier value.
        /// </summary>
        public GeometryGroupManagerWrapper GeomGroupManager;
        /// <summary>
        /// Plot, FMI and Excel are assigned only when Load finds and wraps the matching object.
        /// Load does not reset them, so otherwise they keep any earlier value.
        /// </summary>
        public PlotWrapper Plot;
        public FMIWrapper FMI;
        public ExcelWrapper Excel;

        /// <summary>
        /// Keyed by the component a valid sub rigid body points to, exactly as stored. Load fills
        /// it with Dictionary.Add, so a second sub rigid body on the same component throws
        /// ArgumentException.
        /// </summary>
        public Dictionary<IComponent, SubRigidBodyWrapper> ICompToSubRigidBodies = new Dictionary<IComponent, SubRigidBodyWrapper>();

        /// <summary>
        /// Geometry wrappers keyed by a DesignBodyKey built from their mesh; only geometries whose
        /// mesh is valid are entered. Callers build fresh keys for lookups, so a hit depends on
        /// DesignBodyKey equality.
        /// </summary>
        public Dictionary<DesignBodyKey, GeometryWrapper> DesignBodyMeshesToGeoms = new Dictionary<DesignBodyKey, GeometryWrapper>();
        
        /// <summary>
        /// Maps each sub rigid body custom object to the rigid body custom object that first
        /// claimed it during Load. Later claimants are warned about and stripped of that sub.
        /// </summary>
        public Dictionary<ICustomObject, ICustomObject> SubRigidBodyToRigidBody = new Dictionary<ICustomObject, ICustomObject>();

        /// <summary>
        /// Filled from each body group's GetRigidBodies during Load. A rigid body listed by two
        /// groups makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<RigidBodyWrapper, BodyGroupWrapper> RigidBodyToBodyGroup = new Dictionary<RigidBodyWrapper, BodyGroupWrapper>();

        /// <summary>
        /// Filled only from templates whose contents are valid, with one entry per rigid body in
        /// the template.
        /// </summary>
        public Dictionary<RigidBodyWrapper, TemplateWrapper> RigidBodyToTemplate = new Dictionary<RigidBodyWrapper, TemplateWrapper>();

        /// <summary>
        /// Only emitters whose mesh and mesh parent are both valid are entered.
        /// </summary>
        public Dictionary<DesignBodyKey, EmitterWrapper> DesignBodyMeshesToEmitters = new Dictionary<DesignBodyKey, EmitterWrapper>();

        /// <summary>
        /// Only sensors whose mesh and mesh parent are both valid are entered.
        /// </summary>
        public Dictionary<DesignBodyKey, SensorWrapper> DesignBodyMeshesToSensors = new Dictionary<DesignBodyKey, SensorWrapper>();

        /// <summary>
        /// Every particle system that yields a wrapper, in part order; each one is also entered in
        /// the buffered particle system lookup.
        /// </summary>
        public List<ParticleSystemWrapper> ParticleSystems = new List<ParticleSystemWrapper>();

        /// <summary>
        /// Holds one surface modifier per design body mesh, although each modifier is tied to a
        /// single face. Surface modifiers are not added to any buffered dictionary.
        /// </summary>
        public Dictionary<DesignBodyKey, SurfaceModifierWrapper> DesignBodyMeshesToSurfaceModifiers = new Dictionary<DesignBodyKey, SurfaceModifierWrapper>();

        /// <summary>
        /// Only non-deleted distributions that yield a wrapper, in part order.
        /// </summary>
        public List<ParticleDistributionWrapper> ParticleDistributions = new List<ParticleDistributionWrapper>();

        /// <summary>
        /// Only non-deleted particle models that yield a wrapper, in part order.
        /// </summary>
        public List<ParticleModelWrapper> ParticleModels = new List<ParticleModelWrapper>();
        #endregion
        #region Dictionaries Used for Dirty Buffering
        /// <summary>
        /// Keyed by the master of a component's original, or of the component itself when it has no
        /// original, so every instance sharing that master resolves to the same sub rigid body.
        /// Entries are written with the indexer, so a later sub for the same master overwrites an
        /// earlier one.
        /// </summary>
        Dictionary<Component, SubRigidBodyWrapper> m_compOrigMasterToSubRigidBodies = new Dictionary<Component, SubRigidBodyWrapper>();
        /// <summary>
        /// The per-type dictionaries from here down are keyed by each wrapper's Subject custom
        /// object. They back both the GetBuffered lookups and the collection properties.
        /// </summary>
        private Dictionary<ICustomObject, BodyGroupWrapper> m_bodyGroupsDictionary = new Dictionary<ICustomObject, BodyGroupWrapper>();
        private Dictionary<ICustomObject, CableWrapper> m_cablesDictionary = new Dictionary<ICustomObject, CableWrapper>();
		/// <summary>
		/// Component master to the constraints that use it as their base; filled lazily by
		/// BuildConstraintDictionary.
		/// </summary>
		private Dictionary<Component, List<ConstraintWrapper>> m_constraintsBaseDictionary = new Dictionary<Component, List<ConstraintWrapper>>();
		/// <summary>
		/// Component master to the constraints that use it as their attachment; filled in the same
		/// pass as the base map.
		/// </summary>
		private Dictionary<Component, List<ConstraintWrapper>> m_constraintsAttachmentDictionary = new Dictionary<Component, List<ConstraintWrapper>>();
		private Dictionary<ICustomObject, ConstraintWrapper> m_constraintsDictionary = new Dictionary<ICustomObject, ConstraintWrapper>();
        private Dictionary<ICustomObject, ConveyorBeltWrapper> m_conveyorBeltsDictionary = new Dictionary<ICustomObject, ConveyorBeltWrapper>();
        /// <summary>
        /// Design body mesh to the first conveyor belt registered for it. Later belts on the same
        /// mesh stay out of this map.
        /// </summary>
        private Dictionary<DesignBodyMesh, ConveyorBeltWrapper> m_designBodyMeshesToConveyorBelts = new Dictionary<DesignBodyMesh, ConveyorBeltWrapper>();
        private Dictionary<ICustomObject, GeometryWrapper> m_geometriesDictionary = new Dictionary<ICustomObject, GeometryWrapper>();
        private Dictionary<ICustomObject, HookWrapper> m_hooksDictionary = new Dictionary<ICustomObject, HookWrapper>();
        private Dictionary<ICustomObject, MaterialPairWrapper> m_materialPairsDictionary = new Dictionary<ICustomObject, MaterialPairWrapper>();
        private Dictionary<ICustomObject, RigidBodyWrapper> m_rigidBodiesDictionary = new Dictionary<ICustomObject, RigidBodyWrapper>();
        private Dictionary<ICustomObject, SubRigidBodyWrapper> m_subRigidBodiesDictionary = new Dictionary<ICustomObject, SubRigidBodyWrapper>();
        private Dictionary<ICustomObject, ObserverWrapper> m_observersDictionary = new Dictionary<ICustomObject, ObserverWrapper>();
        private Dictionary<ICustomObject, PythonScriptWrapper> m_pythonScriptDictionary = new Dictionary<ICustomObject, PythonScriptWrapper>();
        private Dictionary<ICustomObject, EmitterWrapper> m_emitterDictionary = new Dictionary<ICustomObject, EmitterWrapper>();
        private Dictionary<ICustomObject, ParticleSystemWrapper> m_particleSystemDictionary = new Dictionary<ICustomObject, ParticleSystemWrapper>();
        private Dictionary<ICustomObject, SensorWrapper> m_sensorDictionary = new Dictionary<ICustomObject, SensorWrapper>();

        /// <summary>
        /// Same role as the m_ dictionaries above, for distributions, body models and templates.
        /// </summary>
        private Dictionary<ICustomObject, BodyDistributionWrapper> BodyDistributionDictionary = new Dictionary<ICustomObject, BodyDistributionWrapper>();
        private Dictionary<ICustomObject, BodyModelWrapper> BodyModelDictionary = new Dictionary<ICustomObject, BodyModelWrapper>();
        private Dictionary<ICustomObject, TemplateWrapper> TemplateDictionary = new Dictionary<ICustomObject, TemplateWrapper>();
        #endregion
        #region Name accesser functions used in the Form validation boxes.
        /// <summary>
        /// Scans the live collection on each call, so the cost grows with its size. Wrappers
        /// flagged as deleted are ignored, and names are compared with the ordinal, case-sensitive
        /// equality of string ==.
        /// </summary>
        public bool HasRigidBodyName(string name)
        {
            foreach (RigidBodyWrapper rb in RigidBodies)
            {
                if (!rb.IsDeleted && rb.Name == name) { return true; }
            }
            return false;
        }
        /// <summary>
        /// Same scan over the registered constraints.
        /// </summary>
        public bool HasConstraintName(string name)
        {
            foreach (ConstraintWrapper c in Constraints)
            {
                if (!c.IsDeleted && c.Name == name) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Same scan over the registered conveyor belts.
        /// </summary>
        public bool HasConveyorBeltName(string name)
        {
            foreach (ConveyorBeltWrapper c in ConveyorBelts)
            {
                if (!c.IsDeleted && c.Name == name) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Same scan over the registered body groups.
        /// </summary>
        public bool HasGroupName(string name)
        {
            foreach (BodyGroupWrapper g in BodyGroups)
            {
                if (!g.IsDeleted && g.Name == name) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Same scan over the registered body distributions.
        /// </summary>
        public bool HasDistributionName(string name)
        {
            foreach (BodyDistributionWrapper d in BodyDistributions)
            {
                if (!d.IsDeleted && d.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan over the registered observers.
        /// </summary>
        public bool HasObserverName(string name)
        {
            foreach (ObserverWrapper v in Observers)
            {
                if (!v.IsDeleted && v.Name == name) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Same scan over the registered Python scripts.
        /// </summary>
        public bool HasScriptName(string name)
        {
            foreach (var ps in PythonScripts)
            {
                if (!ps.IsDeleted && ps.Name == name)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
        #region Accessors to add items to dictionaries (used in dirty buffering).
        /// <summary>
        /// Each Add below uses Dictionary.Add keyed by the wrapper's Subject. Registering the same
        /// custom object twice throws ArgumentException, and a null Subject throws
        /// ArgumentNullException.
        /// </summary>
        public void AddBodyGroup(BodyGroupWrapper bodyGroup) { m_bodyGroupsDictionary.Add(bodyGroup.Subject, bodyGroup); }

        public void AddCable(CableWrapper cable) { m_cablesDictionary.Add(cable.Subject, cable); }

        public void AddConstraint(ConstraintWrapper constraint) { m_constraintsDictionary.Add(constraint.Subject, constraint); }

        public void AddConveyorBelt(ConveyorBeltWrapper conveyorBelt)
        {
            // Runs first, so a duplicate Subject throws before the mesh map is touched and the two
            // maps stay in step for this belt.
            m_conveyorBeltsDictionary.Add(conveyorBelt.Subject, conveyorBelt);
            // A belt with no mesh is still listed. When a mesh is already mapped, the first belt
            // keeps the mesh entry.
            if (conveyorBelt.DesignBodyMesh != null && !m_designBodyMeshesToConveyorBelts.ContainsKey(conveyorBelt.DesignBodyMesh))
            {
                m_designBodyMeshesToConveyorBelts.Add(conveyorBelt.DesignBodyMesh, conveyorBelt);
            }
        }

        public void AddPythonScript(PythonScriptWrapper pythonScript) { m_pythonScriptDictionary.Add(pythonScript.Subject, pythonScript); }

        public void AddBodyDistribution(BodyDistributionWrapper BodyDistribution) { BodyDistributionDictionary.Add(BodyDistribution.Subject, BodyDistribution); }

        public void AddTemplate(TemplateWrapper template) { TemplateDictionary.Add(template.Subject, template); }

        public void AddBodyModel(BodyModelWrapper bodyModel) { BodyModelDictionary.Add(bodyModel.Subject, bodyModel); }

        public void AddObserver(ObserverWrapper observer) { m_observersDictionary.Add(observer.Subject, observer); }

        public void AddGeometry(GeometryWrapper geometry) { m_geometriesDictionary.Add(geometry.Subject, geometry); }

        public void AddHook(HookWrapper hook) { m_hooksDictionary.Add(hook.Subject, hook); }

        public void AddMaterialPair(MaterialPairWrapper materialPair) { m_materialPairsDictionary.Add(materialPair.Subject, materialPair); }

        public void AddRigidBody(RigidBodyWrapper rigidBody) { m_rigidBodiesDictionary.Add(rigidBody.Subject, rigidBody); }

        public void AddSubRigidBody(SubRigidBodyWrapper subRigidBody) { m_subRigidBodiesDictionary.Add(subRigidBody.Subject, subRigidBody); }

        public void AddEmitter(EmitterWrapper emitter) { m_emitterDictionary.Add(emitter.Subject, emitter); }

        public void AddParticleSystemWrapper(ParticleSystemWrapper psSystem) { m_particleSystemDictionary.Add(psSystem.Subject, psSystem); }

        public void AddSensor(SensorWrapper sensor) { m_sensorDictionary.Add(sensor.Subject, sensor); }

        #endregion
        #region Accessors to get items from dictionaries (used in dirty buffering).

        /// <summary>
        /// Each GetBuffered lookup returns the wrapper registered for exactly this custom object,
        /// or null when none was added. A null argument makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public BodyGroupWrapper GetBufferedBodyGroupWrapper(ICustomObject co) { return m_bodyGroupsDictionary.ContainsKey(co) ? m_bodyGroupsDictionary[co] : null; }

        public CableWrapper GetBufferedCableWrapper(ICustomObject co) { return m_cablesDictionary.ContainsKey(co) ? m_cablesDictionary[co] : null; }

        public ConstraintWrapper GetBufferedConstraintWrapper(ICustomObject co) { return m_constraintsDictionary.ContainsKey(co) ? m_constraintsDictionary[co] : null; }

        public ConveyorBeltWrapper GetBufferedConveyorBeltWrapper(ICustomObject co) { return m_conveyorBeltsDictionary.ContainsKey(co) ? m_conveyorBeltsDictionary[co] : null; }

        public TemplateWrapper GetBufferedTemplateWrapper(ICustomObject co) { return TemplateDictionary.ContainsKey(co) ? TemplateDictionary[co] : null; }

        public BodyModelWrapper GetBufferedBodyModelWrapper(ICustomObject co) { return BodyModelDictionary.ContainsKey(co) ? BodyModelDictionary[co] : null; }

        public BodyDistributionWrapper GetBufferedBodyDistributionWrapper(ICustomObject co) { return BodyDistributionDictionary.ContainsKey(co) ? BodyDistributionDictionary[co] : null; }

        public GeometryWrapper GetBufferedGeometryWrapper(ICustomObject co) { return m_geometriesDictionary.ContainsKey(co) ? m_geometriesDictionary[co] : null; }

        public HookWrapper GetBufferedHooksWrapper(ICustomObject co) { return m_hooksDictionary.ContainsKey(co) ? m_hooksDictionary[co] : null; }

        public MaterialPairWrapper GetBufferedMaterialPairWrapper(ICustomObject co) { return m_materialPairsDictionary.ContainsKey(co) ? m_materialPairsDictionary[co] : null; }

        public RigidBodyWrapper GetBufferedRigidBodyWrapper(ICustomObject co) { return m_rigidBodiesDictionary.ContainsKey(co) ? m_rigidBodiesDictionary[co] : null; }

        public SubRigidBodyWrapper GetBufferedSubRigidBodyWrapper(ICustomObject co) { return m_subRigidBodiesDictionary.ContainsKey(co) ? m_subRigidBodiesDictionary[co] : null; }

        public ObserverWrapper GetBufferedObserverWrapper(ICustomObject co) { return m_observersDictionary.ContainsKey(co) ? m_observersDictionary[co] : null; }

        public PythonScriptWrapper GetBufferedPythonScriptWrapper(ICustomObject co) { return m_pythonScriptDictionary.ContainsKey(co) ? m_pythonScriptDictionary[co] : null; }

        public EmitterWrapper GetBufferedEmitter(ICustomObject co) { return m_emitterDictionary.ContainsKey(co) ? m_emitterDictionary[co] : null; }

        public ParticleSystemWrapper GetBufferedParticleSystem(ICustomObject co) { return m_particleSystemDictionary.ContainsKey(co) ? m_particleSystemDictionary[co] : null; }

        public SensorWrapper GetBufferedSensor(ICustomObject co) { return m_sensorDictionary.ContainsKey(co) ? m_sensorDictionary[co] : null; }

        public List<GeometryWrapper> GetGeometriesFromSubRigidBody(ICustomObject subRigidBody)
        {
            // Hands StructureUtils the mesh-to-geometry map that Load fills.
            return StructureUtils.GetGeometriesFromSubRigidBody(subRigidBody, DesignBodyMeshesToGeoms);
        }

        /// <summary>
        /// Walks every registered constraint once and appends it to the list of its base master and
        /// the list of its attachment master. A constraint with neither a base nor an attachment
        /// ends up in neither map.
        /// </summary>
        private void BuildConstraintDictionary()
        {
            // Build dictionaries, so each Component is linked to it's connected Constraint Objects
            foreach (ConstraintWrapper constraintWrapper in Constraints)
            {
                // Add Constraint to base component key
                if (constraintWrapper.Base != null)
                {
                    // Creates the list on first sight of a master so the Add below can append.
                    // Example: constraints C1 and C2 both based on master M give M -> [C1, C2], in
                    // the enumeration order of Constraints.
                    if (!m_constraintsBaseDictionary.ContainsKey(constraintWrapper.Base.Master)) { m_constraintsBaseDictionary[constraintWrapper.Base.Master] = new List<ConstraintWrapper>(); }

                    m_constraintsBaseDictionary[constraintWrapper.Base.Master].Add(constraintWrapper);
                }

                // Add Constraint to attachment componennt key
                if (constraintWrapper.Attachment != null)
                {
                    if (!m_constraintsAttachmentDictionary.ContainsKey(constraintWrapper.Attachment.Master)) { m_constraintsAttachmentDictionary[constraintWrapper.Attachment.Master] = new List<ConstraintWrapper>(); }

                    m_constraintsAttachmentDictionary[constraintWrapper.Attachment.Master].Add(constraintWrapper);
                }
            }
        }

        /// <summary>
        /// Returns the constraints whose base or attachment is the component of the given sub rigid body.
        /// The component to constraint lookups are built on first use.
        /// </summary>
        /// <param name="subRigidBody"></param>
        /// <returns></returns>
        public List<ConstraintWrapper> GetConstraintsFromSubRigidBody(ICustomObject subRigidBody)
        {
            // The key is the master of the sub rigid body's component, which matches how
            // BuildConstraintDictionary keys Base.Master and Attachment.Master.
            Component componentMaster = CustomWrapper<SubRigidBodyWrapper>.GetWrapper(subRigidBody.Master).Component.Master;
            List<ConstraintWrapper> constraints = new List<ConstraintWrapper>();

            // The maps count as unbuilt only while both are empty. Once built they are never
            // refreshed, so constraints added afterwards are not found. When no constraint has a
            // base or an attachment, the scan reruns on every call and finds nothing.
            if (m_constraintsBaseDictionary.Count == 0 && m_constraintsAttachmentDictionary.Count == 0)
            {
                BuildConstraintDictionary();
            }

            // Just lookup the component inside dictionaries
            if (m_constraintsBaseDictionary.ContainsKey(componentMaster)) { constraints.AddRange(m_constraintsBaseDictionary[componentMaster]); }

            // Attachment matches follow base matches. A constraint whose base and attachment share
            // this master appears twice. Example: C based on M and attached to M gives [C, C].
            if (m_constraintsAttachmentDictionary.ContainsKey(componentMaster)) { constraints.AddRange(m_constraintsAttachmentDictionary[componentMaster]); }

            return constraints;
        }
        #endregion
        #region Accessors to search for stuff in lists, dictionaries...
        /// <summary>
        /// Lookup from each sub rigid body to the rigid body that owns it, built on first use.
        /// </summary>
        public Dictionary<SubRigidBodyWrapper, RigidBodyWrapper> SubsToRigidBody
        {
            // Built on first read by walking every rigid body's SubRigidBodyWrappers, then cached
            // for the life of the instance. Bodies or subs registered later are not added, and
            // Dictionary.Add throws if two bodies list the same sub wrapper.
            get
            {
                if (m_subsToRigidBody == null)
                {
                    m_subsToRigidBody = new Dictionary<SubRigidBodyWrapper, RigidBodyWrapper>();
                    foreach (var body in RigidBodies)
                    {
                        foreach (var subRigidBodyWrapper in body.SubRigidBodyWrappers)
                        {
                            m_subsToRigidBody.Add(subRigidBodyWrapper,body);
                        }
                    }
                }
                return m_subsToRigidBody;
            }
        }

        public GeometryWrapper GetGeometryFromDesignBodyMesh(DesignBodyKey bodyMeshKey)
        {
            GeometryWrapper geometry = null;
            // A null key returns null without touching the map. On a miss, TryGetValue leaves
            // geometry null.
            if (bodyMeshKey != null)
            {
                DesignBodyMeshesToGeoms.TryGetValue(bodyMeshKey, out geometry);
            }
            return geometry;
        }



        /// <summary>
        /// Returns the owning rigid body custom object that Load recorded, or null when no body
        /// claimed the sub.
        /// </summary>
        private ICustomObject GetRigidBodyFromSubRigidBody(ICustomObject subRigidBody)
        {
            if (SubRigidBodyToRigidBody.ContainsKey(subRigidBody))
            {
                return SubRigidBodyToRigidBody[subRigidBody];
            }

            return null;
        }

        public RigidBodyWrapper GetRigidBodyWrapperFromSubRigidBody(SubRigidBodyWrapper subRigidBodyWrapper)
        {
            // Uses the wrapper's Subject as the key into SubRigidBodyToRigidBody.
            return subRigidBodyWrapper != null ? GetRigidBodyWrapperFromSubRigidBody((ICustomObject)subRigidBodyWrapper.Subject) : null;
        }

        public RigidBodyWrapper GetRigidBodyWrapperFromSubRigidBody(ICustomObject subRigidBody)
        {
            ICustomObject rigidBody = GetRigidBodyFromSubRigidBody(subRigidBody);

            if (!rigidBody.IsValid()) { return null; }
            else
            {
                // Resolves the wrapper through the master of the owning rigid body object.
                return GetBufferedRigidBodyWrapper(rigidBody.Master);
            }
        }

        public BodyGroupWrapper GetBodyGroupWrapperFromRigidBody(RigidBodyWrapper rigidBodyWrapper)
        {
            // Returns null both for a null wrapper and for a body that belongs to no group.
            return rigidBodyWrapper != null && RigidBodyToBodyGroup.ContainsKey(rigidBodyWrapper) ? RigidBodyToBodyGroup[rigidBodyWrapper] : null;
        }

        public BodyGroupWrapper GetBodyGroupWrapperFromRigidBody(ICustomObject rigidBody)
        {
            // Goes through the buffered rigid body lookup. A rigid body that Load did not register
            // yields a null wrapper, and therefore a null group.
            return rigidBody != null ? GetBodyGroupWrapperFromRigidBody(GetBufferedRigidBodyWrapper(rigidBody)) : null;
        }

        /// <summary>
        /// The body group that the rigid bodies of all the given sub rigid bodies belong to, or
        /// null when they are in different groups or in none.
        /// </summary>
        public BodyGroupWrapper GetSharedBodyGroup(IEnumerable<SubRigidBodyWrapper> subRigidBodyWrappers)
        {
            // Each sub maps to a group or to null, Distinct collapses repeats, and only a single
            // distinct value is returned. Examples: subs in G and G give G; subs in G and in no
            // group give {G, null}, so null; an empty input gives null.
            var groups = subRigidBodyWrappers.Select(srbw => GetBodyGroupWrapperFromRigidBody(GetRigidBodyWrapperFromSubRigidBody(srbw))).Distinct().ToList();
            return groups.Count == 1 ? groups[0] : null;
        }

        public SubRigidBodyWrapper GetSubRigidBodyFromComponent(IComponent component) {
            if (component == null) { return null; }

            // Normalizes to the original component's master so the lookup matches the key Load
            // stored in m_compOrigMasterToSubRigidBodies.
            Component origMaster = (component.Original ?? component).Master;
            if (origMaster == null) { return null; }

            if (m_compOrigMasterToSubRigidBodies.TryGetValue(origMaster, out SubRigidBodyWrapper subRigidBodyWrapper)) {
                return subRigidBodyWrapper;
            }

            return null;
        }

        public ConveyorBeltWrapper GetConveyorBeltWrapperFromDesignBodyMesh(DesignBodyMesh dbody)
        {
            ConveyorBeltWrapper conveyorBelt = null;
            // Keyed by the mesh object itself rather than by a DesignBodyKey. A null mesh makes
            // TryGetValue throw ArgumentNullException; a miss returns null.
            m_designBodyMeshesToConveyorBelts.TryGetValue(dbody, out conveyorBelt);
            return conveyorBelt;
        }

        public EmitterWrapper GetEmitterFromDesignBodyMesh(DesignBodyMesh dbody)
        {
            EmitterWrapper emitter = null;
            // Wraps the mesh in a new DesignBodyKey for the lookup. Returns null when no valid
            // emitter was registered for that mesh.
            DesignBodyMeshesToEmitters.TryGetValue(new DesignBodyKey(dbody), out emitter);
            return emitter;
        }

        public SurfaceModifierWrapper GetSurfaceModifiersFromDesignBodyMesh(DesignBodyMesh dbody)
        {
            SurfaceModifierWrapper surfaceModifier = null;
            // Same lookup against the surface modifier map, which holds at most one modifier per
            // mesh.
            DesignBodyMeshesToSurfaceModifiers.TryGetValue(new DesignBodyKey(dbody), out surfaceModifier);
            return surfaceModifier;
        }

        public SensorWrapper GetSensorFromDesignBodyMesh(DesignBodyMesh dbody)
        {
            SensorWrapper sensor = null;
            // Same lookup against the sensor map, which holds only sensors with a valid mesh and
            // mesh parent.
            DesignBodyMeshesToSensors.TryGetValue(new DesignBodyKey(dbody), out sensor);
            return sensor;
        }

        public TemplateWrapper GetTemplateWrapperFromBodyWrapper(RigidBodyWrapper rigidBodyWrapper)
        {
            // Returns null when the body is null or is not part of a template whose contents were
            // valid at Load.
            return rigidBodyWrapper != null && RigidBodyToTemplate.ContainsKey(rigidBodyWrapper) ? RigidBodyToTemplate[rigidBodyWrapper] : null;
        }
        #endregion
        public void Load(Document doc)
        {
            // Load adds to the collections without clearing them, so it expects a fresh instance;
            // a second call would re-add existing keys and Dictionary.Add would throw.
            Document = doc;
            // These are reset first so that an invalid document or part leaves IsValid false and
            // SimWrapper null.
            SimWrapper = null;
            m_isValid = false;


            // Returns early with nothing loaded when the document is invalid, or when its main
            // part is invalid.
            if (!doc.IsValid()) { return; }

            Part part = doc.MainPart;
            if (!part.IsValid()) { return; }

            foreach (CustomObject customObj in part.CustomObjects)
            {
                // Deleted objects are skipped before type dispatch, so they never reach any map.
                if (customObj.IsDeleted) { continue; }

                // Dispatch compares customObj.Type with each wrapper type's Type. A matched branch
                // ends the iteration, so each object is handled by the first branch whose type
                // matches.
                if (customObj.Type == CustomWrapper<SimulationWrapper>.Type)
                {
                    try
                    {
                        // An ArgumentException from GetWrapper means the object cannot be wrapped.
                        // It is then deleted only while WriteBlock.IsActive reports true;
                        // otherwise it is left in place and SimWrapper keeps its value.
                        SimWrapper = CustomWrapper<SimulationWrapper>.GetWrapper(customObj);
                    }
                    catch (System.ArgumentException)
                    {
                        if (WriteBlock.IsActive)
                        {
                            customObj.Delete();
                        }
                    }

                    continue;
                }

                // Plot, FMI and Excel objects follow the same pattern: wrap the object, or delete
                // it inside an active write block. The last one that wraps successfully is kept.
                if (customObj.Type == CustomWrapper<PlotWrapper>.Type)
                {
                    try
                    {
                        Plot = CustomWrapper<PlotWrapper>.GetWrapper(customObj);
                    }
                    catch (System.ArgumentException)
                    {
                        if (WriteBlock.IsActive)
                        {
                            customObj.Delete();
                        }
                    }

                    continue;
                }

                if (customObj.Type == CustomWrapper<FMIWrapper>.Type)
                {
                    try
                    {
                        FMI = CustomWrapper<FMIWrapper>.GetWrapper(customObj);
                    }
                    catch (ArgumentException)
                    {
                        if (WriteBlock.IsActive)
                        {
                            customObj.Delete();
                        }
                    }

                    continue;
                }

                if (customObj.Type == CustomWrapper<ExcelWrapper>.Type)
                {
                    try
                    {
                        Excel = CustomWrapper<ExcelWrapper>.GetWrapper(customObj);
                    }
                    catch (ArgumentException)
                    {
                        if (WriteBlock.IsActive)
                        {
                            customObj.Delete();
                        }
                    }

                    continue;
                }

                #region RigidBodyWrapper
                if (customObj.Type == CustomWrapper<RigidBodyWrapper>.Type)
                {
                    RigidBodyWrapper rigidBodyWrapper = CustomWrapper<RigidBodyWrapper>.GetWrapper(customObj);

                    // An empty body is deleted before anything is registered,
                    // so its sub rigid bodies never claim an owner.
                    if (rigidBodyWrapper.IsEmpty(true))
                    {
                        // If all tubes were removed, wrapper becomes empty, delete it
                        rigidBodyWrapper.KillIt();
                        continue;
                    }

                    // Checks against the values registered so far. A repeated body is warned about
                    // and skipped without any of its subs being claimed.
                    if (RigidBodies.Contains(rigidBodyWrapper))
                    {
                        Logger.Warning(
                            Document,
                            "The same Body was found twice in part.CustomObjects: \"{0}\"",
                            new object[] { rigidBodyWrapper.Name });

                        continue;
                    }

                    // Subs to strip are collected here and removed only after the enumeration of
                    // SubRigidBodies has finished.
                    List<CustomObject> toRemove = new List<CustomObject>();
                    // Add all sub rigid bodies to the SubRigidBodyToRigidBody dictionary
                    foreach (ICustomObject subRigidBodyWrapper in rigidBodyWrapper.SubRigidBodies(true))
                    {
                        // The first claimant wins. Example: body A is loaded before B and both
                        // list sub S. S maps to A, B logs a warning and loses S, and B is killed
                        // below if S was its only sub.
                        if (SubRigidBodyToRigidBody.ContainsKey(subRigidBodyWrapper))
                        {
                            SubRigidBodyWrapper srb;
                            RigidBodyWrapper rb;
                            try
                            {
                                srb = SubRigidBodyWrapper.GetWrapper(subRigidBodyWrapper.Master);
                                rb = RigidBodyWrapper.GetWrapper(SubRigidBodyToRigidBody[subRigidBodyWrapper].Master);
                                Logger.Warning(Document,
                                    "The same SubRigidBody owned by different bodies.  SRB: \"{0}\". Body A: \"{1}\", Body B: \"{2}\"",
                                    srb.Name, rigidBodyWrapper.Name, rb.Name);
                                toRemove.Add(subRigidBodyWrapper.Master);
                            }
                            catch (Exception)
                            {
                                // If either wrapper cannot be built, only a generic warning is
                                // logged and the sub is not stripped from this body.
                                Logger.Warning(Document,
                                    "The same SubRigidBody owned by different bodies. This led to issues.");
                            }
                        }
                        else
                        {
                            // The value stored is the rigid body custom object itself, not its
                            // wrapper.
                            SubRigidBodyToRigidBody.Add(subRigidBodyWrapper, (ICustomObject)customObj);
                        }
                    }

                    foreach (CustomObject rem in toRemove)
                    {
                        rigidBodyWrapper.RemoveSubRigidBody(rem);
                    }
                    // Checked again after stripping: a body left with no subs is killed instead of
                    // registered.
                    if (!rigidBodyWrapper.IsEmpty(true))
                    {
                        AddRigidBody(rigidBodyWrapper);
                    }
                    else // If body is empty after clean up of double listed tubes, delete it
                    {
                        rigidBodyWrapper.KillIt();
                    }
                }
                #endregion

                if (customObj.Type == CustomWrapper<HookWrapper>.Type)
                {
                    // TryGetWrapper may return null, in which case the hook is skipped.
                    HookWrapper hook = DynamicsCustomWrapper<HookWrapper>.TryGetWrapper(customObj, false);
                    if (hook == null) { continue; }
                    AddHook(hook);
                    continue;
                }

                // Cables, constraints, conveyor belts, body distributions and body models are
                // registered without any validity check.
                if (customObj.Type == CustomWrapper<CableWrapper>.Type)
                {
                    CableWrapper cableWrapper = CustomWrapper<CableWrapper>.GetWrapper(customObj);
                    AddCable(cableWrapper);
                    continue;
                }

                if (customObj.Type == CustomWrapper<ConstraintWrapper>.Type)
                {
                    ConstraintWrapper constraintWrapper = CustomWrapper<ConstraintWrapper>.GetWrapper(customObj);
                    AddConstraint(constraintWrapper);
                    continue;
                }

                if (customObj.Type == CustomWrapper<ConveyorBeltWrapper>.Type)
                {
                    ConveyorBeltWrapper conveyorBelt = CustomWrapper<ConveyorBeltWrapper>.GetWrapper(customObj);
                    AddConveyorBelt(conveyorBelt);
                    continue;
                }

                if (customObj.Type == CustomWrapper<BodyDistributionWrapper>.Type)
                {
                    BodyDistributionWrapper BodyDistribution = CustomWrapper<BodyDistributionWrapper>.GetWrapper(customObj);
                    AddBodyDistribution(BodyDistribution);
                    continue;
                }

                if (customObj.Type == CustomWrapper<BodyModelWrapper>.Type)
                {
                    BodyModelWrapper bodyModel = CustomWrapper<BodyModelWrapper>.GetWrapper(customObj);
                    AddBodyModel(bodyModel);
                    continue;
                }
                
                #region TemplateWrapper
                if (customObj.Type == CustomWrapper<TemplateWrapper>.Type)
                {
                    TemplateWrapper templateWrapper = CustomWrapper<TemplateWrapper>.GetWrapper(customObj);

                    // Only add if the contents are valid
                    if (templateWrapper.ContentsAreValid)
                    {
                        AddTemplate(templateWrapper);

                        // Add all RigidBodies to the RigidBodyToTemplate dictionary
                        foreach (RigidBodyWrapper rigidBodyWrapper in templateWrapper.RigidBodyWrappers)
                        {
                            // Dictionary.Add throws if a rigid body is already mapped to a
                            // template, so a body may belong to only one valid template.
                            RigidBodyToTemplate.Add(rigidBodyWrapper, templateWrapper);
                        }
                    }
                    else
                    {
                        // Invalid templates are flagged and kept out of every map.
                        templateWrapper.Invalid = true;
                    }
                    continue;
                }
                #endregion

                if (customObj.Type == CustomWrapper<ObserverWrapper>.Type)
                {
                    ObserverWrapper observerWrapper = CustomWrapper<ObserverWrapper>.GetWrapper(customObj);
                    AddObserver(observerWrapper);
                    continue;
                }

                if (customObj.Type == CustomWrapper<SubRigidBodyWrapper>.Type)
                {
                    SubRigidBodyWrapper subRigidBodyWrapper = CustomWrapper<SubRigidBodyWrapper>.GetWrapper(customObj);

                    IComponent component = subRigidBodyWrapper.Component;
                    // Only subs with a valid component are registered. For the others, the Invalid
                    // flag is the only trace.
                    if (component.IsValid())
                    {
                        // This map uses Add and throws on a repeated component, while the
                        // original-master map below overwrites, so there the last sub for a master
                        // wins.
                        ICompToSubRigidBodies.Add(component, subRigidBodyWrapper);
                        Component origMaster = (component.Original ?? component).Master;
                        m_compOrigMasterToSubRigidBodies[origMaster] = subRigidBodyWrapper;
                        this.AddSubRigidBody(subRigidBodyWrapper);
                    }
                    else
                    {
                        subRigidBodyWrapper.Invalid = true;
                    }
                    continue;
                }

                #region GeometryWrapper 
                if (customObj.Type == CustomWrapper<GeometryWrapper>.Type)
                {
                    GeometryWrapper geometryWrapper = CustomWrapper<GeometryWrapper>.GetWrapper(customObj);
                    DesignBodyMesh designBodyMesh = geometryWrapper.DesignBodyMesh;
                    // A geometry enters both the buffered map and the mesh-keyed map only when its
                    // mesh is valid. DesignBodyMeshesToGeoms.Add throws if a second geometry's key
                    // equals an existing one.
                    if (designBodyMesh.IsValid())
                    {
                        AddGeometry(geometryWrapper);
                        DesignBodyKey key = new DesignBodyKey(designBodyMesh);
                        DesignBodyMeshesToGeoms.Add(key, geometryWrapper);
                    }
                    else
                    {
                        geometryWrapper.Invalid = true;
                    }
                    continue;
                }
                #endregion

                if (customObj.Type == CustomWrapper<GeometryGroupManagerWrapper>.Type)
                {
                    GeometryGroupManagerWrapper geometryGroupManagerWrapper =
                        CustomWrapper<GeometryGroupManagerWrapper>.GetWrapper(customObj);

                    // The last non-null manager found is kept.
                    if (geometryGroupManagerWrapper != null)
                    {
                        GeomGroupManager = geometryGroupManagerWrapper;
                    }
                    continue;
                }

                if (customObj.Type == CustomWrapper<MaterialPairWrapper>.Type)
                {
                    MaterialPairWrapper materialPairWrapper = CustomWrapper<MaterialPairWrapper>.GetWrapper(customObj);
                    if (materialPairWrapper != null)
                    {
                        AddMaterialPair(materialPairWrapper);
                    }
                    continue;
                }

                if (customObj.Type == CustomWrapper<BodyGroupWrapper>.Type)
                {
                    BodyGroupWrapper bodyGroupWrapper = CustomWrapper<BodyGroupWrapper>.GetWrapper(customObj);
                    if (bodyGroupWrapper != null)
                    {
                        // Each member body is mapped to this group before the group itself is
                        // registered.
                        foreach (RigidBodyWrapper rigidBodyWrapper in bodyGroupWrapper.GetRigidBodies())
                        {
                            RigidBodyToBodyGroup.Add(rigidBodyWrapper, bodyGroupWrapper);
                        }

                        AddBodyGroup(bodyGroupWrapper);
                    }
                    continue;
                }

                if (customObj.Type == CustomWrapper<ConveyorBeltWrapper>.Type)
                {
                    ConveyorBeltWrapper conveyorBeltWrapper = DynamicsCustomWrapper<ConveyorBeltWrapper>.TryGetWrapper(customObj, false);
                    AddConveyorBelt(conveyorBeltWrapper);
                    continue;
                }

                if (customObj.Type == CustomWrapper<PythonScriptWrapper>.Type)
                {
                    PythonScriptWrapper scriptWrapper = DynamicsCustomWrapper<PythonScriptWrapper>.TryGetWrapper(customObj, false);

                    // A script that yields no wrapper is skipped without being flagged.
                    if (scriptWrapper != null)
                    {
                        AddPythonScript(scriptWrapper);
                    }

                    continue;
                }

                #region EmitterWrapper
                if (customObj.Type == CustomWrapper<EmitterWrapper>.Type)
                {
                    EmitterWrapper emitterWrapper = CustomWrapper<EmitterWrapper>.GetWrapper(customObj);
                    DesignBodyMesh designBodyMesh = emitterWrapper.DesignBodyMesh;
                    // Emitters need both a valid mesh and a valid mesh parent. Otherwise they are
                    // flagged Invalid and left out of both maps.
                    if (designBodyMesh.IsValid() && designBodyMesh.Parent.IsValid())
                    {
                        DesignBodyMeshesToEmitters.Add(new DesignBodyKey(designBodyMesh), emitterWrapper);
                        AddEmitter(emitterWrapper);
                    }
                    else
                    {
                        emitterWrapper.Invalid = true;
                    }
                    continue;
                }
                #endregion

                if (customObj.Type == CustomWrapper<SensorWrapper>.Type)
                {
                    // TryGetWrapper may return null, in which case the sensor is skipped.
                    SensorWrapper sensorWrapper = DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(customObj, false);
                    if (sensorWrapper == null) { continue; }
                    var designBodyMesh = sensorWrapper.DesignBodyMesh;
                    // Same rule as for emitters: a valid mesh and a valid mesh parent, or the
                    // sensor is flagged Invalid.
                    if (designBodyMesh.IsValid() && designBodyMesh.Parent.IsValid())
                    {
                        DesignBodyMeshesToSensors.Add(new DesignBodyKey(designBodyMesh), sensorWrapper);
                        AddSensor(sensorWrapper);
                    }
                    else
                    {
                        sensorWrapper.Invalid = true;
                    }
                    continue;
                }

                if (customObj.Type == CustomWrapper<ParticleSystemWrapper>.Type)
                {
                    ParticleSystemWrapper particleSystemWrapper = DynamicsCustomWrapper<ParticleSystemWrapper>.TryGetWrapper(customObj, false);
                    if (particleSystemWrapper == null) { continue; }
                    // Particle systems that have a wrapper are added to both the list and the
                    // buffered lookup with no further validity check.
                    ParticleSystems.Add(particleSystemWrapper);
                    AddParticleSystemWrapper(particleSystemWrapper);
                    continue;
                }

                #region SurfaceModifierWrapper
                if (customObj.Type == CustomWrapper<SurfaceModifierWrapper>.Type)
                {
                    SurfaceModifierWrapper surfaceModifierWrapper = DynamicsCustomWrapper<SurfaceModifierWrapper>.TryGetWrapper(customObj, false);
                    if (surfaceModifierWrapper == null) { continue; }
                    DesignBodyMeshFace designBodyMeshFace = surfaceModifierWrapper.DesignBodyMeshFace;
                    // Only faces that are valid and are body faces qualify; any other modifier is
                    // flagged Invalid.
                    if (designBodyMeshFace.IsValid() && designBodyMeshFace.IsBodyFace)
                    {
                        // For now we want to key the surface modifiers on the design body mesh, but keep track of the individual faces.
                        DesignBodyMeshesToSurfaceModifiers.Add(new DesignBodyKey(surfaceModifierWrapper.DesignBodyMesh), surfaceModifierWrapper);
                    }
                    else
                    {
                        surfaceModifierWrapper.Invalid = true;
                    }
                    continue;
                }
                #endregion

                if (customObj.Type == CustomWrapper<ParticleDistributionWrapper>.Type)
                {
                    var particleDistributionWrapper = DynamicsCustomWrapper<ParticleDistributionWrapper>.TryGetWrapper(customObj, false);
                    // Null wrappers and wrappers reporting deleted are left out without being
                    // flagged Invalid.
                    if (particleDistributionWrapper != null && !particleDistributionWrapper.IsDeleted)
                    {
                        ParticleDistributions.Add(particleDistributionWrapper);
                    }
                    continue;
                }

                if (customObj.Type == CustomWrapper<ParticleModelWrapper>.Type)
                {
                    var particleModelWrapper = DynamicsCustomWrapper<ParticleModelWrapper>.TryGetWrapper(customObj, false);
                    // Same rule as for distributions. This is the last branch, so it needs no
                    // continue.
                    if (particleModelWrapper != null && !particleModelWrapper.IsDeleted)
                    {
                        ParticleModels.Add(particleModelWrapper);
                    }
                }
            }

            // A found simulation object is the only condition for IsValid. Other objects may be
            // missing or flagged Invalid without affecting it.
            if (SimWrapper != null)
            {
                m_isValid = true;
            }
        }

        /// <summary>
        /// False until a Load call finishes having found a simulation object.
        /// </summary>
        public bool IsValid { get { return m_isValid; } }

        #region Large Collection Dictionary Accessors

        /// <summary>
        /// Each property returns the dictionary's live ValueCollection, not a copy. It reflects
        /// later Add calls, and adding to the dictionary while enumerating the collection throws
        /// InvalidOperationException.
        /// </summary>
        public ICollection<BodyGroupWrapper> BodyGroups { get { return m_bodyGroupsDictionary.Values; } }

        public ICollection<CableWrapper> Cables { get { return m_cablesDictionary.Values; } }

        public ICollection<ConstraintWrapper> Constraints { get { return m_constraintsDictionary.Values; } }

        public ICollection<ConveyorBeltWrapper> ConveyorBelts { get { return m_conveyorBeltsDictionary.Values; } }

        public ICollection<GeometryWrapper> Geometries { get { return m_geometriesDictionary.Values; } }

        public ICollection<HookWrapper> Hooks { get { return m_hooksDictionary.Values; } }

        public ICollection<MaterialPairWrapper> MaterialPairs { get { return m_materialPairsDictionary.Values; } }

        /// <summary>
        /// HasRigidBodyName and the lazy SubsToRigidBody build both enumerate this collection.
        /// </summary>
        public ICollection<RigidBodyWrapper> RigidBodies { get { return m_rigidBodiesDictionary.Values; } }

        public ICollection<BodyDistributionWrapper> BodyDistributions { get { return BodyDistributionDictionary.Values; } }

        public ICollection<TemplateWrapper> Templates { get { return TemplateDictionary.Values; } }

        public ICollection<BodyModelWrapper> BodyModels { get { return BodyModelDictionary.Values; } }

        public ICollection<ObserverWrapper> Observers { get { return m_observersDictionary.Values; } }

        public ICollection<PythonScriptWrapper> PythonScripts { get { return m_pythonScriptDictionary.Values; } }

        public ICollection<EmitterWrapper> Emitters { get { return m_emitterDictionary.Values; } }

        public ICollection<SensorWrapper> Sensors { get { return m_sensorDictionary.Values; } }

        #endregion
        #region Private members
        /// <summary>
        /// Cache behind SubsToRigidBody; null means it has not been built yet.
        /// </summary>
        Dictionary<SubRigidBodyWrapper, RigidBodyWrapper> m_subsToRigidBody = null;
        /// <summary>
        /// Set only by Load; backs IsValid.
        /// </summary>
        private bool m_isValid = false;
        #endregion
    }
}
