// Stands in for the physics engine's .NET bindings (agxUtil): unit conversions, convex hulls,
// mesh processing for texture atlases and statistics used by plots.
namespace agxUtil
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using agx;

    public class agxUtilSWIG
    {
        /// <summary>A spring constant is the inverse of a compliance.</summary>
        public static double convertComplianceToSpringConstant(double compliance) { return 1.0 / compliance; }

        /// <summary>Damping time: the damping coefficient over the spring constant.</summary>
        public static double convertDampingCoefficientToSpookDamping(double dampingCoefficient, double springConstant)
        {
            return dampingCoefficient / springConstant;
        }

        /// <summary>The convex hull of the points (gift wrapping over the triangle faces).</summary>
        public static agxCollide.Convex createConvex(Vec3Vector points)
        {
            List<Vec3> p = points.Select(v => new Vec3(v)).ToList();
            UInt32Vector faces = new UInt32Vector();
            int n = p.Count;
            double scale = Math.Max(1e-12, p.Max(v => v.length()));
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                    for (int k = j + 1; k < n; k++)
                    {
                        Vec3 normal = (p[j] - p[i]).cross(p[k] - p[i]);
                        if (normal.length() < 1e-12 * scale * scale)
                            continue;
                        bool front = false, back = false;
                        for (int m = 0; m < n && !(front && back); m++)
                        {
                            double d = normal * (p[m] - p[i]);
                            front |= d > 1e-9 * scale * scale * scale;
                            back |= d < -1e-9 * scale * scale * scale;
                        }
                        if (front && back)
                            continue;
                        faces.AddRange(front ? new[] { (uint)i, (uint)k, (uint)j } : new[] { (uint)i, (uint)j, (uint)k });
                    }
            return new agxCollide.Convex(new Vec3Vector(p), faces);
        }

        /// <summary>True when no vertex lies farther than the threshold outside any triangle's plane.</summary>
        public static bool isConvexMesh(agxCollide.Trimesh mesh, double threshold)
        {
            for (int t = 0; t + 2 < mesh.Indices.Count; t += 3)
            {
                Vec3 a = mesh.Vertices[(int)mesh.Indices[t]], b = mesh.Vertices[(int)mesh.Indices[t + 1]], c = mesh.Vertices[(int)mesh.Indices[t + 2]];
                Vec3 normal = (b - a).cross(c - a);
                double l = normal.length();
                if (l < 1e-15)
                    continue;
                normal = normal * (1 / l);
                foreach (Vec3 v in mesh.Vertices)
                    if (normal * (v - a) > threshold)
                        return false;
            }
            return true;
        }
    }

    public class TextureAtlasGenerator
    {
        /// <summary>
        /// Copies a mesh so that every triangle has its own three vertices, normals and texture
        /// coordinates (so each triangle can carry its own texture region).
        /// </summary>
        public static bool process(Vec3Vector vertices, Vec3Vector normals, UInt32Vector indices, Vec2Vector texCoords,
            Vec3Vector outVertices, Vec3Vector outNormals, UInt32Vector outIndices, Vec2Vector outTexCoords)
        {
            outVertices.Clear();
            outNormals.Clear();
            outIndices.Clear();
            outTexCoords.Clear();
            if (indices.Count % 3 != 0 || indices.Any(i => i >= vertices.Count))
                return false;
            foreach (uint i in indices)
            {
                outIndices.Add((uint)outVertices.Count);
                outVertices.Add(new Vec3(vertices[(int)i]));
                outNormals.Add(i < normals.Count ? new Vec3(normals[(int)i]) : new Vec3());
                outTexCoords.Add(i < texCoords.Count ? new Vec2(texCoords[(int)i].x, texCoords[(int)i].y) : new Vec2());
            }
            return true;
        }

        /// <summary>The same, in place on render data.</summary>
        public static bool process(agxCollide.RenderData data)
        {
            if (data == null || data.Vertices == null || data.Indices == null)
                return false;
            Vec3Vector v = new Vec3Vector(), n = new Vec3Vector();
            UInt32Vector ix = new UInt32Vector();
            Vec2Vector tc = new Vec2Vector();
            if (!process(data.Vertices, data.Normals ?? new Vec3Vector(), data.Indices, data.TexCoords ?? new Vec2Vector(), v, n, ix, tc))
                return false;
            data.Vertices = v;
            data.Normals = n;
            data.Indices = ix;
            data.TexCoords = tc;
            return true;
        }
    }

    /// <summary>A statistic over the last values of a series: their median.</summary>
    public class MedianStatistic
    {
        private readonly int m_window;

        private MedianStatistic(int window) { m_window = window; }

        public static MedianStatistic make_statistic(int window) { return new MedianStatistic(window); }
    }
}
