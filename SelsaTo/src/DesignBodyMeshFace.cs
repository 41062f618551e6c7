using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using System.Collections.Generic;
using System.Linq;

namespace SelsaTo
{
    /// <summary>
    /// Represents a Mesh Face or Design Body Face. Similar to an Enum, either the MeshFace or BodyFace field has a value 
    /// and provides a common interface to Body Face and Mesh Face functionalities.
    /// </summary>
    public class DesignBodyMeshFace
    {
        /// <summary>
        /// Exactly one of these two fields is set, by the constructor used. If neither is set,
        /// every member falls back to an empty list, null, an empty string or the origin.
        /// </summary>
        private IDesignFace      m_bodyFace;
        private MeshFace         m_meshFace;

        /// <summary>
        /// Creates a DesignBodyMeshFace with a Body Face namespace.
        /// </summary>
        /// <param name="bodyFace">meshFace is set to null</param>
        public DesignBodyMeshFace(IDesignFace bodyFace)
        {
            m_bodyFace = bodyFace;
        }

        /// <summary>
        /// Creates a DesignBodyMeshFace with a Mesh Face namespace.
        /// </summary>
        /// <param name="meshFace">bodyFace is set to null</param>
        public DesignBodyMeshFace(MeshFace meshFace)
        {
            m_meshFace = meshFace;
        }

        /// <summary>
        /// Body Face namespace. Will be null if meshFace is set.
        /// </summary>
        public IDesignFace BodyFace => m_bodyFace;

        /// <summary>
        /// Mesh Face namespace. Will be null if bodyFace is set.
        /// </summary>
        public MeshFace MeshFace => m_meshFace;

        /// <summary>
        /// True if bodyFace is set.
        /// </summary>
        public bool IsBodyFace => BodyFace != null;

        /// <summary>
        /// True if meshFace is set.
        /// </summary>
        public bool IsMeshFace => MeshFace != null;

        /// <summary>
        /// Returns bodyFace if set. Otherwise returns null.
        /// </summary>
        public IDocObject DocObject => IsBodyFace ? BodyFace : null;

        /// <summary>
        /// Mesh faces have no moniker, so both the mesh case and the unset case give an empty
        /// string.
        /// </summary>
        public string MonikerString => IsBodyFace ? BodyFace.Moniker.ToString() : IsMeshFace ? "" : "";

        /// <summary>
        /// Gets the vertices that form the face.
        /// </summary>
        public IList<DesignBodyMeshVertex> Vertices
        {
            get
            {
                // The vertices are the ends of the master face's bounding edges, each listed once.
                if(IsBodyFace)
                    return BodyFace.Master.Shape.Edges.SelectMany(e => new[] { e.StartVertex, e.EndVertex }).Distinct().Select(v => v.ToDesignBodyMeshVertex()).ToList();
                if (IsMeshFace)
                    return (new List<MeshVertex>(MeshFace.Vertices)).Select(v => v.ToDesignBodyMeshVertex()).ToList();
                return new List<DesignBodyMeshVertex>();
            }
        }

        /// <summary>
        /// Gets the faces adjacent to this face.
        /// </summary>
        public IList<DesignBodyMeshFace> AdjacentFaces
        {
            get
            {
                if (IsBodyFace)
                    return (new List<IDesignFace>(BodyFace.AdjacentFaces)).Select(f => f.ToDesignBodyMeshFace()).ToList();
                if (IsMeshFace)
                    return (new List<MeshFace>(MeshFace.AdjacentFaces)).Select(f => f.ToDesignBodyMeshFace()).ToList();
                return new List<DesignBodyMeshFace>();
            }
        }

        public Frame? Frame
        {
            get
            {
                // Only planar body faces have a frame. Any other surface type falls through to
                // null.
                if (IsBodyFace && ((IHasTrimmedSurface)BodyFace).Shape.Geometry is Plane)
                    return ((Plane)((IHasTrimmedSurface)BodyFace).Shape.Geometry).Frame;
                // A mesh face's frame sits at its centroid, oriented by its normal. For a face
                // that is not a triangle, the origin is used as the centre.
                if (IsMeshFace)
                    return SpaceClaim.Api.V251.Geometry.Frame.Create(CalculateFaceCenter(), MeshFace.Normal);

                return null;
            }
        }

        /// <summary>
        /// Avoids garbage collector from reclaiming the objects stored in BodyFace and MeshFace.
        /// </summary>
        public void KeepAlive(bool keepAlive)
        {
            // This must be called with true before a wrapper is kept across API calls, and later
            // with false to release it.
            if (IsBodyFace)
                SpaceClaim.Api.V251.Api.KeepAlive(BodyFace, keepAlive);
            else if (IsMeshFace)
                SpaceClaim.Api.V251.Api.KeepAlive(MeshFace, keepAlive);
        }

        public static DesignBodyMeshFace ConvertMoniker(string moniker, Document document)
        {
            // The same conversion is tried a second time if the first gives null. Null is returned
            // if both attempts fail.
            DesignBodyMeshFace face = ConversionUtils.ConvertMoniker<IDesignFace>(moniker, document, true).ToDesignBodyMeshFace();
            if(face == null)
                face = ConversionUtils.ConvertMoniker<IDesignFace>(moniker, document, true).ToDesignBodyMeshFace();
            return face;
        }

        /// <summary>
        /// This is the centroid of exactly three vertices. For example, vertices at (0,0,0),
        /// (3,0,0) and (0,3,0) give (1,1,0). Any other vertex count returns the origin, not an
        /// average.
        /// </summary>
        public Point CalculateFaceCenter()
        {
            IList<DesignBodyMeshVertex> vertices = this.Vertices;
            if (vertices.Count == 3)
                return Point.Create((vertices[0].X + vertices[1].X + vertices[2].X) / 3.0, 
                      (vertices[0].Y + vertices[1].Y + vertices[2].Y) / 3.0,
                      (vertices[0].Z + vertices[1].Z + vertices[2].Z) / 3.0);
            else
                return Point.Origin;
        }

        /// <summary>
        /// Checks if the Body Face or Mesh Face is considered equal. Only one can be set.
        /// </summary>
        /// <param name="obj">A DesignBodyMeshFace</param>
        /// <returns>True if Body Faces or Mesh Faces are equal</returns>
        /// <remarks>The only other way of checking Body Faces is reference equality which would be a lot slower, especially on large models.</remarks>
        public override bool Equals(object obj)
        {
            if (!(obj is DesignBodyMeshFace face))
                return false;

            if (IsBodyFace && face.IsBodyFace)
            {
                // Reference equality is checked first. This avoids resolving the originals.
                if (BodyFace == face.BodyFace)
                    return true;

                // An occurrence is resolved to its original before the masters are compared, so
                // different occurrences of the same master face are treated as equal.
                IDesignFace f1 = BodyFace.Original == null ? BodyFace : (IDesignFace)BodyFace.Original;
                IDesignFace f2 = face.BodyFace.Original == null ? face.BodyFace : (IDesignFace)face.BodyFace.Original;

                return f1.Master == f2.Master;
            }

            if (IsMeshFace && face.IsMeshFace)
                return MeshFace == face.MeshFace;
            
            // A body face compared with a mesh face, or any pair with an unset side, falls back to
            // reference equality of the wrappers.
            return base.Equals(face);
        }

        public override int GetHashCode()
        {
            // This hashes the master of the original face, matching the comparison in Equals.
            if (IsBodyFace)
                return (BodyFace.Original == null ? BodyFace : (IDesignFace)BodyFace.Original).Master.GetHashCode();
            if (IsMeshFace)
                return MeshFace.GetHashCode();

            return base.GetHashCode();
        }

        public Sphere AsSphere()
        {
            // The geometry is taken from the master shape. This means it is in the master's
            // coordinates, not the occurrence's.
            if (IsBodyFace)
                return BodyFace.Master.Shape.Geometry as Sphere;

            return null;
        }

        public Cylinder AsCylinder()
        {
            if (IsBodyFace)
                return BodyFace.Master.Shape.Geometry as Cylinder;

            return null;
        }

        public Plane AsPlane()
        {
            if(IsBodyFace)
                return BodyFace.Master.Shape.Geometry as Plane;

            return null;
        }
    }
}
