// Stands in for the physics engine's .NET bindings (agxIO): writing a simulation to a file (plain
// text), compressed archives (zip), a small OBJ mesh reader, the search paths of the environment and
// joystick devices (none are attached to the stand-in).
namespace agxIO
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using agx;

    public class agxIOSWIG
    {
        private static string F(double d) { return d.ToString("R", CultureInfo.InvariantCulture); }

        private static string M(AffineMatrix4x4 m) { return string.Join(" ", m.Elements.Select(F)); }

        private static string V(Vec3 v) { return F(v.x) + " " + F(v.y) + " " + F(v.z); }

        /// <summary>Writes the scene as plain text: settings, materials, bodies with geometries and shapes, constraints.</summary>
        public static bool writeFile(string path, agxSDK.Simulation simulation)
        {
            try
            {
                // Unlike the library's writeFile, which picks its format from the file extension
                // (such as a binary .agx or a text .aagx archive), this stub always writes the
                // same plain-text summary, and nothing here reads it back.
                List<string> lines = new List<string>
                {
                    "simulation",
                    "timeStep " + F(simulation.getTimeStep()),
                    "time " + F(simulation.getTimeStamp()),
                    "gravity " + V(simulation.getUniformGravity())
                };
                foreach (ContactMaterial cm in simulation.getMaterialManager().All)
                    lines.Add("contactMaterial " + cm.getUuid().str() + " " + Name(cm.getMaterial1()) + " " + Name(cm.getMaterial2())
                        + " friction " + F(cm.getFrictionCoefficient()) + " restitution " + F(cm.getRestitution()));
                foreach (RigidBody b in simulation.Bodies)
                {
                    lines.Add("body " + b.getId() + " " + b.getUuid().str() + " " + Quote(b.getName()) + " " + b.getMotionControl() + " enabled " + b.getEnable());
                    lines.Add("  transform " + M(b.getTransform()));
                    lines.Add("  velocity " + V(b.getVelocity()) + " angular " + V(b.getAngularVelocity()));
                    lines.Add("  mass " + F(b.getMassProperties().getMass()));
                    foreach (agxCollide.Geometry g in b.getGeometries())
                    {
                        lines.Add("  geometry " + g.getUuid().str() + " " + Quote(g.getName()) + " material " + Name(g.getMaterial()));
                        foreach (agxCollide.ShapeRef s in g.getShapes())
                            lines.Add("    shape " + s.get().GetType().Name + " " + M(s.getLocalTransform()));
                    }
                }
                foreach (Constraint c in simulation.Constraints)
                {
                    lines.Add("constraint " + c.GetType().Name + " " + c.getUuid().str() + " " + Quote(c.getName())
                        + " bodies " + Id(c.getBodyAt(0)) + " " + Id(c.getBodyAt(1)) + " enabled " + c.getEnable());
                    lines.Add("  frame1 " + M(c.getAttachment(0).getFrame().getMatrix()));
                    lines.Add("  frame2 " + M(c.getAttachment(1).getFrame().getMatrix()));
                }
                File.WriteAllLines(path, lines);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Name(Material m) { return m == null ? "-" : Quote(m.getName()); }

        private static string Id(RigidBody b) { return b == null ? "-" : b.getId().ToString(CultureInfo.InvariantCulture); }

        private static string Quote(string s) { return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""; }

        /// <summary>A zip archive of the given files (relative to the current directory).</summary>
        public static bool createCompressedArchive(string path, StringVector files)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
                using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
                    foreach (string f in files)
                        zip.CreateEntryFromFile(f, Path.GetFileName(f));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class FileExtension
    {
        public enum FileType
        {
            OBJ
        }
    }

    /// <summary>Reads a triangle mesh from OBJ text: "v x y z" vertices and "f a b c ..." faces (fans).</summary>
    public class MeshReader : Referenced
    {
        private readonly Vec3Vector m_vertices = new Vec3Vector();
        private readonly UInt32Vector m_indices = new UInt32Vector();

        public MeshReader() { }

        /// <summary>The number of triangles read (0 when the text holds none).</summary>
        public uint readString(string text, FileExtension.FileType type)
        {
            m_vertices.Clear();
            m_indices.Clear();
            foreach (string raw in (text ?? "").Split('\n'))
            {
                string[] t = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0)
                    continue;
                if (t[0] == "v" && t.Length >= 4)
                {
                    m_vertices.Add(new Vec3(D(t[1]), D(t[2]), D(t[3])));
                }
                else if (t[0] == "f" && t.Length >= 4)
                {
                    uint[] f = t.Skip(1).Select(Index).ToArray();
                    for (int i = 1; i + 1 < f.Length; i++)
                    {
                        m_indices.Add(f[0]);
                        m_indices.Add(f[i]);
                        m_indices.Add(f[i + 1]);
                    }
                }
            }
            if (m_indices.Any(i => i >= m_vertices.Count))
            {
                m_indices.Clear();
                return 0;
            }
            return (uint)(m_indices.Count / 3);
        }

        private static double D(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>The vertex of a face entry ("7", "7/1", "7//3"), counted from 1.</summary>
        private uint Index(string entry)
        {
            int i = int.Parse(entry.Split('/')[0], CultureInfo.InvariantCulture);
            return (uint)(i < 0 ? m_vertices.Count + i : i - 1);
        }

        public Vec3Vector getVertices() { return m_vertices; }

        public UInt32Vector getIndices() { return m_indices; }
    }

    /// <summary>Search paths for files, one list per kind.</summary>
    public class SearchPaths
    {
        private readonly List<string> m_paths = new List<string>();

        public void pushbackPath(string path) { m_paths.Add(path); }

        public void pushfrontPath(string path) { m_paths.Insert(0, path); }

        /// <summary>The first existing file of that name in the paths (or as given); "" when none.</summary>
        public string find(string file)
        {
            if (File.Exists(file))
                return file;
            foreach (string p in m_paths)
            {
                string f = Path.Combine(p, file);
                if (File.Exists(f))
                    return f;
            }
            return "";
        }
    }

    public class Environment
    {
        public enum Type
        {
            RESOURCE_PATH,
            BINARY,
            RESOURCE
        }

        private static readonly Environment s_instance = new Environment();
        private readonly Dictionary<Type, SearchPaths> m_paths = new Dictionary<Type, SearchPaths>();

        public static Environment instance() { return s_instance; }

        public SearchPaths getFilePath() { return getFilePath(Type.RESOURCE_PATH); }

        public SearchPaths getFilePath(Type type)
        {
            lock (m_paths)
            {
                SearchPaths c;
                if (!m_paths.TryGetValue(type, out c))
                    m_paths[type] = c = new SearchPaths();
                return c;
            }
        }
    }

    /// <summary>Input devices. The stand-in has no device layer, so initialisation fails.</summary>
    public class DeviceManager
    {
        private static readonly DeviceManager s_instance = new DeviceManager();

        public static DeviceManager instance() { return s_instance; }

        public bool init(int windowHandle) { return false; }

        public void shutdown() { }
    }

    public class JoystickState
    {
        public readonly int[] axes = new int[8];
    }

    public class JoystickListener : Referenced
    {
        public virtual bool buttonChanged(JoystickState state, int button, bool pushed) { return false; }

        public virtual bool axisUpdate(JoystickState state, int axis) { return false; }

        public virtual bool povMoved(JoystickState state, int pov) { return false; }

        public virtual bool sliderMoved(JoystickState state, int slider) { return false; }
    }

    /// <summary>Joysticks of a window; none are attached to the stand-in, so listeners are never called.</summary>
    public class JoystickManager : agxSDK.EventListener
    {
        private readonly List<JoystickListener> m_listeners = new List<JoystickListener>();

        public JoystickManager(int windowHandle) { }

        public void add(JoystickListener listener) { m_listeners.Add(listener); }

        public void remove(JoystickListener listener) { m_listeners.Remove(listener); }

        /// <summary>An axis value mapped from the device range (signed 16 bit) to -1..1.</summary>
        public double normalize(int value) { return Math.Max(-1.0, Math.Min(1.0, value / 32767.0)); }
    }
}
