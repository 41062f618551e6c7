/*
 * Exercises the symmetric-matrix helper on an inertia-like tensor: eigenvalues come back largest
 * first, the determinant equals their product, and a matrix with a negative eigenvalue is not
 * positive definite.
 */
using SelsaTo.Utils.Physics;
using Xunit;

namespace SelsaTo.Tests
{
    public class MatrixHermitianTests
    {
        [Fact]
        public void InertiaTensorGivesPrincipalMomentsLargestFirst()
        {
            // A box 1 x 2 x 3 of mass 12: principal moments m(b²+c²)/12 ... = 13, 10, 5, rotated off the axes by an off-diagonal term.
            var inertia = new MatrixHermitian(new double[,] { { 7.5, 2.5, 0 }, { 2.5, 7.5, 0 }, { 0, 0, 13 } });

            double[] moments = inertia.Eigenvalues();

            Assert.Equal(new[] { 13.0, 10.0, 5.0 }, moments, new ToleranceComparer(1e-9));
            // 13 × 10 × 5 = 650; directly, 13 × (7.5² − 2.5²) = 13 × 50.
            Assert.Equal(650.0, inertia.Determinant(), 9);
            Assert.True(inertia.IsPositiveDefinite());
            // The top block has eigenvalues 3 and −1, so the −1 makes this matrix indefinite.
            Assert.False(new MatrixHermitian(new double[,] { { 1, 2, 0 }, { 2, 1, 0 }, { 0, 0, 1 } }).IsPositiveDefinite());
        }

        [Fact]
        public void AScalarOverAMatrixDividesByEachElement()
        {
            // Each element divides 4: 4/1 = 4, 4/2 = 2, 4/4 = 1.
            var matrix = 4.0 / new MatrixHermitian(new double[,] { { 1, 2, 4 }, { 2, 1, 2 }, { 4, 2, 1 } });

            Assert.Equal(new double[,] { { 4, 2, 1 }, { 2, 4, 2 }, { 1, 2, 4 } }, matrix.Data);
        }

        private class ToleranceComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            private readonly double m_tolerance;

            public ToleranceComparer(double tolerance) { m_tolerance = tolerance; }

            public bool Equals(double x, double y) => System.Math.Abs(x - y) <= m_tolerance;

            /// <summary>
            /// Every value hashes alike, so matching falls to Equals; tolerance equality is not
            /// transitive, so no real hash could agree with it.
            /// </summary>
            public int GetHashCode(double obj) => 0;
        }
    }
}
