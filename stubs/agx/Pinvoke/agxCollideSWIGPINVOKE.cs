// Stands in for the physics engine's .NET bindings: the native entry points behind
// agxCollide.ConvexBuilder, written as plain static methods over a model in the handle table.
// The builder makes one convex shape per mesh (the hull of its vertices), no decomposition.
namespace agxCollide
{
    using System;
    using System.Runtime.InteropServices;
    using agx;

    /// <summary>
    /// Keeps builder settings on a model in the handle table, but Build reads none of them and
    /// ignores the triangle indices. It makes a single hull from the vertices, or no shape when
    /// there are fewer than four, whereas the real builder decomposes the mesh into several convex
    /// pieces using these settings.
    /// </summary>
    public class agxCollideSWIGPINVOKE
    {
        public class SWIGPendingException : PendingException { }

        internal class Builder
        {
            public uint MaxVertices = 64, Depth = 1, Concavity = 5, Volume = 5;
            public double SkinWidth;
            public readonly ConvexVector Shapes = new ConvexVector();
        }

        private static Builder M(HandleRef h) { return Native.Get<Builder>(h); }

        public static IntPtr ConvexBuilder_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_ConvexBuilder() { return Native.Keep(new Builder()); }

        private static uint Build(Builder b, Vec3Vector vertices)
        {
            b.Shapes.Clear();
            if (vertices == null || vertices.Count < 4)
                return 0;
            b.Shapes.Add(new ConvexRef(agxUtil.agxUtilSWIG.createConvex(vertices)));
            return 1;
        }

        public static uint ConvexBuilder_build__SWIG_0(HandleRef self, HandleRef vertices, HandleRef indices, uint numTriangles)
        {
            return Native.Call(() => Build(M(self), Native.Get<Vec3Vector>(vertices)));
        }

        public static uint ConvexBuilder_build__SWIG_1(HandleRef self, HandleRef reader)
        {
            return Native.Call(() =>
            {
                agxIO.MeshReader r = Native.Get<agxIO.MeshReader>(reader);
                return Build(M(self), r == null ? null : r.getVertices());
            });
        }

        public static IntPtr ConvexBuilder_getConvexShapes(HandleRef self) { return Native.Of(M(self).Shapes); }

        public static IntPtr ConvexBuilder_getShape(HandleRef self, uint i)
        {
            Builder b = M(self);
            return i < b.Shapes.Count ? Native.Keep(b.Shapes[(int)i]) : IntPtr.Zero;
        }

        public static uint ConvexBuilder_getNumShapes(HandleRef self) { return (uint)M(self).Shapes.Count; }
        public static void ConvexBuilder_setMaxVertices__SWIG_0(HandleRef self, uint n) { M(self).MaxVertices = n; }
        public static void ConvexBuilder_setMaxVertices__SWIG_1(HandleRef self) { M(self).MaxVertices = 64; }
        public static uint ConvexBuilder_getMaxVertices(HandleRef self) { return M(self).MaxVertices; }
        public static void ConvexBuilder_setDepth__SWIG_0(HandleRef self, uint depth) { M(self).Depth = depth; }
        public static void ConvexBuilder_setDepth__SWIG_1(HandleRef self) { M(self).Depth = 1; }
        public static uint ConvexBuilder_getDepth(HandleRef self) { return M(self).Depth; }
        public static void ConvexBuilder_setConcavityPercent__SWIG_0(HandleRef self, uint p) { M(self).Concavity = p; }
        public static void ConvexBuilder_setConcavityPercent__SWIG_1(HandleRef self) { M(self).Concavity = 5; }
        public static uint ConvexBuilder_getConcavityPercent(HandleRef self) { return M(self).Concavity; }
        public static void ConvexBuilder_setVolumePercent__SWIG_0(HandleRef self, uint p) { M(self).Volume = p; }
        public static void ConvexBuilder_setVolumePercent__SWIG_1(HandleRef self) { M(self).Volume = 5; }
        public static uint ConvexBuilder_getVolumePercent(HandleRef self) { return M(self).Volume; }
        public static void ConvexBuilder_setSkinWidth__SWIG_0(HandleRef self, double w) { M(self).SkinWidth = w; }
        public static void ConvexBuilder_setSkinWidth__SWIG_1(HandleRef self) { M(self).SkinWidth = 0; }
        public static double ConvexBuilder_getSkinWidth(HandleRef self) { return M(self).SkinWidth; }
    }
}
