/*
 * Represents a body's mass, center of mass, principal moments of inertia and principal frame. It
 * builds them from a SpaceClaim MassProperties, from a raw center, inertia tensor and mass, or by
 * moving the values of one design body onto a duplicate of it. The center of mass is kept as a
 * mapping matrix derived from the principal frame, so every path that changes the frame rebuilds
 * it as well. GetInertiaTensor moves the diagonal principal tensor to any frame with the parallel
 * axis rule. The + operator relies on that to merge two bodies, and the * operator scales mass and
 * moments by a density.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Utils.Physics;
using System.Collections.Concurrent;
using System.Reflection;

namespace SelsaTo 
{
/// <summary>
/// Contains the behavior for mass properties of design bodies 
/// </summary>
public class MassPropertiesMomentum
    {
        #region variables
        /// <summary>
        /// Mapping of PrincipalAxis; its Translation is the center of mass that operator + reads,
        /// and it is reassigned whenever the frame changes.
        /// </summary>
        Matrix m_centerOfMass;
        Frame m_principalAxis;
        /// <summary>
        /// Moments about the three principal directions in frame order. Operator + fills this field
        /// directly as an out argument.
        /// </summary>
        Vector m_principalMoments;
        double m_mass;
        /// <summary>
        /// Empty constructor used by operator +, which assigns every field itself.
        /// </summary>
        private MassPropertiesMomentum() { }
        /// <summary>
        /// Returns null for null input. An IndexOutOfRangeException from the interop constructor is
        /// logged and turned into null, but any other exception reaches the caller.
        /// </summary>
        public static MassPropertiesMomentum Create(MassProperties massProperties)
        {
            if (massProperties != null)
            {
                try
                {
                    return new MassPropertiesMomentum(massProperties);
                }
                catch (IndexOutOfRangeException e)
                {
                    Logger.Warning(null, "Can't create mass properties" + e.Message);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a MassPropertiesMomentum for the given center of mass, inertia tensor, and mass. 
        /// </summary>
        /// <param name="centerOfMass"></param>
        /// <param name="inertia"></param>
        /// <param name="mass"></param>
        /// <returns></returns>
        public static MassPropertiesMomentum Create(Vector centerOfMass, double[] inertia, double mass)
        {
            // Null input and a wrong element count throw, unlike the 2D overload, which logs and
            // returns null for bad values.
            if (inertia == null)
            {
                throw new ArgumentNullException(nameof(inertia));
            }
            if (inertia.Length != 9)
            {
                throw new ArgumentException("Inertia array must have exactly 9 elements (flattened 3x3 matrix).", nameof(inertia));
            }

            double[,] inertia2D = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Row-major unflattening: flat index 5 gives i = 5 / 3 = 1 and j = 5 % 3 = 2,
                    // so it becomes element [1, 2].
                    inertia2D[i, j] = inertia[i * 3 + j];
                }
            }

            return Create(centerOfMass, inertia2D, mass);
        }

        public static MassPropertiesMomentum Create(Vector centerOfMass, double[,] inertia, double mass)
        {
            // Negative mass is rejected here as well as zero.
            if (mass <= 0)
            {
                Logger.Warning(null, "Can't create mass properties since mass is 0: " + mass);
                return null;
            }

            MatrixHermitian inertiaMatrix = new MatrixHermitian(inertia);

            // Only a positive definite tensor is decomposed, so the eigenvalues reaching the
            // private constructor are usable moments.
            if (!inertiaMatrix.IsPositiveDefinite(4.9407e-320))
            {
                Logger.Warning(null, "Can't create mass properties tensor is not positive definite and symmetric:  " + inertiaMatrix);
                return null;
            }

            // Get principal moments of inertia and axes
            try
            {
                Vector principalMoments;
                Direction dir1;
                Direction dir2;
                // The result of CalculateEigen is not checked, because positive definiteness was
                // already tested above.
                CalculateEigen(inertiaMatrix, out principalMoments, out dir1, out dir2);
                return new MassPropertiesMomentum(mass, centerOfMass, principalMoments, dir1, dir2);
            }
            catch (IndexOutOfRangeException e)
            {
                Logger.Info(null, "Can't create mass properties, index out of range" + e.Message);
                return null;
            }
            catch (ArgumentException e)
            {
                Logger.Info(null, "Can't create mass properties, argument exception" + e.Message);
                return null;
            }
        }
        /// <summary>
        /// This constructor is required for interop and therefore is public
        /// </summary>
        public MassPropertiesMomentum(Vector centerOfMass, double[,] inertia, double mass) 
            : this(MassPropertiesMomentum.Create(centerOfMass, inertia, mass))
        {
        }
        #endregion
        #region construction

        /// <summary>
        /// Builds the frame from the two leading eigenvectors, so the third principal direction is
        /// left for the frame to derive from them.
        /// </summary>
        private MassPropertiesMomentum(double mass, Vector centerOfMass, Vector principalMoments, Direction dir1, Direction dir2)
        {
            this.Mass = mass;
            this.m_principalMoments = principalMoments;
            this.PrincipalAxis = Frame.Create(ConversionUtils.ToPoint(centerOfMass), dir1, dir2);
            this.CenterOfMass = Matrix.CreateMapping(this.PrincipalAxis);
        }
        /// <summary>
        /// Decomposes a symmetric 3x3 tensor into principal moments and the first two principal
        /// directions. It returns false with zero moments and the X and Y directions when the
        /// matrix is null or not Hermitian. It also returns false when the matrix is not positive
        /// definite, but the outputs are filled in either case.
        /// </summary>
        public static bool CalculateEigen(MatrixHermitian inertia, out Vector eigevanlues, out Direction eigenvec1, out Direction eigenvec2)
        {
            if (inertia == null || !inertia.IsHermitian())
            {
                Logger.Info(null, "Can't calculate principal moments of inertia for non hermitian matrices.");
                eigevanlues = Vector.Create(0, 0, 0);
                eigenvec1 = Direction.DirX;
                eigenvec2 = Direction.DirY;
                return false;
            }
            // The Hermitian symmetricity flag selects MathNet's symmetric solver, whose
            // eigenvalues are real, so only the Real parts are read on the next lines.
            Evd<double> eigenValueDecompo = Matrix<double>.Build.DenseOfArray(inertia.Data).Evd(MathNet.Numerics.LinearAlgebra.Symmetricity.Hermitian);
            Vector<System.Numerics.Complex> eigenValues = eigenValueDecompo.EigenValues;
            Matrix<double> eigenVectors = eigenValueDecompo.EigenVectors;
            eigevanlues = Vector.Create(eigenValues[0].Real, eigenValues[1].Real, eigenValues[2].Real);
            // Eigenvectors are the columns of the matrix, so column k pairs with eigenvalue k.
            eigenvec1 = Vector.Create(eigenVectors.Column(0)[0], eigenVectors.Column(0)[1], eigenVectors.Column(0)[2]).Direction;
            eigenvec2 = Vector.Create(eigenVectors.Column(1)[0], eigenVectors.Column(1)[1], eigenVectors.Column(1)[2]).Direction;

            if (!inertia.IsPositiveDefinite(4.9407e-320))
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Stores the given values without any check, so zero or negative mass is accepted here.
        /// </summary>
        public MassPropertiesMomentum(Frame principalAxis, Vector principalMoments, double mass)
        {
            this.Mass = mass;
            this.PrincipalAxis = principalAxis;
            this.PrincipalMoments = principalMoments;
            this.CenterOfMass = Matrix.CreateMapping(this.PrincipalAxis);
        }

        /// <summary>
        /// This constructor is required for interop and therefore is public
        /// </summary>
        /// <param name="massProperties"></param>
        public MassPropertiesMomentum(MassProperties massProperties)
        {
            // Cleared first so it stays null when no MassProperties is given. In that case Mass
            // also keeps its default of zero.
            this.MassProperties = null;
            if (massProperties == null)
            {
                this.PrincipalAxis = Frame.Create(Point.Create(0, 0, 0), Direction.Create(0, 0, 1));
                this.PrincipalMoments = Vector.Create(0, 0, 0);
                this.CenterOfMass = Matrix.CreateMapping(this.PrincipalAxis);
            }
            else
            {
                this.MassProperties = massProperties;
                double[,] tensor = new double[3, 3];
                try
                {
                    this.PrincipalAxis = massProperties.PrincipleAxes;
                    tensor = massProperties.GetInertiaTensor(this.PrincipalAxis);
                    CreateFrame(massProperties.PrincipleAxes, Vector.Create(5, 5, 5));
                }
                catch (NullReferenceException e)
                {
                    // In this branch the tensor is still all zeros, so the principal moments
                    // become zero. Only the frame origin is recovered, from the subject's center.
                    Logger.Warning(null, "Internal SpaceClaim error in PrincipalAxis. Using default principal axis. Internal exception: " + e.Message);
                    Point center;
                    // The boolean from GetCenter is ignored. If no center can be read, the origin
                    // is used.
                    GetCenter(GetRawSubject(massProperties), out center);
                    this.PrincipalAxis = Frame.Create(center, Direction.Create(0, 0, 1));
                }


                this.Mass = massProperties.Mass;
                this.PrincipalMoments = Vector.Create(tensor[0, 0], tensor[1, 1], tensor[2, 2]);
                this.CenterOfMass = SpaceClaim.Api.V251.Geometry.Matrix.CreateMapping(this.PrincipalAxis);

            
            }
        }

        /// <summary>
        /// Reads the subject behind a MassProperties through reflection. It tries the RawSubject
        /// property first, then Subject, at any visibility. Any reflection failure gives null.
        /// </summary>
        private static object GetRawSubject(MassProperties massProperties)
        {
            if (massProperties == null)
            {
                return null;
            }

            // Internal API may be unstable; use reflection and fail gracefully.
            try
            {
                var rawSubjectProp = massProperties.GetType().GetProperty("RawSubject", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var rawSubject = rawSubjectProp?.GetValue(massProperties);
                if (rawSubject != null)
                {
                    return rawSubject;
                }

                var subjectProp = massProperties.GetType().GetProperty("Subject", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                return subjectProp?.GetValue(massProperties);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool GetCenter(object rawSubject, out Point center)
        {
            center = Point.Create(0, 0, 0);
            if (rawSubject == null)
            {
                return false;
            }

            try
            {
                var type = rawSubject.GetType();
                var centerProp = type.GetProperty("Center", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var centerVal = centerProp?.GetValue(rawSubject);

                if (centerVal == null)
                {
                    var centerField = type.GetField("center", BindingFlags.Instance | BindingFlags.NonPublic);
                    centerVal = centerField?.GetValue(rawSubject);
                }

                if (centerVal != null)
                {
                    var cvType = centerVal.GetType();
                    double x = Convert.ToDouble(cvType.GetProperty("X")?.GetValue(centerVal));
                    double y = Convert.ToDouble(cvType.GetProperty("Y")?.GetValue(centerVal));
                    double z = Convert.ToDouble(cvType.GetProperty("Z")?.GetValue(centerVal));
                    center = Point.Create(x, y, z);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The translation is multiplied on the left, so the offset is applied in world coordinates
        /// after the frame mapping. For a frame at (1,0,0) with offset (5,5,5), the new origin is
        /// (6,5,5).
        /// </summary>
        private static Frame CreateFrame(Frame principalAxis, Vector offset)
        {
            Matrix mapping = Matrix.CreateMapping(principalAxis);
            mapping = Matrix.CreateTranslation(offset) * mapping;
            Point center = Point.Create(mapping.Translation.X, mapping.Translation.Y, mapping.Translation.Z);
            Direction dir1 = (mapping * Vector.Create(1, 0, 0)).Direction;
            Direction dir2 = (mapping * Vector.Create(0, 1, 0)).Direction;
            return Frame.Create(center, dir1, dir2);
        }

        public MassPropertiesMomentum(MassProperties massProperties, DesignBodyMesh originalDesignBody, DesignBodyMesh duplicatedDesignBody)
            : this(massProperties, originalDesignBody != null ? originalDesignBody.DesignBody : null, duplicatedDesignBody != null ? duplicatedDesignBody.DesignBody : null)
        {
        }


        /// <summary>
        /// Starts from the original body's values and carries the frame to the duplicate's
        /// placement. Mass and principal moments are unchanged, because a rigid move does not alter
        /// them.
        /// </summary>
        public MassPropertiesMomentum(MassProperties massProperties, IDesignBody originalDesignBody, IDesignBody duplicatedDesignBody)
            : this(massProperties)
        {
            // With a null body, the object keeps whatever the chained constructor set from
            // massProperties.
            if (originalDesignBody == null || duplicatedDesignBody == null)
            {
                Logger.Warning(null, "Mass properties of null design bodies may not be calculated. Using zero as mass properties.");
                return;
            }

            Matrix mapping1 = originalDesignBody.TransformToMaster;
            Matrix mapping2 = duplicatedDesignBody.TransformToMaster.Inverse;
            Vector translation = mapping2.Translation - mapping1.Translation;
            // Composite rotation: from the original occurrence to master through mapping1, then
            // from master to the duplicate through the inverse of its transform.
            Matrix rotation = mapping2.Rotation * mapping1.Rotation;

            // Original principal axes
            Point center = this.PrincipalAxis.Origin;
            Vector dirX = this.PrincipalAxis.DirX.UnitVector;
            Vector dirY = this.PrincipalAxis.DirY.UnitVector;
            Vector dirZ = this.PrincipalAxis.DirZ.UnitVector;

            // calculate new translation and rotation
            Vector newDirX = rotation * dirX;
            Vector newDirY = rotation * dirY;
            Vector newDirZ = rotation * dirZ;

            // The origin goes through the same two steps, rotation and then translation of each
            // mapping, so it lands at the duplicate's center of mass.
            Point newCenter = (mapping1.Rotation * center + mapping1.Translation);

            Point newCenter2 = (mapping2.Rotation * newCenter + mapping2.Translation);

            this.PrincipalAxis = Frame.Create(newCenter2, newDirX.Direction, newDirY.Direction);

            // Rebuilt because the frame changed, so CenterOfMass.Translation tracks the new
            // origin.
            this.CenterOfMass = Matrix.CreateMapping(this.PrincipalAxis);
        }
        /// <summary>
        /// A null argument leaves every field at its default, with zero mass.
        /// </summary>
        public MassPropertiesMomentum(MassPropertiesMomentum massProperties)
        {
            if (massProperties != null)
            {
                this.Mass = massProperties.Mass;
                this.PrincipalAxis = massProperties.PrincipalAxis;
                this.PrincipalMoments = massProperties.PrincipalMoments;
                this.CenterOfMass = Matrix.CreateMapping(this.PrincipalAxis);
                this.MassProperties = massProperties.MassProperties;
            }
        }
        #endregion
        #region accessors
        /// <summary>
        /// The underlying MassProperties object
        /// </summary>
        public MassProperties MassProperties { get; private set; }
        /// <summary>
        /// The rollup center of mass
        /// </summary>
        public Matrix CenterOfMass
        {
            get { return m_centerOfMass; }
            private set { m_centerOfMass = value; }
        }
        /// <summary>
        /// The inertia frame
        /// </summary>
        public Frame PrincipalAxis
        {
            get { return m_principalAxis; }
            private set { m_principalAxis = value; }
        }
        /// <summary>
        /// The principal moments of inertia
        /// </summary>
        public Vector PrincipalMoments
        {
            get { return this.m_principalMoments; }
            private set { this.m_principalMoments = value; }
        }

        /// <summary>
        /// Diagonal tensor expressed in the principal frame. Its off-diagonal terms are zero by
        /// definition of that frame.
        /// </summary>
        public MatrixHermitian PrincipalMatrix()
        {
            double[,] data = new double[3, 3];
            data[0, 0] = this.PrincipalMoments[0];
            data[1, 1] = this.PrincipalMoments[1];
            data[2, 2] = this.PrincipalMoments[2];
            return new MatrixHermitian(data);
        }
        /// <summary>
        /// The total mass
        /// </summary>
        public double Mass
        {
            get { return m_mass; }
            private set { m_mass = value; }
        }


        #endregion
        #region methods
        /// <summary>
        /// Returns the inertia tensor for a given coordinate system 
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public double[,] GetInertiaTensor(Frame frame)
        {
            // For the principal frame itself no transform is needed.
            if (frame == this.PrincipalAxis)
            {
                return PrincipalMatrix().Data;
            }
            // Get the translation from the current frame to the desired frame
            Matrix t = Matrix.CreateMapping(frame);
            Matrix t0 = Matrix.CreateMapping(this.PrincipalAxis);
            MatrixHermitian responseMatrix = PrincipalMatrix();
            Matrix frameMatrix = Matrix.CreateMapping(frame);
            Matrix rotationMatrix = frameMatrix.Rotation;
            // Rotation that carries principal-frame coordinates into the target frame's axes.
            Matrix transformation = rotationMatrix.Inverse * t0.Rotation;

            // Perform the coordinate transformation on I0
            MatrixHermitian newInertiaTensor = responseMatrix.RotationTransformation(transformation);



            // Apply the point mass correction formula 
            Vector r = t0.Translation - t.Translation;
            try
            {
                // Expresses the offset from the target origin to the center of mass in the
                // target's axes. If the inverse throws, the error is logged and the world-axis
                // offset is used.
                r = rotationMatrix.Inverse * r;
            }
            catch (ArgumentException e)
            {
                Logger.Error(null, e.Message);
            }

            double r_norm_squared = MatrixHermitian.DotProduct(r, r);
            MatrixHermitian i3 = MatrixHermitian.Identity();

            // Parallel axis rule I = Ic + m(|r|²E − r rᵀ). For m = 2 and r = (1,0,0), Ixx gains 0
            // while Iyy and Izz each gain 2.
            MatrixHermitian tensor = newInertiaTensor + this.Mass * (r_norm_squared * i3 - MatrixHermitian.OuterProduct(r, r));
            tensor.MakeHermitian();
            tensor.Round(15);
            return tensor.Data;
        }
        /// <summary>
        /// Returns the inertia (moment) about an axis 
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        public double GetMoment(Line axis)
        {
            // Only the axis direction is used and its position is ignored, so the result is the
            // moment about a parallel axis through the center of mass.
            Vector direction = axis.Direction.UnitVector;
            Matrix principalFrame = Matrix.CreateMapping(this.PrincipalAxis);
            // Components of the unit direction in the principal frame.
            Vector coord = principalFrame.Inverse * direction;
            // The principal tensor is diagonal, so the moment is Σ nᵢ²Iᵢ. A direction along the
            // principal X axis gives PrincipalMoments.X.
            double denom = coord.X * coord.X * this.PrincipalMoments.X + coord.Y * coord.Y * this.PrincipalMoments.Y + coord.Z * coord.Z * this.PrincipalMoments.Z;
            return denom;
        }
        /// <summary>
        /// Combines two MassPropertiesMomentum objects 
        /// </summary>
        public static MassPropertiesMomentum operator +(MassPropertiesMomentum propsA, MassPropertiesMomentum propsB)
        {

            #region handle nulls
            // A null operand yields the other operand itself, not a copy.
            if (propsA == null)
            {
                return propsB;
            }
            if (propsB == null)
            {
                return propsA;
            }

            #endregion

            // Reclaculate mass

            MassPropertiesMomentum result = new MassPropertiesMomentum();
            result.Mass = propsA.Mass + propsB.Mass;

            // Mass-weighted mean of the centers. Masses 1 at (0,0,0) and 3 at (4,0,0) give (0 +
            // 12) / 4 = 3, so the center is (3,0,0).
            Vector newCenterOfMass = (propsA.Mass * propsA.CenterOfMass.Translation + propsB.Mass * propsB.CenterOfMass.Translation) / (propsA.Mass + propsB.Mass);

            // A world-aligned frame at the combined center, used so that both tensors are
            // expressed about the same point and axes before they are added.
            Frame fixedFrame = Frame.Create(ConversionUtils.ToPoint(newCenterOfMass), Direction.Create(1, 0, 0), Direction.Create(0, 1, 0));


            MatrixHermitian tensorA = new MatrixHermitian(propsA.GetInertiaTensor(fixedFrame));
            MatrixHermitian tensorB = new MatrixHermitian(propsB.GetInertiaTensor(fixedFrame));
            Direction dir1;
            Direction dir2;
            // The sum is decomposed again to recover principal moments and axes. Its boolean
            // result is ignored, so a non-Hermitian sum leaves zero moments and world X and Y
            // axes.
            CalculateEigen(tensorA + tensorB, out result.m_principalMoments, out dir1, out dir2);
            result.PrincipalAxis = Frame.Create(ConversionUtils.ToPoint(newCenterOfMass), dir1, dir2);
            result.CenterOfMass = Matrix.CreateMapping(result.PrincipalAxis);
            return result;
        }
        /// <summary>
        /// Scales a MassPropertiesMomentum objects 
        /// </summary>
        public static MassPropertiesMomentum operator *(double density, MassPropertiesMomentum props)
        {
            // The copy keeps the frame and center unchanged; density scales only the mass and the
            // moments.
            MassPropertiesMomentum newProps = new MassPropertiesMomentum(props);
            newProps.Mass = props.Mass * density;

            // Inertia is linear in mass, so density 2 doubles both the mass and every principal
            // moment.
            newProps.PrincipalMoments = Vector.Create(props.PrincipalMoments[0] * density , props.PrincipalMoments[1] * density, props.PrincipalMoments[2] * density);
            return newProps;
        }
        /// <summary>
        /// Gives the same result as the density-first form.
        /// </summary>
        public static MassPropertiesMomentum operator *(MassPropertiesMomentum props, double density)
        {
            return (density * props);
        }
        #endregion
        // For comparing with  SpaceClaimApi propertie values
        internal bool Equals(Frame principalAxis, Vector principalMoments, double massPropertiesMass)
        {
            // Uses exact equality for the double mass and the == operators of Frame and Vector, so
            // any rounding difference makes the values unequal.
            return massPropertiesMass == this.m_mass && principalAxis == this.m_principalAxis && principalMoments == this.m_principalMoments;
        }

    }
}
