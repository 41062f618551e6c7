/*
 * Holds a 3x3 real matrix in a double array that callers share, with helpers for symmetric and
 * inertia-style tensors. Constructors and factories wrap the array without copying it. The
 * constructor can round the entries and average each off-diagonal pair. Scalar operators act on
 * all nine entries and build results through the empty constructor, so they skip rounding and
 * symmetrising. Several queries read only the diagonal and upper triangle and so assume symmetry:
 * PrincipalAxis, Determinant and IsPositiveDefinite. Equals and GetHashCode read the diagonal and
 * lower triangle instead.
 */
using MathNet.Numerics.LinearAlgebra;
using SpaceClaim.Api.V251.Geometry;
using System;
using System.Linq;

namespace SelsaTo.Utils.Physics
{
    /// <summary>
    /// Hermitian matrix
    /// </summary>
    public class MatrixHermitian
    {
        /// <summary>
        /// Default threshold for IsPositiveDefinite. Every leading minor must exceed it.
        /// </summary>
        private const double s_epsilon = 4.9407e-320; //8 byte -> 64 bit

        /// <summary>
        /// Internal Matrix data
        /// </summary>
        double[,] data;

        /// <summary>
        /// Leaves data null. The operators fill it through an object initializer, and any member
        /// used before that throws.
        /// </summary>
        public MatrixHermitian()
        { }

        /// <summary>
        /// This will create a Hermitian matrix
        /// </summary>
        /// <param name="data">Elements of the tensor</param>
        /// <param name="doConstructHermitian">Copy upper diagonal elements to lower-diagonal</param>
        public MatrixHermitian(double[,] data, bool doConstructHermitian = false, int digits = int.MaxValue)
        {
            // Math.Round accepts only 0 to 15 digits, so the default int.MaxValue skips rounding.
            // A value from 0 to 15 rounds the caller's array in place, and a negative value makes
            // Math.Round throw.
            if (digits <= 15)
            {
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        data[i, j] = Math.Round(data[i, j], digits);
                    }
                }
            }

            // The array is stored by reference, so later writes through the caller's array or
            // through Data change this matrix.
            this.data = data;

            // Runs after rounding, so the averaged off-diagonals are not rounded again.
            if (doConstructHermitian)
                MakeHermitian();
        }

        /// <summary>
        /// Rounds in place and changes the shared array. Digits outside 0 to 15 make Math.Round
        /// throw.
        /// </summary>
        public void Round(int digits = 15)
        {
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    data[i, j] = Math.Round(data[i, j], digits);
                }
            }
        }

        public void MakeHermitian()
        {
            // Averages each mirrored pair, then copies the averages down. For example, [0,1]=2 and
            // [1,0]=4 both become 3, and the diagonal is left alone.
            data[0, 1] = (data[1, 0] + data[0, 1]) / 2;
            data[0, 2] = (data[2, 0] + data[0, 2]) / 2;
            data[1, 2] = (data[2, 1] + data[1, 2]) / 2;

            data[1, 0] = data[0, 1];
            data[2, 0] = data[0, 2];
            data[2, 1] = data[1, 2];
        }

        /// <summary>
        /// Reads only the diagonal and upper triangle of m and mirrors them, so the lower triangle
        /// of m is ignored.
        /// </summary>
        public static MatrixHermitian Create(Matrix m)
        {
            double[,] _data = {
                { m[0, 0], m[0, 1], m[0, 2] },
                { m[0, 1], m[1, 1], m[1, 2] },
                { m[0, 2], m[1, 2], m[2, 2] }
            };
            return new MatrixHermitian(_data, false, Int32.MaxValue);
        }

        /// <summary>
        /// Read-only indexer, though Data still lets callers write the entries.
        /// </summary>
        public double this[int i, int j]
        {
            get { return data[i, j]; }
        }

        public double[,] Data
        {
            get { return data; }
        }

        public static MatrixHermitian Identity()
        {
            double[,] data = {
                { 1, 0, 0 },
                { 0, 1, 0 },
                { 0, 0, 1 }
            };
            return new MatrixHermitian(data, false, Int32.MaxValue);
        }

        /// <summary>
        /// Builds a new array, so the result shares no storage with this matrix.
        /// </summary>
        public MatrixHermitian Transpose()
        {
            double[,] _data = {
                { data[0, 0], data[1, 0], data[2, 0] },
                { data[0, 1], data[1, 1], data[2, 1] },
                { data[0, 2], data[1, 2], data[2, 2] }
            };
            return new MatrixHermitian(_data, false, Int32.MaxValue);
        }

        /// <summary>
        /// Names the fallback axis that PrincipalAxis returns when the equations leave the
        /// direction undetermined.
        /// </summary>
        public enum Axis { X, Y, Z }

        /// <summary>
        /// Return principal axis of inertia in body frame
        /// </summary>
        /// <param name="eigenvalue"></param>
        /// <returns></returns>
        public Direction PrincipalAxis(double eigenvalue, Axis axis)
        {
            //https://wikimedia.org/api/rest_v1/media/math/render/svg/a2d7052b8d2e473cb7f6f5c23b94148131af4333

            double a = data[0, 0];
            // Only the upper triangle is read, so the matrix is assumed symmetric. The entry f is
            // read but not used in any branch below.
            double b = data[0, 1];
            double c = data[0, 2];
            double d = data[1, 1];
            double e = data[1, 2];
            double f = data[2, 2];

            // Despite their names, z holds the first component, y the second and x the third.
            // Vector.Create(z, y, x) at the end restores that order.
            double y, z, x;

            // this is the solution to system of equations
            // y = ( -b*c + e*(a-eigenvalue) ) / ( b^2 - (a-eigenvalue) * (d-eigenvalue) )
            // x = -(by + c) / (a - eigenvalue)
            // https://www.wolframalpha.com/input/?i=%7B%7B%28a-x%29,+b,+c%7D,+%7Bb,+%28d-x%29,+e%7D,+%7Bc,+e,+%28f-x%29%7D%7D*%7Bx,+y,+z%7D%3D0
            
            double bottomTerm = b * b - (a - eigenvalue) * (d - eigenvalue);
            
            // A nonzero 2x2 determinant of the first two rows of (A − λI) lets the third component
            // be fixed at 1 and the first two solved for. The tolerance is absolute, so its
            // meaning depends on the scale of the tensor.
            if (Math.Abs(bottomTerm) > 1e-8)
            {
                y = (-b * c + e * (a - eigenvalue)) / bottomTerm;
                if (Math.Abs(a - eigenvalue) > 1e-8)
                {
                    // This is the first component, taken from row one with the third component set
                    // to 1.
                    z = -(b * y + c) / (a - eigenvalue);
                    // Scales by 1/sqrt(1+v1²+v2²) so the vector (v1, v2, 1) gets unit length. For
                    // example, v1=0 and v2=0 give x=1, which is the third axis.
                    x = Math.Sqrt(1 / (1 + z * z + y * y));
                    z = z * x;
                    y = y * x;
                }
                else
                {
                    // When a ≈ λ, row one reduces to b·v2 + c·v3 = 0, so the first component is
                    // set to zero and v2 is taken as −c/b times v3.
                    if (Math.Abs(b) > 1e-8)
                    {
                        y = -c / b;
                        x = Math.Sqrt(1 / (1 + c * c / b * b));
                        y = y * x;
                        z = 0;
                    }
                    else
                    {
                        // In the swapped naming, this branch returns the third axis (0,0,1) and
                        // the else branch returns the first axis (1,0,0).
                        if (Math.Abs(c)<1e-8)
                        {
                            x = 1;
                            y = 0;
                            z = 0;
                        }
                        else
                        {
                            x = 0;
                            y = 0;
                            z = 1;
                        }
                    }
                }
            }
            else
            {
                // The 2x2 block is singular here. Unlike the 1e-8 tests, the b and e tests below
                // compare exactly with zero.
                if (Math.Abs(a - eigenvalue) > 1e-8)
                {
                    if (b == 0.0)
                    {
                        if (e == 0.0)
                        {
                            // With b and e both exactly zero, only row one constrains the vector:
                            // v2=0, v1=−c/(a−λ), v3=1, then normalised.
                            y = 0;
                            z = -c / (a - eigenvalue);
                            x = Math.Sqrt(1 / (1 + z * z + y * y));
                            z = z * x;
                            y = y * x;
                        }
                        else
                        {
                            // In the swapped naming, this is the second axis (0,1,0).
                            x = 0;
                            y = 1;
                            z = 0;
                        }
                    }
                    else
                    {
                        // Sets v3=0 and solves row one, giving v1=−b·v2/(a−λ) with v1²+v2²=1. For
                        // example, b=1 and a−λ=1 give v2=1/√2 and v1=−1/√2.
                        y = Math.Sqrt(1 / ((b * b) / ((a - eigenvalue) * (a - eigenvalue)) + 1));
                        z = -b / (a - eigenvalue) * y;
                        x = 0;
                    }
                }
                else
                {
                    // When both tests fail, the direction comes from the caller's axis argument.
                    // Because the outputs are passed as (z, y, x), Axis.X yields (1,0,0) and
                    // Axis.Z yields (0,0,1).
                    SetStandardAxis(axis, out z, out y, out x);
                }

            }
            return Vector.Create(z, y, x).Direction;
        }

        /// <summary>
        /// Any value other than X or Y falls to the default and yields the Z pattern.
        /// </summary>
        private static void SetStandardAxis(Axis axis, out double l, out double m, out double n)
        {
            switch (axis)
            {
                case Axis.X:
                    {
                        l = 1;
                        m = 0;
                        n = 0;
                        break;
                    }
                case Axis.Y:
                    {
                        l = 0;
                        m = 1;
                        n = 0;
                        break;
                    }
                default: //Axis.Z
                    {
                        l = 0;
                        m = 0;
                        n = 1;
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the cross-product matrix, so S·w equals v × w. The result is antisymmetric, so
        /// IsHermitian returns false for any nonzero v.
        /// </summary>
        public static MatrixHermitian SkewSymmetric(Vector v)
        {
            double[,] data = {
                {0,    -v[2],  v[1]},
                { v[2],  0,   -v[0]},
                {-v[1],  v[0],    0}
            };
            return new MatrixHermitian(data);
        }

        /// <summary>
        /// Returns T·A·Tᵀ. Only the upper-left 3x3 of T is read, and the result is not rounded or
        /// symmetrised.
        /// </summary>
        public MatrixHermitian RotationTransformation(Matrix T)
        {
            double[,] _data = Mul(T, data);
            return new MatrixHermitian(Mul(_data, Transpose(T)), false, Int32.MaxValue);
        }

        private static double[,] Transpose(Matrix T)
        {
            return new double[,]
            {
                {T[0, 0], T[1, 0], T[2, 0]},
                {T[0, 1], T[1, 1], T[2, 1]},
                {T[0, 2], T[1, 2], T[2, 2]},
            };
        }

        /// <summary>
        /// Element [i,j] is v1[j]·v2[i], which is v2·v1ᵀ. For example, v1=(1,2,3) and v2=(1,0,0)
        /// give first row (1,2,3) and zero rows below.
        /// </summary>
        public static MatrixHermitian OuterProduct(Vector v1, Vector v2)
        {
            double[,] data = {
                { v1[0] * v2[0],   v1[1] * v2[0],   v1[2] * v2[0] },
                { v1[0] * v2[1],   v1[1] * v2[1],   v1[2] * v2[1] },
                { v1[0] * v2[2],   v1[1] * v2[2],   v1[2] * v2[2] }
            };
            return new MatrixHermitian(data, false, Int32.MaxValue);
        }

        #region Operaters

        /// <summary>
        /// Plain triple-loop matrix product. The result is symmetric only if the inputs make it so.
        /// </summary>
        public static MatrixHermitian operator *(MatrixHermitian A, MatrixHermitian B)
        {
            double[,] ret = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        ret[i, j] += A.Data[i, k] * B.Data[k, j];
            }
            return new MatrixHermitian(ret, false, Int32.MaxValue);
        }

        public static MatrixHermitian operator *(double d, MatrixHermitian A)
        {
            return Mul(d, A);
        }

        public static MatrixHermitian operator *(MatrixHermitian A, double d)
        {
            return Mul(d, A);
        }

        /// <summary>
        /// Computes d/A element by element, like the other scalar operators.
        /// </summary>
        public static MatrixHermitian operator /(double d, MatrixHermitian A)
        {
            // Divides d by each entry. Under IEEE rules a zero entry gives infinity, or NaN when d
            // is also zero, with no exception. For example, 1/Identity has infinite off-diagonals.
            double[,] ret = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    ret[i, j] = d / A.data[i, j];
                }
            }
            return new MatrixHermitian() { data = ret };
        }

        /// <summary>
        /// A divisor of zero scales by infinity, giving infinities or NaN in place of an exception.
        /// </summary>
        public static MatrixHermitian operator /(MatrixHermitian A, double d)
        {
            return Mul(1.0 / d, A);
        }

        /// <summary>
        /// Subtracts d from all nine entries, not just the diagonal. For example, Identity − 1 has
        /// zeros on the diagonal and −1 elsewhere.
        /// </summary>
        public static MatrixHermitian operator -(MatrixHermitian A, double d)
        {
            return Add(-d, A);
        }

        /// <summary>
        /// Computes d − A.
        /// </summary>
        public static MatrixHermitian operator -(double d, MatrixHermitian A)
        {
            // Negates every entry, then adds d to every entry.
            return Add(d, Mul(-1.0, A));
        }

        public static MatrixHermitian operator +(MatrixHermitian A, double d)
        {
            return Add(d, A);
        }

        public static MatrixHermitian operator +(double d, MatrixHermitian A)
        {
            return Add(d, A);
        }

        public static MatrixHermitian operator +(MatrixHermitian A, MatrixHermitian B)
        {
            double[,] ret = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) {
                        // The array starts at zero, so += stores the plain sum.
                        ret[i, j] += A.data[i, j] + B.data[i, j];
                    
                }
            }
            return new MatrixHermitian() { data = ret };
        }

        public static MatrixHermitian operator -(MatrixHermitian A, MatrixHermitian B)
        {
            double[,] ret = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) { 
                    ret[i, j] += A.data[i, j] - B.data[i, j];
                    
                }
            }
            return new MatrixHermitian() { data = ret };
        }


        /// <summary>
        /// Sums the products of three components. For unit directions this is the cosine of the
        /// angle between them.
        /// </summary>
        public static double DotProduct(Direction v1, Direction v2)
        {
            return (v1[0] * v2[0]
                    + v1[1] * v2[1]
                    + v1[2] * v2[2]);
        }

        public static double DotProduct(Vector v1, Vector v2)
        {
            return (v1[0] * v2[0]
                    + v1[1] * v2[1]
                    + v1[2] * v2[2]);
        }

        #endregion

        /// <summary>
        /// Passing Symmetricity.Hermitian tells Math.NET to use its symmetric decomposition. Only
        /// real parts are kept, sorted largest first: diag(1,3,2) gives [3,2,1].
        /// </summary>
        public double[] Eigenvalues()
        {
            Matrix<double> matrix = Matrix<double>.Build.DenseOfArray(data);
            var eigenValues = matrix.Evd(MathNet.Numerics.LinearAlgebra.Symmetricity.Hermitian).EigenValues
                .Select(value => value.Real).Select(value => value).OrderByDescending(value => value).ToArray();
            return eigenValues;
        }

        public double Trace()
        {
            return data[0, 0] + data[1, 1] + data[2, 2];
        }

        /// <summary>
        /// This is cofactor expansion using the upper triangle only, with the symmetric terms
        /// folded together.
        /// </summary>
        public double Determinant()
        {
            double a = data[0, 0];
            double b = data[0, 1];
            double c = data[0, 2];
            double d = data[1, 1];
            double e = data[1, 2];
            double f = data[2, 2];
            return a * d * f - a * e * e - b * b * f + 2 * b * c * e - c * c * d;
        }

        /// <summary>
        /// Applies Sylvester's criterion to the upper triangle, failing at the first leading minor
        /// not above epsilon. For example, diag(1,−1,1) stops at a·d−b² = −1, and Identity passes
        /// with minors 1, 1 and 1.
        /// </summary>
        public bool IsPositiveDefinite(double epsilon = s_epsilon)
        {
            var a = data[0, 0];
            if (a <= epsilon)
                return false;

            var b = data[0, 1];
            var c = data[0, 2];
            var d = data[1, 1];
            if (a * d - b * b <= epsilon)
                return false;

            var e = data[1, 2];
            var f = data[2, 2];
            var det = a * d * f - a * e * e - b * b * f + 2 * b * c * e - c * c * d;
            return det > epsilon;
        }


        /// <summary>
        /// Uses exact equality, so rounding noise in the off-diagonals makes this false.
        /// </summary>
        public bool IsHermitian()
        {
            return IsHermitian3x3(this.data);
        }

        /// <summary>
        /// m is treated as the expected matrix and this as the actual one. Every mismatch adds a
        /// line to message, and the result is true only when no line was added.
        /// </summary>
        public bool NearEquals(MatrixHermitian m, double relativeTolerance, out String message)
        {

            if (m == null)
            {
                message = "Matrix to compare with is null.";
                return false;
            }

            // The mean absolute entries of both matrices are compared first, so a scale difference
            // is reported once as well as per element.
            double mean = 0, mean2 = 0;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    mean += Math.Abs(this.data[i, j]);
                    mean2 += Math.Abs(m.data[i, j]);
                }
            }
            mean = mean / 9;
            mean2 = mean2 / 9;
            message = "";

            if (!EqualRelativeTolerance(mean, mean2, relativeTolerance, 0))
            {
                message += "Expected mean value of inertia tensor " + mean.ToString() + " but got " + mean2.ToString() + "\n";
            }

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // The near-zero cutoff scales with this matrix's mean magnitude, so tiny
                    // elements of a large tensor count as equal to zero.
                    if (!EqualRelativeTolerance(m.data[i, j], this.data[i, j], relativeTolerance, mean * relativeTolerance * 1e-6))
                        message += "Expected value of element " + i.ToString() + ", " + j.ToString() + " is " + m.data[i, j].ToString() + " but got " + this.data[i, j].ToString() + "\n";
                }
            }

            return message.Length == 0;

        }

        /// <summary>
        /// The relative test divides by |a|+|b|. For example, a=100, b=101 and tolerance 0.01 give
        /// 1/201 ≈ 0.005, which passes.
        /// </summary>
        private bool EqualRelativeTolerance(double a, double b, double relativeTolerance, double nearZeroValue = 0)
        {
            // With nearZeroValue 0, the cutoff is one millionth of relativeTolerance.
            double significantFigures; if (nearZeroValue == 0) { significantFigures = 0.000001 * relativeTolerance; } else { significantFigures = nearZeroValue; }
            double absA = Math.Abs(a);
            double absB = Math.Abs(b);
            double diff = Math.Abs(a - b);

            // Double.Equals also treats NaN as equal to NaN and matches equal infinities.
            if (a.Equals(b))
                return true;

            // a or b is zero or both are extremely close to it
            // relative error is less meaningful here
            if (a == 0 || b == 0 || (absA + absB) < significantFigures)
            {
                // When a value is exactly zero, or both are tiny, the absolute difference is
                // tested against the cutoff.
                return diff < significantFigures;
            }

            // use relative error
            return diff / (absA + absB) < relativeTolerance;
        }

        /// <summary>
        /// Exact comparison of the diagonal and lower triangle only, so matrices that differ only
        /// above the diagonal compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            MatrixHermitian m = obj as MatrixHermitian;
            if (m == null)
                return false;

            return m.data[0, 0] == this.data[0, 0]
                && m.data[1, 1] == this.data[1, 1]
                && m.data[2, 2] == this.data[2, 2]
                && m.data[1, 0] == this.data[1, 0]
                && m.data[2, 0] == this.data[2, 0]
                && m.data[2, 1] == this.data[2, 1];
        }


        /// <summary>
        /// Hashes the same six elements that Equals compares. Each step turns the running hash into
        /// 18·hash plus the next element's hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = data[0, 0].GetHashCode();
            hash += 17 * hash + data[1, 1].GetHashCode();
            hash += 17 * hash + data[2, 2].GetHashCode();
            hash += 17 * hash + data[1, 0].GetHashCode();
            hash += 17 * hash + data[2, 0].GetHashCode();
            hash += 17 * hash + data[2, 1].GetHashCode();
            return hash;
        }


        /// <summary>
        /// Uses InvariantCulture, left-aligns each value in 8 characters, and puts each row on its
        /// own line.
        /// </summary>
        public override string ToString()
        {
            return "{ { " +
                   String.Format(System.Globalization.CultureInfo.InvariantCulture,
                               "{0,-8}, {1,-8}, {2,-8}",
                               data[0, 0],
                               data[0, 1],
                               data[0, 2]) +
                   " }, \n  { " +
                   String.Format(System.Globalization.CultureInfo.InvariantCulture,
                               "{0,-8}, {1,-8}, {2,-8}",
                               data[1, 0],
                               data[1, 1],
                               data[1, 2]) +
                   " }, \n  { " +
                   String.Format(System.Globalization.CultureInfo.InvariantCulture,
                               "{0,-8}, {1,-8}, {2,-8}",
                               data[2, 0],
                               data[2, 1],
                               data[2, 2]) +
                   " } }";
        }


        #region MatrixMultiplication

        /// <summary>
        /// Reads only indices 0 to 2 of the SpaceClaim matrix. RotationTransformation uses this
        /// overload with T on the left.
        /// </summary>
        private static double[,] Mul(Matrix A, double[,] B)
        {
            double[,] ret = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        ret[i, j] += A[i, k] * B[k, j];
            }
            return ret;
        }

        private static double[,] Mul(double[,] A, Matrix B)
        {
            double[,] ret = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        ret[i, j] += A[i, k] * B[k, j];
            }
            return ret;
        }

        /// <summary>
        /// Public and working on raw arrays. The other arrays are only read, and a new array is
        /// returned.
        /// </summary>
        public static double[,] Mul(double[,] A, double[,] B)
        {
            double[,] ret = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        ret[i, j] += A[i, k] * B[k, j];
            }
            return ret;
        }

        private static MatrixHermitian Mul(double d, MatrixHermitian A)
        {
            double[,] ret = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    ret[i, j] = d * A.data[i, j];
                }
            }
            return new MatrixHermitian() { data = ret };
        }

        /// <summary>
        /// Adds d to every entry, diagonal included. The subtraction operators build on this.
        /// </summary>
        private static MatrixHermitian Add(double d, MatrixHermitian A)
        {
            double[,] ret = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    ret[i, j] = d + A.data[i, j];
                }
            }
            return new MatrixHermitian() { data = ret };
        }



        #endregion

        /// <summary>
        /// Checks the dimensions before indexing, then tests exact symmetry of the three
        /// off-diagonal pairs.
        /// </summary>
        private bool IsHermitian3x3(double[,] data)
        {
            if (data.GetLength(0) != 3)
                return false;
            if (data.GetLength(1) != 3)
                return false;
            return (data[0, 1] == data[1, 0] && data[0, 2] == data[2, 0]) && data[1, 2] == data[2, 1];
        }
    }
}
