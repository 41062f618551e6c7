// Stands in for the physics engine's .NET bindings: the native entry points behind agx.Vec3,
// written as plain static methods over double[3] models in the handle table.
namespace agx
{
    using System;
    using System.Runtime.InteropServices;

    public class agxSWIGPINVOKE
    {
        public class SWIGPendingException : PendingException { }

        private static readonly Random s_random = new Random();

        private static double[] V(HandleRef h)
        {
            return Native.Get<double[]>(h);
        }

        private static IntPtr New(double x, double y, double z)
        {
            return Native.Keep(new double[] { x, y, z });
        }

        private static IntPtr New(double[] v)
        {
            return New(v[0], v[1], v[2]);
        }

        private static double Len(double[] v)
        {
            return Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
        }

        public static IntPtr new_Vec3__SWIG_0(HandleRef copy) { return New(V(copy)); }
        public static IntPtr new_Vec3__SWIG_1(HandleRef copy, double length)
        {
            double[] v = V(copy);
            double l = Len(v);
            double f = l > 0 ? length / l : 0;
            return New(v[0] * f, v[1] * f, v[2] * f);
        }
        public static IntPtr new_Vec3__SWIG_2(HandleRef copy, double value, uint i)
        {
            double[] v = (double[])V(copy).Clone();
            v[i] = value;
            return New(v);
        }
        public static IntPtr new_Vec3__SWIG_3() { return New(0, 0, 0); }
        public static IntPtr new_Vec3__SWIG_4(double r) { return New(r, r, r); }
        public static IntPtr new_Vec3__SWIG_5(double x, double y, double z) { return New(x, y, z); }
        public static IntPtr new_Vec3__SWIG_6(HandleRef v)
        {
            double[] d = Native.Get<double[]>(v) ?? new double[3];
            return New(d);
        }
        public static IntPtr new_Vec3__SWIG_7(HandleRef v2, double zz)
        {
            Vec2 v = Native.Get<Vec2>(v2);
            return New(v.x, v.y, zz);
        }
        public static void delete_Vec3(HandleRef self) { Native.Free(self); }

        public static IntPtr Vec3_random__SWIG_0(double min, double max)
        {
            lock (s_random)
                return New(min + s_random.NextDouble() * (max - min), min + s_random.NextDouble() * (max - min), min + s_random.NextDouble() * (max - min));
        }
        public static IntPtr Vec3_random__SWIG_1(double min) { return Vec3_random__SWIG_0(min, 1); }
        public static IntPtr Vec3_random__SWIG_2() { return Vec3_random__SWIG_0(0, 1); }
        public static IntPtr Vec3_random__SWIG_3(HandleRef min, HandleRef max)
        {
            double[] a = V(min), b = V(max);
            lock (s_random)
                return New(a[0] + s_random.NextDouble() * (b[0] - a[0]), a[1] + s_random.NextDouble() * (b[1] - a[1]), a[2] + s_random.NextDouble() * (b[2] - a[2]));
        }

        public static bool Vec3_EqualWith(HandleRef a, HandleRef b)
        {
            double[] u = V(a), v = V(b);
            return u[0] == v[0] && u[1] == v[1] && u[2] == v[2];
        }
        public static bool Vec3_NotEqualWith(HandleRef a, HandleRef b) { return !Vec3_EqualWith(a, b); }
        public static IntPtr Vec3_componentMin(HandleRef a, HandleRef b)
        {
            double[] u = V(a), v = V(b);
            return New(Math.Min(u[0], v[0]), Math.Min(u[1], v[1]), Math.Min(u[2], v[2]));
        }
        public static IntPtr Vec3_componentMax(HandleRef a, HandleRef b)
        {
            double[] u = V(a), v = V(b);
            return New(Math.Max(u[0], v[0]), Math.Max(u[1], v[1]), Math.Max(u[2], v[2]));
        }
        public static double Vec3_minComponent(HandleRef a) { double[] v = V(a); return Math.Min(v[0], Math.Min(v[1], v[2])); }
        public static double Vec3_maxComponent(HandleRef a) { double[] v = V(a); return Math.Max(v[0], Math.Max(v[1], v[2])); }
        public static uint Vec3_minElement(HandleRef a)
        {
            double[] v = V(a);
            return v[0] <= v[1] ? (v[0] <= v[2] ? 0u : 2u) : (v[1] <= v[2] ? 1u : 2u);
        }
        public static uint Vec3_maxElement(HandleRef a)
        {
            double[] v = V(a);
            return v[0] >= v[1] ? (v[0] >= v[2] ? 0u : 2u) : (v[1] >= v[2] ? 1u : 2u);
        }
        public static void Vec3_clamp(HandleRef a, HandleRef min, HandleRef max)
        {
            double[] v = V(a), lo = V(min), hi = V(max);
            for (int i = 0; i < 3; i++)
                v[i] = Math.Max(lo[i], Math.Min(hi[i], v[i]));
        }
        public static bool Vec3_equalsZero(HandleRef a) { double[] v = V(a); return v[0] == 0 && v[1] == 0 && v[2] == 0; }
        public static void Vec3_set__SWIG_0(HandleRef a, double x, double y, double z) { double[] v = V(a); v[0] = x; v[1] = y; v[2] = z; }
        public static void Vec3_set__SWIG_1(HandleRef a, double value) { double[] v = V(a); v[0] = v[1] = v[2] = value; }
        public static void Vec3_set__SWIG_2(HandleRef a, HandleRef b) { Array.Copy(V(b), V(a), 3); }
        public static void Vec3_set__SWIG_3(HandleRef a, double value, uint i) { V(a)[i] = value; }
        public static void Vec3_set__SWIG_4(HandleRef a, double value, int i) { V(a)[i] = value; }
        public static bool Vec3_isValid(HandleRef a) { return !Vec3_isNaN(a); }
        public static bool Vec3_isNaN(HandleRef a) { double[] v = V(a); return double.IsNaN(v[0]) || double.IsNaN(v[1]) || double.IsNaN(v[2]); }
        public static bool Vec3_isFinite(HandleRef a)
        {
            double[] v = V(a);
            return !double.IsNaN(v[0] + v[1] + v[2]) && !double.IsInfinity(v[0]) && !double.IsInfinity(v[1]) && !double.IsInfinity(v[2]);
        }
        public static double Vec3_Multiply__SWIG_0(HandleRef a, HandleRef b) { double[] u = V(a), v = V(b); return u[0] * v[0] + u[1] * v[1] + u[2] * v[2]; }
        public static IntPtr Vec3_Multiply__SWIG_1(HandleRef a, double s) { double[] v = V(a); return New(v[0] * s, v[1] * s, v[2] * s); }
        public static IntPtr Vec3_Raised(HandleRef a, HandleRef b) { return Vec3_cross(a, b); }
        public static IntPtr Vec3_cross(HandleRef a, HandleRef b)
        {
            double[] u = V(a), v = V(b);
            return New(u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0]);
        }
        public static IntPtr Vec3_mul(HandleRef a, HandleRef b) { double[] u = V(a), v = V(b); return New(u[0] * v[0], u[1] * v[1], u[2] * v[2]); }
        public static IntPtr Vec3_div(HandleRef a, HandleRef b) { double[] u = V(a), v = V(b); return New(u[0] / v[0], u[1] / v[1], u[2] / v[2]); }
        public static IntPtr Vec3_MultiplyAssign(HandleRef a, double s)
        {
            double[] v = V(a);
            v[0] *= s; v[1] *= s; v[2] *= s;
            return a.Handle;
        }
        public static IntPtr Vec3_Divide(HandleRef a, double s) { double[] v = V(a); return New(v[0] / s, v[1] / s, v[2] / s); }
        public static IntPtr Vec3_DivideAssign(HandleRef a, double s)
        {
            double[] v = V(a);
            v[0] /= s; v[1] /= s; v[2] /= s;
            return a.Handle;
        }
        public static IntPtr Vec3_Plus__SWIG_0(HandleRef a, HandleRef b) { double[] u = V(a), v = V(b); return New(u[0] + v[0], u[1] + v[1], u[2] + v[2]); }
        public static IntPtr Vec3_Plus__SWIG_1(HandleRef a, double s) { double[] v = V(a); return New(v[0] + s, v[1] + s, v[2] + s); }
        public static IntPtr Vec3_PlusAssign__SWIG_0(HandleRef a, HandleRef b)
        {
            double[] u = V(a), v = V(b);
            u[0] += v[0]; u[1] += v[1]; u[2] += v[2];
            return a.Handle;
        }
        public static IntPtr Vec3_PlusAssign__SWIG_1(HandleRef a, double s)
        {
            double[] v = V(a);
            v[0] += s; v[1] += s; v[2] += s;
            return a.Handle;
        }
        public static IntPtr Vec3_Minus__SWIG_0(HandleRef a, HandleRef b) { double[] u = V(a), v = V(b); return New(u[0] - v[0], u[1] - v[1], u[2] - v[2]); }
        public static IntPtr Vec3_Minus__SWIG_1(HandleRef a, double s) { double[] v = V(a); return New(v[0] - s, v[1] - s, v[2] - s); }
        public static IntPtr Vec3_Minus__SWIG_2(HandleRef a) { double[] v = V(a); return New(-v[0], -v[1], -v[2]); }
        public static IntPtr Vec3_MinusAssign__SWIG_0(HandleRef a, HandleRef b)
        {
            double[] u = V(a), v = V(b);
            u[0] -= v[0]; u[1] -= v[1]; u[2] -= v[2];
            return a.Handle;
        }
        public static IntPtr Vec3_MinusAssign__SWIG_1(HandleRef a, double s)
        {
            double[] v = V(a);
            v[0] -= s; v[1] -= s; v[2] -= s;
            return a.Handle;
        }
        public static double Vec3_length(HandleRef a) { return Len(V(a)); }
        /// <summary>
        /// Squares the rounded length, so the result can differ in the last bits from the plain sum
        /// of squares that the real vector returns; distance2 below differs the same way.
        /// </summary>
        public static double Vec3_length2(HandleRef a) { double l = Len(V(a)); return l * l; }
        public static double Vec3_distance2(HandleRef a, HandleRef b) { double d = Vec3_distance(a, b); return d * d; }
        public static double Vec3_distance(HandleRef a, HandleRef b)
        {
            double[] u = V(a), v = V(b);
            return Len(new double[] { u[0] - v[0], u[1] - v[1], u[2] - v[2] });
        }
        public static double Vec3_normalize(HandleRef a)
        {
            double[] v = V(a);
            double l = Len(v);
            if (l > 0)
            {
                v[0] /= l; v[1] /= l; v[2] /= l;
            }
            return l;
        }
        public static double Vec3_setLength(HandleRef a, double length)
        {
            double[] v = V(a);
            double l = Len(v);
            if (l > 0)
            {
                double f = length / l;
                v[0] *= f; v[1] *= f; v[2] *= f;
            }
            return l;
        }
        public static IntPtr Vec3_normal(HandleRef a)
        {
            double[] v = V(a);
            double l = Len(v);
            return l > 0 ? New(v[0] / l, v[1] / l, v[2] / l) : New(v);
        }
        public static IntPtr Vec3_X_AXIS() { return New(1, 0, 0); }
        public static IntPtr Vec3_Y_AXIS() { return New(0, 1, 0); }
        public static IntPtr Vec3_Z_AXIS() { return New(0, 0, 1); }
        public static IntPtr Vec3_AXIS(uint i) { double[] v = new double[3]; v[i] = 1; return New(v); }
        public static double Vec3_at(HandleRef a, uint i) { return V(a)[i]; }
        public static double Vec3_get(HandleRef a, int i) { return V(a)[i]; }

        public static unsafe void Vec3_store3(HandleRef a, ref double storage)
        {
            double[] v = V(a);
            fixed (double* p = &storage)
            {
                p[0] = v[0];
                p[1] = v[1];
                p[2] = v[2];
            }
        }
    }
}
