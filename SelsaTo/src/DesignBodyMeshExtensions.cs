using System.Collections.Generic;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Modeler;

namespace SelsaTo
{
    /// <summary>
    /// Conversions from the host's bodies, meshes and their topology to the add-in's
    /// DesignBodyMesh types, which treat a solid body and a mesh alike. A null source gives null.
    /// </summary>
    public static class DesignBodyMeshExtensions
    {
        public static DesignBodyMesh ToDesignBodyMesh(this IDesignBody designBody)
        {
            return designBody == null ? null : new DesignBodyMesh(designBody);
        }

        public static DesignBodyMesh ToDesignBodyMesh(this IDesignMesh designMesh)
        {
            return designMesh == null ? null : new DesignBodyMesh(designMesh);
        }

        /// <summary>
        /// The body or mesh the object is; null for any other object.
        /// </summary>
        public static DesignBodyMesh ToDesignBodyMesh(this IDocObject docObject)
        {
            if (docObject is IDesignBody designBody)
            {
                return designBody.ToDesignBodyMesh();
            }
            return (docObject as IDesignMesh).ToDesignBodyMesh();
        }

        /// <summary>
        /// The body or mesh the object belongs to, such as the body of a face or edge; null when
        /// it belongs to none.
        /// </summary>
        public static DesignBodyMesh GetAncestorDesignBodyMesh(this IDocObject docObject)
        {
            if (docObject == null)
            {
                return null;
            }
            return docObject.GetAncestor<IDesignBody>().ToDesignBodyMesh() ?? docObject.GetAncestor<IDesignMesh>().ToDesignBodyMesh();
        }

        public static DesignBodyMeshFace ToDesignBodyMeshFace(this IDesignFace face)
        {
            return face == null ? null : new DesignBodyMeshFace(face);
        }

        public static DesignBodyMeshFace ToDesignBodyMeshFace(this MeshFace face)
        {
            return face == null ? null : new DesignBodyMeshFace(face);
        }

        public static DesignBodyMeshEdge ToDesignBodyMeshEdge(this IDesignEdge edge)
        {
            return edge == null ? null : new DesignBodyMeshEdge(edge);
        }

        public static DesignBodyMeshEdge ToDesignBodyMeshEdge(this MeshEdge edge)
        {
            return edge == null ? null : new DesignBodyMeshEdge(edge);
        }

        public static DesignBodyMeshVertex ToDesignBodyMeshVertex(this Vertex vertex)
        {
            return vertex == null ? null : new DesignBodyMeshVertex(vertex);
        }

        public static DesignBodyMeshVertex ToDesignBodyMeshVertex(this MeshVertex vertex)
        {
            return vertex == null ? null : new DesignBodyMeshVertex(vertex);
        }

        /// <summary>
        /// The bodies and meshes directly in the component's part, not those of its
        /// subcomponents.
        /// </summary>
        public static ICollection<DesignBodyMesh> BodyMeshes(this IComponent component)
        {
            return component.Content.BodyMeshes();
        }

        /// <summary>
        /// The bodies and meshes directly in the part, bodies first, not those of its components.
        /// </summary>
        public static ICollection<DesignBodyMesh> BodyMeshes(this IPart part)
        {
            List<DesignBodyMesh> bodyMeshes = new List<DesignBodyMesh>();
            foreach (IDesignBody designBody in part.Bodies)
            {
                bodyMeshes.Add(new DesignBodyMesh(designBody));
            }
            foreach (IDesignMesh designMesh in part.Meshes)
            {
                bodyMeshes.Add(new DesignBodyMesh(designMesh));
            }
            return bodyMeshes;
        }
    }
}
