// Stands in for the physics engine's .NET bindings (agxModel): cables (a route of nodes turned into a
// chain of segment bodies), node attachments, the surface velocity conveyor belt, contact measurement,
// and Gaussian height maps with the cylindrical mesh bump that uses them.
namespace agxModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using agx;

    public class Deformable1DNode : Referenced
    {
        /// <summary>The state of a node, shared by every wrapper of it.</summary>
        internal class Model
        {
            public string ClassName = "Deformable1DNode";
            public RigidBody Body;
            public AffineMatrix4x4 Relative = new AffineMatrix4x4();
            public Uuid Uuid = Uuid.generate();
            public uint Index;
            public bool Serialize = true;
            public readonly List<NodeAttachment> Attachments = new List<NodeAttachment>();
        }

        public Deformable1DNode(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }

        /// <summary>A node at a world transform.</summary>
        public Deformable1DNode(AffineMatrix4x4 transform) : this(Native.Keep(new Model { Relative = new AffineMatrix4x4(transform) }), true) { }

        internal Model M { get { return (Model)Target; } }

        /// <summary>The node's world transform.</summary>
        internal AffineMatrix4x4 World() { return M.Body == null ? new AffineMatrix4x4(M.Relative) : M.Relative * M.Body.getTransform(); }

        public NodeAttachment getAttachment(int i) { return i < M.Attachments.Count ? M.Attachments[i] : null; }

        public RigidBody getRigidBody() { return M.Body; }
    }

    public class NodeAttachment : Referenced
    {
        private readonly RigidBody m_body;
        private readonly Vec3 m_position;

        protected NodeAttachment(RigidBody body, Vec3 relativePosition)
        {
            m_body = body;
            m_position = new Vec3(relativePosition);
        }

        public RigidBody getRigidBody() { return m_body; }
    }

    public class PointNodeAttachment : NodeAttachment
    {
        public PointNodeAttachment(RigidBody body, Vec3 relativePosition) : base(body, relativePosition) { }
    }

    public class RigidNodeAttachment : NodeAttachment
    {
        public RigidNodeAttachment(RigidBody body, Vec3 relativePosition) : base(body, relativePosition) { }
    }

    public class RotatingNodeAttachment : NodeAttachment
    {
        public RotatingNodeAttachment(RigidBody body, Vec3 relativePosition) : base(body, relativePosition) { }
    }

    public class SlidingNodeAttachment : NodeAttachment
    {
        public SlidingNodeAttachment(RigidBody body, Vec3 relativePosition) : base(body, relativePosition) { }
    }

    public class NodeAttachmentRef
    {
        internal readonly NodeAttachment Attached;

        public NodeAttachmentRef(NodeAttachment attachment) { Attached = attachment; }
    }

    public class Deformable1DNodeRef
    {
        internal readonly Deformable1DNode Node;

        public Deformable1DNodeRef(Deformable1DNode node) { Node = node; }

        public void add(NodeAttachmentRef attachment) { Node.M.Attachments.Add(attachment.Attached); }

        public Vec3 getPosition() { return Node.World().getTranslate(); }

        /// <summary>The node's z axis in world coordinates.</summary>
        public Vec4 getDirection() { return Node.World().getRow(2); }
    }

    public class Deformable1DNodeRoute
    {
        internal readonly List<Tuple<Deformable1DNodeRef, double>> Nodes = new List<Tuple<Deformable1DNodeRef, double>>();

        public void add(Deformable1DNodeRef node, double segmentLength) { Nodes.Add(Tuple.Create(node, segmentLength)); }
    }

    public class Deformable1DCapsuleGeometryFactory
    {
        internal readonly double Radius;

        public Deformable1DCapsuleGeometryFactory(double radius) { Radius = radius; }
    }

    public class Deformable1DBulkProperties
    {
        public enum Direction
        {
            NONE,
            STRETCH,
            BENDING,
            BENDING_V,
            TWIST,
            SHEAR_X,
            SHEAR_Y
        }

        private readonly Dictionary<string, double> m_values = new Dictionary<string, double>();

        public void setBreakPoint(double value, Direction direction) { m_values["break " + direction] = value; }

        public void setPoissonsRatio(double value, Direction direction) { m_values["poisson " + direction] = value; }

        public void setYieldPoint(double value, Direction direction) { m_values["yield " + direction] = value; }

        public void setYoungsModulus(double value, Direction direction) { m_values["young " + direction] = value; }
    }

    /// <summary>Walks the nodes of a cable.</summary>
    public class Deformable1DIterator
    {
        private readonly List<Deformable1DNode> m_nodes;
        private int m_index;

        internal Deformable1DIterator(List<Deformable1DNode> nodes) { m_nodes = nodes; }

        public bool isEnd() { return m_index >= m_nodes.Count; }

        public Deformable1DNode get() { return m_nodes[m_index]; }

        public void inc() { m_index++; }
    }

    /// <summary>A cable: one segment body (a capsule-like cylinder) per node of its route.</summary>
    public class Deformable1D : Referenced
    {
        private static int s_nextIndex;
        private readonly uint m_index = (uint)System.Threading.Interlocked.Increment(ref s_nextIndex);
        private readonly List<Deformable1DNode> m_nodes = new List<Deformable1DNode>();
        private Deformable1DBulkProperties m_bulk = new Deformable1DBulkProperties();
        private Material m_material;

        /// <summary>
        /// Builds one body per route node and leaves the bodies unjoined, unlike the engine's
        /// cable. No constraint holds neighbouring segments together or ties a node to its
        /// attachments, so bulk properties and attachment kinds change nothing here. In the engine,
        /// the segments stay linked and bend and stretch by those properties.
        /// </summary>
        public Deformable1D(Deformable1DNodeRoute route, Deformable1DCapsuleGeometryFactory factory)
        {
            foreach (Tuple<Deformable1DNodeRef, double> n in route.Nodes)
            {
                Deformable1DNode node = n.Item1.Node;
                RigidBody body = new RigidBody("Cable segment");
                body.setTransform(node.World());
                body.add(new agxCollide.Geometry(new agxCollide.Cylinder(factory.Radius, n.Item2)), AffineMatrix4x4.rotate(Vec3.Y_AXIS(), Vec3.Z_AXIS()) * AffineMatrix4x4.translate(new Vec3(0, 0, n.Item2 / 2)));
                node.M.Body = body;
                node.M.Relative = new AffineMatrix4x4();
                node.M.Index = (uint)m_nodes.Count;
                m_nodes.Add(node);
            }
        }

        internal IEnumerable<RigidBody> Bodies { get { return m_nodes.Select(n => n.M.Body); } }

        public uint getIndex() { return m_index; }

        public void setMaterial(Material material)
        {
            m_material = material;
            foreach (RigidBody b in Bodies)
                foreach (agxCollide.Geometry g in b.getGeometries())
                    g.setMaterial(material);
        }

        public void setBulkProperties(Deformable1DBulkProperties properties) { m_bulk = properties; }

        public Deformable1DIterator getBeginIterator() { return new Deformable1DIterator(m_nodes); }
    }

    /// <summary>A geometry along a route of points whose surface moves at a set speed.</summary>
    public class SurfaceVelocityConveyorBelt : agxCollide.Geometry
    {
        private readonly Vec3Vector m_route;
        private double m_speed;

        public SurfaceVelocityConveyorBelt(Vec3Vector route) { m_route = new Vec3Vector(route.Select(v => new Vec3(v))); }

        public double getSpeed() { return m_speed; }

        /// <summary>
        /// The speed is only stored. In this stub no contact carries bodies along the route, as the
        /// engine's belt surface does.
        /// </summary>
        public void setSpeed(double speed) { m_speed = speed; }
    }

    /// <summary>Impact energies of bodies. Without contacts no impact happens.</summary>
    public class ContactMeasurement : agxSDK.EventListener
    {
        private agxSDK.Simulation m_simulation;

        public ContactMeasurement() { }

        internal override void AddedTo(agxSDK.Simulation simulation) { m_simulation = simulation; }

        public static ContactMeasurement getListener(agxSDK.Simulation simulation)
        {
            return simulation == null ? null : simulation.C.Others.OfType<ContactMeasurement>().FirstOrDefault();
        }

        public double getMaxImpactEnergy(RigidBody body) { return 0; }

        public void journalAttachedCallback(agxSDK.Simulation simulation, Journal journal) { }
    }

    public class GaussianFunctionSettings
    {
        internal readonly Vec2 Area, Width, Height;
        internal readonly uint NumBumps;
        internal readonly bool WrapX;
        internal readonly double MaxTotalHeight;

        public GaussianFunctionSettings(Vec2 area, Vec2 widthRange, Vec2 heightRange, uint numBumps, bool wrapX)
            : this(area, widthRange, heightRange, numBumps, wrapX, false, double.PositiveInfinity) { }

        /// <summary>
        /// The wrapY argument is dropped here, so bumps never wrap across the y edge, though the
        /// engine's settings take it into account.
        /// </summary>
        public GaussianFunctionSettings(Vec2 area, Vec2 widthRange, Vec2 heightRange, uint numBumps, bool wrapX, bool wrapY, double maxTotalHeight)
        {
            Area = area;
            Width = widthRange;
            Height = heightRange;
            NumBumps = numBumps;
            WrapX = wrapX;
            MaxTotalHeight = maxTotalHeight;
        }
    }

    /// <summary>Heights as rows of values.</summary>
    public class RealMatrix : agx.ListVector<RealVector>
    {
        internal RealMatrix(IEnumerable<RealVector> rows) : base(rows) { }
    }

    /// <summary>
    /// Sums Gaussian bumps of random place, width and height over an area, sampled on a grid; heights are capped at
    /// the maximum total height when it is positive.
    /// </summary>
    public class GaussianHeightMapGenerator
    {
        private readonly uint m_resX, m_resY;
        private readonly GaussianFunctionSettings m_settings;
        private Random m_random = new Random(0);

        public GaussianHeightMapGenerator(uint resX, uint resY, GaussianFunctionSettings settings)
        {
            m_resX = resX;
            m_resY = resY;
            m_settings = settings;
        }

        /// <summary>
        /// Seeds .NET's Random with the seed modulo int.MaxValue, so seeds that differ by
        /// int.MaxValue give the same map, and no seed reproduces the heights the engine itself
        /// would generate.
        /// </summary>
        public void setSeed(ulong seed) { m_random = new Random((int)(seed % int.MaxValue)); }

        public RealMatrix generateHeightData()
        {
            GaussianFunctionSettings s = m_settings;
            double[,] h = new double[m_resX, m_resY];
            double sx = s.Area.x / Math.Max(1, m_resX), sy = s.Area.y / Math.Max(1, m_resY);
            for (uint b = 0; b < s.NumBumps; b++)
            {
                double cx = m_random.NextDouble() * s.Area.x, cy = m_random.NextDouble() * s.Area.y;
                double w = s.Width.x + m_random.NextDouble() * (s.Width.y - s.Width.x);
                double a = s.Height.x + m_random.NextDouble() * (s.Height.y - s.Height.x);
                for (uint i = 0; i < m_resX; i++)
                    for (uint j = 0; j < m_resY; j++)
                    {
                        double dx = Math.Abs(i * sx - cx), dy = j * sy - cy;
                        if (s.WrapX)
                            dx = Math.Min(dx, s.Area.x - dx);
                        h[i, j] += w > 0 ? a * Math.Exp(-(dx * dx + dy * dy) / (2 * w * w)) : 0;
                    }
            }
            List<RealVector> rows = new List<RealVector>();
            for (uint i = 0; i < m_resX; i++)
            {
                List<double> row = new List<double>();
                for (uint j = 0; j < m_resY; j++)
                    row.Add(s.MaxTotalHeight > 0 ? Math.Min(h[i, j], s.MaxTotalHeight) : h[i, j]);
                rows.Add(new RealVector(row));
            }
            return new RealMatrix(rows);
        }
    }

    public class agxModelSWIG
    {
        /// <summary>
        /// A copy of the mesh with every vertex moved toward the axis by the height found at its angle
        /// around the axis (rows, from bumpAxis) and its position along it (columns, over length).
        /// </summary>
        public static agxCollide.Trimesh bumpCylindricalMeshAroundAnAxisFromHeightData(agxCollide.Trimesh mesh, RealMatrix heights,
            Vec3 axis, Vec3 bumpAxis, double length, Vec3 center)
        {
            Vec3 n = axis.normal(), perp = bumpAxis.cross(n).normal();
            Vec3Vector vertices = new Vec3Vector();
            foreach (Vec3 v in mesh.Vertices)
            {
                Vec3 toAxis = center - v - n * ((center - v) * n);
                double r = toAxis.length();
                if (r < 1e-12 || heights.Count == 0 || heights[0].Count == 0)
                {
                    vertices.Add(new Vec3(v));
                    continue;
                }
                Vec3 inward = toAxis * (1 / r), outward = inward * -1;
                double angle = Math.Acos(Math.Max(-1, Math.Min(1, outward * bumpAxis.normal())));
                if (outward * perp < 0)
                    angle = 2 * Math.PI - angle;
                double along = Math.Abs((v - center) * n + length / 2);
                int row = (int)(angle * heights.Count / (2 * Math.PI)), col = (int)(along * heights[0].Count / length);
                double bump = row < heights.Count && col < heights[0].Count ? heights[row][col] : 0;
                vertices.Add(v + inward * bump);
            }
            return new agxCollide.Trimesh(vertices, mesh.Indices, "bumped", 0);
        }
    }
}
