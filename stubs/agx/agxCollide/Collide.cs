// Stands in for the physics engine's .NET bindings (agxCollide): geometries holding shapes (box,
// sphere, cylinder, triangle mesh, convex), render data and render materials, and the collision
// space. No collision detection: the space reports no contacts.
namespace agxCollide
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using agx;

    /// <summary>Axis aligned bounds.</summary>
    public class BoundsBox
    {
        private readonly Vec3 m_min, m_max;

        internal BoundsBox(Vec3 min, Vec3 max)
        {
            m_min = min;
            m_max = max;
        }

        public Vec3 size() { return m_max - m_min; }
    }

    public class Shape : Referenced
    {
        private Uuid m_uuid = Uuid.generate();
        internal RenderData RenderData;

        public void setUuid(Uuid uuid) { m_uuid = new Uuid(uuid); }

        public void setRenderData(RenderData data) { RenderData = data; }

        /// <summary>The centre of the shape's bounds, in shape coordinates.</summary>
        public Vec3 getCenter()
        {
            Vec3 lo, hi;
            Bounds(out lo, out hi);
            return (lo + hi) * 0.5;
        }

        internal virtual double Volume() { return 0; }

        internal virtual void Bounds(out Vec3 lo, out Vec3 hi)
        {
            lo = new Vec3();
            hi = new Vec3();
        }

        internal virtual int NumTriangles() { return 0; }
    }

    public class Box : Shape
    {
        private readonly Vec3 m_halfExtents;

        public Box(Vec3 halfExtents) { m_halfExtents = new Vec3(halfExtents); }

        internal override double Volume() { return 8 * m_halfExtents.x * m_halfExtents.y * m_halfExtents.z; }

        internal override void Bounds(out Vec3 lo, out Vec3 hi)
        {
            lo = m_halfExtents * -1;
            hi = new Vec3(m_halfExtents);
        }
    }

    public class Sphere : Shape
    {
        private readonly double m_radius;

        public Sphere(double radius) { m_radius = radius; }

        internal override double Volume() { return 4.0 / 3.0 * Math.PI * m_radius * m_radius * m_radius; }

        internal override void Bounds(out Vec3 lo, out Vec3 hi)
        {
            lo = new Vec3(-m_radius);
            hi = new Vec3(m_radius);
        }
    }

    /// <summary>A cylinder along the y axis, centred at the origin.</summary>
    public class Cylinder : Shape
    {
        private readonly double m_radius, m_height;

        public Cylinder(double radius, double height)
        {
            m_radius = radius;
            m_height = height;
        }

        internal override double Volume() { return Math.PI * m_radius * m_radius * m_height; }

        internal override void Bounds(out Vec3 lo, out Vec3 hi)
        {
            lo = new Vec3(-m_radius, -m_height / 2, -m_radius);
            hi = new Vec3(m_radius, m_height / 2, m_radius);
        }
    }

    public class Trimesh : Shape
    {
        internal readonly Vec3Vector Vertices;
        internal readonly UInt32Vector Indices;
        private readonly string m_name;

        /// <summary>
        /// The treeDepth argument is ignored in this stub, which builds no collision tree for the
        /// mesh, unlike the engine, which builds one to that depth for its triangle queries.
        /// </summary>
        public Trimesh(Vec3Vector vertices, UInt32Vector indices, string name, uint treeDepth)
        {
            Vertices = new Vec3Vector(vertices.Select(v => new Vec3(v)));
            Indices = new UInt32Vector(indices);
            m_name = name;
        }

        internal Trimesh(Trimesh other)
        {
            Vertices = other.Vertices;
            Indices = other.Indices;
            m_name = other.m_name;
        }

        /// <summary>A new shape sharing this mesh's data.</summary>
        public Trimesh shallowCopy() { return new Trimesh(this); }

        /// <summary>At least one triangle and every index inside the vertex list.</summary>
        public bool isValid()
        {
            return Indices.Count >= 3 && Indices.Count % 3 == 0 && Indices.All(i => i < Vertices.Count);
        }

        public BoundsBox getLocalBound()
        {
            Vec3 lo, hi;
            Bounds(out lo, out hi);
            return new BoundsBox(lo, hi);
        }

        internal override void Bounds(out Vec3 lo, out Vec3 hi)
        {
            lo = new Vec3();
            hi = new Vec3();
            if (Vertices.Count == 0)
                return;
            lo = new Vec3(Vertices.Min(v => v.x), Vertices.Min(v => v.y), Vertices.Min(v => v.z));
            hi = new Vec3(Vertices.Max(v => v.x), Vertices.Max(v => v.y), Vertices.Max(v => v.z));
        }

        /// <summary>Enclosed volume of the (closed) mesh, by the divergence theorem.</summary>
        internal override double Volume()
        {
            double v = 0;
            for (int i = 0; i + 2 < Indices.Count; i += 3)
            {
                Vec3 a = Vertices[(int)Indices[i]], b = Vertices[(int)Indices[i + 1]], c = Vertices[(int)Indices[i + 2]];
                v += a * b.cross(c) / 6.0;
            }
            return Math.Abs(v);
        }

        internal override int NumTriangles() { return Indices.Count / 3; }
    }

    public class Convex : Trimesh
    {
        internal Convex(Vec3Vector vertices, UInt32Vector indices) : base(vertices, indices, "convex", 0) { }

        internal Convex(Convex other) : base(other) { }

        public new Convex shallowCopy() { return new Convex(this); }
    }

    public class ConvexRef : Referenced
    {
        private readonly Convex m_convex;

        internal ConvexRef(Convex convex) { m_convex = convex; }

        public ConvexRef(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn)
        {
            ConvexRef r = Target as ConvexRef;
            m_convex = r == null || ReferenceEquals(r, this) ? null : r.m_convex;
        }
    }

    public class ConvexVector : agx.ListVector<ConvexRef>
    {
        public ConvexVector() { }

        public ConvexVector(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }
    }

    /// <summary>A shape placed in its geometry.</summary>
    public class ShapeRef
    {
        private readonly Shape m_shape;
        private readonly AffineMatrix4x4 m_local;
        private bool m_serialize = true;

        internal ShapeRef(Shape shape, AffineMatrix4x4 local)
        {
            m_shape = shape;
            m_local = new AffineMatrix4x4(local);
        }

        public Shape get() { return m_shape; }

        public AffineMatrix4x4 getLocalTransform() { return new AffineMatrix4x4(m_local); }

        public void setRenderData(RenderData data) { m_shape.setRenderData(data); }

        public void setEnableSerialization(bool flag) { m_serialize = flag; }
    }

    public class Geometry : Referenced
    {
        private static int s_nextId;
        private readonly uint m_id = (uint)System.Threading.Interlocked.Increment(ref s_nextId);
        private readonly List<ShapeRef> m_shapes = new List<ShapeRef>();
        private readonly List<string> m_groups = new List<string>();
        private readonly PropertyContainer m_properties = new PropertyContainer();
        private string m_name = "";
        private Uuid m_uuid = Uuid.generate();
        private bool m_enable = true, m_collisions = true, m_sensor, m_serialize = true;
        private Material m_material;
        private Vec3f m_surfaceVelocity = new Vec3f(0, 0, 0);
        private RigidBody m_body;
        internal AffineMatrix4x4 LocalTransform = new AffineMatrix4x4();

        public Geometry() { }

        public Geometry(Shape shape) { add(shape); }

        public uint getId() { return m_id; }

        public string getName() { return m_name; }

        public void setName(string name) { m_name = name; }

        public Uuid getUuid() { return new Uuid(m_uuid); }

        public void setUuid(Uuid uuid) { m_uuid = new Uuid(uuid); }

        public PropertyContainer getPropertyContainer() { return m_properties; }

        public void add(Shape shape, AffineMatrix4x4 localTransform) { m_shapes.Add(new ShapeRef(shape, localTransform)); }

        public void add(Shape shape) { add(shape, new AffineMatrix4x4()); }

        public List<ShapeRef> getShapes() { return new List<ShapeRef>(m_shapes); }

        public void addGroup(string group)
        {
            if (!m_groups.Contains(group))
                m_groups.Add(group);
        }

        public bool isEnabled() { return m_enable; }

        public void setEnable(bool enable) { m_enable = enable; }

        /// <summary>
        /// The flag is only stored; this stub runs no collision detection, so turning collisions
        /// off or on changes nothing, unlike the engine, where a disabled geometry takes no part in
        /// contacts.
        /// </summary>
        public void setEnableCollisions(bool enable) { m_collisions = enable; }

        public bool isSensor() { return m_sensor; }

        public void setSensor(bool sensor) { m_sensor = sensor; }

        public void setEnableSerialization(bool flag) { m_serialize = flag; }

        public Material getMaterial() { return m_material; }

        public void setMaterial(Material material) { m_material = material; }

        /// <summary>
        /// The velocity is only stored; nothing in this stub reads it, while the engine applies it
        /// at the contacts of the geometry.
        /// </summary>
        public void setSurfaceVelocity(Vec3f velocity) { m_surfaceVelocity = velocity; }

        public RigidBody getRigidBody() { return m_body; }

        /// <summary>The geometry's frame in world coordinates.</summary>
        public Frame getFrame() { return new Frame(m_body == null ? LocalTransform : LocalTransform * m_body.getTransform()); }

        internal void Attach(RigidBody body, AffineMatrix4x4 local)
        {
            m_body = body;
            LocalTransform = new AffineMatrix4x4(local);
        }

        /// <summary>Density of the material (1000 without one) times the volume of the shapes.</summary>
        internal double Mass()
        {
            double density = m_material == null ? 1000 : m_material.getBulkMaterial().getDensity();
            return density * m_shapes.Sum(s => s.get().Volume());
        }

        internal int NumTriangles() { return m_shapes.Sum(s => s.get().NumTriangles()); }

        /// <summary>Bounds of the shapes' bounds (corners transformed), in geometry coordinates.</summary>
        internal void LocalBounds(out Vec3 lo, out Vec3 hi)
        {
            List<Vec3> corners = new List<Vec3>();
            foreach (ShapeRef s in m_shapes)
            {
                Vec3 a, b;
                s.get().Bounds(out a, out b);
                AffineMatrix4x4 m = s.getLocalTransform();
                for (int i = 0; i < 8; i++)
                    corners.Add(m.transformPoint(new Vec3((i & 1) == 0 ? a.x : b.x, (i & 2) == 0 ? a.y : b.y, (i & 4) == 0 ? a.z : b.z)));
            }
            if (corners.Count == 0)
                corners.Add(new Vec3());
            lo = new Vec3(corners.Min(v => v.x), corners.Min(v => v.y), corners.Min(v => v.z));
            hi = new Vec3(corners.Max(v => v.x), corners.Max(v => v.y), corners.Max(v => v.z));
        }

        /// <summary>A new geometry with the same shapes, material and groups.</summary>
        internal Geometry Copy()
        {
            Geometry g = new Geometry { m_name = m_name, m_material = m_material };
            foreach (ShapeRef s in m_shapes)
                g.add(s.get(), s.getLocalTransform());
            g.m_groups.AddRange(m_groups);
            return g;
        }
    }

    public class RenderData : Referenced
    {
        public enum Mode
        {
            TRIANGLES = 4
        }

        internal Vec3Vector Vertices, Normals;
        internal UInt32Vector Indices;
        internal Vec2Vector TexCoords;
        internal RenderMaterial Material;
        private bool m_shouldRender = true;
        private Uuid m_uuid = Uuid.generate();

        public RenderData() { }

        public void setVertexArray(Vec3Vector vertices) { Vertices = vertices; }

        public void setNormalArray(Vec3Vector normals) { Normals = normals; }

        public void setTexCoordArray(Vec2Vector coordinates) { TexCoords = coordinates; }

        /// <summary>
        /// The mode argument is ignored in this stub; only the index array is kept.
        /// </summary>
        public void setIndexArray(UInt32Vector indices, Mode mode) { Indices = indices; }

        public void setRenderMaterial(RenderMaterial material) { Material = material; }

        public void setShouldRender(bool flag) { m_shouldRender = flag; }

        public void setUuid(Uuid uuid) { m_uuid = new Uuid(uuid); }
    }

    public class RenderMaterial : Referenced
    {
        public enum TextureMode
        {
            DIFFUSE = 0,
        }

        private string m_name = "", m_specification = "";
        private Vec4f m_ambient = new Vec4f(0, 0, 0, 1), m_diffuse = new Vec4f(1, 1, 1, 1), m_specular = new Vec4f(0, 0, 0, 1), m_emissive = new Vec4f(0, 0, 0, 1);
        private float m_transparency, m_shininess;
        private readonly string[] m_textures = new string[5];
        private Uuid m_uuid = Uuid.generate();

        public RenderMaterial() { }

        public RenderMaterial(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn)
        {
            RenderMaterial m = Target as RenderMaterial;
            if (m != null && !ReferenceEquals(m, this))
            {
                m_name = m.m_name;
                m_specification = m.m_specification;
                m_ambient = m.m_ambient;
                m_diffuse = m.m_diffuse;
                m_specular = m.m_specular;
                m_emissive = m.m_emissive;
                m_transparency = m.m_transparency;
                m_shininess = m.m_shininess;
                Array.Copy(m.m_textures, m_textures, 5);
            }
        }

        public string getName() { return m_name; }

        public void setName(string name) { m_name = name; }

        public void setUuid(Uuid uuid) { m_uuid = new Uuid(uuid); }

        public string getMaterialSpecification() { return m_specification; }

        public void setMaterialSpecification(string specification) { m_specification = specification ?? ""; }

        public Vec4f getAmbientColor() { return m_ambient; }

        public void setAmbientColor(Vec4f color) { m_ambient = color; }

        public Vec4f getDiffuseColor() { return m_diffuse; }

        public void setDiffuseColor(Vec4f color) { m_diffuse = color; }

        public Vec4f getSpecularColor() { return m_specular; }

        public void setSpecularColor(Vec4f color) { m_specular = color; }

        public Vec4f getEmissiveColor() { return m_emissive; }

        public float getTransparency() { return m_transparency; }

        public void setTransparency(float transparency) { m_transparency = transparency; }

        public float getShininess() { return m_shininess; }

        public string getTexturePath(TextureMode mode) { return m_textures[(int)mode] ?? ""; }

        public void setTexturePath(string path) { m_textures[(int)TextureMode.DIFFUSE] = path; }

        /// <summary>A hash of the material's content: equal materials hash alike.</summary>
        public uint getHash()
        {
            string s = string.Join("|", new[] { m_name, m_specification, C(m_ambient), C(m_diffuse), C(m_specular), C(m_emissive),
                m_transparency.ToString("R"), m_shininess.ToString("R") }.Concat(m_textures.Select(t => t ?? "")));
            uint h = 2166136261;
            foreach (char c in s)
                h = (h ^ c) * 16777619;
            return h;
        }

        private static string C(Vec4f v) { return v.x.ToString("R") + "," + v.y.ToString("R") + "," + v.z.ToString("R") + "," + v.w.ToString("R"); }
    }

    public class GeometryPair
    {
        public Geometry first, second;
    }

    public class ContactPointData
    {
        public double depth;
    }

    public class ContactPointDataVector : agx.ListVector<ContactPointData>
    {
        public new uint size() { return (uint)Count; }
    }

    /// <summary>A contact between two geometries. Without collision detection none is ever made.</summary>
    public class GeometryContact
    {
        private readonly GeometryPair m_pair = new GeometryPair();
        private readonly ContactPointDataVector m_points = new ContactPointDataVector();
        private ContactMaterial m_material;

        public GeometryPair getGeometryPair() { return m_pair; }

        public ContactPointDataVector points() { return m_points; }

        public ContactMaterial getMaterial() { return m_material; }
    }

    public class GeometryContactPtrVector : agx.ListVector<GeometryContact>
    {
    }

    /// <summary>The collision space: group pairs whose collisions are disabled. No contacts are found.</summary>
    public class Space
    {
        private readonly HashSet<string> m_disabledPairs = new HashSet<string>();
        private int m_binResolution;

        public void setEnablePair(string group1, string group2, bool enable)
        {
            string key = string.CompareOrdinal(group1, group2) < 0 ? group1 + "\n" + group2 : group2 + "\n" + group1;
            if (enable)
                m_disabledPairs.Remove(key);
            else
                m_disabledPairs.Add(key);
        }

        /// <summary>
        /// The resolution is only stored; with no contacts found in this stub there is nothing to
        /// reduce, unlike the engine, which uses it to merge nearby contact points.
        /// </summary>
        public void setContactReductionBinResolution(int resolution) { m_binResolution = resolution; }

        public GeometryContactPtrVector getGeometryContacts() { return new GeometryContactPtrVector(); }
    }
}
