/*
 * Turns OBJ mesh text into a flat-shaded SpaceClaim display mesh. The agxIO reader parses the text
 * into vertex and index arrays, and each triangle is then rebuilt with its own three vertices, all
 * carrying the face normal, before MeshPrimitive.CreateFacets builds the primitive. Each stage is
 * timed and logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using SelsaTo.Gui;


namespace SelsaTo
{
	public class MeshReader
	{

		/// <summary>
		/// One parser instance, created in the constructor and reused for every call.
		/// </summary>
		private agxIO.MeshReader m_meshReader = null;

		public MeshReader()
		{
			m_meshReader = new agxIO.MeshReader();
		}
		public MeshPrimitive CreateGraphicsFromObj( string meshString, double scaleFactor )
		{
			using (var scopeLog = new ScopeLogger(null, LogLevel.Info, "CreateGraphicsFromObj"))
			{
				uint numTriangles;
				using (var scopedTimer = new TimedLog(null, LogLevel.Info, "m_meshReader.readString"))
					numTriangles = m_meshReader.readString(meshString, agxIO.FileExtension.FileType.OBJ);
				// Text that yields no triangles returns null instead of an empty primitive.
				if (numTriangles == 0)
					return null;
					
				var positionNormals = new List<PositionNormal>();
				var facets = new List<Facet>();
				agx.Vec3Vector vertices = m_meshReader.getVertices();
				agx.UInt32Vector indices = m_meshReader.getIndices();
				// Exactly one facet is added per triangle, so reserving the capacity avoids
				// regrowth.
				facets.Capacity = (int)numTriangles;
				using (var scopedTimer = new TimedLog(null, LogLevel.Info, "MeshPrimitive.ConvertingData - Num Vertices: " + vertices.Count + " Num Indices: " + indices.Count + " Num triangles: " + numTriangles ))
				{
					for( int t=0; t<numTriangles; t++ )
					{
						// Indices come in groups of three per triangle, and the scale is applied
						// before conversion to SpaceClaim points.
						Point p0 = ConversionUtils.ToPoint( vertices[(int)(indices[3*t+0])] * scaleFactor);
						Point p1 = ConversionUtils.ToPoint( vertices[(int)(indices[3*t+1])] * scaleFactor);
						Point p2 = ConversionUtils.ToPoint( vertices[(int)(indices[3*t+2])] * scaleFactor);
						// The face normal follows the winding p0, p1, p2 by the right-hand rule;
						// all three corners share it, which gives flat shading.
						Direction n = Vector.Cross(p1 - p0, p2 - p0).Direction;
						positionNormals.Add( new PositionNormal( p0, n ) );
						positionNormals.Add( new PositionNormal( p1, n ) );
						positionNormals.Add( new PositionNormal( p2, n ) );
						// Vertices are never shared: triangle t owns entries 3t to 3t+2, so
						// triangle 2 uses positions 6, 7 and 8 and the facet (6, 7, 8).
						facets.Add(new Facet(3*t + 0, 3 * t + 1, 3 * t + 2));
					}
					// Confirms that the reader's vertex and index counts are the same as when they
					// were first read.
					Trace.Assert(m_meshReader.getVertices().Count == vertices.Count && m_meshReader.getIndices().Count == indices.Count);
				}
				// The facet indices refer to positionNormals by position, so the two lists must be
				// passed together as built.
				using (var scopedTimer = new TimedLog(null, LogLevel.Info, "MeshPrimitive.CreateFacets"))
					return MeshPrimitive.CreateFacets( positionNormals, facets );
			}
		}
	}
}
