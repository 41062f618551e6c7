/*
 * Wraps either a SpaceClaim design body or a design mesh behind one object and forwards each query
 * to whichever of the two is set; when neither is set, each member returns a neutral value such as
 * null, an empty list, Matrix.Identity or true for IsDeleted. Geometry goes through the Faces,
 * Edges and Vertices lists, which AsSphere, AsBox and AsCylinder inspect to recognise primitives.
 * CreateShape tries those three in order and otherwise builds a triangle mesh from
 * GetTessellation. Equals and GetHashCode treat two bodies as equal when their original bodies
 * share a Master.
 */
using System;
using System.Collections.Generic;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Modeler;
using System.Linq;
using SelsaTo.Wrappers.V1;
using System.Xml.Linq;
using System.IO;

namespace SelsaTo
{
    public class DesignBodyMesh
    {
        /// <summary>
        /// Each constructor sets exactly one of these two fields, so IsDesignBody and IsDesignMesh
        /// never both hold for an instance built here.
        /// </summary>
        private IDesignBody m_designBody;
        private IDesignMesh m_designMesh;

        public DesignBodyMesh(IDesignBody designBody)
        {
            m_designBody = designBody;
        }

        public DesignBodyMesh(IDesignMesh designMesh)
        {
            m_designMesh = designMesh;
        }

        public IDesignBody DesignBody => m_designBody;

        public IDesignMesh DesignMesh => m_designMesh;

        /// <summary>
        /// Every dual-path member tests this before IsDesignMesh, so a body always takes
        /// precedence.
        /// </summary>
        public bool IsDesignBody => DesignBody != null;

        public bool IsDesignMesh => DesignMesh != null;

        public IDocObject DocObject
        {
            get
            {
                if (IsDesignBody)
                    return DesignBody;

                if (IsDesignMesh)
                    return DesignMesh;

                return null;
            }
        }

        public DocObject Master
        {
            get
            {
                if (IsDesignBody)
                    return DesignBody.Master;

                if (IsDesignMesh)
                    return DesignMesh.Master;

                return null;
            }
        }

        /// <summary>
        /// With neither field set this returns Matrix.Identity, so callers can multiply by it
        /// without a null check.
        /// </summary>
        public Matrix TransformToMaster
        {
            get
            {
                if (IsDesignBody)
                    return DesignBody.TransformToMaster;

                if (IsDesignMesh)
                    return DesignMesh.TransformToMaster;

                return Matrix.Identity;
            }
        }

        public IPart Parent
        {
            get
            {
                if (IsDesignBody)
                    return DesignBody.Parent;

                if (IsDesignMesh)
                    return DesignMesh.Parent;

                return null;
            }
        }

        public T GetAncestor<T>()
            where T : class, IDocObject
        {
            if (IsDesignBody)
                return DesignBody.GetAncestor<T>();

            if (IsDesignMesh)
                return DesignMesh.GetAncestor<T>();

            return null;
        }

        /// <summary>
        /// With neither field set the wrapper reports itself deleted, so callers that skip deleted
        /// items also skip an empty wrapper.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                if (IsDesignBody)
                    return DesignBody.IsDeleted;

                if (IsDesignMesh)
                    return DesignMesh.IsDeleted;

                return true;
            }

        }

        /// <summary>
        /// Name, UpdateState, Layer and colour are read from the Master, and only after IsValid
        /// confirms it; an invalid master gives "" here.
        /// </summary>
        public string Name
        {
            get
            {
                if (IsDesignBody && DesignBody.Master.IsValid())
                    return DesignBody.Master.Name;

                if (IsDesignMesh && DesignMesh.Master.IsValid())
                    return DesignMesh.Master.Name;

                return "";
            }
        }

        /// <summary>
        /// Looks up the sub rigid body from the nearest IComponent ancestor, then its rigid body,
        /// and joins the names with " &gt; "; for example rigid "Frame", sub rigid "Arm" and body
        /// "Pin" give "Frame &gt; Arm &gt; Pin". A missing lookup is replaced by its UNKNOWN
        /// placeholder instead of failing.
        /// </summary>
        public string GetCompleteStructureName( DynamicsObjects dos )
        {
            SubRigidBodyWrapper subRigid = dos.GetSubRigidBodyFromComponent(this.GetAncestor<IComponent>());
            RigidBodyWrapper rigid = dos.GetRigidBodyWrapperFromSubRigidBody(subRigid);
            string subRigidName = "UNKNOWN SUBRIGIDBODY";
            if( subRigid != null )
                subRigidName = subRigid.Name;
            string rigidName = "UNKNOWN RIGIDBODY";
            if( rigid != null )
                rigidName = rigid.Name;
            return rigidName + " > " + subRigidName + " > " + this.Name;
        }

        public UpdateState UpdateState
        {
            get
            {
                if (IsDesignBody && DesignBody.Master.IsValid())
                    return DesignBody.Master.UpdateState;

                if (IsDesignMesh && DesignMesh.Master.IsValid())
                    return DesignMesh.Master.UpdateState;

                return UpdateState.Empty;
            }
        }

        public string MonikerString
        {
            get
            {
                if (IsDesignBody)
                    return DesignBody.Moniker.ToString();

                if (IsDesignMesh)
                    return DesignMesh.Moniker.ToString();

                return "";
            }
        }

        /// <summary>
        /// Only bodies carry a material here; a mesh gets null whether or not its master is valid.
        /// </summary>
        public Material Material
        {
            get
            {
                if (IsDesignBody && DesignBody.Master.IsValid())
                    return new Material(this.DesignBody.Master.Material);

                if (IsDesignMesh && DesignMesh.Master.IsValid())
                    return null;

                return null;
            }
        }

        public Document Document
        {
            get
            {
                if (IsDesignBody)
                    return DesignBody.Document;

                if (IsDesignMesh)
                    return DesignMesh.Document;

                return null;
            }
        }

        public Layer Layer
        {
            get
            {
                if (IsDesignBody && DesignBody.Master.IsValid())
                    return DesignBody.Master.Layer;

                if (IsDesignMesh && DesignMesh.Master.IsValid())
                    return DesignMesh.Master.Layer;

                return null;
            }
        }

        public TextureSurfaceMaterial TextureSurfaceMaterial
        {
            get
            {
                if (IsDesignBody && DesignBody.Master.IsValid())
                {
                    return this.DesignBody.Master.SurfaceMaterial as TextureSurfaceMaterial;
                }

                return null;
            }
        }

        public KeyShotSurfaceMaterial KeyShotSurfaceMaterial
        {
            get
            {
                if( IsDesignBody && DesignBody.Master.IsValid() )
                {
                    return this.DesignBody.Master.SurfaceMaterial as KeyShotSurfaceMaterial;
                }
                return null;
            }
        }

        /// <summary>
        /// Body faces come from the occurrence without a master check, while mesh faces come from
        /// the master shape; each is converted to the shared face wrapper.
        /// </summary>
        public IList<DesignBodyMeshFace> Faces
        {
            get
            {
                if (IsDesignBody)
                    return new List<DesignBodyMeshFace>(DesignBody.Faces.Select(f => f.ToDesignBodyMeshFace()));

                if (IsDesignMesh && DesignMesh.Master.IsValid())
                    return new List<DesignBodyMeshFace>(DesignMesh.Master.Shape.Faces.Select(f => f.ToDesignBodyMeshFace()));

                return new List<DesignBodyMeshFace>();
            }
        }

        /// <summary>
        /// Keeps only the entries whose body face is valid, so for a mesh wrapper this list is
        /// expected to be empty; MeshFaces does the same in reverse.
        /// </summary>
        public IList<IDesignFace> BodyFaces
        {
            get
            {
                return Faces.Select(f => f.BodyFace).Where(f => f.IsValid()).ToList();
            }
        }

        public IList<MeshFace> MeshFaces
        {
            get
            {
                return Faces.Select(f => f.MeshFace).Where(f => f.IsValid()).ToList();
            }
        }

        public IList<DesignBodyMeshEdge> Edges
        {
            get
            {
                if (IsDesignBody)
                    return new List<DesignBodyMeshEdge>(DesignBody.Edges.Select(f => f.ToDesignBodyMeshEdge()));

                if (IsDesignMesh && DesignMesh.Master.IsValid())
                    return new List<DesignBodyMeshEdge>(DesignMesh.Master.Shape.Edges.Select(f => f.ToDesignBodyMeshEdge()));

                return new List<DesignBodyMeshEdge>();
            }
        }

        /// <summary>
        /// Unlike Faces and Edges, both branches read vertices from the master shape.
        /// </summary>
        public ICollection<DesignBodyMeshVertex> Vertices
        {
            get
            {
                if (IsDesignBody && DesignBody.Master.IsValid())
                    return new List<DesignBodyMeshVertex>(DesignBody.Master.Shape.Vertices.Select(v => v.ToDesignBodyMeshVertex()));

                if (IsDesignMesh && DesignMesh.Master.IsValid())
                    return new List<DesignBodyMeshVertex>(DesignMesh.Master.Shape.Vertices.Select(v => v.ToDesignBodyMeshVertex()));

                return new List<DesignBodyMeshVertex>();
            }
        }

        /// <summary>
        /// Measures in the body's own frame by passing Matrix.Identity to the overload below.
        /// </summary>
        public Box GetBoundingBox(bool tight = false)
        {
            return this.GetBoundingBox(Matrix.Identity, tight);
        }

        public Box GetBoundingBox(Matrix trans, bool tight = false)
        {
            // The body is cast to IHasTrimmedSpace to reach its Shape; the tight flag is passed
            // through unchanged to the shape's own bounding box call.
            if (IsDesignBody)
                return ((IHasTrimmedSpace)DesignBody).Shape.GetBoundingBox(trans, tight);
            else if (IsDesignMesh)
                return DesignMesh.Shape.GetBoundingBox(trans, tight);
            else
                return Box.Empty;
        }

        public bool IsVisible(IAppearanceContext context = null)
        {
            if (IsDesignBody && DesignBody.Master.IsValid())
                return DesignBody.IsVisible(context);

            if (IsDesignMesh && DesignMesh.Master.IsValid())
                return DesignMesh.IsVisible(context);

            return false;
        }

        public ICollection<DesignBodyFaceTessellation> GetTessellation()
        {
            return this.GetTessellation(TessellationSettings.DefaultSettings);
        }

        /// <summary>
        /// Returns one DesignBodyFaceTessellation per face, and an empty list when neither field is
        /// set or the master is invalid.
        /// </summary>
        public ICollection<DesignBodyFaceTessellation> GetTessellation(TessellationSettings tessSettings)
        {
            ICollection<DesignBodyFaceTessellation> faceTessellations = new List<DesignBodyFaceTessellation>();

	        if (IsDesignBody && DesignBody.Master.IsValid())
	        {
		        IDictionary<Face, FaceTessellation> tessellations = null;
		        // Graphics tessellation is tried first when enabled; a null result is logged and
		        // left null so the next block computes the full tessellation with the given
		        // options.
		        if (tessSettings.UseGraphicsTessellation)
                {
			        tessellations = DesignBody.Master.GetTessellation((ICollection<Face>)null);
			        if (tessellations == null)
			        {
				        Logger.Warning(Document, "Graphics tessellation failed for '{0}', falling back onto full tessellation", Name);
			        }
		        }

		        if (tessellations == null)
		        {
			        tessellations = DesignBody.Master.Shape.GetTessellation((ICollection<Face>)null, tessSettings.TessellationOptions);
		        }

		        if (tessellations != null)
		        {
			        // Only the dictionary values are kept, so the Face keys, and with them any
			        // pairing of a tessellation to its face, are dropped here.
			        faceTessellations = new List<DesignBodyFaceTessellation>(tessellations
				        .Values
				        .Select(f => new DesignBodyFaceTessellation(f.Facets, f.Vertices)));
		        }
	        }
	        else if (IsDesignMesh && DesignMesh.Master.IsValid())
	        {
		        // Each mesh face becomes one triangle: facet indices 0, 1 and 2 refer to the first
		        // three vertices added below, and every vertex takes the face normal and a UV of
		        // PointUV.Origin.
		        foreach (MeshFace meshFace in DesignMesh.Master.Shape.Faces)
		        {
			        DesignBodyFaceTessellation faceTessellation = new DesignBodyFaceTessellation();
			        faceTessellation.Facets.Add(new Facet(0, 1, 2));

			        foreach (MeshVertex vertex in meshFace.Vertices)
			        {
				        faceTessellation.Vertices.Add(new PositionNormalTextured(vertex.Position, meshFace.Normal, PointUV.Origin));
			        }

			        faceTessellations.Add(faceTessellation);
		        }
	        }

	        return faceTessellations;
        }

        public System.Drawing.Color? GetColor(IAppearanceContext context = null)
        {
            if (IsDesignBody && DesignBody.Master.IsValid())
                return DesignBody.Master.GetColor(context);

            if (IsDesignMesh && DesignMesh.Master.IsValid())
                return DesignMesh.Master.GetColor(context);

            return null;
        }

        public void SetColor(IAppearanceContext context, System.Drawing.Color color)
        {
            if (IsDesignBody && DesignBody.Master.IsValid())
                DesignBody.Master.SetColor(context, color);
            else if (IsDesignMesh && DesignMesh.Master.IsValid())
                DesignMesh.Master.SetColor(context, color);
        }

        /// <summary>
        /// Determines if the shape is closed space
        /// </summary>
        /// <returns>
        /// True if the shape is closed space; false otherwise
        /// </returns>
        public bool IsClosed()
        {
            if (IsDesignBody && DesignBody.Master.IsValid())
	        {
		        return DesignBody.Master.Shape.IsClosed;
	        }
	        else if (IsDesignMesh && DesignMesh.Master.IsValid())
	        {
		        return DesignMesh.Master.Shape.IsClosed;
	        }

	        return false;
        }

        /// <summary>
        /// Manually disposing DesignBodies is dangerous: body1 is mapped to body2 and body1 is disposed but body2
        /// still points to body1 even after body1 destroyed.
        /// So keep another (safer) alive copy. Hope body1 has graphics information
        /// </summary>
        public void KeepAlive(bool keepAlive)
        {
            if (IsDesignBody)
                Api.KeepAlive(DesignBody, keepAlive);
            else if (IsDesignMesh)
                Api.KeepAlive(DesignMesh, keepAlive);
        }

        /// <summary>
        /// The moniker is resolved as a body first; if that conversion gives null the same string
        /// is resolved as a mesh.
        /// </summary>
        public static DesignBodyMesh ConvertMoniker(string moniker, Document document)
        {
            DesignBodyMesh convertedDBM = ConversionUtils.ConvertMoniker<IDesignBody>(moniker, document, true).ToDesignBodyMesh();

            if (convertedDBM == null)
            {
                convertedDBM = ConversionUtils.ConvertMoniker<IDesignMesh>(moniker, document, true).ToDesignBodyMesh();
            }

            return convertedDBM;
        }

        /// <summary>
        /// Two bodies are equal when they are the same reference or when their original bodies (or
        /// the bodies themselves if Original is null) share a Master. Two meshes must be the same
        /// reference. A body compared with a mesh falls to base.Equals, which compares references.
        /// </summary>
        public override bool Equals(object obj)
        {
            DesignBodyMesh other = obj as DesignBodyMesh;
            if (other == null)
                return false;

            if (IsDesignBody && other.IsDesignBody)
            {
                if (DesignBody == other.DesignBody)
                    return true;

                // some imported bodies are mapped to the same Master object
                IDesignBody originalBody = DesignBody.Original ?? DesignBody;
                IDesignBody originalOtherBody = other.DesignBody.Original ?? other.DesignBody;
                return originalBody.Master == originalOtherBody.Master;
            }

            if (IsDesignMesh && other.IsDesignMesh)
                return DesignMesh == other.DesignMesh;

            return base.Equals(other);
        }

        /// <summary>
        /// Keeps the Equals contract: bodies hash on the same original Master that Equals compares,
        /// and a null master hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (IsDesignBody)
            {
                // hash on the Master of the original body so that bodies considered equal share a hash
                IDesignBody originalBody = DesignBody.Original ?? DesignBody;
                return originalBody.Master?.GetHashCode() ?? 0;
            }

            if (IsDesignMesh)
                return DesignMesh.GetHashCode();

            return base.GetHashCode();
        }

        /// <summary>
        /// Recognises a rectangular box and returns its half extents with a transform built from
        /// the edge directions and the vertex centroid, or null when any test fails.
        /// </summary>
        public MeshUtils.Box AsBox()
        {
            var faces = Faces;
            var edges = Edges;
            var vertices = Vertices;
            // A box has 8 vertices and either 6 body faces or 12 mesh faces, two triangles per
            // side.
            if (vertices.Count != 8 || (IsDesignBody && faces.Count != 6) || (IsDesignMesh && faces.Count != 12))
            {
                return null;
            }

            // Every pair of adjacent faces must have perpendicular normals or identical normals;
            // identical ones occur between the two triangles of one mesh side. A face without a
            // frame also rejects the shape.
            foreach (DesignBodyMeshFace face1 in faces)
            {
                foreach (DesignBodyMeshFace face2 in face1.AdjacentFaces)
                {
                    if (face1.Frame.HasValue && face2.Frame.HasValue
                        && (face1.Frame.Value.DirZ.IsPerpendicular(face2.Frame.Value.DirZ)
                            || face1.Frame.Value.DirZ == face2.Frame.Value.DirZ))
                    {
                        continue;
                    }
                    return null;
                }
            }

            // The centroid is the mean of the 8 corners; for corners spanning 0 to 2, 0 to 4 and 0
            // to 6 it is (1, 2, 3).
            double centerX = 0, centerY = 0, centerZ = 0;
            foreach (var vertex in vertices)
            {
                centerX += vertex.X;
                centerY += vertex.Y;
                centerZ += vertex.Z;
            }

            centerX /= 8;
            centerY /= 8;
            centerZ /= 8;

            List<SpaceClaim.Api.V251.Geometry.Vector> edgeVectors = new List<SpaceClaim.Api.V251.Geometry.Vector>();
            // Edges between two faces with the same normal are the diagonals splitting a mesh side
            // into triangles, so they are skipped.
            foreach (var edge in edges)
            {
                if (edge.Faces.Count == 2
                    && edge.Faces[0].Frame.HasValue && edge.Faces[1].Frame.HasValue
                    && edge.Faces[0].Frame.Value.DirZ == edge.Faces[1].Frame.Value.DirZ)
                {
                    continue;
                }
                SpaceClaim.Api.V251.Geometry.Vector mdbVector = edge.StartPoint - edge.EndPoint;

                bool exists = false;
                // An edge direction is recorded once, whether it runs the same way or the opposite
                // way as a stored vector; parallel box edges have equal length, so the difference
                // or the sum is zero.
                foreach (var oldVector in edgeVectors)
                {
                    if (Accuracy.LengthIsZero((oldVector - mdbVector).Magnitude) || Accuracy.LengthIsZero((oldVector + mdbVector).Magnitude))
                    {
                        exists = true;
                        break;
                    }
                }

                if (exists == false)
                {
                    edgeVectors.Add(mdbVector);
                }
            }

            // A box has exactly three distinct edge directions; a fourth, such as a parallel edge
            // of a different length, rejects the shape.
            if (edgeVectors.Count != 3)
            {
                return null;
            }

            // Half extents come from the edge lengths; edges of 2, 4 and 6 give 1, 2 and 3. They
            // are read before the vectors below are normalised.
            double sizeX = edgeVectors[0].Magnitude / 2,
                sizeY = edgeVectors[1].Magnitude / 2,
                sizeZ = edgeVectors[2].Magnitude / 2;

            edgeVectors[0] /= edgeVectors[0].Magnitude;
            edgeVectors[1] /= edgeVectors[1].Magnitude;
            // The third axis is rebuilt as the cross product of the first two unit vectors, so the
            // frame is right-handed whichever way the third edge pointed.
            edgeVectors[2] = SpaceClaim.Api.V251.Geometry.Vector.Cross(edgeVectors[0], edgeVectors[1]);

            // This vector holds the half extents, not a position; the centroid goes into the
            // translation row of the transform.
            SpaceClaim.Api.V251.Geometry.Vector center = SpaceClaim.Api.V251.Geometry.Vector.Create(sizeX, sizeY, sizeZ);
            // Rows one to three are the unit axes and row four is the centroid with 1.0, the
            // row-vector affine layout.
            agx.AffineMatrix4x4 transform = new agx.AffineMatrix4x4(edgeVectors[0][0], edgeVectors[0][1], edgeVectors[0][2],
                0.0, edgeVectors[1][0], edgeVectors[1][1], edgeVectors[1][2], 0.0, edgeVectors[2][0], edgeVectors[2][1],
                edgeVectors[2][2], 0.0, centerX, centerY, centerZ, 1.0);

            return new MeshUtils.Box(center, transform);
        }

        /// <summary>
        /// Only a single-face shape whose face is recognised as a sphere qualifies; its radius and
        /// frame origin are passed on.
        /// </summary>
        public MeshUtils.Sphere AsSphere()
        {
            if (Faces.Count == 1)
            {
                Sphere mdbSphere = Faces[0].AsSphere();
                if (mdbSphere != null)
                {
                    return new MeshUtils.Sphere(mdbSphere.Radius, mdbSphere.Frame.Origin);
                }
            }
            return null;
        }

        /// <summary>
        /// A cylinder is accepted as three faces and two edges: one cylindrical face and two planar
        /// caps perpendicular to its axis.
        /// </summary>
        public MeshUtils.Cylinder AsCylinder()
        {
            var faces = Faces;
            var edges = Edges;

            if (faces.Count != 3)
            {
                return null;
            }

            if (edges.Count != 2)
            {
                return null;
            }

            // A second cylindrical face rejects the shape; a face that is neither cylinder nor
            // plane is ignored here but then leaves fewer than two planes.
            Cylinder mdbCylinder = null;
            List<Plane> mdbPlanes = new List<Plane>();
            foreach (DesignBodyMeshFace face in Faces)
            {
                Cylinder mdbCylinderFace = face.AsCylinder();
                Plane mdbPlaneFace = face.AsPlane();

                if (mdbCylinderFace != null)
                {
                    if (mdbCylinder != null)
                    {
                        return null;
                    }
                    mdbCylinder = mdbCylinderFace;
                }
                else if (mdbPlaneFace != null)
                {
                    mdbPlanes.Add(mdbPlaneFace);
                }
            }

            if (mdbCylinder == null || mdbPlanes.Count != 2)
            {
                return null;
            }

            // Each cap normal must be parallel to the axis, and the two caps parallel to each
            // other.
            foreach (Plane mdbPlane in mdbPlanes)
            {
                if (!mdbPlane.Frame.DirZ.IsParallel(mdbCylinder.Axis.Direction))
                {
                    return null;
                }
            }

            if (!mdbPlanes[0].Frame.DirZ.IsParallel(mdbPlanes[1].Frame.DirZ))
            {
                return null;
            }

            // The height is the distance between the points where the axis meets the two cap
            // planes; their midpoint is the centre.
            Point[] points = new Point[2];
            for (int i = 0; i < 2; i++)
            {
                if (!mdbPlanes[i].TryIntersectLine(mdbCylinder.Axis, out points[i]))
                {
                    return null;
                }
            }

            var height = (points[1] - points[0]).Magnitude;

            Vector[] edgeVectors = new Vector[3];
            edgeVectors[0] = mdbCylinder.Axis.Direction.UnitVector;
            Vector edgeOrtho;
            // The helper axis is chosen away from the cylinder axis: x when the axis has |X| below
            // 0.5, otherwise y, whose cross product with the axis then has length at least 0.5.
            if (Math.Abs(edgeVectors[0].X) < 0.5)
            {
                edgeOrtho = Vector.Create(1, 0, 0);
            }
            else
            {
                edgeOrtho = Vector.Create(0, 1, 0);
            }
            // For axis (0,0,1) the helper is (1,0,0), so the second vector is (0,1,0) and the
            // third is (-1,0,0).
            edgeVectors[1] = Vector.Cross(edgeVectors[0], edgeOrtho);
            edgeVectors[1] /= edgeVectors[1].Magnitude;
            edgeVectors[2] = Vector.Cross(edgeVectors[0], edgeVectors[1]);
            
            Vector center = 0.5 * (points[0].Vector + points[1].Vector);
            // The transform's y row is the cylinder axis; its rows are (e1, e0, -e2), and since e1
            // × e0 = -e2 the frame stays right-handed, giving x (0,1,0), y (0,0,1) and z (1,0,0)
            // in the example above.
            agx.AffineMatrix4x4 transform = new agx.AffineMatrix4x4(edgeVectors[1][0], edgeVectors[1][1], edgeVectors[1][2], 0.0,
                edgeVectors[0][0], edgeVectors[0][1], edgeVectors[0][2], 0.0,
                -edgeVectors[2][0], -edgeVectors[2][1], -edgeVectors[2][2], 0.0,
                center.X, center.Y, center.Z, 1.0);
            return new MeshUtils.Cylinder(mdbCylinder.Radius, height, transform);
        }

        /// <summary>
        /// Primitives are tried as sphere, box, then cylinder, and the first match wins; a shape
        /// that matches none becomes a tessellated mesh.
        /// </summary>
        public MeshUtils.IToAgxShape CreateShape(TessellationSettings tessSettings)
        {
            var sphere = AsSphere();
            if (sphere != null)
            {
                return sphere;
            }

            var box = AsBox();
            if (box != null)
            {
                return box;
            }

            var cylinder = AsCylinder();
            if (cylinder != null)
            {
                return cylinder;
            }

            return GetShapeAsMesh(tessSettings);
        }

        /// <summary>
        /// Timed and logged under the body's name; the tessellation settings pass straight to
        /// GetTessellation, and its face list, possibly empty, becomes the mesh.
        /// </summary>
        public MeshUtils.Mesh GetShapeAsMesh(TessellationSettings tessSettings)
        {
            using (new TimedLog(Document, "GetShapeAsMesh: '{0}'", Name))
            {
                // Get face tessellations (fall back on full tessellations if something goes wrong with graphics tessellation)
                var faceTessellations = GetTessellation(tessSettings);

                if (faceTessellations == null)
                    return null;

                return new MeshUtils.Mesh(faceTessellations);
            }
        }

    }

}
