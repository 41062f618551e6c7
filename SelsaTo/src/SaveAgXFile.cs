/*
 * Exports the active simulation to .agx, .aagx and .mpyz files and to .fbx animations through
 * SpaceClaim file save handlers. For the .agx-type formats, SaveAgXFile.Save syncs physics and
 * builds render data for every exportable collision geometry. It attaches that render data to each
 * geometry's first shape, lets the simulation controller write the file, and then detaches the
 * render data again through the shared s_renderShapes list. GeometryHolder objects carry a
 * geometry, its tessellated mesh and its resolved material, and are grouped in a dictionary; when
 * merging is on, GeometryHolderMergeRb equality lets several meshes of one rigid body share a
 * single combined render data. The .mpyz handler packs an .agx export and the enabled scripts into
 * a compressed archive, while the .fbx handler replays the simulation journal in a separate
 * controller and writes the file from a post-step callback once the last frame is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SpaceClaim.Api.V251;
using static SelsaTo.BipExporter;
using agx;

using agxCollide;
using Document = SpaceClaim.Api.V251.Document;

namespace SelsaTo
{
    using SelsaTo.Wrappers.V1;

    /// <summary>
    /// Handler for saving simulations to .agx, extends SpaceClaim Save file handler
    /// </summary>
    public static class SaveAgXFile
    {
        /// <summary>
        /// Used in place of GeometryHolder when MergeRenderData is set, so that dictionary lookups
        /// in CreateGeometryDictionary put holders into one group when they share a material
        /// object, visibility and rigid body, or, lacking rigid bodies, the same mesh parent.
        /// </summary>
        private class GeometryHolderMergeRb : GeometryHolder
        {
            /// <summary>
            /// Adds the material hash (0 without a material) to 17 times the rigid body's hash, or
            /// to the mesh parent's hash when there is no rigid body; two holders with the same
            /// material and the same rigid body therefore meet in the same dictionary bucket before
            /// Equals decides.
            /// </summary>
            public override int GetHashCode() => (int)(RenderMaterial?.getHash() ?? 0) +
                                                   (RigidBody != null ? 17 * RigidBody.GetHashCode() : DbodyMesh.Parent.GetHashCode());

            /// <summary>
            /// Routes object equality to the typed overload; an object that is not a GeometryHolder
            /// becomes null and compares unequal.
            /// </summary>
            public override bool Equals(object obj) => Equals(obj as GeometryHolder);

            public bool Equals(GeometryHolder meshObj)
            {
                if (meshObj == null)
                {
                    return false;
                }

                // Both sides treat a missing mesh as invisible; visible and hidden holders never
                // group, because a merged render data carries a single render flag.
                var rbVisibility          = DbodyMesh?.IsVisible() ?? false;
                var otherRbVisibility     = meshObj.DbodyMesh?.IsVisible() == true;

                // Rigid bodies are compared only when both holders have one, otherwise the meshes
                // must share a parent. Materials are compared with ==, and UpdateMaterialTable
                // hands out one shared object per material hash, so materials with equal hashes
                // match here.
                return RenderMaterial == meshObj.RenderMaterial && rbVisibility == otherRbVisibility &&
                       (RigidBody != null && meshObj.RigidBody != null
                           ? RigidBody == meshObj.RigidBody
                           : DbodyMesh.Parent == meshObj.DbodyMesh.Parent);
            }
        }

        /// <summary>
        /// Bundles one collision geometry with what is needed to render it: its design body mesh
        /// and wrapper, the owning rigid body, a tessellated mesh, a deduplicated material and a
        /// texture transform. The base class keeps reference equality, so as a dictionary key each
        /// holder forms a group of its own.
        /// </summary>
        private class GeometryHolder
        {
            /// <summary>
            /// Builds a holder from a custom object and its AGX geometry, or returns null when the
            /// geometry has no shapes, no wrapper exists for the object's master, the design body
            /// mesh is invalid, or tessellation yields no mesh; CreateGeometryDictionary skips such
            /// nulls.
            /// </summary>
            public static GeometryHolder Create(
                KeyValuePair<ICustomObject, agxCollide.Geometry> customObjGeometryPair,
                DynamicsObjects         dos,
                Dictionary<uint, RenderMaterial> renderMaterialTable,
                AgxExportSettings settings
                )
            {
                var geometryShapes = customObjGeometryPair.Value.getShapes();
                if (geometryShapes.Count == 0)
                {
                    return null;
                }

                var geometryWrapper = GeometryWrapper.GetWrapper(customObjGeometryPair.Key.Master);
                if (geometryWrapper == null)
                {
                    return null;
                }

                var designBodyMesh = geometryWrapper.DesignBodyMesh;
                if( !designBodyMesh.IsValid() )
                {
                    return null;
                }

                var meshBody = designBodyMesh.GetShapeAsMesh(TessellationSettings.DefaultSettings);
                if (meshBody == null)
                {
                    return null;
                }

                // The mesh's grandparent is taken as the component; the two dictionary indexers
                // throw if the component or its sub rigid body is null or not registered in dos.
                var body                = designBodyMesh.Parent.Parent as IComponent;
                var subrigidbodyWrapper = dos.ICompToSubRigidBodies[body];
                var rigidbody           = dos.SubRigidBodyToRigidBody[subrigidbodyWrapper.Subject];

                TextureTransform transform;
                var mat = BipExporter.GetRenderMaterial(geometryWrapper, designBodyMesh, out transform);
                // Passing the material through the shared table replaces it with the first
                // material seen with the same hash, so holders end up sharing one object.
                mat     = UpdateMaterialTable(mat, renderMaterialTable);

                // The type chosen here decides grouping in CreateGeometryDictionary:
                // GeometryHolderMergeRb groups by material and body, while the base class keeps
                // every holder separate.
                var geometryHolder = settings.MergeRenderData ? new GeometryHolderMergeRb() : new GeometryHolder();

                geometryHolder.Wrapper          = geometryWrapper;
                geometryHolder.RigidBody        = rigidbody;
                geometryHolder.DbodyMesh        = designBodyMesh;
                geometryHolder.RenderMaterial   = mat;
                geometryHolder.Geometry         = customObjGeometryPair.Value;
                geometryHolder.Mesh             = meshBody;
                geometryHolder.TextureTransform = transform;

                return geometryHolder;
            }

            public ICustomObject     RigidBody        { get; private set; }
            public DesignBodyMesh    DbodyMesh        { get; private set; }
            public RenderMaterial    RenderMaterial   { get; private set; }
            public agxCollide.Geometry     Geometry         { get; private set; }
            public MeshUtils.Mesh    Mesh             { get; private set; }
            public TextureTransform  TextureTransform { get; private set; }
            public GeometryWrapper   Wrapper          { get; private set; }

            /// <summary>
            /// With OnlyVisibleOrWithCollision off, every holder is exported. With it on, a holder
            /// is kept if it is a sensor (by lookup or wrapper flag), an emitter, marked
            /// AlwaysExport, has collisions enabled, or is visible, and it is dropped only when
            /// none of these apply.
            /// </summary>
            internal bool ShouldExport(
                DynamicsObjects  dos, 
                AgxExportSettings agxExportSettings)
            {
                if (!agxExportSettings.OnlyVisibleOrWithCollision)
                {
                    return true;
                }

                if (dos.DesignBodyMeshesToSensors.ContainsKey(new DesignBodyKey(DbodyMesh)) || Wrapper.IsSensor)
                {
                    return true;
                }

                if (dos.DesignBodyMeshesToEmitters.ContainsKey(new DesignBodyKey(DbodyMesh)))
                {
                    return true;
                }

                if (Wrapper.AlwaysExport)
                {
                    return true;
                }

                if (Wrapper.CollisionEnabled)
                {
                    return true;
                }

                if (DbodyMesh.IsVisible())
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Vertex, index, normal and texture coordinate arrays for one or more meshes in one shared
        /// frame, built per holder and combined by Merge before CreateAgxRenderData turns them into
        /// an AGX render data object.
        /// </summary>
        private class RenderData
        {
            /// <summary>
            /// Vertex count after the last build or merge; Merge adds it to the indices it appends
            /// so they address the appended vertices.
            /// </summary>
            private uint m_numVertices = 0;

            /// <summary>
            /// Takes the holder's mesh arrays and re-expresses them in frame, which MergeRenderData
            /// sets to the first holder's geometry frame, so merged meshes line up in one
            /// coordinate system.
            /// </summary>
            public RenderData(GeometryHolder geometryHolder, TextureTransform textureTransform, agx.Frame frame)
            {
                Vertices        = geometryHolder.Mesh.Vertices;
                TriIndices      = geometryHolder.Mesh.TriangleIndices;
                Normals         = geometryHolder.Mesh.Normals;
                TexCoords       = geometryHolder.Mesh.TextureCoordinates;
                RenderMaterial  = geometryHolder.RenderMaterial;
                TextureTransform = textureTransform;
                Frame           = frame;

                var geoFrame = geometryHolder.Geometry.getFrame();
                // Vertices and normals go through world space, with point transforms for positions
                // and vector transforms, without translation, for normals. Normals are indexed
                // with the vertex count, so the mesh must carry one normal per vertex.
                if (geoFrame != frame)
                {
                    for (int i = 0; i < Vertices.Count; ++i)
                    {
                        var worldVertex      = geoFrame.transformPointToWorld(Vertices[i]);
                        Vertices[i]          = frame.transformPointToLocal(worldVertex);


                        var worldNormal = geoFrame.transformVectorToWorld(Normals[i]);
                        Normals[i]      = frame.transformVectorToLocal(worldNormal);
                    }
                }

                // Every coordinate is written back, either unchanged or mapped through
                // textureTransform; for merged meshes this is the first holder's transform, not
                // the mesh's own.
                for (int i = 0; i < TexCoords.Count; ++i)
                {
                    double r = TexCoords[i].x;
                    double s = TexCoords[i].y;

                    if (textureTransform != null)
                    {
                        BipExporter.transformTextureCoordinate(TexCoords[i], textureTransform, out r, out s);
                    }

                    var oldValue = TexCoords[i];
                    oldValue[0] = r;
                    oldValue[1] = s;
                    TexCoords[i] = oldValue;
                }

                m_numVertices = (uint)Vertices.Count;
            }

            public TextureTransform TextureTransform { get; private set; }

            public RenderMaterial RenderMaterial
            { get; set; }

            /// <summary>
            /// Fills a new AGX render data object from these arrays for the shape of the given
            /// holder. Vertices and normals are changed in place, so a second call would transform
            /// them again; AttachRenderMeshes calls it at most once per RenderData.
            /// </summary>
            public agxCollide.RenderData CreateAgxRenderData(
                GeometryHolder geometryHolder, 
                AgxExportSettings settings, 
                agx.AffineMatrix4x4 localTransform)
            {
                // One render flag covers the whole merged mesh, taken from the holder the data is
                // attached to.
                var isVisible = geometryHolder.DbodyMesh.IsVisible();

                var renderData = new agxCollide.RenderData();

                // The arrays are in the geometry frame, and mapping them through the inverse of
                // the shape's local transform expresses them relative to the shape. For example,
                // with a shape offset by +2 along x, a vertex at x = 5 moves to x = 3.
                var localTransformInv = localTransform.inverse();
                if (!localTransform.isIdentity())
                {
                    for (int i = 0; i < Vertices.Count; ++i)
                    {
                        var worldVertex = Vertices[i];
                        Vertices[i] = localTransformInv.transformPoint(worldVertex);

                        var worldNormal = Normals[i];
                        Normals[i] = localTransformInv.transformVector(worldNormal);
                    }
                }

                renderData.setVertexArray(Vertices);
                renderData.setIndexArray(TriIndices, agxCollide.RenderData.Mode.TRIANGLES);
                renderData.setNormalArray(Normals);
                renderData.setTexCoordArray(TexCoords);

                // When requested, TextureAtlasGenerator rebuilds the texture coordinates just set;
                // a false return only logs a warning and the export continues.
                if (settings.RecomputeTextureCoordinates)
                {
                    var ActiveSimulation = SimulationController.ActiveSimulationOrNull;
                    if (!agxUtil.TextureAtlasGenerator.process(renderData))
                    {
                        Logger.WarnUser(ActiveSimulation, "An error occured during recompute of the TextureCoordinates");
                    }
                }

                renderData.setRenderMaterial(RenderMaterial);
                renderData.setShouldRender(isVisible);

                SetRenderDataUuid(geometryHolder, renderData);

                return renderData;
            }

            /// <summary>
            /// Concatenates the identifier strings of the mesh's document object and of each
            /// ancestor up to the root, appends a fixed suffix and derives the uuid from that
            /// string, so the id depends on the mesh's whole parent chain. AttachRenderMeshes also
            /// uses it for the hidden placeholder render data.
            /// </summary>
            public void SetRenderDataUuid(GeometryHolder geometryHolder, agxCollide.RenderData renderData)
            {
                var id = PhysicsUtils.GetUuidFromMonikerAndRoot(geometryHolder.DbodyMesh.DocObject);
                IDocObject p  = geometryHolder.DbodyMesh.Parent;
                while (p != null)
                {
                    id += PhysicsUtils.GetUuidFromMonikerAndRoot(p);
                    p  =  p.Parent;
                }
                renderData.setUuid(agx.Uuid.generateFromString(id + "RENDER_DATA"));
            }

            /// <summary>
            /// Each array starts empty, but the constructor replaces Vertices, TriIndices, Normals,
            /// TexCoords and Frame with the holder's data.
            /// </summary>
            public Vec3Vector Vertices
            {
                get;
                set;
            } = new Vec3Vector();

            public UInt32Vector TriIndices
            {
                get;
                set;
            } = new UInt32Vector();

            public Vec3Vector Normals
            {
                get;
                set;
            } = new Vec3Vector();

            public Vec2Vector TexCoords
            {
                get;
                set;
            } = new Vec2Vector();

            public agx.Frame Frame
            {
                get;
                set;
            } = new agx.Frame();

            /// <summary>
            /// Appends another RenderData built in the same frame. Indices of the added part are
            /// offset by the current vertex count: if this data has 4 vertices and the other has 3
            /// vertices with indices 0, 1, 2, those indices become 4, 5, 6 and the vertex count
            /// becomes 7.
            /// </summary>
            internal void Merge(RenderData renderDataTmp)
            {
                Vertices.AddRange(renderDataTmp.Vertices);
                // Position in the index array where the appended indices begin; only indices from
                // there on are offset.
                var numVertexBeforeMerge = TriIndices.Count;
                TriIndices.AddRange(renderDataTmp.TriIndices);
                for (var i = numVertexBeforeMerge; i < TriIndices.Count; ++i)
                {
                    TriIndices[i] += m_numVertices;
                }

                m_numVertices = (uint)Vertices.Count;
                Normals.AddRange(renderDataTmp.Normals);
                TexCoords.AddRange(renderDataTmp.TexCoords);
            }
        }

        /// <summary>
        /// Shapes that received render data during the current export, kept so ClearRenderData can
        /// detach it after saving; null outside an export.
        /// </summary>
        private static List<agxCollide.Shape> s_renderShapes;
        /// <summary>
        /// Gives the first shape of every exportable geometry a render data object before the
        /// controller writes the file. In each group from CreateGeometryDictionary, the merged mesh
        /// goes to the first visible holder, or to the first holder when OnlyVisibleOrWithCollision
        /// is off. Every other shape in the group gets an empty, non-rendered render data with the
        /// group's first material and its own uuid.
        /// </summary>
        static void AttachRenderMeshes(
            SimulationController simController,
            AgxExportSettings agxExportSettings)
        {
            // With no geometries there is nothing to attach, and s_renderShapes is not created.
            var customObjectGeometry = simController.SimulationData.CustomObjectToGeometries;

            if (customObjectGeometry.Count == 0)
            {
                return;
            }

            s_renderShapes = new List<agxCollide.Shape>();

            var dos        = StructureUtils.LoadDynamicsObjects(simController.Document);
            using (var tracker = SharedProgressTracker.Create(
                simController.Document,
                Properties.Resources.PrepareRenderDataMessage,
                customObjectGeometry.Count))
            {
                var geometryDictionary = CreateGeometryDictionary(
                    customObjectGeometry, dos, agxExportSettings);

                foreach (var entry in geometryDictionary)
                {
                    var renderData = MergeRenderData(agxExportSettings, entry.Value);

                    agxCollide.RenderData agxRenderData = null;
                    // Picks the first non-null material in the group for the placeholders; when no
                    // holder has a material, a warning is logged for each placeholder.
                    var firstRenderMaterial = entry.Value
                                 .Where(geometryHolder => geometryHolder.RenderMaterial != null)
                                 .Select(geometryHolder => geometryHolder.RenderMaterial)
                                 .FirstOrDefault();
                    foreach (var geometryHolder in entry.Value)
                    {

                        // Render data goes only to the first shape of each geometry; Create has
                        // already ensured there is at least one.
                        var shape = geometryHolder.Geometry.getShapes()[0];
                        if (agxRenderData == null &&
                            (geometryHolder.DbodyMesh.IsVisible() || !agxExportSettings.OnlyVisibleOrWithCollision))
                        {
                            // Passing the shape's local transform expresses the merged mesh
                            // relative to that shape.
                            agxRenderData = renderData.CreateAgxRenderData(geometryHolder, agxExportSettings, shape.getLocalTransform());
                            shape.setRenderData(agxRenderData);
                        }
                        else
                        {
                            var tmpRenderData = new agxCollide.RenderData();
                            if (firstRenderMaterial != null)
                            {
                                tmpRenderData.setRenderMaterial(firstRenderMaterial);
                            }
                            else
                            {
                                Logger.Warning(simController.Document,
                                    "Failed to retrieve material for geometry " +
                                    (geometryHolder.DbodyMesh != null ? geometryHolder.DbodyMesh.Name : "BodyMesh is null"));
                            }
                            tmpRenderData.setShouldRender(false);
                            renderData.SetRenderDataUuid(geometryHolder, tmpRenderData);
                            shape.setRenderData(tmpRenderData);
                        }

                        // Progress counts attached shapes against the number of custom object
                        // geometries.
                        tracker.Progress += 1;
                        s_renderShapes.Add(shape.get());
                    }
                }
            }
        }

        /// <summary>
        /// Builds one RenderData from a group. The first holder sets the frame and texture
        /// transform, and each later holder is converted into that frame with that transform and
        /// appended by Merge. An empty sequence yields null, but lists from
        /// CreateGeometryDictionary always start with one holder.
        /// </summary>
        private static RenderData MergeRenderData(
            AgxExportSettings agxExportSettings, 
            IEnumerable<GeometryHolder> meshes)
        {
            RenderData mainRenderData = null;
            foreach (var geometryHolder in meshes)
            {
                if (mainRenderData == null)
                {
                    mainRenderData            = new RenderData(
                        geometryHolder, 
                        geometryHolder.TextureTransform,
                        geometryHolder.Geometry.getFrame());
                }
                else
                {
                    var renderDataTmp = new RenderData(
                        geometryHolder,
                        mainRenderData.TextureTransform, 
                        mainRenderData.Frame);

                    mainRenderData.Merge(renderDataTmp);
                }
            }

            return mainRenderData;
        }

        /// <summary>
        /// Creates a holder for every custom object geometry, drops those Create rejects, and
        /// groups the rest by holder equality, with the first holder of each group as the key.
        /// Geometries failing ShouldExport have serialization switched off so they are not written.
        /// Exported ones have serialization enabled on the geometry and on its first shape.
        /// </summary>
        private static Dictionary<GeometryHolder, List<GeometryHolder>> CreateGeometryDictionary(
            Dictionary<ICustomObject, agxCollide.Geometry> geometries,
            DynamicsObjects dos,
            AgxExportSettings agxExportSettings)
        {
            // One material table serves the whole export, so materials are shared across all
            // groups.
            var renderMaterialTable = new Dictionary<uint, RenderMaterial>();

            var geometryDictionary = new Dictionary<GeometryHolder, List<GeometryHolder>>();
            foreach (var customObjAgxGeometryPair in geometries)
            {
                var geometryHolder = GeometryHolder.Create(customObjAgxGeometryPair, dos, renderMaterialTable, agxExportSettings);
                if (geometryHolder == null)
                {
                    continue;
                }

                if(!geometryHolder.ShouldExport(dos, agxExportSettings))
                {
                    geometryHolder.Geometry.setEnableSerialization(false);
                    continue;
                }

                geometryHolder.Geometry.setEnableSerialization(true);
                geometryHolder.Geometry.getShapes()[0].setEnableSerialization(true);

                // With GeometryHolderMergeRb keys, this lookup finds an earlier holder with the
                // same material and body; with base holders only the same instance matches, so
                // each list has one element.
                if (geometryDictionary.ContainsKey(geometryHolder))
                {
                    geometryDictionary[geometryHolder].Add(geometryHolder);
                }
                else
                {
                    geometryDictionary[geometryHolder] = new List<GeometryHolder> { geometryHolder };
                }
            }

            return geometryDictionary;
        }

        /// <summary>
        /// Keeps one material per hash, storing a null material under 0. The first material seen
        /// with a hash is stored, renamed and returned, and later ones with that hash get the
        /// stored object instead. For an empty table and a material named Steel, the Add makes the
        /// count 1, so the name becomes Steel_2. A null material is stored and returned as null,
        /// and the generated name is not applied.
        /// </summary>
        private static RenderMaterial UpdateMaterialTable(RenderMaterial renderMaterial, Dictionary<uint, RenderMaterial> renderMaterialTable)
        {
            uint hash = renderMaterial != null ? renderMaterial.getHash() : 0;
            if (renderMaterialTable.ContainsKey(hash))
            {
                return renderMaterialTable[hash];
            }

            renderMaterialTable.Add(hash, renderMaterial);
            string materialName = renderMaterial != null ? renderMaterial.getName() : "emptymaterial";
            materialName = $"{materialName}_{renderMaterialTable.Count + 1}";
            renderMaterial?.setName(materialName);
            return renderMaterial;
        }

        /// <summary>
        /// Detaches the render data attached by AttachRenderMeshes so the simulation's shapes no
        /// longer hold it, then drops the list; a repeated call returns early because the list is
        /// null.
        /// </summary>
        private static void ClearRenderData()
        {
            if (s_renderShapes == null)
            {
                return;
            }

            foreach (var shape in s_renderShapes)
            {
                shape.setRenderData(null);
            }

            s_renderShapes.Clear();
            s_renderShapes = null;
        }

        /// <summary>
        /// Entry point shared by the .agx, .aagx and .mpyz handlers. Render data is attached just
        /// before the controller writes the file and removed right after it, so the simulation's
        /// shapes carry it only while saving. With no active simulation, the user is warned and
        /// nothing is written.
        /// </summary>
        public static void Save(string path, AgxExportSettings agxExportSettings = null)
        {
            Logger.Info(null, "SaveAgXFile.SaveFile( {0} )", path);
            var controller = SimulationController.ActiveSimulationOrNull;
            string message;

            if (controller != null)
            {
                // Sync Graphics(DXModel) -> Physics(agxRigidBody).
                controller.PhysicsSynchronization();

                // A null argument falls back to the application's stored export settings.
                agxExportSettings = agxExportSettings ?? ApplicationValues.AgxExportSettings;

                AttachRenderMeshes(controller, agxExportSettings);

                // A failed save only warns the user; the render data is still cleared afterwards.
                if (!controller.Save(path))
                {
                    message = string.Format(Properties.Resources.ErrorWhileExportingMessage, path);
                    Logger.WarnUser(controller, message);
                }

                ClearRenderData();
            }
            else
            {
                string text = Properties.Resources.NoSimulationAvailableWhileExportingText;
                Logger.WarnUser(controller, text);
            }
        }
    }

    /// <summary>
    /// Registers the .agx format with SpaceClaim's save handling and forwards to SaveAgXFile.Save
    /// with default export settings.
    /// </summary>
    internal class AgxFileSaveHandler : FileSaveHandler
    {
        public AgxFileSaveHandler()
            : base(Properties.Resources.AgxSimulationFileFormat, ".agx")
        {
        }

        /// <summary>
        /// Lets subclasses reuse the same SaveFile flow under another format name and extension.
        /// </summary>
        public AgxFileSaveHandler(string fileFormat, string extension)
            : base(fileFormat, extension)
        {
        }

        public override void SaveFile(string path)
        {
            Logger.Info(null, "AgxFileSaveHandler.SaveFile( {0} )", path);
            SaveAgXFile.Save(path);
        }
    }

    /// <summary>
    /// Saves an .mpyz archive made of an .agx export and every enabled script, written into a fresh
    /// temporary folder and compressed into the target path.
    /// </summary>
    internal class MpyzFileSaveHandler : AgxFileSaveHandler
    {
        public MpyzFileSaveHandler() : base(Properties.Resources.MpyzSimulationFileFormat, ".mpyz")
        {
        }

        /// <summary>
        /// Uses a random folder name under the system temp path and creates the folder before use
        /// so files can be written into it.
        /// </summary>
        private string GetTemporaryDirectory()
        {
            var tempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            System.IO.Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        public override void SaveFile(string path)
        {
            Logger.Info(null, "MpyzFileSaveHandler.SaveFile( {0} )", path);
            var  window       = Window.ActiveWindow;
            Document document = null;
            if (window != null)
            {
                document = window.Document;
            }

            // The export needs both the dynamics objects of the active window's document and an
            // active simulation; if either is missing, it returns without a message.
            var dynamicsObjects = StructureUtils.LoadDynamicsObjects(document);
            if (dynamicsObjects == null)
            {
                return;
            }

            if (SimulationController.ActiveSimulationOrNull == null)
            {
                return;
            }

            var tempDirectory = GetTemporaryDirectory();

            // The .agx part keeps the target's base name, so exporting to Scene.mpyz writes
            // Scene.agx in the temp folder.
            var agxFileName       = System.IO.Path.GetFileNameWithoutExtension(path) + ".agx";
            var agxTemporaryPath = System.IO.Path.Combine(tempDirectory, agxFileName);

            SaveAgXFile.Save(agxTemporaryPath);

            // The archive list holds bare file names, which resolve only because the working
            // directory is switched to the temp folder before archiving.
            var sv = new agx.StringVector();
            sv.Add(System.IO.Path.GetFileName(agxTemporaryPath));

            // Counts enabled scripts, including any whose file could not be written; such a write
            // failure is reported and that script is left out of the list.
            var numScripts = 0;
            foreach (var script in dynamicsObjects.PythonScripts)
            {
                if (script.Enable)
                {
                    ++numScripts;
                    // Each script is stored under its name plus .mpy.
                    var scriptFileName = script.Name + ".mpy";
                    try
                    {
                        var scripTemporarytPath = System.IO.Path.Combine(tempDirectory, scriptFileName);
                        using (var writer = new System.IO.StreamWriter(scripTemporarytPath))
                        {
                            writer.Write(script.Script);
                        }

                        sv.Add(System.IO.Path.GetFileName(scripTemporarytPath));
                    }
                    catch (Exception e)
                    {
                        Logger.ErrorUser(document, Properties.Resources.ErrorWritingScriptFile, e.Message);
                    }
                }
            }

            // Without an enabled script no archive is created, even though the .agx file was
            // already written to the temp folder.
            if (numScripts < 1)
            {
                Logger.ErrorUser(document, SelsaTo.Properties.Resources.NoScriptsAvailableWhileExportingText);
            }
            else
            {
                // The process-wide working directory is switched for the archive call and restored
                // in finally, whether archiving succeeds, returns false or throws a
                // missing-directory error.
                var currentPath = System.IO.Directory.GetCurrentDirectory();
                try
                {
                    System.IO.Directory.SetCurrentDirectory(tempDirectory);

                    if (!agxIO.agxIOSWIG.createCompressedArchive(path, sv))
                    {
                        Logger.ErrorUser(
                            document,
                            Properties.Resources.ErrorSavingSimulationCaption,
                            Properties.Resources.ErrorSavingSimulationMessage);
                    }
                }
                catch (System.IO.DirectoryNotFoundException)
                {
                    Logger.ErrorUser(
                        document,
                        Properties.Resources.ErrorSavingSimulationCaption,
                        Properties.Resources.ErrorSavingSimulationMessage);
                }
                finally
                {
                    System.IO.Directory.SetCurrentDirectory(currentPath);
                }
            }
        }
    }

    /// <summary>
    /// Same save path as the .agx handler, registered under the format resource for .aagx files.
    /// </summary>
    internal class AAgxFileSaveHandler : FileSaveHandler
    {
        public AAgxFileSaveHandler()
            : base(Properties.Resources.AgxSimulationASCIIFileFormat, ".aagx")
        {
        }

        public override void SaveFile(string path)
        {
            Logger.Info(null, "AAgxFileSaveHandler.SaveFile( {0} )", path);
            SaveAgXFile.Save(path);
        }
    }

    /// <summary>
    /// Writes an .fbx animation by replaying the recorded simulation journal in a separate AGX
    /// controller. SaveFile adds the visible meshes of each rigid body to an FBXWriter and starts
    /// playback. The file itself is written later, when SimulationStepCallback sees the last frame.
    /// </summary>
    internal class FbxFileSaveHandler : FileSaveHandler
    {
        public FbxFileSaveHandler()
            : base(Properties.Resources.FbxAnimation, ".fbx")
        {
            m_simulationPostStepCallback = null;
            m_writer = new agxOSG.FBXWriter();
        }

        ~FbxFileSaveHandler()
        {
        }

        public override void SaveFile(string path)
        {
            using (new ScopeLogger(null, "FbxFileSaveHandler.SaveFile( {0} )", path))
            {
                SimulationController controller = SimulationController.ActiveSimulationOrNull;
                if (controller == null)
                {
                    Logger.WarnUser(controller, Properties.Resources.NoSimulationAvailableWhileExportingText);
                    return;
                }

                // Only a running simulation has a journal to replay; otherwise the user is warned.
                if (!controller.IsSimulating)
                {
                    var text = string.Format(Properties.Resources.NoSimulationDataAvailableWhileExportingText, path);
                    Logger.WarnUser(controller, text);
                    return;
                }

                var dynamicsObjects = StructureUtils.LoadDynamicsObjects(controller.Document);

                var somethingSaved = false;

                // A fresh controller is created for each export and kept in a field, so it stays
                // referenced after SaveFile returns while playback runs.
                m_simulationController = new agxSDK.SimulationController();

                var journalOpenned = false;
                try
                {
                    // The journal opens on the live controller's current session; native failures
                    // surface as SEHException and are shown in a popup.
                    journalOpenned = m_simulationController.openJournal(controller.JournalPath, controller.SimulationData.SimulationController.getCurrentSessionName(), true);
                }
                catch (System.Runtime.InteropServices.SEHException e)
                {
                    var text = string.Format(Properties.Resources.ErrorWhileExportingMessage, path) + "\n" + e.Message;
                    Logger.ShowErrorPopup(controller,
                        text,
                        Properties.Resources.ErrorWhileExportingCaption);
                    return;
                }
                
                if( !journalOpenned )
                {
                    var text = string.Format(Properties.Resources.CouldNotSaveToMessage, path);
                    Logger.WarnUser(controller, text);
                    return;
                }

                var simulationData = controller.SimulationData;

                // Rigid bodies come from the simulation restored from the journal, and an empty
                // list ends the export with a warning.
                var rigidBodies = m_simulationController.getSimulation().getDynamicsSystem().getRigidBodies();
                if (rigidBodies.Count == 0)
                {
                    string text = Properties.Resources.NoSimulationAvailableWhileExportingText;
                    Logger.WarnUser(controller, text);
                    return;
                }

                // The writer is initialised, the post-step callback registered and the run loop
                // thread started before any mesh is added; play is called only if at least one
                // mesh was added.
                m_writer.init(path);
                m_simulationPostStepCallback = new SimulationStepCallback(m_writer);
                m_simulationController.registerPostStepSignalCallback(m_simulationPostStepCallback);
                m_simulationController.startRunLoopThread(); // starts simulation in seperate thread.

                m_writer.connect(m_simulationController);

                using (var progressTracker = SharedProgressTracker.Create(
                    controller.Document,
                    Properties.Resources.RetesselateMessage,
                    rigidBodies.Count))
                {
                    foreach (var rbRef in rigidBodies)
                    {
                        var rb = rbRef.get();
                        // Bodies without a matching custom object or buffered wrapper are skipped
                        // without advancing progress.
                        var customObject = simulationData.GetRigidBodyCustomObject(rb);

                        if (customObject == null)
                        {
                            continue;
                        }

                        var rbWrapper = dynamicsObjects.GetBufferedRigidBodyWrapper(customObject.Master);

                        if (rbWrapper == null)
                        {
                            continue;
                        }

                        // Meshes are registered under the replayed body's id.
                        uint rigidBodyId = rb.getId();

                        foreach (var subRbWrapper in rbWrapper.SubRigidBodyWrappers)
                        {
                            foreach (var wrapper in StructureUtils.GetGeometriesFromSubRigidBody(subRbWrapper.Subject, dynamicsObjects.DesignBodyMeshesToGeoms))
                            {
                                var dbMesh = wrapper.DesignBodyMesh;
                                // Only visible meshes are exported, tessellated with the export
                                // settings rather than the defaults used for .agx render data.
                                if (dbMesh != null && dbMesh.IsVisible())
                                {
                                    var mesh = dbMesh.GetShapeAsMesh(TessellationSettings.ExportSettings);
                                    if (mesh != null)
                                    {
                                        TextureTransform transform;
                                        var mat = BipExporter.GetRenderMaterial(wrapper, dbMesh, out transform);
                                        var principalTc = mesh.TextureCoordinates;
                                        int tcCounter = 0;
                                        // Texture coordinates are rewritten in place through the
                                        // material's texture transform, the same mapping
                                        // RenderData applies for .agx files.
                                        foreach (var tc in principalTc)
                                        {
                                            double r = tc.x;
                                            double s = tc.y;

                                            if (transform !=null)
                                            {
                                                BipExporter.transformTextureCoordinate(tc, transform, out r, out s);
                                            }

                                            var modifiedTc = tc;
                                            modifiedTc.x = r;
                                            modifiedTc.y = s;
                                            principalTc[tcCounter++] = modifiedTc;
                                        }

                                        bool isConvertible;
                                        // A placement chain that cannot be converted is reported
                                        // as a mirrored object, and that mesh is skipped.
                                        var placementChain = ConversionUtils.ConvertMatrix(subRbWrapper.PlacementChain, out isConvertible);
                                        if (!isConvertible)
                                        {
                                            SpaceClaimUtils.ReportDocObj(controller,
                                                dbMesh,
                                                StatusMessageType.Warning,
                                                Properties.Resources.CouldNotSaveMessage + " " + Properties.Resources.MirroredObjectMessage,
                                                wrapper.Name);
                                        }
                                        else
                                        {
                                            // Post-multiplying by the inverse of the body's
                                            // transform leaves the mesh placement relative to the
                                            // replayed rigid body.
                                            placementChain.postMult(rb.getTransform().inverse());
                                            m_writer.addMesh(rigidBodyId, mesh.Vertices, mesh.TriangleIndices, mesh.Normals, principalTc, placementChain, mat);
                                            somethingSaved = true;
                                        }
                                    }
                                }
                            }
                        }

                        ++progressTracker.Progress;
                    }
                }

                // Playback starts only when at least one mesh was added; otherwise the user is
                // warned.
                if (somethingSaved)
                {
                    m_simulationController.play();
                }
                else
                {
                    string text = Properties.Resources.NoSimulationAvailableWhileExportingText;
                    Logger.WarnUser(controller, text);
                }
            }    
        }

        /// <summary>
        /// Runs after each replayed step. On the first call it creates a progress tracker whose
        /// step count is the last frame index, and on later calls it advances that tracker. On the
        /// last frame it pauses the controller and queues StopAndSave through
        /// SpaceClaimUtils.BeginInvoke.
        /// </summary>
        private class SimulationStepCallback : agxSDK.CallbackWrapper_Real
        {
            private SharedProgressTracker m_progressTracker;
            private agxOSG.FBXWriter      m_writer;

            public SimulationStepCallback(agxOSG.FBXWriter writer)
            {
                m_writer          = writer;
                m_progressTracker = null;
            }
            /// <summary>
            /// The finalizer passes false, so the progress tracker is disposed only through an
            /// explicit Dispose or on the last frame.
            /// </summary>
            ~SimulationStepCallback()
            {
                Dispose(false);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && m_progressTracker != null)
                {
                    m_progressTracker.Dispose();
                    m_progressTracker = null;
                }
                base.Dispose(disposing);
            }

            public override void callback(agxSDK.SimulationController controller, double value)
            {
                base.callback(controller, value);
                if (m_progressTracker == null)
                {
                    var ActiveSimulation = SimulationController.ActiveSimulationOrNull;
                    var ActiveDocument = ActiveSimulation?.Document;

                    m_progressTracker = SharedProgressTracker.Create(ActiveDocument,
                        Properties.Resources.FBXWriterMessage,
                        (int)controller.getLastFrameIndex());
                }
                else if (m_progressTracker.Progress != m_progressTracker.StepCount)
                {
                    m_progressTracker.Progress = m_progressTracker.Progress + 1;
                }

                // On the last frame the tracker is closed and the controller paused, and writing
                // the file is queued rather than done inside this callback.
                if (controller.getCurrentFrameIndex() == controller.getLastFrameIndex())
                {
                    m_progressTracker.Dispose();
                    m_progressTracker = null;
                    controller.pause();
                    SpaceClaimUtils.BeginInvoke(new StopAndSaveDelegate(StopAndSave), m_writer, controller, this);
                }
            }

            private delegate void StopAndSaveDelegate(agxOSG.FBXWriter writer,
                agxSDK.SimulationController simulationController,
                SimulationStepCallback simulationStepCallback);
            /// <summary>
            /// Finishes the export: it detaches the writer, writes the .fbx file, unregisters this
            /// callback and clears the replay simulation, in that order.
            /// </summary>
            private static void StopAndSave(agxOSG.FBXWriter writer, agxSDK.SimulationController simulationController, SimulationStepCallback simulationPostStepCallback)
            {
                writer.disconnect();
                writer.writeToFile();
                simulationController.unregisterPostStepSignalCallback(simulationPostStepCallback);
                simulationController.clearSimulation();
            }
        }

        /// <summary>
        /// Per-export state replaced on each SaveFile; the writer is created once in the
        /// constructor and prepared again with init for each path.
        /// </summary>
        agxSDK.SimulationController m_simulationController;
        SimulationStepCallback  m_simulationPostStepCallback;
        agxOSG.FBXWriter        m_writer;
    }
}
