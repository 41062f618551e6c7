using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Modeler;
using SpaceClaim.Api.V251.Geometry;

namespace SelsaTo
{
    /// <summary>
    /// Represents a Mesh Edge or Design Body Edge. Similar to an Enum, either the MeshEdge or BodyEdge field has a value 
    /// and provides a common interface to Body Edge and Mesh Edge functionalities.
    /// </summary>
    public class DesignBodyMeshEdge
    {
        /// <summary>
        /// Exactly one of these two fields is set, by the constructor used. If neither is set,
        /// every member falls back to an empty list or the origin.
        /// </summary>
        private IDesignEdge      m_bodyEdge;
        private MeshEdge         m_meshEdge;

        /// <summary>
        /// Creates a DesignBodyMeshEdge with a Body Edge namespace.
        /// </summary>
        /// <param name="bodyEdge">meshEdge is set to null</param>
        public DesignBodyMeshEdge(IDesignEdge bodyEdge)
        {
            m_bodyEdge = bodyEdge;
        }

        /// <summary>
        /// Creates a DesignBodyMeshEdge with a Mesh Edge namespace.
        /// </summary>
        /// <param name="meshEdge">bodyEdge is set to null</param>
        public DesignBodyMeshEdge(MeshEdge meshEdge)
        {
            m_meshEdge = meshEdge;
        }

        /// <summary>
        /// Body Edge namespace. Will be null if meshEdge is set.
        /// </summary>
        public IDesignEdge BodyEdge => m_bodyEdge;

        /// <summary>
        /// Mesh Edge namespace. Will be null if bodyEdge is set.
        /// </summary>
        public MeshEdge MeshEdge => m_meshEdge;

        /// <summary>
        /// True if bodyEdge is set.
        /// </summary>
        public bool IsBodyEdge => BodyEdge != null;

        /// <summary>
        /// True if meshEdge is set.
        /// </summary>
        public bool IsMeshEdge => MeshEdge != null;

        /// <summary>
        /// Faces adjacent to this edge.
        /// </summary>
        public IList<DesignBodyMeshFace> Faces
        {
            get
            {
                // The faces are taken from the master edge, so they are master faces, not faces of
                // this occurrence.
                if (IsBodyEdge)
                    return new List<DesignFace>(BodyEdge.Master.Faces).Select(v => v.ToDesignBodyMeshFace()).ToList();
                if (IsMeshEdge)
                    return (new List<MeshFace>(MeshEdge.Faces)).Select(v => v.ToDesignBodyMeshFace()).ToList();
                return new List<DesignBodyMeshFace>();
            }
        }

        /// <summary>
        /// Vertices that form the edge.
        /// </summary>
        public IList<DesignBodyMeshVertex> Vertices
        {
            get
            {
                // The vertices are this edge's two ends; a closed edge yields its single vertex once.
                if (IsBodyEdge)
                    return (new List<Vertex> { BodyEdge.Master.Shape.StartVertex, BodyEdge.Master.Shape.EndVertex }).Distinct().Select(v => v.ToDesignBodyMeshVertex()).ToList();
                if (IsMeshEdge)
                    return (new List<MeshVertex>(MeshEdge.Vertices)).Select(v => v.ToDesignBodyMeshVertex()).ToList();
                return new List<DesignBodyMeshVertex>();
            }
        }

        /// <summary>
        /// Start point of the edge.
        /// </summary>
        public Point StartPoint
        {
            get
            {
                if (IsBodyEdge)
                    return BodyEdge.Master.Shape.StartPoint;
                // The first mesh vertex is taken as the start. If the edge has no vertices, the
                // origin is returned.
                if(IsMeshEdge && MeshEdge.Vertices.Count >= 1)
                    return MeshEdge.Vertices[0].Position;
                return Point.Origin;
            }
        }

        /// <summary>
        /// End point of the edge.
        /// </summary>
        public Point EndPoint
        {
            get
            {
                if (IsBodyEdge)
                    return BodyEdge.Master.Shape.EndPoint;
                // The second mesh vertex is taken as the end. If the edge has fewer than two
                // vertices, the origin is returned.
                if (IsMeshEdge && MeshEdge.Vertices.Count >= 2)
                    return MeshEdge.Vertices[1].Position;
                return Point.Origin;
            }
        }

        /// <summary>
        /// Checks if the Body Edge or Mesh Edge is considered equal. Only one can be set.
        /// </summary>
        /// <param name="obj">A DesignBodyMeshEdge</param>
        /// <returns>True if Body Edges or Mesh Edges are equal</returns>
        /// <remarks>The only other way of checking Body Edges is reference equality which would be a lot slower, especially on large models.</remarks>
        public override bool Equals(object obj)
        {
            if (!(obj is DesignBodyMeshEdge edge))
                return false;

            if (IsBodyEdge && edge.IsBodyEdge)
            {
                // Reference equality is checked first. This avoids resolving the originals.
                if (BodyEdge == edge.BodyEdge)
                    return true;

                // An occurrence is resolved to its original so that its master can be compared
                // with the other edge's master.
                IDesignEdge e1 = BodyEdge.Original == null ? BodyEdge : (IDesignEdge)BodyEdge.Original;
                IDesignEdge e2 = edge.BodyEdge.Original == null ? edge.BodyEdge : (IDesignEdge)edge.BodyEdge.Original;

                return e1.Master == e2.Master;
            }

            if (IsMeshEdge && edge.IsMeshEdge)
                return MeshEdge == edge.MeshEdge;

            // A mixed body and mesh pair, or an unset pair, falls back to reference equality of
            // the wrappers.
            return base.Equals(edge);
        }

        public override int GetHashCode()
        {
            // This hashes the master of the resolved original, matching Equals.
            if (IsBodyEdge)
                return (BodyEdge.Original == null ? BodyEdge : (IDesignEdge)BodyEdge.Original).Master.GetHashCode();
            if (IsMeshEdge)
                return MeshEdge.GetHashCode();

            return base.GetHashCode();
        }
    }
}
