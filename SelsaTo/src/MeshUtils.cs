/*
 * Turns tessellated design bodies into collision shapes for the simulation and caches them per
 * body. MeshBuffer maps each DesignBodyMesh to a ShapeInfo and rebuilds it when the geometry is
 * dirty, the tessellation settings differ or the body's update state changed. ShapeInfo holds
 * either a primitive (sphere, box, cylinder) or a Mesh of concatenated triangles. For a Mesh it
 * builds a Trimesh, optionally replaced by a convex shape, once in Prebuffer or on the first
 * GetShapeAndMatrix, then hands out shallow copies. Meshes over the vertex or face limit are
 * collected in BadShapes, which reports one warning for all of them; the file also holds export
 * flags with coupled values and a bounding-box graphic builder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SelsaTo
{
	public class BadShapes
	{
		/// <summary>
		/// A ConcurrentBag lets shapes be added from several threads without locking.
		/// </summary>
		private ConcurrentBag<ShapeInfo> m_badShapes = new ConcurrentBag<ShapeInfo>();

		public void AddTooLarge(ShapeInfo shape)
		{
			m_badShapes.Add(shape);
		}

		public int NrBadShapes { get { return m_badShapes.Count; } }

		/// <summary>
		/// Example: oversized shapes with 120 and 450 vertices give the text "120-450", while a
		/// single shape gives just its count. Bodies that are no longer valid still count toward
		/// the totals but are left out of the selection.
		/// </summary>
		public void WarnIfNeeded()
		{
			if (m_badShapes.Count == 0) return;

			var badObjects = new List<SpaceClaim.Api.V251.IDocObject>();
			int minVert = int.MaxValue, minTri = int.MaxValue;
			int maxVert = 0, maxTri = 0;
			foreach (var shape in m_badShapes)
			{
				var mesh = shape.Mesh;
				minVert = Math.Min(minVert, mesh.Vertices.Count);
				maxVert = Math.Max(maxVert, mesh.Vertices.Count);
				minTri = Math.Min(minTri, mesh.NumTriangles());
				maxTri = Math.Max(maxTri, mesh.NumTriangles());
				var body = shape.DesignBodyMesh;
				if (SpaceClaimUtils.IsValid(body)) badObjects.Add(body.DocObject);
			}
			var vertStr = minVert == maxVert ? minVert.ToString() : string.Format("{0}-{1}", minVert, maxVert);
			var triStr = minTri == maxTri ? minTri.ToString() : string.Format("{0}-{1}", minTri, maxTri);
			var warning = string.Format(SelsaTo.Properties.Resources.LargeShapes,
										m_badShapes.Count, vertStr, triStr);
			Logger.Warning(null, warning);
			// The attached action selects the collected bodies and runs LocateInTree; with no
			// valid bodies it does nothing.
			SpaceClaim.Api.V251.Application.ReportStatus(warning, SpaceClaim.Api.V251.StatusMessageType.Warning, new SpaceClaim.Api.V251.Task(() => {
				if (badObjects.Count > 0)
				{
					SpaceClaim.Api.V251.Window.ActiveWindow.ActiveContext.Selection = badObjects;
					SpaceClaim.Api.V251.Command.Execute("LocateInTree");
				}
			}));
		}
	}

	/// <summary>
	/// The flags are coupled: turning MergeGeometries on also turns MergeRenderData and
	/// OnlyVisibleOrWithCollision on, and turning MergeRenderData on turns
	/// OnlyVisibleOrWithCollision on. Turning a flag off never clears the flags it forced.
	/// </summary>
	[Serializable]
	public class AgxExportSettings
	{
		#region Variables

		private bool m_mergeRenderData = false;
		private bool m_recomputeTextureCoordinates = false;

		private bool m_mergeGeometries = false;

		#endregion

		#region Constructors

		internal AgxExportSettings()
		{
		}

		internal static AgxExportSettings CreateFromApplicationData()
		{
			var settings = ApplicationValues.AgxExportSettings;
			// Initializer order matters: OnlyVisibleOrWithCollision is assigned first, so a later
			// MergeRenderData or MergeGeometries of true overrides a stored false.
			return new AgxExportSettings
			{
				OnlyVisibleOrWithCollision = settings.OnlyVisibleOrWithCollision,
				MergeRenderData = settings.MergeRenderData,
				MergeGeometries = settings.MergeGeometries,
				RecomputeTextureCoordinates = settings.RecomputeTextureCoordinates
			};
		}

		internal AgxExportSettings(SelsaTo.Properties.Settings settings)
		{
			// Here OnlyVisibleOrWithCollision is assigned after MergeRenderData, so its stored
			// value wins unless MergeGeometries is true. Example: merge render data true,
			// export-only false, merge geometries false leaves OnlyVisibleOrWithCollision false.
			MergeRenderData = settings.ExportMergeRenderData;
			OnlyVisibleOrWithCollision = settings.ExportOnlyEnabledRigidBodies;
			MergeGeometries = settings.ExportMergeGeometries;
			RecomputeTextureCoordinates = settings.RecomputeTextureCoordinates;
		}

		#endregion

		#region Properties

		public bool MergeRenderData
		{
			get { return m_mergeRenderData; }
			set
			{
				m_mergeRenderData = value;
				if (m_mergeRenderData)
					OnlyVisibleOrWithCollision = true;
			}
		}

		public bool OnlyVisibleOrWithCollision { get; set; }

		public bool MergeGeometries
		{
			get { return m_mergeGeometries; }
			set
			{
				m_mergeGeometries = value;
				if (value == true)
				{
					// Writes the backing field directly, bypassing the MergeRenderData setter, so
					// OnlyVisibleOrWithCollision is set explicitly on the next line.
					m_mergeRenderData = true;
					OnlyVisibleOrWithCollision = true;
				}
			}
		}

		public bool MergeGeometriesEnabled { get { return true; } }

		/// <summary>
		/// These report whether a flag can still be changed on its own: false when another set flag
		/// already forces it on.
		/// </summary>
		public bool OnlyVisibleOrWithCollisionEnabled
		{
			get { return !MergeGeometries && !MergeRenderData; }
		}

		public bool MergeRenderDataEnabled { get { return !MergeGeometries; } }

		public bool RecomputeTextureCoordinates
		{
			get { return m_recomputeTextureCoordinates; }
			set
			{
				m_recomputeTextureCoordinates = value;
			}
		}

		#endregion
	}

	[Serializable]
	public class TessellationSettings
	{
		/// <summary>
		/// Uses graphics tessellation, a surface deviation of 1E-3, an angle deviation of π/12 (15
		/// degrees) and limits of one million vertices and one million faces.
		/// </summary>
		public static readonly TessellationSettings DefaultSettings = new TessellationSettings(true, new SpaceClaim.Api.V251.Modeler.TessellationOptions(1E-3, Math.PI / 12.0), 1000*1000, 1000*1000);
#pragma warning disable CS3001 // Argument type is not CLS-compliant
        /// <summary>
        /// Both names refer to the same object, so a change to its public fields shows through
        /// both.
        /// </summary>
        public static readonly TessellationSettings ExportSettings = DefaultSettings;
#pragma warning restore CS3001 // Argument type is not CLS-compliant

        public TessellationSettings(bool useGraphicsTessellation, SpaceClaim.Api.V251.Modeler.TessellationOptions to, uint maxVert, uint maxFaces)
		{
			UseGraphicsTessellation = useGraphicsTessellation;
			SurfaceDeviation = to.SurfaceDeviation;
			AngleDeviation = to.AngleDeviation;
			MaxAspectRatio = to.MaximumAspectRatio;
			MaxEdgeLength = to.MaximumEdgeLength;
			MaxVertices = maxVert;
			MaxFaces = maxFaces;
		}

		public bool UseGraphicsTessellation;

		// As taken from SpaceClaim.Api.V251.Modeler.TessellationOptions
		public double SurfaceDeviation;
		public double AngleDeviation;   // Radians
		public double MaxAspectRatio;
		public double MaxEdgeLength;

		public uint MaxVertices;
		public uint MaxFaces;

		public override bool Equals(object o)
		{
			var s = o as TessellationSettings;
			if (s == null) return false;
			// Uses exact floating-point equality; ShapeInfo.HasSameTessSettings relies on this to
			// decide whether a cached shape must be rebuilt.
			return (UseGraphicsTessellation == s.UseGraphicsTessellation && SurfaceDeviation == s.SurfaceDeviation &&
				AngleDeviation == s.AngleDeviation && MaxAspectRatio == s.MaxAspectRatio && MaxEdgeLength == s.MaxEdgeLength &&
				MaxVertices == s.MaxVertices && MaxFaces == s.MaxFaces);
		}
		public override int GetHashCode()
		{
			// Shift binds tighter than XOR, so each field's hash is shifted by a different amount
			// before combining. Equal objects hash equally because the same fields are compared in
			// Equals.
			return (UseGraphicsTessellation.GetHashCode() ^ SurfaceDeviation.GetHashCode() << 1 ^ AngleDeviation.GetHashCode() << 2 ^
				MaxAspectRatio.GetHashCode() << 3 ^ MaxEdgeLength.GetHashCode() << 4 ^
				MaxVertices.GetHashCode() << 5 ^ MaxFaces.GetHashCode() << 6);
		}

		public TessellationSettings Clone()
		{
			// Goes through the TessellationOptions property, so the copy carries all four
			// deviation and limit values.
			return new TessellationSettings(UseGraphicsTessellation, TessellationOptions, MaxVertices, MaxFaces);
		}

		// SpaceClaim variables. 
		public SpaceClaim.Api.V251.Modeler.TessellationOptions TessellationOptions
		{
			// A new options object is built on every read from the stored fields.
			get { return new SpaceClaim.Api.V251.Modeler.TessellationOptions(SurfaceDeviation, AngleDeviation, MaxAspectRatio, MaxEdgeLength); }
		}
	}
	public static class MeshUtils
	{
		/// <summary>
		/// A marker type: ShapeInfo stores either a Mesh or an INonMeshAgxShape behind it.
		/// </summary>
		public interface IToAgxShape { }

		public interface INonMeshAgxShape : IToAgxShape
		{
			agxCollide.Shape CreateShape();
			agx.AffineMatrix4x4 CenterMatrix { get; }
		}

		public class Mesh : IToAgxShape
		{
			agx.Vec3Vector m_vertices = new agx.Vec3Vector();
			agx.Vec3Vector m_normals = new agx.Vec3Vector();
			agx.Vec2Vector m_texCoords = new agx.Vec2Vector();
			agx.UInt32Vector m_triangles = new agx.UInt32Vector();

			public Mesh(ICollection<DesignBodyFaceTessellation> tessellation)
			{
				foreach (var tess in tessellation)
				{
					var positions = tess.Vertices;
					// Facet indices are local to each face's tessellation, so they are offset by
					// the number of vertices already appended. Example: after a first face with 4
					// vertices, local index 2 of the next face becomes 6.
					var vertCount = m_vertices.Count;
					foreach (var pos in positions)
					{
						m_vertices.Add(ConversionUtils.ToVector(pos.Position));
						m_normals.Add(ConversionUtils.ConvertDirection(pos.Normal));
						m_texCoords.Add(ConversionUtils.ConvertPoint(pos.Param));
					}

					var facets = tess.Facets;
					foreach (var facet in facets)
					{
						m_triangles.Add((uint)(vertCount + facet.Vertex0));
						m_triangles.Add((uint)(vertCount + facet.Vertex1));
						m_triangles.Add((uint)(vertCount + facet.Vertex2));
					}
				}
			}
			public agx.Vec3Vector Vertices { get { return m_vertices; } }
			public agx.Vec3Vector Normals { get { return m_normals; } }
			public agx.UInt32Vector TriangleIndices { get { return m_triangles; } }
			public agx.Vec2Vector TextureCoordinates { get { return m_texCoords; } }

			/// <summary>
			/// Three indices per triangle; integer division drops any incomplete trailing triple.
			/// </summary>
			public int NumTriangles() { return (int)m_triangles.Count / 3; }
		}

		public static SpaceClaim.Api.V251.Display.Graphic GetBoundingBoxGraphic(SpaceClaim.Api.V251.Geometry.Box bbox)
		{
			// Returns null for an empty box or one that does not report exactly eight corners.
			if (bbox.IsEmpty || bbox.Corners.Count != 8) return null;

			var lines = new List<SpaceClaim.Api.V251.Geometry.LineSegment>();
			GetBoundingBoxLineSegments(lines, bbox);
			var primitive = SpaceClaim.Api.V251.Display.LinePrimitive.Create(lines);
#pragma warning disable CS3002 // Argument type is not CLS-compliant
            // Both graphics share one line primitive: a thicker, darker outline shown when
            // selected and a thinner, lighter one when focused.
            var boxGraphic = SpaceClaim.Api.V251.Display.Graphic.Create(new SpaceClaim.Api.V251.Display.GraphicStyle { ShowWhen = SpaceClaim.Api.V251.Display.ShowWhen.Selected, LineColor = System.Drawing.Color.FromArgb(255, 179, 0), LineWidth = 2f }, primitive);
			var innerBoxGraphic = SpaceClaim.Api.V251.Display.Graphic.Create(new SpaceClaim.Api.V251.Display.GraphicStyle { ShowWhen = SpaceClaim.Api.V251.Display.ShowWhen.Focused, LineColor = System.Drawing.Color.FromArgb(255, 205, 87), LineWidth = 1.0f }, primitive);
			return SpaceClaim.Api.V251.Display.Graphic.Create(null, null, innerBoxGraphic, boxGraphic);
#pragma warning restore CS3002 // Argument type is not CLS-compliant
        }

        private static void GetBoundingBoxLineSegments(ICollection<SpaceClaim.Api.V251.Geometry.LineSegment> lineSegments, SpaceClaim.Api.V251.Geometry.Box bbox)
		{
			// Inflating by 1% of the diagonal length puts the lines just outside the body. Each of
			// corners 0, 3, 5 and 6 is joined to three of corners 1, 2, 4 and 7, giving twelve
			// segments with none repeated.
			var corners = bbox.Inflate(bbox.Size.Magnitude * 0.01).Corners.ToArray();
			FillBoundingBoxLineSegments(lineSegments, corners, 0, 1, 2, 4);
			FillBoundingBoxLineSegments(lineSegments, corners, 3, 1, 2, 7);
			FillBoundingBoxLineSegments(lineSegments, corners, 5, 1, 4, 7);
			FillBoundingBoxLineSegments(lineSegments, corners, 6, 2, 4, 7);
		}

		private static void FillBoundingBoxLineSegments(ICollection<SpaceClaim.Api.V251.Geometry.LineSegment> lineSegments, SpaceClaim.Api.V251.Geometry.Point[] corners, int index, int index2, int index3, int index4)
		{
			lineSegments.Add(new SpaceClaim.Api.V251.Geometry.LineSegment(corners[index], corners[index2]));
			lineSegments.Add(new SpaceClaim.Api.V251.Geometry.LineSegment(corners[index], corners[index3]));
			lineSegments.Add(new SpaceClaim.Api.V251.Geometry.LineSegment(corners[index], corners[index4]));
		}

		public class Sphere : INonMeshAgxShape
		{
			private double m_radius;
			private SpaceClaim.Api.V251.Geometry.Point m_center;

			public Sphere(double radius, SpaceClaim.Api.V251.Geometry.Point center)
			{
				m_radius = radius;
				m_center = center;
			}

			public double Radius { get { return m_radius; } }
			public agxCollide.Shape CreateShape() { return new agxCollide.Sphere(Radius); }
			/// <summary>
			/// The center is a pure translation; the conversion flag returned by ConvertMatrix is
			/// discarded.
			/// </summary>
			public agx.AffineMatrix4x4 CenterMatrix { get { bool convert; return ConversionUtils.ConvertMatrix(SpaceClaim.Api.V251.Geometry.Matrix.CreateTranslation(m_center.Vector), out convert); } }
		}

		public class Box : INonMeshAgxShape
		{
			private SpaceClaim.Api.V251.Geometry.Vector m_halfVector;
			private agx.AffineMatrix4x4 m_matrix;

			public Box(SpaceClaim.Api.V251.Geometry.Vector halfVector, agx.AffineMatrix4x4 mat)
			{
				m_halfVector = halfVector;
				m_matrix = mat;
			}

			public SpaceClaim.Api.V251.Geometry.Vector HalfVector { get { return m_halfVector; } }

			public agxCollide.Shape CreateShape()
			{
				return new agxCollide.Box(ConversionUtils.ConvertVector(HalfVector));
			}

			public agx.AffineMatrix4x4 CenterMatrix { get { return m_matrix; } }
		}

		public class Cylinder : INonMeshAgxShape
		{
			private double m_radius;
			private double m_height;
			private agx.AffineMatrix4x4 m_matrix;

			public Cylinder(double rad, double height, agx.AffineMatrix4x4 mat)
			{
				m_radius = rad;
				m_height = height;
				m_matrix = mat;
			}

			public agxCollide.Shape CreateShape()
			{
				return new agxCollide.Cylinder(m_radius, m_height);
			}

			public agx.AffineMatrix4x4 CenterMatrix { get { return m_matrix; } }
		}
	}

	// A bit special: This class uses both instances of MeshUtils.XXX types and agx shapes
	//                as member variables. Thus, the member variables aren't readonly
	//                but must be swapped out after some eventual preloading.
	public class ShapeInfo
	{
		public ShapeInfo(TessellationSettings ts, SelsaTo.Wrappers.V1.GeometryWrapper geom, SpaceClaim.Api.V251.UpdateState us)
		{
			var dbm = geom.DesignBodyMesh;
			// A private copy keeps later changes to the caller's settings object from affecting
			// HasSameTessSettings.
			m_tessSetting = ts.Clone();
			m_geom = geom;
			m_updateState = us;
			m_shape = dbm.CreateShape(m_tessSetting);
		}

		public SpaceClaim.Api.V251.UpdateState UpdateState { get { return m_updateState; } }
		public DesignBodyMesh DesignBodyMesh { get { return m_geom.DesignBodyMesh; } }
		/// <summary>
		/// These typed views return null when the stored shape is a different kind.
		/// </summary>
		public MeshUtils.Mesh Mesh { get { return m_shape as MeshUtils.Mesh; } }
		/// <summary>
		/// True only after the trimesh has been built and turned out to be a convex shape.
		/// </summary>
		public bool IsConvex { get { return m_hasAgxTrimesh && m_agxTrimesh is agxCollide.Convex; } }
		public MeshUtils.Box Box { get { return m_shape as MeshUtils.Box; } }
		public MeshUtils.Sphere Sphere { get { return m_shape as MeshUtils.Sphere; } }
		public MeshUtils.Cylinder Cylinder { get { return m_shape as MeshUtils.Cylinder; } }
		public bool HasAgxTrimesh { get { return m_hasAgxTrimesh; } set { m_hasAgxTrimesh = value; } }

		public bool ShouldUseConvexDetection(DynamicsObjects dos)
		{
			return (PhysicsUtils.CheckIfRigidBodyIsTemplate(dos, m_geom) &&
						dos.SimWrapper.UseTemplateConvexDetection);
		}

		public bool HasSameTessSettings(TessellationSettings other)
		{
			return m_tessSetting.Equals(other);
		}

		/// <summary>
		/// Primitives never need preloading, and a mesh needs it only until its trimesh has been
		/// attempted. A failed or oversized build also counts as attempted, so it is not retried.
		/// </summary>
		public bool NeedsPreLoading()
		{
			if (!(m_shape is MeshUtils.Mesh)) return false;
			if (m_hasAgxTrimesh) return false;
			return true;
		}

		public void Prebuffer(BadShapes badShapes, DynamicsObjects dos)
		{
			var mesh = m_shape as MeshUtils.Mesh;
			if (mesh != null && !m_hasAgxTrimesh)
			{
				// Unlike GetShapeAndMatrix, which takes the convex choice from its caller,
				// Prebuffer decides it from whether the body is a template and the simulation
				// enables template convex detection.
				var shouldUseConvexDetection = ShouldUseConvexDetection(dos);
				m_agxTrimesh = CreateTrimesh(mesh, badShapes, dos, shouldUseConvexDetection);
				m_hasAgxTrimesh = true;
			}
		}

		public agxCollide.Shape GetShapeAndMatrix(out agx.AffineMatrix4x4 outCenterMatrix, BadShapes badShapes,
												  DynamicsObjects dos, bool shouldUseConvexDetection = false)
		{
			// Primitive shapes are rebuilt on every call with their own center matrix, and meshes
			// always get the identity matrix.
			var vs = m_shape as MeshUtils.INonMeshAgxShape;
			if (vs != null)
			{
				outCenterMatrix = vs.CenterMatrix;
				return vs.CreateShape();
			}

			var mesh = m_shape as MeshUtils.Mesh;
			if (mesh == null)
			{
				outCenterMatrix = default(agx.AffineMatrix4x4);
				return null;
			}

			if (!m_hasAgxTrimesh)
			{
				m_agxTrimesh = CreateTrimesh(mesh, badShapes, dos, shouldUseConvexDetection);
				m_hasAgxTrimesh = true;
			}
			outCenterMatrix = agx.AffineMatrix4x4.identity();
			// A null trimesh, from an oversized or invalid mesh, yields null here on every later
			// call without rebuilding.
			if (m_agxTrimesh == null) return null;

			try
			{
				// A shallow copy gives each caller its own shape instance; a convex trimesh is
				// cast so that its own shallowCopy is called.
				return m_agxTrimesh is agxCollide.Convex ? (m_agxTrimesh as agxCollide.Convex).shallowCopy() : m_agxTrimesh.shallowCopy();
			}
			catch (Exception e)
			{
				Logger.Error(null, "Trimesh.shallowCopy exception: {0}", e);
				// Try recreating.
				m_agxTrimesh = CreateTrimesh(mesh, badShapes, dos);
				return m_agxTrimesh;
			}
		}

		private agxCollide.Trimesh CreateTrimesh(MeshUtils.Mesh mesh, BadShapes badShapes, DynamicsObjects dos, bool shouldUseConvexDetection = false)
		{
			var maxVertices = m_tessSetting.MaxVertices;
			var maxFaces = m_tessSetting.MaxFaces;

			var bodyMesh = m_geom.DesignBodyMesh;
			var fullName = string.Format("'{0}'", bodyMesh.GetCompleteStructureName(dos));
			var verts = mesh.Vertices;
			var faces = mesh.TriangleIndices;
			var numVertices = (int)verts.Count;
			var numTriangles = mesh.NumTriangles();
			// Example: with a limit of 1,000,000 vertices, a mesh of 1,000,001 vertices is skipped
			// and recorded in badShapes if one was given, or logged otherwise.
			if (numVertices > maxVertices || numTriangles > maxFaces)
			{
				if (badShapes != null) badShapes.AddTooLarge(this);
				else Logger.Warning(null, "Skipping Trimesh {0}: too large", fullName);
				return null;
			}

			using (new TimedLog(null, "Creating Trimesh {0} with {1} vertices and {2} triangles", fullName, numVertices, numTriangles))
			{
				uint enableTreeConstructionDepth = 64;  // The tree construction depth.
				var trimesh = new agxCollide.Trimesh(mesh.Vertices, mesh.TriangleIndices, fullName, enableTreeConstructionDepth);
				if (shouldUseConvexDetection)
				{
					// The threshold scales with the smallest extent of the mesh's local bound.
					// Example: bound size (2, 0.5, 1) and a factor of 0.01 give 0.005.
					var threshold = trimesh.getLocalBound().size().minComponent() * dos.SimWrapper.TemplateConvexDetectionThreshold;
					if (agxUtil.agxUtilSWIG.isConvexMesh(trimesh, threshold))
						trimesh = agxUtil.agxUtilSWIG.createConvex(mesh.Vertices);
				}

				// An invalid result is returned as null, which callers treat like an oversized
				// mesh.
				if (trimesh.isValid() == false) return null;
				return trimesh;
			}
		}

		/// <summary>
		/// Swaps in an externally built trimesh and keeps m_hasAgxTrimesh unchanged; a null
		/// argument leaves the cached trimesh as it was.
		/// </summary>
		public agxCollide.Trimesh ReplaceTrimeshAndReturnShallowCopy(agxCollide.Trimesh t)
		{
			if (t != null)
			{
				m_agxTrimesh = t;
				return m_agxTrimesh.shallowCopy();
			}
			return null;
		}

		private SelsaTo.Wrappers.V1.GeometryWrapper m_geom;
		private TessellationSettings m_tessSetting;
		private SpaceClaim.Api.V251.UpdateState m_updateState;
		private MeshUtils.IToAgxShape m_shape;
		private bool m_hasAgxTrimesh;
		private agxCollide.Trimesh m_agxTrimesh;
	}

	public class MeshBuffer
	{
		public MeshBuffer()
		{
		}

		public bool NeedsPreLoading(SelsaTo.Wrappers.V1.GeometryWrapper geom)
		{
			var body = geom.DesignBodyMesh;
			if (body == null) return false;

			ShapeInfo shape;
#pragma warning disable CS3006 // Method name is not CLS-compliant
            // True when the body has no cached entry or its entry still lacks a trimesh; the dirty
            // flag is not checked here.
            return !m_meshes.TryGetValue(body, out shape) || shape.NeedsPreLoading();
#pragma warning restore CS3006 // Method name is not CLS-compliant
        }

        public ShapeInfo GetShape(SelsaTo.Wrappers.V1.GeometryWrapper geom, SelsaTo.Wrappers.V1.SimulationWrapper simWrapper)
		{
			var body = geom.DesignBodyMesh;
			if (body == null) return null;
			ShapeInfo si;
			// A dirty geometry discards the cached entry even if one exists.
			if (geom.IsDirty || !m_meshes.TryGetValue(body, out si))
			{
				si = null;
			}

			var us = body.UpdateState;
			var ts = geom.GetTessellationSettings(simWrapper);
			// A cached entry is reused only when its tessellation settings and update state both
			// match, and the dirty flag is cleared once a rebuilt entry is stored.
			if (si == null || !si.HasSameTessSettings(ts) || si.UpdateState != us)
			{
				si = new ShapeInfo(ts, geom, us);
				m_meshes[body] = si;
				geom.IsDirty = false;
			}
			return si;
		}

		System.Collections.Concurrent.ConcurrentDictionary<DesignBodyMesh, ShapeInfo> m_meshes = new System.Collections.Concurrent.ConcurrentDictionary<DesignBodyMesh, ShapeInfo>();
		System.Collections.Concurrent.ConcurrentDictionary<DesignBodyMesh, SpaceClaim.Api.V251.Display.Graphic> m_meshGraphics = new System.Collections.Concurrent.ConcurrentDictionary<DesignBodyMesh, SpaceClaim.Api.V251.Display.Graphic>();
	}
}
