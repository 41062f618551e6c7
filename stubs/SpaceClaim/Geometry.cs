// Stands in for the CAD host's API (SpaceClaim.Api.V251.Geometry): geometry value types with exact math,
// written from the add-in's callers only. Lengths are in metres, angles in radians.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SpaceClaim.Api.V251.Geometry
{
    /// <summary>
    /// Tolerances used to compare lengths, angles and volumes.
    /// </summary>
    public static class Accuracy
    {
        /// <summary>Smallest length told apart from zero (metres).</summary>
        public static double LinearResolution => 1e-8;

        /// <summary>Smallest angle told apart from zero (radians).</summary>
        public static double AngularResolution => 1e-10;

        /// <summary>True when the two lengths differ by less than the linear resolution.</summary>
        public static bool EqualLengths(double a, double b)
        {
            return Math.Abs(a - b) < LinearResolution;
        }

        /// <summary>True when the length is shorter than the linear resolution.</summary>
        public static bool LengthIsZero(double length)
        {
            return Math.Abs(length) < LinearResolution;
        }

        /// <summary>True when the two volumes differ by less than the cube of the linear resolution.</summary>
        public static bool EqualVolumes(double a, double b)
        {
            return Math.Abs(a - b) < LinearResolution * LinearResolution * LinearResolution;
        }
    }

    /// <summary>
    /// A position in space.
    /// </summary>
    public struct Point : IEquatable<Point>
    {
        private readonly double m_x;
        private readonly double m_y;
        private readonly double m_z;

        private Point(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        /// <summary>Creates a point from its coordinates.</summary>
        public static Point Create(double x, double y, double z)
        {
            return new Point(x, y, z);
        }

        /// <summary>The point (0, 0, 0).</summary>
        public static Point Origin => new Point(0, 0, 0);

        /// <summary>X coordinate.</summary>
        public double X => m_x;

        /// <summary>Y coordinate.</summary>
        public double Y => m_y;

        /// <summary>Z coordinate.</summary>
        public double Z => m_z;

        /// <summary>Coordinate by index 0, 1 or 2.</summary>
        public double this[int index] => index == 0 ? m_x : index == 1 ? m_y : index == 2 ? m_z : throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>The vector from the origin to this point.</summary>
        public Vector Vector => Vector.Create(m_x, m_y, m_z);

        /// <summary>The vector from b to a.</summary>
        public static Vector operator -(Point a, Point b)
        {
            return Vector.Create(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
        }

        /// <summary>The point moved by v.</summary>
        public static Point operator +(Point p, Vector v)
        {
            return new Point(p.m_x + v.X, p.m_y + v.Y, p.m_z + v.Z);
        }

        /// <summary>The point moved by -v.</summary>
        public static Point operator -(Point p, Vector v)
        {
            return new Point(p.m_x - v.X, p.m_y - v.Y, p.m_z - v.Z);
        }

        /// <summary>The point with every coordinate scaled by s.</summary>
        public static Point operator *(Point p, double s)
        {
            return new Point(p.m_x * s, p.m_y * s, p.m_z * s);
        }

        /// <summary>Exact coordinate equality.</summary>
        public static bool operator ==(Point a, Point b)
        {
            return a.Equals(b);
        }

        /// <summary>Exact coordinate inequality.</summary>
        public static bool operator !=(Point a, Point b)
        {
            return !a.Equals(b);
        }

        /// <summary>Exact coordinate equality.</summary>
        public bool Equals(Point other)
        {
            return m_x == other.m_x && m_y == other.m_y && m_z == other.m_z;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Point p && Equals(p);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_x.GetHashCode() ^ (m_y.GetHashCode() * 397) ^ (m_z.GetHashCode() * 7919);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1}, {2})", m_x, m_y, m_z);
        }
    }

    /// <summary>
    /// A displacement with length and direction.
    /// </summary>
    public struct Vector : IEquatable<Vector>
    {
        private readonly double m_x;
        private readonly double m_y;
        private readonly double m_z;

        private Vector(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        /// <summary>Creates a vector from its components.</summary>
        public static Vector Create(double x, double y, double z)
        {
            return new Vector(x, y, z);
        }

        /// <summary>The zero vector.</summary>
        public static Vector Zero => new Vector(0, 0, 0);

        /// <summary>X component.</summary>
        public double X => m_x;

        /// <summary>Y component.</summary>
        public double Y => m_y;

        /// <summary>Z component.</summary>
        public double Z => m_z;

        /// <summary>Component by index 0, 1 or 2.</summary>
        public double this[int index] => index == 0 ? m_x : index == 1 ? m_y : index == 2 ? m_z : throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>Euclidean length.</summary>
        public double Magnitude => Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z);

        /// <summary>The unit direction of the vector; the zero direction for a zero vector.</summary>
        public Direction Direction => Direction.Create(m_x, m_y, m_z);

        /// <summary>Cross product a × b.</summary>
        public static Vector Cross(Vector a, Vector b)
        {
            return new Vector(a.m_y * b.m_z - a.m_z * b.m_y, a.m_z * b.m_x - a.m_x * b.m_z, a.m_x * b.m_y - a.m_y * b.m_x);
        }

        /// <summary>Dot product a · b.</summary>
        public static double Dot(Vector a, Vector b)
        {
            return a.m_x * b.m_x + a.m_y * b.m_y + a.m_z * b.m_z;
        }

        /// <summary>Sum.</summary>
        public static Vector operator +(Vector a, Vector b)
        {
            return new Vector(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
        }

        /// <summary>Difference.</summary>
        public static Vector operator -(Vector a, Vector b)
        {
            return new Vector(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
        }

        /// <summary>Scaling.</summary>
        public static Vector operator *(Vector a, double s)
        {
            return new Vector(a.m_x * s, a.m_y * s, a.m_z * s);
        }

        /// <summary>Scaling.</summary>
        public static Vector operator *(double s, Vector a)
        {
            return new Vector(a.m_x * s, a.m_y * s, a.m_z * s);
        }

        /// <summary>Division by a scalar.</summary>
        public static Vector operator /(Vector a, double s)
        {
            return new Vector(a.m_x / s, a.m_y / s, a.m_z / s);
        }

        /// <summary>Exact component equality.</summary>
        public static bool operator ==(Vector a, Vector b)
        {
            return a.Equals(b);
        }

        /// <summary>Exact component inequality.</summary>
        public static bool operator !=(Vector a, Vector b)
        {
            return !a.Equals(b);
        }

        /// <summary>Exact component equality.</summary>
        public bool Equals(Vector other)
        {
            return m_x == other.m_x && m_y == other.m_y && m_z == other.m_z;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Vector v && Equals(v);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_x.GetHashCode() ^ (m_y.GetHashCode() * 397) ^ (m_z.GetHashCode() * 7919);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "<{0}, {1}, {2}>", m_x, m_y, m_z);
        }
    }

    /// <summary>
    /// A unit direction; the default value is the zero direction (IsZero).
    /// </summary>
    public struct Direction : IEquatable<Direction>
    {
        private readonly double m_x;
        private readonly double m_y;
        private readonly double m_z;

        private Direction(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        /// <summary>Creates the direction of (x, y, z); the zero direction when the vector has no length.</summary>
        public static Direction Create(double x, double y, double z)
        {
            double length = Math.Sqrt(x * x + y * y + z * z);
            if (length == 0 || double.IsNaN(length))
            {
                return new Direction(0, 0, 0);
            }
            return new Direction(x / length, y / length, z / length);
        }

        /// <summary>The X axis direction.</summary>
        public static Direction DirX => new Direction(1, 0, 0);

        /// <summary>The Y axis direction.</summary>
        public static Direction DirY => new Direction(0, 1, 0);

        /// <summary>The Z axis direction.</summary>
        public static Direction DirZ => new Direction(0, 0, 1);

        /// <summary>X component.</summary>
        public double X => m_x;

        /// <summary>Y component.</summary>
        public double Y => m_y;

        /// <summary>Z component.</summary>
        public double Z => m_z;

        /// <summary>Component by index 0, 1 or 2.</summary>
        public double this[int index] => index == 0 ? m_x : index == 1 ? m_y : index == 2 ? m_z : throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>True for the zero direction.</summary>
        public bool IsZero => m_x == 0 && m_y == 0 && m_z == 0;

        /// <summary>The direction as a vector of length one.</summary>
        public Vector UnitVector => Vector.Create(m_x, m_y, m_z);

        /// <summary>A direction perpendicular to this one.</summary>
        public Direction ArbitraryPerpendicular
        {
            get
            {
                Vector helper = Math.Abs(m_x) < 0.5 ? Vector.Create(1, 0, 0) : Vector.Create(0, 1, 0);
                return Vector.Cross(UnitVector, helper).Direction;
            }
        }

        /// <summary>True when the two directions are perpendicular within the angular resolution.</summary>
        public bool IsPerpendicular(Direction other)
        {
            return Math.Abs(Vector.Dot(UnitVector, other.UnitVector)) < Accuracy.AngularResolution;
        }

        /// <summary>True when the two directions are parallel or opposite within the angular resolution.</summary>
        public bool IsParallel(Direction other)
        {
            return Vector.Cross(UnitVector, other.UnitVector).Magnitude < Accuracy.AngularResolution;
        }

        /// <summary>The direction of a × b.</summary>
        public static Direction Cross(Direction a, Direction b)
        {
            return Vector.Cross(a.UnitVector, b.UnitVector).Direction;
        }

        /// <summary>The opposite direction.</summary>
        public static Direction operator -(Direction d)
        {
            return new Direction(-d.m_x, -d.m_y, -d.m_z);
        }

        /// <summary>The vector of the given length along the direction.</summary>
        public static Vector operator *(Direction d, double length)
        {
            return Vector.Create(d.m_x * length, d.m_y * length, d.m_z * length);
        }

        /// <summary>Equality within the angular resolution.</summary>
        public static bool operator ==(Direction a, Direction b)
        {
            return a.Equals(b);
        }

        /// <summary>Inequality beyond the angular resolution.</summary>
        public static bool operator !=(Direction a, Direction b)
        {
            return !a.Equals(b);
        }

        /// <summary>Equality within the angular resolution.</summary>
        public bool Equals(Direction other)
        {
            return (UnitVector - other.UnitVector).Magnitude < Accuracy.AngularResolution;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Direction d && Equals(d);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return Math.Round(m_x, 6).GetHashCode() ^ (Math.Round(m_y, 6).GetHashCode() * 397) ^ (Math.Round(m_z, 6).GetHashCode() * 7919);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0}, {1}, {2}]", m_x, m_y, m_z);
        }
    }

    /// <summary>
    /// An orthonormal right-handed coordinate frame.
    /// </summary>
    public struct Frame : IEquatable<Frame>
    {
        private readonly Point m_origin;
        private readonly Direction m_dirX;
        private readonly Direction m_dirY;
        private readonly Direction m_dirZ;

        private Frame(Point origin, Direction dirX, Direction dirY, Direction dirZ)
        {
            m_origin = origin;
            m_dirX = dirX;
            m_dirY = dirY;
            m_dirZ = dirZ;
        }

        /// <summary>Creates a frame from an origin, an X direction and a Y direction (made perpendicular to X).</summary>
        public static Frame Create(Point origin, Direction dirX, Direction dirY)
        {
            Direction dirZ = Direction.Cross(dirX, dirY);
            if (dirX.IsZero || dirZ.IsZero)
            {
                throw new ArgumentException("The frame directions must be non-zero and not parallel.");
            }
            return new Frame(origin, dirX, Direction.Cross(dirZ, dirX), dirZ);
        }

        /// <summary>Creates a frame from an origin and its Z direction; X is an arbitrary perpendicular.</summary>
        public static Frame Create(Point origin, Direction dirZ)
        {
            if (dirZ.IsZero)
            {
                throw new ArgumentException("The frame direction must be non-zero.");
            }
            Direction dirX = dirZ.ArbitraryPerpendicular;
            return new Frame(origin, dirX, Direction.Cross(dirZ, dirX), dirZ);
        }

        /// <summary>The world frame at the origin.</summary>
        public static Frame World => new Frame(Point.Origin, Direction.DirX, Direction.DirY, Direction.DirZ);

        /// <summary>The origin.</summary>
        public Point Origin => m_origin;

        /// <summary>The X axis.</summary>
        public Direction DirX => m_dirX;

        /// <summary>The Y axis.</summary>
        public Direction DirY => m_dirY;

        /// <summary>The Z axis.</summary>
        public Direction DirZ => m_dirZ;

        /// <summary>Equality of origin and axes.</summary>
        public static bool operator ==(Frame a, Frame b)
        {
            return a.Equals(b);
        }

        /// <summary>Inequality of origin or axes.</summary>
        public static bool operator !=(Frame a, Frame b)
        {
            return !a.Equals(b);
        }

        /// <summary>Equality of origin and axes.</summary>
        public bool Equals(Frame other)
        {
            return m_origin == other.m_origin && m_dirX == other.m_dirX && m_dirY == other.m_dirY && m_dirZ == other.m_dirZ;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Frame f && Equals(f);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_origin.GetHashCode() ^ m_dirZ.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return "Frame " + m_origin + " X" + m_dirX + " Y" + m_dirY + " Z" + m_dirZ;
        }
    }

    /// <summary>
    /// A 4x4 affine transformation for column vectors: [row, column], translation in column 3.
    /// </summary>
    public sealed class Matrix
    {
        private readonly double[,] m_m;

        private Matrix(double[,] m)
        {
            m_m = m;
        }

        private static Matrix FromRotationAndTranslation(double[,] r, double tx, double ty, double tz)
        {
            var m = new double[4, 4];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    m[i, j] = r[i, j];
                }
            }
            m[0, 3] = tx;
            m[1, 3] = ty;
            m[2, 3] = tz;
            m[3, 3] = 1;
            return new Matrix(m);
        }

        /// <summary>The identity.</summary>
        public static Matrix Identity => FromRotationAndTranslation(new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }, 0, 0, 0);

        /// <summary>A translation by v.</summary>
        public static Matrix CreateTranslation(Vector v)
        {
            return FromRotationAndTranslation(new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }, v.X, v.Y, v.Z);
        }

        /// <summary>A uniform scaling about the origin.</summary>
        public static Matrix CreateScale(double scale)
        {
            return FromRotationAndTranslation(new double[,] { { scale, 0, 0 }, { 0, scale, 0 }, { 0, 0, scale } }, 0, 0, 0);
        }

        /// <summary>A right-handed rotation by angle (radians) about the given line.</summary>
        public static Matrix CreateRotation(Line axis, double angle)
        {
            Direction d = axis.Direction;
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = d.X, y = d.Y, z = d.Z;
            var r = new double[,]
            {
                { t * x * x + c,     t * x * y - s * z, t * x * z + s * y },
                { t * x * y + s * z, t * y * y + c,     t * y * z - s * x },
                { t * x * z - s * y, t * y * z + s * x, t * z * z + c }
            };
            Point o = axis.Origin;
            // p' = R (p - o) + o, so the translation is o - R o.
            double tx = o.X - (r[0, 0] * o.X + r[0, 1] * o.Y + r[0, 2] * o.Z);
            double ty = o.Y - (r[1, 0] * o.X + r[1, 1] * o.Y + r[1, 2] * o.Z);
            double tz = o.Z - (r[2, 0] * o.X + r[2, 1] * o.Y + r[2, 2] * o.Z);
            return FromRotationAndTranslation(r, tx, ty, tz);
        }

        /// <summary>The mapping from the world frame to the given frame: frame axes as columns, frame origin as translation.</summary>
        public static Matrix CreateMapping(Frame frame)
        {
            var r = new double[,]
            {
                { frame.DirX.X, frame.DirY.X, frame.DirZ.X },
                { frame.DirX.Y, frame.DirY.Y, frame.DirZ.Y },
                { frame.DirX.Z, frame.DirY.Z, frame.DirZ.Z }
            };
            return FromRotationAndTranslation(r, frame.Origin.X, frame.Origin.Y, frame.Origin.Z);
        }

        /// <summary>Element [row, column].</summary>
        public double this[int row, int column] => m_m[row, column];

        /// <summary>The translation part (column 3).</summary>
        public Vector Translation => Vector.Create(m_m[0, 3], m_m[1, 3], m_m[2, 3]);

        /// <summary>The uniform scale factor: the cube root of the determinant of the linear part.</summary>
        public double Scale
        {
            get
            {
                double det = Determinant3();
                return Math.Sign(det) * Math.Pow(Math.Abs(det), 1.0 / 3.0);
            }
        }

        /// <summary>True when the scale differs from one by more than the linear resolution.</summary>
        public bool HasScale => Math.Abs(Scale - 1.0) > Accuracy.LinearResolution;

        /// <summary>The linear part with the scale divided out, without translation.</summary>
        public Matrix Rotation
        {
            get
            {
                double scale = Scale;
                var r = new double[3, 3];
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        r[i, j] = scale == 0 ? m_m[i, j] : m_m[i, j] / scale;
                    }
                }
                return FromRotationAndTranslation(r, 0, 0, 0);
            }
        }

        /// <summary>The inverse transformation.</summary>
        public Matrix Inverse
        {
            get
            {
                double det = Determinant3();
                if (det == 0)
                {
                    throw new InvalidOperationException("The matrix is singular.");
                }
                var a = m_m;
                var r = new double[3, 3];
                r[0, 0] = (a[1, 1] * a[2, 2] - a[1, 2] * a[2, 1]) / det;
                r[0, 1] = (a[0, 2] * a[2, 1] - a[0, 1] * a[2, 2]) / det;
                r[0, 2] = (a[0, 1] * a[1, 2] - a[0, 2] * a[1, 1]) / det;
                r[1, 0] = (a[1, 2] * a[2, 0] - a[1, 0] * a[2, 2]) / det;
                r[1, 1] = (a[0, 0] * a[2, 2] - a[0, 2] * a[2, 0]) / det;
                r[1, 2] = (a[0, 2] * a[1, 0] - a[0, 0] * a[1, 2]) / det;
                r[2, 0] = (a[1, 0] * a[2, 1] - a[1, 1] * a[2, 0]) / det;
                r[2, 1] = (a[0, 1] * a[2, 0] - a[0, 0] * a[2, 1]) / det;
                r[2, 2] = (a[0, 0] * a[1, 1] - a[0, 1] * a[1, 0]) / det;
                double tx = -(r[0, 0] * a[0, 3] + r[0, 1] * a[1, 3] + r[0, 2] * a[2, 3]);
                double ty = -(r[1, 0] * a[0, 3] + r[1, 1] * a[1, 3] + r[1, 2] * a[2, 3]);
                double tz = -(r[2, 0] * a[0, 3] + r[2, 1] * a[1, 3] + r[2, 2] * a[2, 3]);
                return FromRotationAndTranslation(r, tx, ty, tz);
            }
        }

        /// <summary>
        /// Splits the matrix into uniform scale, rotation and translation; throws ArgumentException when the
        /// linear part is not a scaled rotation (shear or non-uniform scale).
        /// </summary>
        public void Decompose(out double scale, out Matrix rotation, out Vector translation)
        {
            scale = Scale;
            rotation = Rotation;
            translation = Translation;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    double dot = 0;
                    for (int k = 0; k < 3; k++)
                    {
                        dot += rotation[k, i] * rotation[k, j];
                    }
                    if (Math.Abs(dot - (i == j ? 1 : 0)) > 1e-9)
                    {
                        throw new ArgumentException("The matrix has no decomposition into scale, rotation and translation.");
                    }
                }
            }
        }

        private double Determinant3()
        {
            var a = m_m;
            return a[0, 0] * (a[1, 1] * a[2, 2] - a[1, 2] * a[2, 1])
                 - a[0, 1] * (a[1, 0] * a[2, 2] - a[1, 2] * a[2, 0])
                 + a[0, 2] * (a[1, 0] * a[2, 1] - a[1, 1] * a[2, 0]);
        }

        /// <summary>Composition: the result applies b first, then a.</summary>
        public static Matrix operator *(Matrix a, Matrix b)
        {
            var m = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += a.m_m[i, k] * b.m_m[k, j];
                    }
                    m[i, j] = sum;
                }
            }
            return new Matrix(m);
        }

        /// <summary>Transforms a point (translation applies).</summary>
        public static Point operator *(Matrix a, Point p)
        {
            var m = a.m_m;
            return Point.Create(m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3],
                                m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3],
                                m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3]);
        }

        /// <summary>Transforms a vector (no translation).</summary>
        public static Vector operator *(Matrix a, Vector v)
        {
            var m = a.m_m;
            return Vector.Create(m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z,
                                 m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z,
                                 m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);
        }

        /// <summary>Transforms a direction (no translation, renormalised).</summary>
        public static Direction operator *(Matrix a, Direction d)
        {
            return (a * d.UnitVector).Direction;
        }

        /// <summary>Transforms a frame (origin and axes).</summary>
        public static Frame operator *(Matrix a, Frame f)
        {
            return Frame.Create(a * f.Origin, a * f.DirX, a * f.DirY);
        }

        /// <summary>Transforms a line.</summary>
        public static Line operator *(Matrix a, Line line)
        {
            return Line.Create(a * line.Origin, a * line.Direction);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            var rows = new List<string>();
            for (int i = 0; i < 4; i++)
            {
                rows.Add(string.Join(", ", Enumerable.Range(0, 4).Select(j => m_m[i, j].ToString(System.Globalization.CultureInfo.InvariantCulture))));
            }
            return "[" + string.Join("; ", rows) + "]";
        }
    }

    /// <summary>
    /// A closed range of parameters.
    /// </summary>
    public struct Interval
    {
        private readonly double m_start;
        private readonly double m_end;

        /// <summary>Creates the interval [start, end].</summary>
        public static Interval Create(double start, double end)
        {
            return new Interval(start, end);
        }

        private Interval(double start, double end)
        {
            m_start = start;
            m_end = end;
        }

        /// <summary>Start parameter.</summary>
        public double Start => m_start;

        /// <summary>End parameter.</summary>
        public double End => m_end;

        /// <summary>End minus start.</summary>
        public double Span => m_end - m_start;
    }

    /// <summary>
    /// A point in a surface's parameter space.
    /// </summary>
    public struct PointUV
    {
        private readonly double m_u;
        private readonly double m_v;

        private PointUV(double u, double v)
        {
            m_u = u;
            m_v = v;
        }

        /// <summary>Creates a parameter point.</summary>
        public static PointUV Create(double u, double v)
        {
            return new PointUV(u, v);
        }

        /// <summary>The parameter point (0, 0).</summary>
        public static PointUV Origin => new PointUV(0, 0);

        /// <summary>U parameter.</summary>
        public double U => m_u;

        /// <summary>V parameter.</summary>
        public double V => m_v;
    }

    /// <summary>
    /// A rectangle in a surface's parameter space.
    /// </summary>
    public sealed class BoxUV
    {
        internal BoxUV(Interval rangeU, Interval rangeV)
        {
            RangeU = rangeU;
            RangeV = rangeV;
        }

        /// <summary>Range of U.</summary>
        public Interval RangeU { get; }

        /// <summary>Range of V.</summary>
        public Interval RangeV { get; }
    }

    /// <summary>
    /// An axis-aligned bounding box; Empty holds nothing.
    /// </summary>
    public struct Box
    {
        private readonly Point m_min;
        private readonly Point m_max;
        private readonly bool m_isSet;

        private Box(Point min, Point max)
        {
            m_min = min;
            m_max = max;
            m_isSet = true;
        }

        /// <summary>The box spanned by the given points; Empty when there are none.</summary>
        public static Box Create(IEnumerable<Point> points)
        {
            Box box = Empty;
            foreach (Point p in points)
            {
                box = box.m_isSet
                    ? new Box(Point.Create(Math.Min(box.m_min.X, p.X), Math.Min(box.m_min.Y, p.Y), Math.Min(box.m_min.Z, p.Z)),
                              Point.Create(Math.Max(box.m_max.X, p.X), Math.Max(box.m_max.Y, p.Y), Math.Max(box.m_max.Z, p.Z)))
                    : new Box(p, p);
            }
            return box;
        }

        /// <summary>The box holding nothing.</summary>
        public static Box Empty => default(Box);

        /// <summary>True for the empty box.</summary>
        public bool IsEmpty => !m_isSet;

        /// <summary>The corner with the smallest coordinates.</summary>
        public Point MinCorner => m_min;

        /// <summary>The corner with the largest coordinates.</summary>
        public Point MaxCorner => m_max;

        /// <summary>The centre.</summary>
        public Point Center => Point.Create((m_min.X + m_max.X) / 2, (m_min.Y + m_max.Y) / 2, (m_min.Z + m_max.Z) / 2);

        /// <summary>The diagonal from MinCorner to MaxCorner.</summary>
        public Vector Size => m_isSet ? m_max - m_min : Vector.Zero;

        /// <summary>The eight corners; none for the empty box.</summary>
        public IList<Point> Corners
        {
            get
            {
                var corners = new List<Point>();
                if (!m_isSet)
                {
                    return corners;
                }
                for (int i = 0; i < 8; i++)
                {
                    corners.Add(Point.Create((i & 1) == 0 ? m_min.X : m_max.X, (i & 2) == 0 ? m_min.Y : m_max.Y, (i & 4) == 0 ? m_min.Z : m_max.Z));
                }
                return corners;
            }
        }

        /// <summary>The box grown by the given distance on every side.</summary>
        public Box Inflate(double distance)
        {
            if (!m_isSet)
            {
                return this;
            }
            Vector d = Vector.Create(distance, distance, distance);
            return new Box(m_min - d, m_max + d);
        }

        /// <summary>The smallest box holding both boxes.</summary>
        public static Box operator |(Box a, Box b)
        {
            return Create(a.Corners.Concat(b.Corners));
        }
    }

    /// <summary>
    /// The result of evaluating a curve at a parameter.
    /// </summary>
    public sealed class CurveEvaluation
    {
        internal CurveEvaluation(double param, Point point, Direction tangent)
        {
            Param = param;
            Point = point;
            Tangent = tangent;
        }

        /// <summary>The parameter.</summary>
        public double Param { get; }

        /// <summary>The point at the parameter.</summary>
        public Point Point { get; }

        /// <summary>The unit tangent at the parameter.</summary>
        public Direction Tangent { get; }
    }

    /// <summary>
    /// The result of projecting a point onto a surface.
    /// </summary>
    public sealed class SurfaceEvaluation
    {
        internal SurfaceEvaluation(Point point, Direction normal, PointUV param)
        {
            Point = point;
            Normal = normal;
            Param = param;
        }

        /// <summary>The surface point.</summary>
        public Point Point { get; }

        /// <summary>The outward normal there.</summary>
        public Direction Normal { get; }

        /// <summary>The surface parameters there.</summary>
        public PointUV Param { get; }
    }

    /// <summary>
    /// An unbounded or closed curve parameterised by arc length (angle for circles).
    /// </summary>
    public abstract class Curve
    {
        /// <summary>The point at the parameter.</summary>
        public abstract CurveEvaluation Evaluate(double param);

        /// <summary>The curve moved by the transformation.</summary>
        internal abstract Curve CreateTransformedCopy(Matrix trans);

        /// <summary>The parameter of the curve point nearest to the given point.</summary>
        internal abstract double ProjectParam(Point point);

        /// <summary>Arc length per unit parameter.</summary>
        internal virtual double Speed => 1.0;

        /// <summary>The natural parameter bounds of the curve, when it has any.</summary>
        internal virtual Interval? NaturalBounds => null;

        /// <summary>
        /// Moves the parameter along the curve by the given arc length; false when that leaves the natural bounds.
        /// </summary>
        public bool TryOffsetParam(double param, double distance, out double result)
        {
            result = param + distance / Speed;
            Interval? bounds = NaturalBounds;
            if (bounds.HasValue && (result < bounds.Value.Start - 1e-12 || result > bounds.Value.End + 1e-12))
            {
                result = param;
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// An infinite straight line; the parameter is the signed distance from Origin.
    /// </summary>
    public sealed class Line : Curve
    {
        private Line(Point origin, Direction direction)
        {
            Origin = origin;
            Direction = direction;
        }

        /// <summary>Creates the line through origin along direction.</summary>
        public static Line Create(Point origin, Direction direction)
        {
            if (direction.IsZero)
            {
                throw new ArgumentException("A line needs a non-zero direction.");
            }
            return new Line(origin, direction);
        }

        /// <summary>Creates the line through two distinct points, starting at the first.</summary>
        public static Line CreateThroughPoints(Point start, Point end)
        {
            return Create(start, (end - start).Direction);
        }

        /// <summary>The point at parameter zero.</summary>
        public Point Origin { get; }

        /// <summary>The direction.</summary>
        public Direction Direction { get; }

        /// <inheritdoc/>
        public override CurveEvaluation Evaluate(double param)
        {
            return new CurveEvaluation(param, Origin + Direction * param, Direction);
        }

        internal override double ProjectParam(Point point)
        {
            return Vector.Dot(point - Origin, Direction.UnitVector);
        }

        internal override Curve CreateTransformedCopy(Matrix trans)
        {
            return trans * this;
        }
    }

    /// <summary>
    /// A circle in the XY plane of its frame; the parameter is the angle from the frame's X axis.
    /// </summary>
    public sealed class Circle : Curve
    {
        private Circle(Frame frame, double radius)
        {
            Frame = frame;
            Radius = radius;
        }

        /// <summary>Creates a circle of the given radius about the frame's Z axis.</summary>
        public static Circle Create(Frame frame, double radius)
        {
            return new Circle(frame, radius);
        }

        /// <summary>The frame of the circle.</summary>
        public Frame Frame { get; }

        /// <summary>The radius.</summary>
        public double Radius { get; }

        /// <summary>The axis through the centre, normal to the circle.</summary>
        public Line Axis => Line.Create(Frame.Origin, Frame.DirZ);

        internal override double Speed => Radius;

        internal override Interval? NaturalBounds => Interval.Create(0, 2 * Math.PI);

        /// <inheritdoc/>
        public override CurveEvaluation Evaluate(double param)
        {
            return new CurveEvaluation(param, Frame.Origin + Frame.DirX * (Radius * Math.Cos(param)) + Frame.DirY * (Radius * Math.Sin(param)),
                (Frame.DirY * Math.Cos(param) - Frame.DirX * Math.Sin(param)).Direction);
        }

        internal override double ProjectParam(Point point)
        {
            Vector offset = point - Frame.Origin;
            double angle = Math.Atan2(Vector.Dot(offset, Frame.DirY.UnitVector), Vector.Dot(offset, Frame.DirX.UnitVector));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        internal override Curve CreateTransformedCopy(Matrix trans)
        {
            return new Circle(trans * Frame, Radius * Math.Abs(trans.Scale));
        }
    }

    /// <summary>
    /// A curve through given points. This stand-in joins the points with straight spans; the parameter is the arc length.
    /// </summary>
    public sealed class NurbsCurve : Curve
    {
        private readonly List<Point> m_points;

        private NurbsCurve(IEnumerable<Point> points)
        {
            m_points = points.ToList();
        }

        /// <summary>Creates a curve through the points; a periodic curve returns to its first point.</summary>
        public static NurbsCurve CreateThroughPoints(bool isPeriodic, IList<Point> points, double tolerance)
        {
            if (points == null || points.Count < 2)
            {
                throw new ArgumentException("A curve needs at least two points.");
            }
            var list = points.ToList();
            if (isPeriodic && list[0] != list[list.Count - 1])
            {
                list.Add(list[0]);
            }
            return new NurbsCurve(list);
        }

        internal IList<Point> Points => m_points;

        internal double Length
        {
            get
            {
                double length = 0;
                for (int i = 1; i < m_points.Count; i++)
                {
                    length += (m_points[i] - m_points[i - 1]).Magnitude;
                }
                return length;
            }
        }

        internal override Interval? NaturalBounds => Interval.Create(0, Length);

        /// <inheritdoc/>
        public override CurveEvaluation Evaluate(double param)
        {
            double remaining = param;
            for (int i = 1; i < m_points.Count; i++)
            {
                Vector span = m_points[i] - m_points[i - 1];
                double length = span.Magnitude;
                if (remaining <= length || i == m_points.Count - 1)
                {
                    return new CurveEvaluation(param, length == 0 ? m_points[i - 1] : m_points[i - 1] + span * (remaining / length), span.Direction);
                }
                remaining -= length;
            }
            return new CurveEvaluation(param, m_points[0], Direction.Create(0, 0, 0));
        }

        internal override double ProjectParam(Point point)
        {
            double bestParam = 0;
            double bestDistance = double.MaxValue;
            double start = 0;
            for (int i = 1; i < m_points.Count; i++)
            {
                Vector span = m_points[i] - m_points[i - 1];
                double length = span.Magnitude;
                double along = length == 0 ? 0 : Math.Max(0, Math.Min(length, Vector.Dot(point - m_points[i - 1], span) / length));
                double distance = (point - Evaluate(start + along).Point).Magnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestParam = start + along;
                }
                start += length;
            }
            return bestParam;
        }

        internal override Curve CreateTransformedCopy(Matrix trans)
        {
            return new NurbsCurve(m_points.Select(p => trans * p));
        }
    }

    /// <summary>
    /// A straight segment between two points, used for line display.
    /// </summary>
    public sealed class LineSegment
    {
        /// <summary>Creates the segment from start to end.</summary>
        public LineSegment(Point startPoint, Point endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        /// <summary>First end.</summary>
        public Point StartPoint { get; }

        /// <summary>Second end.</summary>
        public Point EndPoint { get; }
    }

    /// <summary>
    /// Sampling options for turning curves into polylines.
    /// </summary>
    public sealed class PolylineOptions
    {
        /// <summary>Creates options: largest distance from the curve, largest angle between spans, longest span.</summary>
        public PolylineOptions(double curveDeviation, double angleDeviation, double maximumChordLength)
        {
            CurveDeviation = curveDeviation;
            AngleDeviation = angleDeviation;
            MaximumChordLength = maximumChordLength;
        }

        /// <summary>The default options.</summary>
        public static PolylineOptions Default => new PolylineOptions(0.0001, 0.1, 0.0);

        /// <summary>Largest distance between curve and polyline.</summary>
        public double CurveDeviation { get; }

        /// <summary>Largest turning angle between two spans (radians).</summary>
        public double AngleDeviation { get; }

        /// <summary>Longest span; zero for no limit.</summary>
        public double MaximumChordLength { get; }
    }

    /// <summary>
    /// A bounded piece of a curve.
    /// </summary>
    public interface ITrimmedCurve
    {
        /// <summary>The underlying curve.</summary>
        Curve Geometry { get; }

        /// <summary>True when the piece runs against the curve's parameter direction.</summary>
        bool IsReversed { get; }

        /// <summary>First end point.</summary>
        Point StartPoint { get; }

        /// <summary>Last end point.</summary>
        Point EndPoint { get; }

        /// <summary>Arc length.</summary>
        double Length { get; }

        /// <summary>The underlying curve as T, or null when it is of another kind.</summary>
        T GetGeometry<T>() where T : Curve;

        /// <summary>Points along the piece, from start to end.</summary>
        IList<Point> GetPolyline(PolylineOptions options);

        /// <summary>The bounding box after the given transformation.</summary>
        Box GetBoundingBox(Matrix trans);

        /// <summary>The nearest point of the piece to the given point; the tangent runs from start to end.</summary>
        CurveEvaluation ProjectPoint(Point point);
    }

    /// <summary>
    /// A bounded piece of a curve that is not part of a body.
    /// </summary>
    public class CurveSegment : ITrimmedCurve
    {
        internal CurveSegment(Curve geometry, Interval bounds, bool isReversed)
        {
            Geometry = geometry;
            Bounds = bounds;
            IsReversed = isReversed;
        }

        /// <summary>The straight segment from start to end.</summary>
        public static CurveSegment Create(Point start, Point end)
        {
            return new CurveSegment(Line.CreateThroughPoints(start, end), Interval.Create(0, (end - start).Magnitude), false);
        }

        /// <summary>The whole of a bounded curve.</summary>
        public static CurveSegment Create(Curve curve)
        {
            Interval? bounds = curve.NaturalBounds;
            if (!bounds.HasValue)
            {
                throw new ArgumentException("An unbounded curve needs explicit bounds.");
            }
            return new CurveSegment(curve, bounds.Value, false);
        }

        /// <inheritdoc/>
        public Curve Geometry { get; }

        /// <inheritdoc/>
        public Interval Bounds { get; }

        /// <inheritdoc/>
        public bool IsReversed { get; }

        /// <inheritdoc/>
        public Point StartPoint => Geometry.Evaluate(IsReversed ? Bounds.End : Bounds.Start).Point;

        /// <inheritdoc/>
        public Point EndPoint => Geometry.Evaluate(IsReversed ? Bounds.Start : Bounds.End).Point;

        /// <inheritdoc/>
        public double Length => Math.Abs(Bounds.Span) * Geometry.Speed;

        /// <inheritdoc/>
        public T GetGeometry<T>() where T : Curve
        {
            return Geometry as T;
        }

        /// <inheritdoc/>
        public IList<Point> GetPolyline(PolylineOptions options)
        {
            var points = new List<Point>();
            if (Geometry is NurbsCurve nurbs)
            {
                points.AddRange(nurbs.Points);
                if (IsReversed)
                {
                    points.Reverse();
                }
                return points;
            }
            int count = 1;
            if (!(Geometry is Line))
            {
                // A circular arc of radius r keeps within deviation d when each span turns by at most 2 acos(1 - d / r).
                double radius = Geometry.Speed;
                double step = options.AngleDeviation > 0 ? options.AngleDeviation : 0.1;
                if (options.CurveDeviation > 0 && options.CurveDeviation < radius)
                {
                    step = Math.Min(step, 2 * Math.Acos(1 - options.CurveDeviation / radius));
                }
                count = Math.Max(1, (int)Math.Ceiling(Math.Abs(Bounds.Span) / step));
            }
            if (options.MaximumChordLength > 0)
            {
                count = Math.Max(count, (int)Math.Ceiling(Length / options.MaximumChordLength));
            }
            for (int i = 0; i <= count; i++)
            {
                double t = Bounds.Start + Bounds.Span * i / count;
                points.Add(Geometry.Evaluate(t).Point);
            }
            if (IsReversed)
            {
                points.Reverse();
            }
            return points;
        }

        /// <inheritdoc/>
        public Box GetBoundingBox(Matrix trans)
        {
            return Box.Create(GetPolyline(new PolylineOptions(Accuracy.LinearResolution * 1000, 0.01, 0)).Select(p => trans * p));
        }

        /// <inheritdoc/>
        public CurveEvaluation ProjectPoint(Point point)
        {
            double param = Math.Max(Bounds.Start, Math.Min(Bounds.End, Geometry.ProjectParam(point)));
            CurveEvaluation evaluation = Geometry.Evaluate(param);
            return IsReversed ? new CurveEvaluation(param, evaluation.Point, -evaluation.Tangent) : evaluation;
        }

        internal CurveSegment CreateTransformedCopy(Matrix trans)
        {
            return new CurveSegment(Geometry.CreateTransformedCopy(trans), Bounds, IsReversed);
        }
    }

    /// <summary>
    /// An unbounded surface.
    /// </summary>
    public abstract class Surface
    {
        /// <summary>The frame of the surface.</summary>
        public Frame Frame { get; protected set; }

        /// <summary>Projects a point onto the surface.</summary>
        internal abstract SurfaceEvaluation ProjectPoint(Point p);
    }

    /// <summary>
    /// A plane: the XY plane of its frame; normal along the frame's Z axis.
    /// </summary>
    public sealed class Plane : Surface
    {
        private Plane(Frame frame)
        {
            Frame = frame;
        }

        /// <summary>Creates the XY plane of the frame.</summary>
        public static Plane Create(Frame frame)
        {
            return new Plane(frame);
        }

        /// <summary>Intersects the line with the plane; false when they are parallel.</summary>
        public bool TryIntersectLine(Line line, out Point point)
        {
            Vector n = Frame.DirZ.UnitVector;
            double denominator = Vector.Dot(line.Direction.UnitVector, n);
            if (Math.Abs(denominator) < Accuracy.AngularResolution)
            {
                point = line.Origin;
                return false;
            }
            double t = Vector.Dot(Frame.Origin - line.Origin, n) / denominator;
            point = line.Evaluate(t).Point;
            return true;
        }

        internal override SurfaceEvaluation ProjectPoint(Point p)
        {
            Vector d = p - Frame.Origin;
            double u = Vector.Dot(d, Frame.DirX.UnitVector), v = Vector.Dot(d, Frame.DirY.UnitVector);
            return new SurfaceEvaluation(Frame.Origin + Frame.DirX * u + Frame.DirY * v, Frame.DirZ, PointUV.Create(u, v));
        }
    }

    /// <summary>
    /// A cylinder about its frame's Z axis; U is the angle, V the height along the axis.
    /// </summary>
    public sealed class Cylinder : Surface
    {
        private Cylinder(Frame frame, double radius)
        {
            Frame = frame;
            Radius = radius;
        }

        /// <summary>Creates the cylinder of the given radius about the frame's Z axis.</summary>
        public static Cylinder Create(Frame frame, double radius)
        {
            return new Cylinder(frame, radius);
        }

        /// <summary>The radius.</summary>
        public double Radius { get; }

        /// <summary>The axis: origin and Z direction of the frame.</summary>
        public Line Axis => Line.Create(Frame.Origin, Frame.DirZ);

        internal override SurfaceEvaluation ProjectPoint(Point p)
        {
            Vector d = p - Frame.Origin;
            double v = Vector.Dot(d, Frame.DirZ.UnitVector);
            double x = Vector.Dot(d, Frame.DirX.UnitVector), y = Vector.Dot(d, Frame.DirY.UnitVector);
            double u = Math.Atan2(y, x);
            Direction normal = (Frame.DirX * Math.Cos(u) + Frame.DirY * Math.Sin(u)).Direction;
            return new SurfaceEvaluation(Frame.Origin + Frame.DirZ * v + normal * Radius, normal, PointUV.Create(u < 0 ? u + 2 * Math.PI : u, v));
        }
    }

    /// <summary>
    /// A cone about its frame's Z axis with the given radius at the frame origin and half angle.
    /// </summary>
    public sealed class Cone : Surface
    {
        /// <summary>The radius at the frame origin.</summary>
        public double Radius { get; }

        /// <summary>The half angle (radians).</summary>
        public double HalfAngle { get; }

        /// <summary>The axis: origin and Z direction of the frame.</summary>
        public Line Axis => Line.Create(Frame.Origin, Frame.DirZ);

        internal override SurfaceEvaluation ProjectPoint(Point p)
        {
            Vector d = p - Frame.Origin;
            double v = Vector.Dot(d, Frame.DirZ.UnitVector);
            double u = Math.Atan2(Vector.Dot(d, Frame.DirY.UnitVector), Vector.Dot(d, Frame.DirX.UnitVector));
            Vector radial = Frame.DirX * Math.Cos(u) + Frame.DirY * Math.Sin(u);
            Direction normal = (radial * Math.Cos(HalfAngle) - Frame.DirZ.UnitVector * Math.Sin(HalfAngle)).Direction;
            return new SurfaceEvaluation(Frame.Origin + Frame.DirZ * v + radial * (Radius + v * Math.Tan(HalfAngle)), normal, PointUV.Create(u, v));
        }
    }

    /// <summary>
    /// A sphere about its frame's origin.
    /// </summary>
    public sealed class Sphere : Surface
    {
        /// <summary>The radius.</summary>
        public double Radius { get; }

        internal override SurfaceEvaluation ProjectPoint(Point p)
        {
            Direction normal = (p - Frame.Origin).Direction;
            if (normal.IsZero)
            {
                normal = Frame.DirZ;
            }
            return new SurfaceEvaluation(Frame.Origin + normal * Radius, normal, PointUV.Origin);
        }
    }

    /// <summary>
    /// A torus about its frame's Z axis.
    /// </summary>
    public sealed class Torus : Surface
    {
        /// <summary>Distance from the axis to the tube centre.</summary>
        public double MajorRadius { get; }

        /// <summary>Radius of the tube.</summary>
        public double MinorRadius { get; }

        /// <summary>The axis: origin and Z direction of the frame.</summary>
        public Line Axis => Line.Create(Frame.Origin, Frame.DirZ);

        internal override SurfaceEvaluation ProjectPoint(Point p)
        {
            Vector d = p - Frame.Origin;
            double u = Math.Atan2(Vector.Dot(d, Frame.DirY.UnitVector), Vector.Dot(d, Frame.DirX.UnitVector));
            Point tubeCentre = Frame.Origin + (Frame.DirX * Math.Cos(u) + Frame.DirY * Math.Sin(u)) * MajorRadius;
            Direction normal = (p - tubeCentre).Direction;
            return new SurfaceEvaluation(tubeCentre + normal * MinorRadius, normal, PointUV.Create(u, 0));
        }
    }

    /// <summary>
    /// A bounded piece of a surface.
    /// </summary>
    public interface ITrimmedSurface
    {
        /// <summary>The underlying surface.</summary>
        Surface Geometry { get; }

        /// <summary>The parameter rectangle of the piece.</summary>
        BoxUV BoxUV { get; }

        /// <summary>Projects a point onto the surface.</summary>
        SurfaceEvaluation ProjectPoint(Point point);
    }

    /// <summary>
    /// A bounded region of space (a solid).
    /// </summary>
    public interface ITrimmedSpace
    {
        /// <summary>True when the point lies inside or on the boundary.</summary>
        bool ContainsPoint(Point point);

        /// <summary>The bounding box after the given transformation; tight asks for the exact box.</summary>
        Box GetBoundingBox(Matrix trans, bool tight);
    }

    /// <summary>
    /// A shape of a document object (a body or a mesh).
    /// </summary>
    public interface IShape
    {
    }

    /// <summary>
    /// An object whose shape is a bounded curve.
    /// </summary>
    public interface IHasTrimmedCurve
    {
        /// <summary>The shape.</summary>
        ITrimmedCurve Shape { get; }
    }

    /// <summary>
    /// An object whose shape is a bounded surface.
    /// </summary>
    public interface IHasTrimmedSurface
    {
        /// <summary>The shape.</summary>
        ITrimmedSurface Shape { get; }
    }

    /// <summary>
    /// An object whose shape is a solid.
    /// </summary>
    public interface IHasTrimmedSpace
    {
        /// <summary>The shape.</summary>
        ITrimmedSpace Shape { get; }
    }
}

namespace SpaceClaim.Api.V251.Geometry.Path
{
}
