// Stands in for the CAD host's API (SpaceClaim.Api.V251.Modeler): solid bodies (boxes and cylinders) with their faces,
// edges and vertices, volume, mass data and tessellation, and triangle meshes; written from the add-in's callers only.
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;

namespace SpaceClaim.Api.V251.Modeler
{
    /// <summary>
    /// A piece of topology; Index is its position in its owner's list.
    /// </summary>
    public abstract class Topology
    {
        /// <summary>Position in the owner's list.</summary>
        public int Index { get; internal set; }

        /// <summary>True once the owner has been dropped.</summary>
        public bool IsDeleted { get; }
    }

    /// <summary>
    /// A corner of a body.
    /// </summary>
    public sealed class Vertex : Topology
    {
        internal Vertex(Point position)
        {
            Position = position;
        }

        /// <summary>The position.</summary>
        public Point Position { get; }
    }

    /// <summary>
    /// The connected boundary of a body.
    /// </summary>
    public sealed class Shell : Topology
    {
        internal Shell(Body body)
        {
            Body = body;
        }

        /// <summary>The body.</summary>
        public Body Body { get; }

        /// <summary>The vertices of the shell.</summary>
        public IList<Vertex> Vertices => Body.Vertices;
    }

    /// <summary>
    /// A bounded face of a body.
    /// </summary>
    public sealed class Face : Topology, ITrimmedSurface
    {
        internal Face(Body body, Surface geometry, BoxUV boxUV)
        {
            Body = body;
            Geometry = geometry;
            BoxUV = boxUV;
            Edges = new List<Edge>();
        }

        /// <summary>The body.</summary>
        public Body Body { get; }

        /// <summary>The shell holding the face.</summary>
        public Shell Shell => Body.Shell;

        /// <inheritdoc/>
        public Surface Geometry { get; }

        /// <inheritdoc/>
        public BoxUV BoxUV { get; }

        /// <summary>The edges bounding the face.</summary>
        public IList<Edge> Edges { get; }

        /// <summary>The faces sharing an edge with this one.</summary>
        public IList<Face> AdjacentFaces => Edges.SelectMany(e => e.Faces).Where(f => f != this).Distinct().ToList();

        /// <inheritdoc/>
        public SurfaceEvaluation ProjectPoint(Point point)
        {
            return Geometry.ProjectPoint(point);
        }

        /// <inheritdoc/>
        public T GetGeometry<T>() where T : Surface
        {
            return Geometry as T;
        }
    }

    /// <summary>
    /// A bounded edge of a body between its faces.
    /// </summary>
    public sealed class Edge : Topology, ITrimmedCurve
    {
        private readonly CurveSegment m_segment;

        internal Edge(Body body, CurveSegment segment, Vertex startVertex, Vertex endVertex)
        {
            Body = body;
            m_segment = segment;
            StartVertex = startVertex;
            EndVertex = endVertex;
            Faces = new List<Face>();
        }

        /// <summary>The body.</summary>
        public Body Body { get; }

        /// <summary>The shell holding the edge.</summary>
        public Shell Shell => Body.Shell;

        /// <summary>The faces meeting at the edge.</summary>
        public IList<Face> Faces { get; }

        /// <summary>The vertex at the start.</summary>
        public Vertex StartVertex { get; }

        /// <summary>The vertex at the end (the start vertex again for a closed edge).</summary>
        public Vertex EndVertex { get; }

        /// <inheritdoc/>
        public Curve Geometry => m_segment.Geometry;

        /// <inheritdoc/>
        public bool IsReversed => m_segment.IsReversed;

        /// <inheritdoc/>
        public Point StartPoint => m_segment.StartPoint;

        /// <inheritdoc/>
        public Point EndPoint => m_segment.EndPoint;

        /// <inheritdoc/>
        public double Length => m_segment.Length;

        /// <inheritdoc/>
        public T GetGeometry<T>() where T : Curve
        {
            return m_segment.GetGeometry<T>();
        }

        /// <inheritdoc/>
        public IList<Point> GetPolyline(PolylineOptions options)
        {
            return m_segment.GetPolyline(options);
        }

        /// <inheritdoc/>
        public Box GetBoundingBox(Matrix trans)
        {
            return m_segment.GetBoundingBox(trans);
        }

        /// <inheritdoc/>
        public CurveEvaluation ProjectPoint(Point point)
        {
            return m_segment.ProjectPoint(point);
        }
    }

    /// <summary>
    /// Options for tessellating bodies.
    /// </summary>
    public sealed class TessellationOptions
    {
        /// <summary>Creates options with no aspect ratio or edge length limit.</summary>
        public TessellationOptions(double surfaceDeviation, double angleDeviation)
            : this(surfaceDeviation, angleDeviation, 0, 0)
        {
        }

        /// <summary>Creates options; zero aspect ratio or edge length means no limit.</summary>
        public TessellationOptions(double surfaceDeviation, double angleDeviation, double maximumAspectRatio, double maximumEdgeLength)
        {
            SurfaceDeviation = surfaceDeviation;
            AngleDeviation = angleDeviation;
            MaximumAspectRatio = maximumAspectRatio;
            MaximumEdgeLength = maximumEdgeLength;
        }

        /// <summary>Largest distance between surface and facets.</summary>
        public double SurfaceDeviation { get; }

        /// <summary>Largest angle between neighbouring facet normals (radians).</summary>
        public double AngleDeviation { get; }

        /// <summary>Largest facet aspect ratio; zero for no limit.</summary>
        public double MaximumAspectRatio { get; }

        /// <summary>Longest facet edge; zero for no limit.</summary>
        public double MaximumEdgeLength { get; }
    }

    /// <summary>
    /// The facets of one face.
    /// </summary>
    public sealed class FaceTessellation
    {
        internal FaceTessellation(IList<PositionNormalTextured> vertices, ICollection<Facet> facets)
        {
            Vertices = vertices;
            Facets = facets;
        }

        /// <summary>The facet corners.</summary>
        public IList<PositionNormalTextured> Vertices { get; }

        /// <summary>The facets as index triples into Vertices, counter-clockwise seen from outside.</summary>
        public ICollection<Facet> Facets { get; }
    }

    /// <summary>
    /// A solid body: a box or a cylinder placed by a frame.
    /// </summary>
    public sealed class Body : IShape, ITrimmedSpace
    {
        private enum Kind
        {
            Box,
            Cylinder
        }

        private readonly Kind m_kind;
        private readonly Frame m_frame;
        private readonly double m_a;
        private readonly double m_b;
        private readonly double m_c;
        private readonly List<Face> m_faces = new List<Face>();
        private readonly List<Edge> m_edges = new List<Edge>();
        private readonly List<Vertex> m_vertices = new List<Vertex>();

        private Body(Kind kind, Frame frame, double a, double b, double c)
        {
            m_kind = kind;
            m_frame = frame;
            m_a = a;
            m_b = b;
            m_c = c;
            Shell = new Shell(this);
            if (kind == Kind.Box)
            {
                BuildBox();
            }
            else
            {
                BuildCylinder();
            }
            for (int i = 0; i < m_faces.Count; i++)
            {
                m_faces[i].Index = i;
            }
            for (int i = 0; i < m_edges.Count; i++)
            {
                m_edges[i].Index = i;
            }
            for (int i = 0; i < m_vertices.Count; i++)
            {
                m_vertices[i].Index = i;
            }
        }

        /// <summary>Creates a box centred on the frame origin with the given edge lengths along the frame axes.</summary>
        public static Body CreateBox(Frame frame, double sizeX, double sizeY, double sizeZ)
        {
            if (sizeX <= 0 || sizeY <= 0 || sizeZ <= 0)
            {
                throw new ArgumentException("A box needs positive sizes.");
            }
            return new Body(Kind.Box, frame, sizeX / 2, sizeY / 2, sizeZ / 2);
        }

        /// <summary>Creates a cylinder whose base circle is centred on the frame origin and whose axis runs along the frame's Z axis.</summary>
        public static Body CreateCylinder(Frame frame, double radius, double height)
        {
            if (radius <= 0 || height <= 0)
            {
                throw new ArgumentException("A cylinder needs a positive radius and height.");
            }
            return new Body(Kind.Cylinder, frame, radius, height, 0);
        }

        /// <summary>The shell of the body.</summary>
        public Shell Shell { get; }

        /// <summary>The faces.</summary>
        public IList<Face> Faces => m_faces;

        /// <summary>The edges.</summary>
        public IList<Edge> Edges => m_edges;

        /// <summary>The vertices.</summary>
        public IList<Vertex> Vertices => m_vertices;

        /// <inheritdoc/>
        public bool IsClosed => true;

        /// <summary>The enclosed volume (cubic metres).</summary>
        public double Volume => m_kind == Kind.Box ? 8 * m_a * m_b * m_c : Math.PI * m_a * m_a * m_b;

        /// <summary>The centre of mass for unit density.</summary>
        internal Frame PrincipalFrame => m_kind == Kind.Box
            ? m_frame
            : Frame.Create(m_frame.Origin + m_frame.DirZ * (m_b / 2), m_frame.DirX, m_frame.DirY);

        /// <summary>The moments of inertia about the principal axes for unit density.</summary>
        internal Vector PrincipalMoments
        {
            get
            {
                double v = Volume;
                if (m_kind == Kind.Box)
                {
                    return Vector.Create(v * (m_b * m_b + m_c * m_c) / 3, v * (m_a * m_a + m_c * m_c) / 3, v * (m_a * m_a + m_b * m_b) / 3);
                }
                double side = v * (3 * m_a * m_a + m_b * m_b) / 12;
                return Vector.Create(side, side, v * m_a * m_a / 2);
            }
        }

        /// <inheritdoc/>
        public bool ContainsPoint(Point point)
        {
            Vector d = point - m_frame.Origin;
            double x = Vector.Dot(d, m_frame.DirX.UnitVector), y = Vector.Dot(d, m_frame.DirY.UnitVector), z = Vector.Dot(d, m_frame.DirZ.UnitVector);
            double tol = Accuracy.LinearResolution;
            if (m_kind == Kind.Box)
            {
                return Math.Abs(x) <= m_a + tol && Math.Abs(y) <= m_b + tol && Math.Abs(z) <= m_c + tol;
            }
            return z >= -tol && z <= m_b + tol && Math.Sqrt(x * x + y * y) <= m_a + tol;
        }

        /// <inheritdoc/>
        public Box GetBoundingBox(Matrix trans, bool tight)
        {
            if (m_kind == Kind.Box)
            {
                return Box.Create(m_vertices.Select(v => trans * v.Position));
            }
            // Each end circle of radius r with normal n reaches r * sqrt(1 - (n . e)^2) along the world axis e.
            Point bottom = trans * m_frame.Origin;
            Point top = trans * (m_frame.Origin + m_frame.DirZ * m_b);
            Direction n = (top - bottom).Direction;
            double r = m_a * Math.Abs(trans.Scale);
            Vector reach = Vector.Create(r * Math.Sqrt(Math.Max(0, 1 - n.X * n.X)), r * Math.Sqrt(Math.Max(0, 1 - n.Y * n.Y)), r * Math.Sqrt(Math.Max(0, 1 - n.Z * n.Z)));
            return Box.Create(new[] { bottom - reach, bottom + reach, top - reach, top + reach });
        }

        /// <summary>Tessellates the given faces (all faces when null).</summary>
        public IDictionary<Face, FaceTessellation> GetTessellation(ICollection<Face> faces, TessellationOptions options)
        {
            var result = new Dictionary<Face, FaceTessellation>();
            foreach (Face face in faces ?? m_faces)
            {
                result[face] = Tessellate(face, options ?? new TessellationOptions(0.00075, 20 * Math.PI / 180));
            }
            return result;
        }

        internal Body CreateTransformedCopy(Matrix trans)
        {
            double scale = Math.Abs(trans.Scale);
            return new Body(m_kind, trans * m_frame, m_a * scale, m_b * scale, m_c * scale);
        }

        private int SegmentCount(TessellationOptions options)
        {
            double step = options.AngleDeviation > 0 ? options.AngleDeviation : Math.PI / 9;
            if (options.SurfaceDeviation > 0 && options.SurfaceDeviation < m_a)
            {
                step = Math.Min(step, 2 * Math.Acos(1 - options.SurfaceDeviation / m_a));
            }
            if (options.MaximumEdgeLength > 0)
            {
                step = Math.Min(step, options.MaximumEdgeLength / m_a);
            }
            return Math.Max(3, (int)Math.Ceiling(2 * Math.PI / step));
        }

        private FaceTessellation Tessellate(Face face, TessellationOptions options)
        {
            var vertices = new List<PositionNormalTextured>();
            var facets = new List<Facet>();
            if (face.Geometry is Plane plane && m_kind == Kind.Box)
            {
                Frame f = plane.Frame;
                double hu = face.BoxUV.RangeU.End, hv = face.BoxUV.RangeV.End;
                foreach (var uv in new[] { PointUV.Create(-hu, -hv), PointUV.Create(hu, -hv), PointUV.Create(hu, hv), PointUV.Create(-hu, hv) })
                {
                    vertices.Add(new PositionNormalTextured(f.Origin + f.DirX * uv.U + f.DirY * uv.V, f.DirZ, uv));
                }
                facets.Add(new Facet(0, 1, 2));
                facets.Add(new Facet(0, 2, 3));
                return new FaceTessellation(vertices, facets);
            }
            int n = SegmentCount(options);
            if (face.Geometry is Plane cap)
            {
                Frame f = cap.Frame;
                bool isTop = f.DirZ == m_frame.DirZ;
                vertices.Add(new PositionNormalTextured(f.Origin, f.DirZ, PointUV.Origin));
                for (int i = 0; i < n; i++)
                {
                    double angle = 2 * Math.PI * i / n;
                    Vector radial = m_frame.DirX * (m_a * Math.Cos(angle)) + m_frame.DirY * (m_a * Math.Sin(angle));
                    vertices.Add(new PositionNormalTextured(f.Origin + radial, f.DirZ, PointUV.Create(radial.X, radial.Y)));
                }
                for (int i = 1; i <= n; i++)
                {
                    int next = i == n ? 1 : i + 1;
                    facets.Add(isTop ? new Facet(0, i, next) : new Facet(0, next, i));
                }
                return new FaceTessellation(vertices, facets);
            }
            for (int i = 0; i <= n; i++)
            {
                double angle = 2 * Math.PI * i / n;
                Direction normal = (m_frame.DirX * Math.Cos(angle) + m_frame.DirY * Math.Sin(angle)).Direction;
                Point bottom = m_frame.Origin + normal * m_a;
                vertices.Add(new PositionNormalTextured(bottom, normal, PointUV.Create(angle, 0)));
                vertices.Add(new PositionNormalTextured(bottom + m_frame.DirZ * m_b, normal, PointUV.Create(angle, m_b)));
            }
            for (int i = 0; i < n; i++)
            {
                facets.Add(new Facet(2 * i, 2 * i + 2, 2 * i + 3));
                facets.Add(new Facet(2 * i, 2 * i + 3, 2 * i + 1));
            }
            return new FaceTessellation(vertices, facets);
        }

        private void BuildBox()
        {
            Direction[] axes = { m_frame.DirX, m_frame.DirY, m_frame.DirZ };
            double[] half = { m_a, m_b, m_c };
            var corners = new Vertex[8];
            for (int i = 0; i < 8; i++)
            {
                Point p = m_frame.Origin
                    + axes[0] * ((i & 1) == 0 ? -m_a : m_a)
                    + axes[1] * ((i & 2) == 0 ? -m_b : m_b)
                    + axes[2] * ((i & 4) == 0 ? -m_c : m_c);
                corners[i] = new Vertex(p);
                m_vertices.Add(corners[i]);
            }
            // Face k*2 + (s > 0 ? 1 : 0) has outward normal s * axis k; its U, V axes satisfy U x V = normal.
            for (int k = 0; k < 3; k++)
            {
                foreach (int s in new[] { -1, 1 })
                {
                    int ku = s > 0 ? (k + 1) % 3 : (k + 2) % 3;
                    int kv = s > 0 ? (k + 2) % 3 : (k + 1) % 3;
                    Point centre = m_frame.Origin + axes[k] * (s * half[k]);
                    Frame faceFrame = Frame.Create(centre, axes[ku], axes[kv]);
                    var boxUV = new BoxUV(Interval.Create(-half[ku], half[ku]), Interval.Create(-half[kv], half[kv]));
                    m_faces.Add(new Face(this, Plane.Create(faceFrame), boxUV));
                }
            }
            // Each edge joins two corners that differ in one bit (the edge's axis).
            for (int axis = 0; axis < 3; axis++)
            {
                for (int i = 0; i < 8; i++)
                {
                    if ((i & (1 << axis)) != 0)
                    {
                        continue;
                    }
                    Vertex start = corners[i], end = corners[i | (1 << axis)];
                    var edge = new Edge(this, CurveSegment.Create(start.Position, end.Position), start, end);
                    for (int other = 0; other < 3; other++)
                    {
                        if (other != axis)
                        {
                            int side = (i & (1 << other)) != 0 ? 1 : 0;
                            Face face = m_faces[other * 2 + side];
                            edge.Faces.Add(face);
                            face.Edges.Add(edge);
                        }
                    }
                    m_edges.Add(edge);
                }
            }
        }

        private void BuildCylinder()
        {
            double radius = m_a, height = m_b;
            Point top = m_frame.Origin + m_frame.DirZ * height;
            var side = new Face(this, Cylinder.Create(m_frame, radius), new BoxUV(Interval.Create(0, 2 * Math.PI), Interval.Create(0, height)));
            var bottomCap = new Face(this, Plane.Create(Frame.Create(m_frame.Origin, m_frame.DirY, m_frame.DirX)), new BoxUV(Interval.Create(-radius, radius), Interval.Create(-radius, radius)));
            var topCap = new Face(this, Plane.Create(Frame.Create(top, m_frame.DirX, m_frame.DirY)), new BoxUV(Interval.Create(-radius, radius), Interval.Create(-radius, radius)));
            m_faces.Add(side);
            m_faces.Add(bottomCap);
            m_faces.Add(topCap);
            foreach (var end in new[] { new { Centre = m_frame.Origin, Cap = bottomCap }, new { Centre = top, Cap = topCap } })
            {
                Circle circle = Circle.Create(Frame.Create(end.Centre, m_frame.DirX, m_frame.DirY), radius);
                var vertex = new Vertex(circle.Evaluate(0).Point);
                m_vertices.Add(vertex);
                var edge = new Edge(this, CurveSegment.Create(circle), vertex, vertex);
                edge.Faces.Add(side);
                edge.Faces.Add(end.Cap);
                side.Edges.Add(edge);
                end.Cap.Edges.Add(edge);
                m_edges.Add(edge);
            }
        }
    }

    /// <summary>
    /// A vertex of a triangle mesh.
    /// </summary>
    public sealed class MeshVertex : Topology
    {
        internal MeshVertex(Point position)
        {
            Position = position;
        }

        /// <summary>The position.</summary>
        public Point Position { get; }
    }

    /// <summary>
    /// An edge of a triangle mesh.
    /// </summary>
    public sealed class MeshEdge : Topology
    {
        internal MeshEdge(MeshVertex start, MeshVertex end)
        {
            Vertices = new List<MeshVertex> { start, end };
            Faces = new List<MeshFace>();
        }

        /// <summary>The two end vertices.</summary>
        public IList<MeshVertex> Vertices { get; }

        /// <summary>The triangles meeting at the edge.</summary>
        public IList<MeshFace> Faces { get; }
    }

    /// <summary>
    /// A triangle of a mesh.
    /// </summary>
    public sealed class MeshFace : Topology
    {
        internal MeshFace(MeshVertex v0, MeshVertex v1, MeshVertex v2)
        {
            Vertices = new List<MeshVertex> { v0, v1, v2 };
            Edges = new List<MeshEdge>();
            Normal = Vector.Cross(v1.Position - v0.Position, v2.Position - v0.Position).Direction;
        }

        /// <summary>The three corners, counter-clockwise seen from outside.</summary>
        public IList<MeshVertex> Vertices { get; }

        /// <summary>The three edges.</summary>
        public IList<MeshEdge> Edges { get; }

        /// <summary>The outward normal.</summary>
        public Direction Normal { get; }

        /// <summary>The triangles sharing an edge with this one.</summary>
        public IList<MeshFace> AdjacentFaces => Edges.SelectMany(e => e.Faces).Where(f => f != this).Distinct().ToList();
    }

    /// <summary>
    /// A triangle mesh.
    /// </summary>
    public sealed class Mesh : IShape
    {
        private readonly List<MeshVertex> m_vertices;
        private readonly List<MeshFace> m_faces = new List<MeshFace>();
        private readonly List<MeshEdge> m_edges = new List<MeshEdge>();

        private Mesh(IEnumerable<Point> positions, IEnumerable<Facet> facets)
        {
            m_vertices = positions.Select(p => new MeshVertex(p)).ToList();
            var edges = new Dictionary<Tuple<int, int>, MeshEdge>();
            foreach (Facet facet in facets)
            {
                int[] corners = { facet.Vertex0, facet.Vertex1, facet.Vertex2 };
                var face = new MeshFace(m_vertices[corners[0]], m_vertices[corners[1]], m_vertices[corners[2]]);
                for (int i = 0; i < 3; i++)
                {
                    int a = Math.Min(corners[i], corners[(i + 1) % 3]), b = Math.Max(corners[i], corners[(i + 1) % 3]);
                    var key = Tuple.Create(a, b);
                    if (!edges.TryGetValue(key, out MeshEdge edge))
                    {
                        edge = new MeshEdge(m_vertices[a], m_vertices[b]);
                        edges.Add(key, edge);
                        m_edges.Add(edge);
                    }
                    edge.Faces.Add(face);
                    face.Edges.Add(edge);
                }
                m_faces.Add(face);
            }
            for (int i = 0; i < m_vertices.Count; i++)
            {
                m_vertices[i].Index = i;
            }
            for (int i = 0; i < m_faces.Count; i++)
            {
                m_faces[i].Index = i;
            }
            for (int i = 0; i < m_edges.Count; i++)
            {
                m_edges[i].Index = i;
            }
        }

        /// <summary>The vertices.</summary>
        public IList<MeshVertex> Vertices => m_vertices;

        /// <summary>The triangles.</summary>
        public IList<MeshFace> Faces => m_faces;

        /// <summary>The edges.</summary>
        public IList<MeshEdge> Edges => m_edges;

        /// <inheritdoc/>
        public bool IsClosed => m_edges.Count > 0 && m_edges.All(e => e.Faces.Count == 2);

        /// <summary>The bounding box after the given transformation.</summary>
        public Box GetBoundingBox(Matrix trans, bool tight)
        {
            return Box.Create(m_vertices.Select(v => trans * v.Position));
        }

        internal Mesh CreateTransformedCopy(Matrix trans)
        {
            return new Mesh(m_vertices.Select(v => trans * v.Position), m_faces.Select(f => new Facet(f.Vertices[0].Index, f.Vertices[1].Index, f.Vertices[2].Index)));
        }
    }
}
