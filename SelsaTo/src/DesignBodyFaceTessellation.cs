/*
 * Pairs a facet collection with a vertex list so the tessellation data can be passed around as one
 * object; both fields are public and can be replaced.
 */
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Modeler;
using System.Collections.Generic;

namespace SelsaTo
{
    public class DesignBodyFaceTessellation
    {
        public ICollection<Facet> Facets = new List<Facet>();
        public IList<PositionNormalTextured> Vertices = new List<PositionNormalTextured>();

        public DesignBodyFaceTessellation()
        {
        }

        /// <summary>
        /// Keeps the caller's collections themselves rather than copies, so later changes made
        /// through either reference show up in both.
        /// </summary>
        public DesignBodyFaceTessellation(ICollection<Facet> facets, IList<PositionNormalTextured> vertices)
        {
            this.Facets = facets;
            this.Vertices = vertices;
        }
    }
}
