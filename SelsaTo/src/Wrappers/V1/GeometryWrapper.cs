/*
 * Wraps one DesignBodyMesh as a stored custom object that carries its dynamics settings: enable,
 * sensor and collision flags, collision groups, surface velocity, export flag and per-body
 * tessellation overrides. Most setters store a field and then call SafeCommit, which first prunes
 * dead collision groups and then commits, either discarding or keeping the mass-properties state.
 * Mass properties count as current while a cached UpdateState equals the subject's current one.
 * The mesh is held both as a live object and as a moniker string, and is resolved lazily from the
 * moniker. A display Graphic is built from the tessellation on demand and cached until it is
 * cleared, and the nested Updater migrates older stored data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using SpaceClaim.Api.V251.Display;

namespace SelsaTo.Wrappers.V1
{
    public class GeometryWrapper : DynamicsCustomWrapper<GeometryWrapper>
    {
        /// <summary>
        /// NaN sentinel meaning "take this tessellation value from the simulation's settings";
        /// GetTessellationSettings detects it with IsNaN. Because NaN never equals NaN, the mesh
        /// setters' inequality checks treat assigning NaN over NaN as a change, so they still mark
        /// dirty and commit.
        /// </summary>
        public static readonly double USE_DOC_DEFAULT = Double.NaN;

        #region Constructors
        /// <summary>
        /// Only the group list is created here; m_designBodyMesh stays null, so the DesignBodyMesh
        /// getter resolves it from the stored moniker on first use.
        /// </summary>
        public GeometryWrapper(CustomObject obj) : base(obj)
        {
            m_CollisionGroups = new List<ICustomObject>();
        }

        public GeometryWrapper(Part part, DesignBodyMesh designBodyMesh) : base(part)
        {
            // A new wrapper starts enabled, non-sensor, colliding and counted in mass properties.
            m_isEnabled = true;
            m_isSensor = false;
            m_shouldCollide = true;
            m_useInMassProperties = true;

            // With no cached graphic, the first GetColorByRendering call builds one.
            m_rendering = null;

            m_oldUpdateState = UpdateState.Empty.ToString();
            m_oldName = designBodyMesh.Name;
            m_surfaceVelocity = new double[3];
            m_CollisionGroups = new List<ICustomObject>();

            m_designBodyMesh = designBodyMesh;
            // The moniker is kept next to the live reference so the getter can re-resolve the mesh
            // when the reference is null.
            m_designBodyMeshMoniker = designBodyMesh.MonikerString;
            m_designBodyMesh.KeepAlive(true);

            // Called last, after every field above has its value.
            this.Initialize();
        }

        static public GeometryWrapper Create(Part part, DesignBodyMesh dBody)
        {
            return new GeometryWrapper(part, dBody);
        }
        #endregion

        //-----------Use to set the dirty flag
        //-----------in the constructors, the dirty flag is assumed to be set at the beginning
        public void Synchronize(DesignBodyMesh dBody)
        {
            // Marks dirty and drops the cached graphic without committing, unlike the IsDirty
            // setter.
            m_isDirty = true;
            m_rendering = null; //-----this will regen the display graphic
        }      

        public void DoCommit(bool destroyMassProperties)
        {
            // Uses the default destroyUpdateStates = true.
            SafeCommit(destroyMassProperties);
        }

        //Removes dead groups from the list m_collisionGroups
        private void RemoveDeadGroups()
        {
            // Passed by ref, so the helper may replace the list instance.
            SpaceClaimUtils.removeDeadObjectsFromList(ref m_CollisionGroups);
        }

        private void CommitDoNotDestroyMassProperties(bool destroyUpdateStates)
        {
            using (new ScopeDocumentUnlocker(Controller))
            {
                if (MassPropertiesUpToDate)
                {
                    if (destroyUpdateStates)
                        Commit();
                    else
                        CommitWithoutDestroyingUpdateState();
                    
                    m_massPropertiesUpdateState = ((DocObject)Subject).UpdateState;
                }
                else if (destroyUpdateStates)
                {
                    Commit();
                }
                else
                {
                    CommitWithoutDestroyingUpdateState();
                }
            }
        }

        //Commits only if it has to..determined by the dirty flags
        protected void SafeCommit(bool destroyMassProperties, bool destroyUpdateStates = true)
        {
            // Pruning runs before every commit, so dead groups are dropped from the list before it
            // is committed.
            RemoveDeadGroups();
            if (destroyMassProperties)
            {
                // No re-capture on this path, so if the commit changes the subject's UpdateState,
                // MassPropertiesUpToDate turns false.
                if (destroyUpdateStates)
                    Commit();
                else
                    CommitWithoutDestroyingUpdateState();
            }
            else
                CommitDoNotDestroyMassProperties(destroyUpdateStates);
        }

        #region Public Functions

        /// <summary>
        /// Returns false only for a valid group already present. An invalid group is not added, yet
        /// the method still commits and returns true.
        /// </summary>
        public bool AddCollisionGroup(GroupWrapper cobj)
        {
            RemoveDeadGroups();
            if (SpaceClaimUtils.IsValid(cobj))
            {
                if (!HasCollisionGroup(cobj))
                {
                    m_CollisionGroups.Add(cobj.Subject);
                }
                else
                {
                    return false;
                }
            }
            SafeCommit(false);
            return true;
        }

        public bool RemoveCollisionGroup(GroupWrapper cObj)
        {
            // Commits only when something was actually removed.
            if ((SpaceClaimUtils.IsValid(cObj)) && (HasCollisionGroup(cObj)))
            {
                m_CollisionGroups.Remove(cObj.Subject);
                SafeCommit(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A group matches by identity or by the name of any live stored group, so two distinct
        /// groups with the same name count as the same one here.
        /// </summary>
        public bool HasCollisionGroup(GroupWrapper cObj)
        {
            //This checks if the custom object is alive first, then checks if the group name is the same as the passed in group
            if (m_CollisionGroups.Contains(cObj.Subject) ||
                m_CollisionGroups.Exists(x => SpaceClaimUtils.IsValid(x) && DynamicsCustomWrapper<GroupWrapper>.TryGetWrapper(x).Name == cObj.Name))
                return true;

            return false;
        }

        public void ClearAllCollisionGroups()
        {
            // Clears without pruning first; SafeCommit then prunes the now-empty list.
            m_CollisionGroups.Clear();
            SafeCommit(false);
        }

        public void InitializeGeometry()
        {
        }

        /// <summary>
        /// Walks from the mesh's DocObject up through its parents; any deleted ancestor gives
        /// false, and reaching the top with a null parent gives true.
        /// </summary>
        public bool GetDBodyAliveHierarchical()
        {
            IDocObject parentIter = DesignBodyMesh.DocObject;
            while (parentIter != null)
            {
                if (parentIter.IsDeleted)
                    return false;

                parentIter = parentIter.Parent;
            }

            return true;
        }

        public override void UpdateWithCO(DynamicsObjects dos)
        {
            bool isAlive;
            try
            {
                // An exception while checking the mesh or its parent is treated as not alive.
                isAlive = SpaceClaimUtils.IsValid(DesignBodyMesh) && SpaceClaimUtils.IsValid(DesignBodyMesh.Parent);
            }
            catch (Exception)
            {
                isAlive = false;
            }

            // Commits only when liveness changes, so repeated updates with the same state cause no
            // commit.
            if (m_isAlive != isAlive)
            {
                m_isAlive = isAlive;
                SafeCommit(false);
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Builds one mesh primitive per tessellated face and one curve primitive per mesh edge,
        /// then returns a parent graphic holding both as children.
        /// </summary>
        private Graphic GenerateGraphic(Matrix componentMatrix)
        {
            List<Primitive> mesh = new List<Primitive>();
            List<Primitive> edges = new List<Primitive>();

            foreach (DesignBodyFaceTessellation faceTess in DesignBodyMesh.GetTessellation())
            {
                var pnVertices = new List<PositionNormal>();
                var facets = new List<Facet>();
                foreach (PositionNormalTextured pnv in faceTess.Vertices)
                {
                    // Texture coordinates are dropped; only position and normal are kept.
                    pnVertices.Add(new PositionNormal(pnv.Position, pnv.Normal));
                }
                foreach (Facet f in faceTess.Facets)
                {
                    facets.Add(f);
                }
                // Faces with fewer than three vertices or no facets produce no primitive.
                if (pnVertices.Count > 2 && facets.Count > 0)
                    mesh.Add(MeshPrimitive.CreateFacets(pnVertices, facets));
            }

            foreach(DesignBodyMeshEdge edge in DesignBodyMesh.Edges)
            {
                CurvePrimitive edgePrim = CurvePrimitive.Create(edge.BodyEdge.Shape);
                edges.Add(edgePrim);
            }

            Graphic meshGraphic = Graphic.Create(null, mesh, null, Matrix.Identity, MeshEdgeDisplay.None);
            // Mesh triangles use the identity transform, while edges are placed with the inverse
            // of the given component matrix.
            Graphic edgeGraphic = Graphic.Create(null, edges, null, componentMatrix.Inverse, MeshEdgeDisplay.None);
            return Graphic.Create(null, null, new Graphic[] { meshGraphic, edgeGraphic });
        }
        #endregion

        #region Property Implementations

        public bool AlwaysExport
        {
            get { return m_alwaysExport; }
            set
            {
                // Like most setters below, it stores the value and commits while keeping the
                // mass-properties state.
                m_alwaysExport = value;
                SafeCommit(false);
            }
        }

        public DesignBodyMesh DesignBodyMesh
        {
            get
            {
                // Resolved against the subject's document and cached; if resolution yields null,
                // it is attempted again on the next access.
                if (m_designBodyMesh == null)
                {
                    m_designBodyMesh = DesignBodyMesh.ConvertMoniker(m_designBodyMeshMoniker, ((DocObject)Subject).Document);
                }
                
                return m_designBodyMesh;
            }
        }
        public UpdateState MassPropertiesUpdateState
        {
            get
            {
                return m_massPropertiesUpdateState;
            }
            set
            {
                m_massPropertiesUpdateState = value;
            }
        }

        public bool MassPropertiesUpToDate
        {
            get
            {
                // True exactly when the state captured at the last mass-preserving commit, or set
                // via MassPropertiesUpdateState, equals the subject's current state.
                return (m_massPropertiesUpdateState == ((DocObject)Subject).UpdateState);
            }
        }

        public double SurfaceVelocityX
        {
            get { return m_surfaceVelocity[0]; }
            set
            {
                // A new array replaces the old one instead of being changed in place; each axis
                // setter rewrites one component and copies the other two.
                m_surfaceVelocity = new double[] { value, m_surfaceVelocity[1], m_surfaceVelocity[2] };
                SafeCommit(false);
            }
        }

        public double SurfaceVelocityY
        {
            get { return m_surfaceVelocity[1]; }
            set
            {
                m_surfaceVelocity = new double[] { m_surfaceVelocity[0], value, m_surfaceVelocity[2] };
                SafeCommit(false);
            }
        }

        public double SurfaceVelocityZ
        {
            get { return m_surfaceVelocity[2]; }
            set
            {
                m_surfaceVelocity = new double[] { m_surfaceVelocity[0], m_surfaceVelocity[1], value };
                SafeCommit(false);
            }
        }

        public bool IsDirty
        {
            get { return m_isDirty; }
            set
            {
                // Acts only on a change; setting true also drops the cached graphic, setting false
                // keeps it.
                if (m_isDirty != value)
                {
                    m_isDirty = value;
                    if(m_isDirty)
                    {
                        m_rendering = null;
                    }
                    SafeCommit(false);
                }
            }
        }

        public void RemoveBufferedRendering()
        {
            m_rendering = null;
        }

        public Graphic GetColorByRendering(Matrix componentMatrix)
        {
            // The graphic is built with the matrix from the first call after a clear; later calls
            // with another matrix return the cached one until RemoveBufferedRendering, Synchronize
            // or IsDirty = true clears it.
            if (m_rendering == null)
            {
                m_rendering = GenerateGraphic(componentMatrix);
            }
            return m_rendering;
        }


        public List<ICustomObject> CollisionGroups
        {
            get { return m_CollisionGroups; }
            set
            {
                // Stores the caller's list reference itself, so later edits by the caller change
                // this wrapper's list.
                m_CollisionGroups = value;
                SafeCommit(false);
            }
        }

        /// <summary>
        /// This returns true if the wrapper and the flag are both possibly true for the flat function
        /// </summary>
        public bool GetFlatEnable()
        {
            return m_isEnabled;
        }

        public bool GetHierarchicalEnable(DynamicsObjects dos)
        {
            // The body's own enabled flag wins; only when it is false does a conveyor belt owning
            // this mesh decide.
            if (m_isEnabled)
                return true;

            //Does this design body belong to a conveyor belt?  if so return the conveyor belt's wrap enable
            if(DesignBodyMesh != null && dos.ConveyorBelts.Count > 0)
            {
                ConveyorBeltWrapper cbw = dos.GetConveyorBeltWrapperFromDesignBodyMesh(DesignBodyMesh);
                if (cbw != null)
                {
                    return cbw.Enable;
                }
            }

            return false;
        }

        public bool IsSensor
        {
            get { return m_isSensor; }
            set
            {
                m_isSensor = value;
                SafeCommit(false);
            }
        }

        public bool GetHierarchicalDisable(DynamicsObjects dos)
        {
            // Here the owning belt's state is checked first. Example: own flag true and belt
            // disabled gives true from this method, while GetHierarchicalEnable gives true as
            // well.
            if (DesignBodyMesh != null && dos.ConveyorBelts.Count > 0)
            {
                ConveyorBeltWrapper cbw = dos.GetConveyorBeltWrapperFromDesignBodyMesh(DesignBodyMesh);
                if (cbw != null)
                {
                    return (!cbw.Enable);
                }
            }
            return (!m_isEnabled);
        }

        public bool Enable
        {
            get { return m_isEnabled; }
            set
            {
                m_isEnabled = value;
                // Keeps the mass-properties state while committing with update states discarded.
                CommitDoNotDestroyMassProperties(true);
            }
        }

        public double SurfaceDeviation
        {
            get { return m_meshSurfaceDeviation; }
            set
            {
                // Tessellation setters act only on change and mark the body dirty directly, which,
                // unlike the IsDirty setter, leaves the cached graphic in place.
                if (m_meshSurfaceDeviation != value)
                {
                    m_meshSurfaceDeviation = value;
                    m_isDirty = true;
                    SafeCommit(false);
                }
            }
        }

        public double AngleDeviation
        {
            get { return m_meshAngleDeviation; }
            set
            {
                if (m_meshAngleDeviation != value)
                {
                    m_meshAngleDeviation = value;
                    m_isDirty = true;
                    SafeCommit(false);
                }
            }
        }

        public double MaxAspectRatio
        {
            get { return m_meshMaxAspectRatio; }
            set
            {
                if (m_meshMaxAspectRatio != value)
                {
                    m_meshMaxAspectRatio = value;
                    m_isDirty = true;
                    SafeCommit(false);
                }
            }
        }

        public double MaxEdgeLength
        {
            get { return m_meshMaxEdgeLength; }
            set
            {
                if (m_meshMaxEdgeLength != value)
                {
                    m_meshMaxEdgeLength = value;
                    m_isDirty = true;
                    SafeCommit(false);
                }
            }
        }

        public TessellationSettings GetTessellationSettings(SimulationWrapper simWrapper)
        {
            // Starts from a clone of the simulation's settings and overrides only non-NaN fields.
            // Example: with only SurfaceDeviation set to 0.001, the result has 0.001 there and the
            // simulation's values elsewhere.
            TessellationSettings meshOptions = simWrapper.TessellationSettings.Clone();
            if (!double.IsNaN(m_meshSurfaceDeviation))
                meshOptions.SurfaceDeviation = m_meshSurfaceDeviation;
            if (!double.IsNaN(m_meshAngleDeviation))
                meshOptions.AngleDeviation = m_meshAngleDeviation;
            if (!double.IsNaN(m_meshMaxAspectRatio))
                meshOptions.MaxAspectRatio = m_meshMaxAspectRatio;
            if (!double.IsNaN(m_meshMaxEdgeLength))
                meshOptions.MaxEdgeLength = m_meshMaxEdgeLength;

            return meshOptions;
        }

        //Name
        public string Name
        {
            get { return m_oldName; }
            set
            {
                m_oldName = value;
                SafeCommit(false);
            }
        }

        //Collision
        public bool CollisionEnabled
        {
            get { return m_shouldCollide; }
            set
            {
                m_shouldCollide = value;
                SafeCommit(false);
            }
        }

        public bool UseInMassProperties
        {
            get { return m_useInMassProperties; }
            set {
                m_useInMassProperties = value;
                SafeCommit(false);
            }
        }

        public UpdateState OldUpdateState
        {
            get { return UpdateState.FromString(m_oldUpdateState); }
            set
            {
                m_oldUpdateState = value.ToString();
                // This setter and Invalid commit with the mass-properties state discarded.
                SafeCommit(true);
            }
        }

        public bool Invalid
        {
            set
            {
                m_isInvalid = value;
                SafeCommit(true);
            }
        }

        protected override bool IsAlive
        {
            // A body counts as alive only while its mesh was last seen alive and it is not marked
            // invalid.
            get { return m_isAlive && !m_isInvalid; }
        }
        #endregion
        #region Updater

        /// <summary>
        /// Migration steps that move a stored wrapper's fields from one stored format to the next.
        /// </summary>
        public class Updater : VersionUtils.Updater<GeometryWrapper>
        {
            public override void Commit()
            {
                // Clears the invalid mark before committing the migrated wrapper.
                m_wrapper.m_isInvalid = false;

                m_wrapper.Commit();
            }

            public override void UpdateFrom_1_1_3_to_1_1_4(Document document)
            {
                // Gives these two settings concrete application values, which the 1.1.10 to 1.1.11
                // step may later turn back into NaN.
                m_wrapper.m_meshMaxAspectRatio = ApplicationValues.MeshMaxAspectRatio;
                m_wrapper.m_meshMaxEdgeLength = ApplicationValues.MeshMaxEdgeLength;
            }

            public override void UpdateFrom_1_1_10_to_1_1_11(Document document)
            {
                SimulationWrapper sim = null;
                // Uses the first SimulationWrapper found among the main part's custom objects;
                // without one, no value changes.
                foreach (CustomObject co in document.MainPart.CustomObjects)
                {
                    sim = DynamicsCustomWrapper<SimulationWrapper>.TryGetWrapper(co);
                    if (sim != null)
                        break;
                }

                if (sim != null)
                {
                    // A value equal to the simulation's current one becomes NaN so it follows the
                    // simulation later; the property setters mark dirty and commit on each change.
                    if (m_wrapper.SurfaceDeviation == sim.TessellationSettings.SurfaceDeviation)
                        m_wrapper.SurfaceDeviation = GeometryWrapper.USE_DOC_DEFAULT;
                    if (m_wrapper.AngleDeviation == sim.TessellationSettings.AngleDeviation)
                        m_wrapper.AngleDeviation = GeometryWrapper.USE_DOC_DEFAULT;
                    if (m_wrapper.MaxAspectRatio == sim.TessellationSettings.MaxAspectRatio)
                        m_wrapper.MaxAspectRatio = GeometryWrapper.USE_DOC_DEFAULT;
                    if (m_wrapper.MaxEdgeLength == sim.TessellationSettings.MaxEdgeLength)
                        m_wrapper.MaxEdgeLength = GeometryWrapper.USE_DOC_DEFAULT;
                }
            }

            public override void UpdateFrom_1_2_3_to_1_2_4(Document document)
            {
                // Goes through the property, so it also commits.
                m_wrapper.UseInMassProperties = true;
            }

            public override void UpdateFrom_1_2_7_to_1_2_8(Document document)
            {
                // Carries the moniker from the obsolete field into the field that DesignBodyMesh
                // reads.
                m_wrapper.m_designBodyMeshMoniker = m_wrapper.m_designBodyMoniker;
            }
        }
        #endregion
        #region Private Member Declarations

        private bool m_isEnabled;
        private bool m_isSensor;
        private bool m_alwaysExport;
        private bool m_shouldCollide;
        private bool m_useInMassProperties;

        /// <summary>
        /// Starts dirty so the first use treats the body as needing work.
        /// </summary>
        private bool m_isDirty = true;
        private bool m_isAlive = true;
        private bool m_isInvalid;

        /// <summary>
        /// Excluded from serialization by the attribute, so after loading it starts at its default
        /// value and MassPropertiesUpToDate depends on it being set again.
        /// </summary>
        [NonSerialized]
        private UpdateState m_massPropertiesUpdateState;
        private string m_oldUpdateState;
        private string m_oldName;
        private double[] m_surfaceVelocity;

        /// <summary>
        /// Not serialized, so GetColorByRendering rebuilds the graphic after loading.
        /// </summary>
        [NonSerialized]
        private Graphic m_rendering;

        /// <summary>
        /// All four overrides default to NaN, which means every tessellation value follows the
        /// simulation.
        /// </summary>
        private double m_meshSurfaceDeviation = USE_DOC_DEFAULT;
        private double m_meshAngleDeviation = USE_DOC_DEFAULT;
        private double m_meshMaxAspectRatio = USE_DOC_DEFAULT;
        private double m_meshMaxEdgeLength = USE_DOC_DEFAULT;

        //Stuff to store the list of collision groups
        private List<ICustomObject> m_CollisionGroups;
        #endregion

        /// <summary>
        /// Read only by the 1.2.7 to 1.2.8 migration.
        /// </summary>
        [Obsolete("Use m_designBodyMeshMoniker instead.")]
        private string m_designBodyMoniker;
        /// <summary>
        /// Not serialized; the DesignBodyMesh getter restores it from m_designBodyMeshMoniker.
        /// </summary>
        [NonSerialized]
        private DesignBodyMesh m_designBodyMesh;
        private string m_designBodyMeshMoniker;
    }
}
