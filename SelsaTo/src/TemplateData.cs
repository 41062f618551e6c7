/*
 * Builds and caches display graphics for templates and reports the materials used by a template's
 * rigid body. GetRenderShape is the entry point: on a cache miss it walks the template's rigid
 * body into sub rigid bodies and their geometries. Each geometry with a render mesh becomes a
 * placed, optionally styled Graphic; these are grouped, the group is cached per template, and the
 * template is recorded under its UUID in two mirror maps. ClearTemplateData removes one template
 * from all three maps, while ClearTemplateGraphics drops only the cached graphics.
 */
using System.Collections.Generic;
using SelsaTo.Wrappers.V1;
using System.Collections.Concurrent;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251;
using System.Linq;
using SpaceClaim.Api.V251.Modeler;
using System.Drawing;

namespace SelsaTo
{
    public class TemplateData
    {
        public TemplateWrapper GetTemplateWrapperFromUUID(string uuid)
        {
            TemplateWrapper ret_val = null;
            // An unknown UUID gives null; a template is known here only after GetRenderShape has
            // built its graphic and until ClearTemplateData removes it.
            if (m_IDToTemplateWrappers.TryGetValue(uuid, out ret_val))
                return ret_val;
            else
                return null;
        }

        private static void AddSubRigidBodyToGraphics(SubRigidBodyWrapper srb, DynamicsObjects dos, List<Graphic> graphicShapes, 
            SimulationController controller, bool useMesh, Matrix componentTransform, out Color? color )
        {
            // Reset on every call, then overwritten by each geometry that has a render mesh, so
            // the last such geometry decides it; it stays null if none has one.
            color = null;
            Matrix compMat = ConversionUtils.GetCompositePlacementMatrix(srb.Component);
            // get render mesh for this piece
            var geometries = dos.GetGeometriesFromSubRigidBody(srb.Subject);
            foreach (GeometryWrapper geomWrp in geometries)
            {
                var renderMesh = geomWrp.DesignBodyMesh;
                if (renderMesh != null)
                {
                    Color? tempColor = renderMesh.GetColor(null);
                    // When the mesh itself gives no colour, its layer's colour is used.
                    color = tempColor.HasValue ? tempColor.Value : renderMesh.Layer.GetColor(null);

                    GraphicStyle color_style = new GraphicStyle()
                    {
                        EnableCulling = true,
                        EnableDepthBuffer = true,
                        IsSelectable = false,
                        FillColor = color
                    };

                    Graphic color_graphic;
                    if (!useMesh)
                    {
                        // AddRigidBodyToGraphics passes useMesh as false, so graphics reached
                        // through GetRenderShape come from this branch.
                        color_graphic = geomWrp.GetColorByRendering(componentTransform);
                    }
                    else
                    {
                        List<Primitive> graphicPrims = new List<Primitive>();
                        var shape = controller.SimulationData.MeshBuffer.GetShape(geomWrp, dos.SimWrapper);

                        List<PositionNormal> graphicPoints = new List<PositionNormal>();
                        if (shape.Mesh != null)
                        {
                            // Vertices and Normals are read with the same index, so the mesh must
                            // hold one normal per vertex.
                            for (int j = 0; j < shape.Mesh.Vertices.Count; ++j)
                            {
                                graphicPoints.Add(new PositionNormal(
                                    ConversionUtils.ToPoint(shape.Mesh.Vertices[j]),
                                    ConversionUtils.ToDirection(shape.Mesh.Normals[j])
                                    ));
                            }

                            for (int j = 0; j < shape.Mesh.NumTriangles(); ++j)
                            {
                                // Each triangle takes three consecutive indices, so triangle 2
                                // reads TriangleIndices[6], [7] and [8], and its three edges
                                // become line segments. An edge shared by two triangles is emitted
                                // once for each of them.
                                int ind0 = (int)shape.Mesh.TriangleIndices[j * 3];
                                int ind1 = (int)shape.Mesh.TriangleIndices[j * 3 + 1];
                                int ind2 = (int)shape.Mesh.TriangleIndices[j * 3 + 2];
                                graphicPrims.Add(LinePrimitive.Create(new LineSegment(graphicPoints[ind0].Position, graphicPoints[ind1].Position)));
                                graphicPrims.Add(LinePrimitive.Create(new LineSegment(graphicPoints[ind0].Position, graphicPoints[ind2].Position)));
                                graphicPrims.Add(LinePrimitive.Create(new LineSegment(graphicPoints[ind1].Position, graphicPoints[ind2].Position)));
                            }
                        }

                        color_graphic = Graphic.Create(null, graphicPrims, null, Matrix.Identity);
                    }
                    Graphic graphWithStyle;

                    // In mode 0 the fill-colour style wraps the geometry; in any other mode no
                    // style is set at this level. The placement matrix is applied here either way.
                    if (dos.SimWrapper.GranularColoringMode == 0)
                    {
                        graphWithStyle = Graphic.Create(color_style, null, new List<Graphic>{ color_graphic }, compMat);
                    }
                    else
                    {
                        graphWithStyle = Graphic.Create(null, null, new List<Graphic> { color_graphic }, compMat);
                    }
                
                    Graphic graph = Graphic.Create(null, null, new List<Graphic> { graphWithStyle }, Matrix.Identity);
                    graphicShapes.Add(graph);
                }
            }
        }

        public static void AddRigidBodyToGraphics(RigidBodyWrapper rb, DynamicsObjects dos, List<Graphic> graphicShapes,
            SimulationController simController, out Color? color)
        {
            color = null;
            foreach (var srb in rb.SubRigidBodyWrappers)
            {
                var compTransform = srb.PlacementChain;
                // Each call resets and reassigns color, so the caller gets the colour of the last
                // sub rigid body. That is null when the last one has no render mesh, even if
                // earlier ones had a colour.
                AddSubRigidBodyToGraphics(srb, dos, graphicShapes, simController, false, compTransform, out color);
            }
        }

        public static HashSet<Material> GetMaterialsInRigidBody(RigidBodyWrapper rb)
        {
            // Being a set, it stores a material used by several meshes only once; a null material,
            // which GetMaterialsStringFromTemplate shows under a default name, is also stored
            // once.
            HashSet<Material> materials = new HashSet<Material>();
            foreach(var srb in rb.SubRigidBodyWrappers)
            {
                foreach(var mesh in srb.Component.BodyMeshes())
                {
                    materials.Add(MaterialManager.GetMaterialFromDesignBodyMesh(mesh));
                }
            }
            return materials;
        }

        public static HashSet<Material> GetMaterialsFromTemplate(TemplateWrapper wrapper)
        {
            // ContentsAreValid is read only after IsValid passes; if either check fails, an empty
            // set is returned.
            if (SpaceClaimUtils.IsValid(wrapper) && wrapper.ContentsAreValid)
            {
                return TemplateData.GetMaterialsInRigidBody(wrapper.RigidBodyWrapper);
            }
            return new HashSet<Material>();
        }

        public static string GetMaterialsStringFromTemplate(TemplateWrapper wrapper)
        {
            // Names are joined in the set's enumeration order; an empty set gives an empty string.
            return string.Join(",", GetMaterialsFromTemplate(wrapper).Select(x => x != null ? x.Name : Properties.Resources.DefaultMaterialName));
        }

        /// <summary>
        /// These two maps mirror each other: GetRenderShape fills them together and
        /// ClearTemplateData empties them together.
        /// </summary>
        private IDictionary<string, TemplateWrapper> m_IDToTemplateWrappers = new Dictionary<string, TemplateWrapper>();
        private IDictionary<TemplateWrapper, string> m_TemplateWrappersToID = new Dictionary<TemplateWrapper, string>();

        private ConcurrentDictionary<TemplateWrapper, Graphic> m_meshTemplateGraphics = new ConcurrentDictionary<TemplateWrapper, Graphic>();

        /// <summary> Returns a graphic representing the passed template. </summary>
        /// <param name="wrapper">Template wrapper.</param>
        /// <returns>The mesh template graphic.</returns>
        public Graphic GetRenderShape(TemplateWrapper wrapper, DynamicsObjects dos, SimulationController controller, out Color? color)
        {
            Graphic meshTemplateGraphic = null;
            color = null;
            // A stored null counts as a miss and is rebuilt. On a hit, color stays null, so only
            // the call that builds the graphic reports a colour.
            if (!m_meshTemplateGraphics.TryGetValue(wrapper, out meshTemplateGraphic) || meshTemplateGraphic == null)
            {
                var graphs = new List<Graphic>();
                AddRigidBodyToGraphics(wrapper.RigidBodyWrapper, dos, graphs, controller, out color);

                m_IDToTemplateWrappers[wrapper.GetObjectUUID] = wrapper;
                m_TemplateWrappersToID[wrapper] = wrapper.GetObjectUUID;

                var graph = Graphic.Create(null, null, graphs, Matrix.Identity);
                m_meshTemplateGraphics[wrapper] = graph;
                meshTemplateGraphic = graph;
            }

            return meshTemplateGraphic;
        }
        #region cleanup
        public void ClearTemplateData(TemplateWrapper wrapper)
        {
            string uuid;
            // A null wrapper, or one that was never drawn, is skipped; the reverse map supplies
            // the UUID needed to clear the forward map.
            if(wrapper != null && m_TemplateWrappersToID.TryGetValue(wrapper, out uuid))
            {
                m_IDToTemplateWrappers.Remove(uuid);
                m_TemplateWrappersToID.Remove(wrapper);
                Graphic graph;
                m_meshTemplateGraphics.TryRemove(wrapper, out graph);
            }
        }

        public void ClearTemplateGraphics()
        {
            // get a copy list
            var templateKeys = m_TemplateWrappersToID.Keys.ToList();

            // Only cached graphics are dropped and the UUID maps stay, so
            // GetTemplateWrapperFromUUID still finds these templates and the next GetRenderShape
            // rebuilds each graphic.
            foreach (var wrapper in templateKeys)
            {
                // delete keys
                Graphic graph;
                m_meshTemplateGraphics.TryRemove(wrapper, out graph);
            }

        }
        #endregion //cleanup
    }
}
