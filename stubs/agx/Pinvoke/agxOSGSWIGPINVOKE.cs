// Stands in for the physics engine's .NET bindings: the native entry points behind agxOSG (graphics
// window and nodes, FBX writer), written as plain static methods over models in the handle table.
// Nothing is drawn; the FBX writer writes the meshes and the recorded frames as plain text.
namespace agxOSG
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using agx;

    public class agxOSGSWIGPINVOKE
    {
        public class SWIGPendingException : PendingException { }

        internal class Window
        {
            public long Handle;
            public agxSDK.Simulation Active;
            public readonly Dictionary<object, Node> Visuals = new Dictionary<object, Node>();
            public int Frames;
        }

        internal class Node
        {
            public string Texture;
            public Vec4f Ambient, Diffuse, Specular;
            public float Shininess, Alpha = 1;
            public IntPtr Ptr;
        }

        internal class Fbx
        {
            public string Path;
            public agxSDK.SimulationController Controller;
            public readonly List<string> Lines = new List<string>();
            public CallbackHook Hook;
        }

        /// <summary>Records the body transforms after each step of the connected controller.</summary>
        internal class CallbackHook : agxSDK.CallbackWrapper_Real
        {
            private readonly Fbx m_fbx;

            public CallbackHook(Fbx fbx) { m_fbx = fbx; }

            public override void callback(agxSDK.SimulationController controller, double time)
            {
                m_fbx.Lines.Add("frame " + F(time));
                foreach (RigidBody rb in controller.getSimulation().Bodies)
                    m_fbx.Lines.Add("body " + rb.getId() + " " + string.Join(" ", rb.getTransform().Elements.Select(F)));
            }
        }

        private static string F(double d) { return d.ToString("R", CultureInfo.InvariantCulture); }

        private static Window W(HandleRef h) { return Native.Get<Window>(h); }

        private static Node N(HandleRef h) { return Native.Get<Node>(h); }

        private static Fbx X(HandleRef h) { return Native.Get<Fbx>(h); }

        public static IntPtr new_GraphicsWindow() { return Native.Keep(new Window()); }
        public static void delete_GraphicsWindow(HandleRef self) { Native.Free(self); }

        public static bool GraphicsWindow_init__SWIG_0(HandleRef self, long handle, int disabledFunctions) { W(self).Handle = handle; return true; }
        public static bool GraphicsWindow_init__SWIG_1(HandleRef self, long handle) { W(self).Handle = handle; return true; }
        public static void GraphicsWindow_frame(HandleRef self) { W(self).Frames++; }
        public static void GraphicsWindow_fitSceneIntoView(HandleRef self) { }
        public static void GraphicsWindow_setActiveSimulation(HandleRef self, HandleRef simulation) { W(self).Active = Native.Get<agxSDK.Simulation>(simulation); }
        public static IntPtr GraphicsWindow_getActiveSimulation(HandleRef self) { return Native.Of(W(self).Active); }

        public static void GraphicsWindow_removeSimulation(HandleRef self, HandleRef simulation)
        {
            Window w = W(self);
            if (w.Active != null && ReferenceEquals(w.Active.Target, Native.Get(simulation.Handle)))
            {
                w.Active = null;
                w.Visuals.Clear();
            }
        }

        private static IntPtr Visual(HandleRef self, HandleRef obj, bool create)
        {
            Window w = W(self);
            object o = Native.Get(obj.Handle);
            Node n;
            if (o == null || (!w.Visuals.TryGetValue(o, out n) && !create))
                return IntPtr.Zero;
            if (n == null)
                w.Visuals[o] = n = new Node();
            if (n.Ptr == IntPtr.Zero)
                n.Ptr = Native.Keep(n);
            return n.Ptr;
        }

        public static IntPtr GraphicsWindow_getVisual__SWIG_0(HandleRef self, HandleRef rb) { return Visual(self, rb, false); }
        public static IntPtr GraphicsWindow_getOrCreateVisual__SWIG_0(HandleRef self, HandleRef rb) { return Visual(self, rb, true); }
        public static IntPtr GraphicsWindow_getVisual__SWIG_1(HandleRef self, HandleRef geometry) { return Visual(self, geometry, false); }
        public static IntPtr GraphicsWindow_getOrCreateVisual__SWIG_1(HandleRef self, HandleRef geometry) { return Visual(self, geometry, true); }

        public static void delete_GraphicsNode(HandleRef self) { }
        /// <summary>
        /// Only the path is used here: the repeat, mode and scale arguments are dropped, while the
        /// real bindings apply them to how the texture wraps and scales on the node.
        /// </summary>
        public static bool GraphicsNode_setTexture__SWIG_0(HandleRef self, byte[] path, bool repeat, int mode, float scaleX, float scaleY) { return SetTexture(self, path); }
        public static bool GraphicsNode_setTexture__SWIG_1(HandleRef self, byte[] path, bool repeat, int mode, float scaleX) { return SetTexture(self, path); }
        public static bool GraphicsNode_setTexture__SWIG_2(HandleRef self, byte[] path, bool repeat, int mode) { return SetTexture(self, path); }
        public static bool GraphicsNode_setTexture__SWIG_3(HandleRef self, byte[] path, bool repeat) { return SetTexture(self, path); }
        public static bool GraphicsNode_setTexture__SWIG_4(HandleRef self, byte[] path) { return SetTexture(self, path); }

        private static bool SetTexture(HandleRef self, byte[] path)
        {
            string p = Native.Str(path);
            if (!File.Exists(p))
                return false;
            N(self).Texture = p;
            return true;
        }

        public static void GraphicsNode_setAmbientColor(HandleRef self, Vec4f color) { N(self).Ambient = color; }
        public static void GraphicsNode_setDiffuseColor(HandleRef self, Vec4f color) { N(self).Diffuse = color; }
        public static void GraphicsNode_setSpecularColor(HandleRef self, Vec4f color) { N(self).Specular = color; }
        public static void GraphicsNode_setShininess(HandleRef self, float shininess) { N(self).Shininess = shininess; }
        public static void GraphicsNode_setAlpha(HandleRef self, float alpha) { N(self).Alpha = alpha; }

        public static IntPtr FBXWriter_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_FBXWriter() { return Native.Keep(new Fbx()); }
        public static void FBXWriter_init(HandleRef self, byte[] path) { X(self).Path = Native.Str(path); }

        public static bool FBXWriter_connect__SWIG_0(HandleRef self, HandleRef simulation) { return false; }

        public static bool FBXWriter_connect__SWIG_1(HandleRef self, HandleRef controller)
        {
            Fbx x = X(self);
            x.Controller = Native.Get<agxSDK.SimulationController>(controller);
            if (x.Controller == null)
                return false;
            x.Hook = new CallbackHook(x);
            x.Controller.registerPostStepSignalCallback(x.Hook);
            return true;
        }

        public static bool FBXWriter_disconnect(HandleRef self)
        {
            Fbx x = X(self);
            if (x.Controller == null)
                return false;
            x.Controller.unregisterPostStepSignalCallback(x.Hook);
            x.Controller = null;
            return true;
        }

        private static bool AddMesh(HandleRef self, uint id, HandleRef vertices, HandleRef indices, AffineMatrix4x4 transform)
        {
            Fbx x = X(self);
            Vec3Vector v = Native.Get<Vec3Vector>(vertices);
            UInt32Vector ix = Native.Get<UInt32Vector>(indices);
            if (v == null || ix == null)
                return false;
            x.Lines.Add("mesh " + id + " " + v.Count + " " + ix.Count / 3 + " " + string.Join(" ", transform.Elements.Select(F)));
            foreach (Vec3 p in v)
                x.Lines.Add("v " + F(p.x) + " " + F(p.y) + " " + F(p.z));
            for (int i = 0; i + 2 < ix.Count; i += 3)
                x.Lines.Add("f " + ix[i] + " " + ix[i + 1] + " " + ix[i + 2]);
            return true;
        }

        public static bool FBXWriter_addMesh__SWIG_0(HandleRef self, uint id, HandleRef vertices, HandleRef indices, HandleRef normals, HandleRef texCoordinates, AffineMatrix4x4 transform, HandleRef material)
        {
            return AddMesh(self, id, vertices, indices, transform);
        }

        public static bool FBXWriter_addMesh__SWIG_1(HandleRef self, uint id, HandleRef vertices, HandleRef indices, HandleRef normals, HandleRef texCoordinates, AffineMatrix4x4 transform)
        {
            return AddMesh(self, id, vertices, indices, transform);
        }

        public static bool FBXWriter_writeToFile(HandleRef self)
        {
            return Native.Call(() =>
            {
                Fbx x = X(self);
                if (x.Path == null)
                    return false;
                File.WriteAllLines(x.Path, x.Lines);
                return true;
            });
        }
    }
}
