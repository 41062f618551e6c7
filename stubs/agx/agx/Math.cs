// Stands in for the physics engine's .NET bindings: math value types (vectors, quaternion, Euler
// angles, matrices, frames, ranges, uuids). Matrices follow the row-vector layout the callers use:
// rows 0..2 hold the images of the axes and row 3 the translation, p' = p * M.
namespace agx
{
    using System;
    using System.Linq;

    public enum EulerConvention
    {
        XYZ_S
    }

    public class Vec2 : Referenced
    {
        private readonly double[] m_v = new double[2];

        public Vec2() { }

        public Vec2(double x, double y)
        {
            m_v[0] = x;
            m_v[1] = y;
        }

        public double x { get { return m_v[0]; } set { m_v[0] = value; } }

        public double y { get { return m_v[1]; } set { m_v[1] = value; } }

        public double this[int i] { get { return m_v[i]; } set { m_v[i] = value; } }
    }

    public class Vec3f
    {
        private readonly float[] m_v = new float[3];

        public Vec3f(float x, float y, float z)
        {
            m_v[0] = x;
            m_v[1] = y;
            m_v[2] = z;
        }

        public float x { get { return m_v[0]; } }

        public float y { get { return m_v[1]; } }

        public float z { get { return m_v[2]; } }
    }

    public class Vec4
    {
        private readonly double[] m_v = new double[4];

        public Vec4(double x, double y, double z, double w)
        {
            m_v[0] = x;
            m_v[1] = y;
            m_v[2] = z;
            m_v[3] = w;
        }

        public double x { get { return m_v[0]; } set { m_v[0] = value; } }

        public double y { get { return m_v[1]; } set { m_v[1] = value; } }

        public double z { get { return m_v[2]; } set { m_v[2] = value; } }

        public double w { get { return m_v[3]; } set { m_v[3] = value; } }

        public double this[int i] { get { return m_v[i]; } }

        public double length2() { return m_v.Sum(d => d * d); }

        public static Vec4 operator *(Vec4 v, double s) { return new Vec4(v.x * s, v.y * s, v.z * s, v.w * s); }
    }

    public class Vec4f
    {
        private readonly float[] m_v = new float[4];

        public Vec4f() { }

        public Vec4f(float x, float y, float z, float w)
        {
            m_v[0] = x;
            m_v[1] = y;
            m_v[2] = z;
            m_v[3] = w;
        }

        public float x { get { return m_v[0]; } set { m_v[0] = value; } }

        public float y { get { return m_v[1]; } set { m_v[1] = value; } }

        public float z { get { return m_v[2]; } set { m_v[2] = value; } }

        public float w { get { return m_v[3]; } set { m_v[3] = value; } }

        public float this[int i] { get { return m_v[i]; } }

        public static Vec4f operator *(Vec4f v, float s) { return new Vec4f(v.x * s, v.y * s, v.z * s, v.w * s); }
    }

    /// <summary>Unit quaternion (x, y, z, w).</summary>
    public class Quat
    {
        internal double X, Y, Z, W = 1;

        public Quat() { }

        internal Quat(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>The shortest rotation that turns direction from into direction to.</summary>
        public Quat(Vec3 from, Vec3 to) { setRotate(from, to); }

        public Quat(EulerAngles angles)
        {
            Quat q = FromAxis(angles.z, 0, 0, 1) * FromAxis(angles.y, 0, 1, 0) * FromAxis(angles.x, 1, 0, 0);
            X = q.X; Y = q.Y; Z = q.Z; W = q.W;
        }

        public Quat(Quat q) : this(q.X, q.Y, q.Z, q.W) { }

        internal static Quat FromAxis(double angle, double ax, double ay, double az)
        {
            double l = Math.Sqrt(ax * ax + ay * ay + az * az);
            if (l == 0)
                return new Quat();
            double s = Math.Sin(angle / 2) / l;
            return new Quat(ax * s, ay * s, az * s, Math.Cos(angle / 2));
        }

        public static Quat rotate(double angle, Vec3 axis) { return FromAxis(angle, axis.x, axis.y, axis.z); }

        public static Quat rotate(Vec3 from, Vec3 to)
        {
            Vec3 a = from.normal(), b = to.normal();
            double d = a * b;
            if (d > 1 - 1e-12)
                return new Quat();
            if (d < -1 + 1e-12)
            {
                Vec3 axis = a.cross(Vec3.X_AXIS());
                if (axis.length() < 1e-6)
                    axis = a.cross(Vec3.Y_AXIS());
                return rotate(Math.PI, axis);
            }
            Vec3 c = a.cross(b);
            Quat q = new Quat(c.x, c.y, c.z, 1 + d);
            q.Normalize();
            return q;
        }

        private void Normalize()
        {
            double l = Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            X /= l; Y /= l; Z /= l; W /= l;
        }

        /// <summary>Becomes the shortest rotation that turns direction from into direction to.</summary>
        public void setRotate(Vec3 from, Vec3 to)
        {
            Quat q = rotate(from, to);
            X = q.X; Y = q.Y; Z = q.Z; W = q.W;
        }

        /// <summary>Rotation angle and axis (as get).</summary>
        public void getRotate(ref double angle, ref Vec3 axis) { get(ref angle, ref axis); }

        /// <summary>Rotation angle and axis.</summary>
        public void get(ref double angle, ref Vec3 axis)
        {
            double w = Math.Max(-1, Math.Min(1, W));
            angle = 2 * Math.Acos(w);
            double s = Math.Sqrt(1 - w * w);
            axis = s < 1e-12 ? new Vec3(1, 0, 0) : new Vec3(X / s, Y / s, Z / s);
        }

        public double x { get { return X; } }

        public double y { get { return Y; } }

        public double z { get { return Z; } }

        public double w { get { return W; } }

        /// <summary>Hamilton product: (a * b) rotates by b first, then by a.</summary>
        public static Quat operator *(Quat a, Quat b)
        {
            return new Quat(
                a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
                a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
                a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
                a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
        }
    }

    /// <summary>Euler angles in the static XYZ convention: rotate about x, then y, then z (fixed axes).</summary>
    public class EulerAngles
    {
        private readonly double[] m_a = new double[3];

        /// <summary>
        /// The convention argument is ignored, and the angles are always read as static XYZ. The
        /// engine's EulerAngles interprets them by the convention it is given.
        /// </summary>
        public EulerAngles(double x, double y, double z, EulerConvention convention)
        {
            m_a[0] = x;
            m_a[1] = y;
            m_a[2] = z;
        }

        public EulerAngles(double x, double y, double z) : this(x, y, z, EulerConvention.XYZ_S) { }

        public EulerAngles(Quat q, EulerConvention convention)
        {
            AffineMatrix4x4 m = new AffineMatrix4x4(q, new Vec3());
            // Column-vector rotation R = Rz Ry Rx; the stored matrix is its transpose.
            double r20 = m.e02, r21 = m.e12, r22 = m.e22, r10 = m.e01, r00 = m.e00;
            m_a[1] = Math.Asin(Math.Max(-1, Math.Min(1, -r20)));
            if (Math.Abs(r20) < 1 - 1e-12)
            {
                m_a[0] = Math.Atan2(r21, r22);
                m_a[2] = Math.Atan2(r10, r00);
            }
            else
            {
                m_a[0] = Math.Atan2(-m.e21, m.e11);
                m_a[2] = 0;
            }
        }

        public double x { get { return m_a[0]; } set { m_a[0] = value; } }

        public double y { get { return m_a[1]; } set { m_a[1] = value; } }

        public double z { get { return m_a[2]; } set { m_a[2] = value; } }
    }

    public class AffineMatrix4x4 : Referenced
    {
        internal readonly double[] Elements = new double[16];

        public AffineMatrix4x4()
        {
            Elements[0] = Elements[5] = Elements[10] = Elements[15] = 1;
        }

        public AffineMatrix4x4(double e00, double e01, double e02, double e03, double e10, double e11, double e12, double e13,
            double e20, double e21, double e22, double e23, double e30, double e31, double e32, double e33)
        {
            double[] e = { e00, e01, e02, e03, e10, e11, e12, e13, e20, e21, e22, e23, e30, e31, e32, e33 };
            Array.Copy(e, Elements, 16);
        }

        public AffineMatrix4x4(AffineMatrix4x4 m)
        {
            Array.Copy(m.Elements, Elements, 16);
        }

        /// <summary>Rotation q followed by translation t.</summary>
        public AffineMatrix4x4(Quat q, Vec3 t) : this()
        {
            double x = q.X, y = q.Y, z = q.Z, w = q.W;
            // Column-vector rotation matrix R, stored transposed.
            double[,] r =
            {
                { 1 - 2 * (y * y + z * z), 2 * (x * y - z * w), 2 * (x * z + y * w) },
                { 2 * (x * y + z * w), 1 - 2 * (x * x + z * z), 2 * (y * z - x * w) },
                { 2 * (x * z - y * w), 2 * (y * z + x * w), 1 - 2 * (x * x + y * y) }
            };
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    Elements[i * 4 + j] = r[j, i];
            setTranslate(t);
        }

        public double e00 { get { return Elements[0]; } }
        public double e01 { get { return Elements[1]; } }
        public double e02 { get { return Elements[2]; } }
        public double e03 { get { return Elements[3]; } }
        public double e10 { get { return Elements[4]; } }
        public double e11 { get { return Elements[5]; } }
        public double e12 { get { return Elements[6]; } }
        public double e13 { get { return Elements[7]; } }
        public double e20 { get { return Elements[8]; } }
        public double e21 { get { return Elements[9]; } }
        public double e22 { get { return Elements[10]; } }
        public double e23 { get { return Elements[11]; } }
        public double e30 { get { return Elements[12]; } }
        public double e31 { get { return Elements[13]; } }
        public double e32 { get { return Elements[14]; } }
        public double e33 { get { return Elements[15]; } }

        public static AffineMatrix4x4 identity() { return new AffineMatrix4x4(); }

        public static AffineMatrix4x4 translate(Vec3 t)
        {
            AffineMatrix4x4 m = new AffineMatrix4x4();
            m.setTranslate(t);
            return m;
        }

        public static AffineMatrix4x4 rotate(Vec3 from, Vec3 to) { return new AffineMatrix4x4(Quat.rotate(from, to), new Vec3()); }

        public void setTranslate(Vec3 t)
        {
            Elements[12] = t.x;
            Elements[13] = t.y;
            Elements[14] = t.z;
        }

        public Vec3 getTranslate() { return new Vec3(Elements[12], Elements[13], Elements[14]); }

        public Vec4 getRow(int i) { return new Vec4(Elements[i * 4], Elements[i * 4 + 1], Elements[i * 4 + 2], Elements[i * 4 + 3]); }

        /// <summary>The rotation part as a quaternion.</summary>
        public Quat getRotate()
        {
            // R (column convention) = transpose of the stored 3x3 block.
            double r00 = e00, r11 = e11, r22 = e22, r01 = e10, r10 = e01, r02 = e20, r20 = e02, r12 = e21, r21 = e12;
            double tr = r00 + r11 + r22;
            Quat q;
            if (tr > 0)
            {
                double s = Math.Sqrt(tr + 1) * 2;
                q = new Quat((r21 - r12) / s, (r02 - r20) / s, (r10 - r01) / s, s / 4);
            }
            else if (r00 > r11 && r00 > r22)
            {
                double s = Math.Sqrt(1 + r00 - r11 - r22) * 2;
                q = new Quat(s / 4, (r01 + r10) / s, (r02 + r20) / s, (r21 - r12) / s);
            }
            else if (r11 > r22)
            {
                double s = Math.Sqrt(1 + r11 - r00 - r22) * 2;
                q = new Quat((r01 + r10) / s, s / 4, (r12 + r21) / s, (r02 - r20) / s);
            }
            else
            {
                double s = Math.Sqrt(1 + r22 - r00 - r11) * 2;
                q = new Quat((r02 + r20) / s, (r12 + r21) / s, s / 4, (r10 - r01) / s);
            }
            return q;
        }

        public bool isFinite() { return Elements.All(d => !double.IsNaN(d) && !double.IsInfinity(d)); }

        public bool isIdentity()
        {
            for (int i = 0; i < 16; i++)
                if (Math.Abs(Elements[i] - (i % 5 == 0 ? 1 : 0)) > 1e-12)
                    return false;
            return true;
        }

        /// <summary>An orthonormal, right handed rotation block, no projective part and e33 = 1.</summary>
        public bool isRigidTransformation()
        {
            const double eps = 1e-6;
            if (Math.Abs(e03) > eps || Math.Abs(e13) > eps || Math.Abs(e23) > eps || Math.Abs(e33 - 1) > eps)
                return false;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    double d = Elements[i * 4] * Elements[j * 4] + Elements[i * 4 + 1] * Elements[j * 4 + 1] + Elements[i * 4 + 2] * Elements[j * 4 + 2];
                    if (Math.Abs(d - (i == j ? 1 : 0)) > eps)
                        return false;
                }
            double det = e00 * (e11 * e22 - e12 * e21) - e01 * (e10 * e22 - e12 * e20) + e02 * (e10 * e21 - e11 * e20);
            return det > 0;
        }

        /// <summary>Inverse of a rigid transformation.</summary>
        public AffineMatrix4x4 inverse()
        {
            AffineMatrix4x4 r = new AffineMatrix4x4();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    r.Elements[i * 4 + j] = Elements[j * 4 + i];
            Vec3 t = r.transformVector(getTranslate());
            r.setTranslate(new Vec3(-t.x, -t.y, -t.z));
            return r;
        }

        public Vec3 transformPoint(Vec3 p)
        {
            return new Vec3(p.x * e00 + p.y * e10 + p.z * e20 + e30, p.x * e01 + p.y * e11 + p.z * e21 + e31, p.x * e02 + p.y * e12 + p.z * e22 + e32);
        }

        public Vec3 transformVector(Vec3 v)
        {
            return new Vec3(v.x * e00 + v.y * e10 + v.z * e20, v.x * e01 + v.y * e11 + v.z * e21, v.x * e02 + v.y * e12 + v.z * e22);
        }

        /// <summary>this = this * m.</summary>
        public void postMult(AffineMatrix4x4 m)
        {
            Array.Copy((this * m).Elements, Elements, 16);
        }

        public static AffineMatrix4x4 operator *(AffineMatrix4x4 a, AffineMatrix4x4 b)
        {
            AffineMatrix4x4 r = new AffineMatrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++)
                        s += a.Elements[i * 4 + k] * b.Elements[k * 4 + j];
                    r.Elements[i * 4 + j] = s;
                }
            return r;
        }
    }

    public class Matrix4x4
    {
        private readonly AffineMatrix4x4 m_m;

        public Matrix4x4(double e00, double e01, double e02, double e03, double e10, double e11, double e12, double e13,
            double e20, double e21, double e22, double e23, double e30, double e31, double e32, double e33)
        {
            m_m = new AffineMatrix4x4(e00, e01, e02, e03, e10, e11, e12, e13, e20, e21, e22, e23, e30, e31, e32, e33);
        }

        public bool isFinite() { return m_m.isFinite(); }

        public bool isRigidTransformation() { return m_m.isRigidTransformation(); }
    }

    public class Matrix3x3
    {
        internal readonly double[] Elements = new double[9];

        public Matrix3x3() { Elements[0] = Elements[4] = Elements[8] = 1; }

        public Matrix3x3(double e00, double e01, double e02, double e10, double e11, double e12, double e20, double e21, double e22)
        {
            double[] e = { e00, e01, e02, e10, e11, e12, e20, e21, e22 };
            Array.Copy(e, Elements, 9);
        }

        public double this[int row, int col] { get { return Elements[row * 3 + col]; } }

        public double at(uint row, uint col) { return Elements[row * 3 + col]; }
    }

    /// <summary>Symmetric positive definite 3x3 matrix (inertia tensor).</summary>
    public class SPDMatrix3x3 : Matrix3x3
    {
        public SPDMatrix3x3() { }

        public SPDMatrix3x3(double e00, double e01, double e02, double e10, double e11, double e12, double e20, double e21, double e22)
            : base(e00, e01, e02, e10, e11, e12, e20, e21, e22) { }

        public SPDMatrix3x3(Matrix3x3 m) : base(m[0, 0], m[0, 1], m[0, 2], m[1, 0], m[1, 1], m[1, 2], m[2, 0], m[2, 1], m[2, 2]) { }

        /// <summary>Symmetric, with positive leading minors.</summary>
        public bool isValid()
        {
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    if (Math.Abs(this[i, j] - this[j, i]) > 1e-9 * (1 + Math.Abs(this[i, j])))
                        return false;
            double m1 = this[0, 0];
            double m2 = this[0, 0] * this[1, 1] - this[0, 1] * this[1, 0];
            double m3 = this[0, 0] * (this[1, 1] * this[2, 2] - this[1, 2] * this[2, 1]) - this[0, 1] * (this[1, 0] * this[2, 2] - this[1, 2] * this[2, 0])
                + this[0, 2] * (this[1, 0] * this[2, 1] - this[1, 1] * this[2, 0]);
            return m1 > 0 && m2 > 0 && m3 > 0;
        }
    }

    /// <summary>A coordinate frame given by a rigid transformation (local to world).</summary>
    public class Frame : Referenced
    {
        /// <summary>
        /// This one matrix serves as both the local and the world transform, because these frames
        /// have no parent. An agx Frame can be attached to a parent frame, whose transform then
        /// enters its world transform.
        /// </summary>
        private AffineMatrix4x4 m_matrix;

        public Frame() { m_matrix = new AffineMatrix4x4(); }

        public Frame(AffineMatrix4x4 matrix) { m_matrix = new AffineMatrix4x4(matrix); }

        public AffineMatrix4x4 getMatrix() { return new AffineMatrix4x4(m_matrix); }

        public void setTranslate(Vec3 t) { m_matrix.setTranslate(t); }

        public void setRotate(EulerAngles angles) { setRotate(new Quat(angles)); }

        public void setRotate(Quat q) { m_matrix = new AffineMatrix4x4(q, m_matrix.getTranslate()); }

        public Vec3 transformPointToLocal(Vec3 p) { return m_matrix.inverse().transformPoint(p); }

        public Vec3 transformVectorToLocal(Vec3 v) { return m_matrix.inverse().transformVector(v); }

        public Vec3 transformPointToWorld(Vec3 p) { return m_matrix.transformPoint(p); }

        public Vec3 transformVectorToWorld(Vec3 v) { return m_matrix.transformVector(v); }
    }

    public class RangeReal
    {
        public RangeReal(double lower, double upper)
        {
            Lower = lower;
            Upper = upper;
        }

        internal double Lower { get; }

        internal double Upper { get; }
    }

    /// <summary>Globally unique id, compared by value.</summary>
    public class Uuid : Referenced
    {
        private Guid m_id;

        public Uuid() { }

        public Uuid(Uuid other) { m_id = other == null ? Guid.Empty : other.m_id; }

        /// <summary>Copies the uuid named by the pointer; an owned pointer is released.</summary>
        public Uuid(IntPtr cPtr, bool cMemoryOwn)
        {
            Uuid u = Native.Get(cPtr) as Uuid;
            m_id = u == null ? Guid.Empty : u.m_id;
            if (cMemoryOwn && cPtr != IntPtr.Zero)
                Native.Free(new System.Runtime.InteropServices.HandleRef(null, cPtr));
        }

        internal static Uuid generate() { return new Uuid { m_id = Guid.NewGuid() }; }

        internal static Uuid Parse(string s)
        {
            Guid g;
            return new Uuid { m_id = Guid.TryParse(s, out g) ? g : Guid.Empty };
        }

        /// <summary>A name based uuid: equal strings give equal uuids.</summary>
        public static Uuid generateFromString(string s)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                return new Uuid { m_id = new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s ?? ""))) };
        }

        public string str() { return m_id.ToString(); }

        public override string ToString() { return str(); }

        public override bool Equals(object obj)
        {
            Uuid u = obj as Uuid;
            return (object)u != null && u.m_id == m_id;
        }

        public override int GetHashCode() { return m_id.GetHashCode(); }
    }
}
