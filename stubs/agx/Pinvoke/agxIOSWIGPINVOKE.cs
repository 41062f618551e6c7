// Stands in for the physics engine's .NET bindings: the native entry points behind agxIO.KeyshotExporter,
// written as plain static methods over a model in the handle table. The exporter reads the bodies and
// frames of a recorded journal session and writes them, with the meshes it is given, as plain text.
namespace agxIO
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using agx;

    /// <summary>
    /// Keeps exporter settings on a model in the handle table. connectToJournal loads a session and
    /// its bodies, then open writes a header and each frame's body transforms to the path. After
    /// that, setCamera, addMesh and addSpheres append to the same file, and Append drops any line
    /// written before open has set the path.
    /// </summary>
    public class agxIOSWIGPINVOKE
    {
        public class SWIGPendingException : PendingException { }

        internal class Keyshot
        {
            public bool Binary;
            public JournalSession Session;
            public int SingleFrame = -1;
            public readonly List<RigidBody> Bodies = new List<RigidBody>();
            public double TimeMultiplier = 1;
            public ulong Fps = 30;
            public uint Width = 1280, Height = 720;
            public string Path;
        }

        private static Keyshot M(HandleRef h) { return Native.Get<Keyshot>(h); }

        private static string F(double d) { return d.ToString("R", CultureInfo.InvariantCulture); }

        private static void Append(Keyshot k, string line)
        {
            if (k.Path != null)
                File.AppendAllText(k.Path, line + "\n");
        }

        public static IntPtr KeyshotExporter_SWIGUpcast(IntPtr p) { return p; }
        /// <summary>
        /// The binary flag is stored but never read, so output is always text, unlike the real
        /// exporter's binary mode.
        /// </summary>
        public static IntPtr new_KeyshotExporter__SWIG_0(bool binaryMode) { return Native.Keep(new Keyshot { Binary = binaryMode }); }
        public static IntPtr new_KeyshotExporter__SWIG_1() { return Native.Keep(new Keyshot()); }
        public static void delete_KeyshotExporter(HandleRef self) { Native.Free(self); }

        private static bool Connect(HandleRef self, string path, string session, int frame)
        {
            Keyshot k = M(self);
            k.Session = JournalSession.Load(path, session);
            k.Bodies.Clear();
            if (k.Session == null)
                return false;
            k.SingleFrame = frame;
            k.Bodies.AddRange(k.Session.CreateBodies());
            return true;
        }

        public static bool KeyshotExporter_connectToJournal__SWIG_0(HandleRef self, byte[] path, byte[] session, int singleFrameIndex)
        {
            return Native.Call(() => Connect(self, Native.Str(path), Native.Str(session), singleFrameIndex));
        }

        public static bool KeyshotExporter_connectToJournal__SWIG_1(HandleRef self, byte[] path, byte[] session)
        {
            return Native.Call(() => Connect(self, Native.Str(path), Native.Str(session), -1));
        }

        /// <summary>
        /// This stub never exports particles: the count is always zero and there is no particle
        /// system.
        /// </summary>
        public static uint KeyshotExporter_getNumParticles(HandleRef self) { return 0; }
        public static IntPtr KeyshotExporter_getParticleSystem(HandleRef self) { return IntPtr.Zero; }
        public static uint KeyshotExporter_getNumBodies(HandleRef self) { return (uint)M(self).Bodies.Count; }

        public static IntPtr KeyshotExporter_getBody(HandleRef self, uint i)
        {
            Keyshot k = M(self);
            return i < k.Bodies.Count ? Native.Of(k.Bodies[(int)i]) : IntPtr.Zero;
        }

        public static void KeyshotExporter_setTimeMultiplier__SWIG_0(HandleRef self, double m) { M(self).TimeMultiplier = m; }
        public static void KeyshotExporter_setTimeMultiplier__SWIG_1(HandleRef self) { M(self).TimeMultiplier = 1; }
        public static double KeyshotExporter_getTimeMultiplier(HandleRef self) { return M(self).TimeMultiplier; }
        public static void KeyshotExporter_setFps(HandleRef self, ulong fps) { M(self).Fps = fps; }
        public static ulong KeyshotExporter_getFps(HandleRef self) { return M(self).Fps; }

        public static void KeyshotExporter_setImage(HandleRef self, uint width, uint height)
        {
            Keyshot k = M(self);
            k.Width = width;
            k.Height = height;
        }

        public static void KeyshotExporter_setCamera(HandleRef self, Vec3 position, Vec3 lookAt, Vec3 up, float fov)
        {
            Append(M(self), string.Join(" ", "camera", F(position.x), F(position.y), F(position.z), F(lookAt.x), F(lookAt.y), F(lookAt.z), F(up.x), F(up.y), F(up.z), F(fov)));
        }

        /// <summary>Writes the header and the animation: for each frame the transform of every body.</summary>
        public static bool KeyshotExporter_open(HandleRef self, byte[] path)
        {
            return Native.Call(() =>
            {
                Keyshot k = M(self);
                if (k.Session == null)
                    return false;
                k.Path = Native.Str(path);
                File.WriteAllText(k.Path, "scene " + k.Width + " " + k.Height + " " + k.Fps + " " + F(k.TimeMultiplier) + "\n");
                IEnumerable<JournalFrame> frames = k.SingleFrame >= 0 ? k.Session.Frames.Skip(k.SingleFrame).Take(1) : k.Session.Frames;
                foreach (JournalFrame f in frames)
                {
                    Append(k, "frame " + F(f.Time * k.TimeMultiplier));
                    foreach (JournalFrame.BodyState b in f.Bodies)
                        Append(k, "body " + b.Id + " " + string.Join(" ", b.Transform.Select(F)));
                }
                return true;
            });
        }

        public static bool KeyshotExporter_addMesh(HandleRef self, HandleRef body, HandleRef vertices, HandleRef indices, HandleRef normals, HandleRef texCoordinates, AffineMatrix4x4 relativeTransform, HandleRef renderMaterial)
        {
            return Native.Call(() =>
            {
                Keyshot k = M(self);
                RigidBody rb = Native.Get<RigidBody>(body);
                Vec3Vector v = Native.Get<Vec3Vector>(vertices);
                UInt32Vector ix = Native.Get<UInt32Vector>(indices);
                if (k.Path == null || rb == null || v == null || ix == null)
                    return false;
                Append(k, "mesh " + rb.getId() + " " + v.Count + " " + ix.Count / 3);
                foreach (Vec3 p in v)
                    Append(k, "v " + F(p.x) + " " + F(p.y) + " " + F(p.z));
                for (int i = 0; i + 2 < ix.Count; i += 3)
                    Append(k, "f " + ix[i] + " " + ix[i + 1] + " " + ix[i + 2]);
                return true;
            });
        }

        public static bool KeyshotExporter_addSpheres(HandleRef self, HandleRef centers, HandleRef radiuses, HandleRef colors)
        {
            Keyshot k = M(self);
            Vec3Vector c = Native.Get<Vec3Vector>(centers);
            RealVector r = Native.Get<RealVector>(radiuses);
            if (k.Path == null || c == null || r == null)
                return false;
            for (int i = 0; i < c.Count && i < r.Count; i++)
                Append(k, "sphere " + F(c[i].x) + " " + F(c[i].y) + " " + F(c[i].z) + " " + F(r[i]));
            return true;
        }

        public static bool KeyshotExporter_writeParticleShadingMaterial(HandleRef self) { return M(self).Path != null; }

        /// <summary>This stand-in does not read renderer material files: no material is parsed.</summary>
        public static IntPtr KeyshotExporter_parseKeyshotMaterial(byte[] material) { return IntPtr.Zero; }
    }
}
