using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;

namespace SelsaTo
{
    /// <summary>
    /// Represents a Mesh Vertex or Design Body Vertex. Similar to an Enum, either the MeshVertex or BodyVertex field has a value 
    /// and provides a common interface to Body Vertex and Mesh Vertex functionalities.
    /// </summary>
    public class DesignBodyMeshVertex
    {
        /// <summary>
        /// Exactly one of these two fields is set, by the constructor used. If neither is set, the
        /// position falls back to the origin.
        /// </summary>
        private Vertex    m_bodyVertex;
        private MeshVertex m_meshVertex;

        /// <summary>
        /// Creates a DesignBodyMeshVertex with a Body Vertex namespace.
        /// </summary>
        /// <param name="bodyVertex">meshVertex is set to null</param>
        public DesignBodyMeshVertex(Vertex bodyVertex)
        {
            m_bodyVertex = bodyVertex;
        }

        /// <summary>
        /// Creates a DesignBodyMeshVertex with a Mesh Vertex namespace.
        /// </summary>
        /// <param name="meshVertex">bodyVertex is set to null</param>
        public DesignBodyMeshVertex(MeshVertex meshVertex)
        {
            m_meshVertex = meshVertex;
        }

        /// <summary>
        /// Gets the Body Vertex. Will be null of meshVertex is set.
        /// </summary>
        public Vertex BodyVertex => m_bodyVertex;

        /// <summary>
        /// Gets the Mesh Vertex. Will be null of bodyVertex is set.
        /// </summary>
        public MeshVertex MeshVertex => m_meshVertex;

        /// <summary>
        /// True if bodyVertex is set.
        /// </summary>
        public bool IsBodyVertex => (BodyVertex != null);

        /// <summary>
        /// True if meshVertex is set.
        /// </summary>
        public bool IsMeshVertex => MeshVertex != null;

        /// <summary>
        /// Gets the position of the vertex.
        /// </summary>
        public Point  Position
        {
            get
            {
                if (IsBodyVertex)
                    return BodyVertex.Position;
                if (IsMeshVertex)
                    return MeshVertex.Position;
                // A wrapper with neither vertex set reports the origin, so it cannot be told apart
                // from a real vertex at the origin by position.
                return Point.Origin;
            }
        }

        /// <summary>
        /// Gets the X coordinate of the Position.
        /// </summary>
        public double X => Position.X;

        /// <summary>
        /// Gets the Y coordinate of the Position.
        /// </summary>
        public double Y => Position.Y;

        /// <summary>
        /// Gets the Z coordinate of the Position.
        /// </summary>
        public double Z => Position.Z;

        /// <summary>
        /// Checks if the Body Vertex or Mesh Vertex is considered equal. Only one can be set.
        /// </summary>
        /// <param name="obj">A DesignBodyMeshVertex</param>
        /// <returns>True if Body Vertices or Mesh Vertices are equal</returns>
        /// <remarks>The only other way of checking Body Vertices is reference equality which would be slower, however possibly saves precision in the Mesh case</remarks>
        public override bool Equals(object obj)
        {
            if (!(obj is DesignBodyMeshVertex vertex))
                return false;

            // Vertices are compared by reference only, not through originals or masters, and not
            // by position.
            if (this.IsBodyVertex && vertex.IsBodyVertex)
                return this.BodyVertex == vertex.BodyVertex;

            if (this.IsMeshVertex && vertex.IsMeshVertex)
                return this.MeshVertex == vertex.MeshVertex;

            // A mixed body and mesh pair, or an unset pair, falls back to reference equality of
            // the wrappers.
            return base.Equals(vertex);
        }

        public override int GetHashCode()
        {
            // The hash follows the wrapped vertex, which matches the reference equality used in
            // Equals.
            if (IsBodyVertex)
                return BodyVertex.GetHashCode();
            if (IsMeshVertex)
                return MeshVertex.GetHashCode();

            return base.GetHashCode();
        }
    }
}
