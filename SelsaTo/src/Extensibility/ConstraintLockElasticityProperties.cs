/*
 * Maps a constraint's six lock stiffness values, three translational and three rotational, onto
 * per-axis properties in the elasticity group. Each abstract base holds the shared interval, unit
 * and visibility test, plus a switch on m_index that picks the X, Y or Z field on the wrapper. The
 * small subclasses only fix the axis through their constructor, and the Z subclasses narrow
 * visibility further for the types that move freely along or about Z. Setters reject non-positive
 * stiffness before touching the wrapper. An axis outside X, Y and Z reads as NaN and fails on
 * write.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using static SelsaTo.PropertyUtils;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Base class for the X, Y and Z lock stiffness values on translation; this does not depend on
    /// automatic damping.
    /// </summary>
    internal abstract class ConstraintLockElasticityTranslationProperty : DoubleArraySimpleProperty<ConstraintWrapper>
    {
        /// <summary>
        /// The label joins the translation text with the axis name from interpolating the enum, so
        /// CartesianIndex.X gives the translation text followed by X.
        /// </summary>
        public ConstraintLockElasticityTranslationProperty(CartesianIndex index) : base(() => Properties.Resources.Elasticity,
                                                                                        index,
                                                                                        () => $"{Properties.Resources.TranslationPropertyText} {index}")
        {}

        #region Implementing Abstract Methods

        /// <summary>
        /// All six stiffness entries use the elasticity interval, the same one the Distance spring
        /// stiffness uses.
        /// </summary>
        protected override Interval GetInterval()
        {
            return Interval.ElasticityInterval;
        }

        /// <summary>
        /// The base condition is combined with AND, so either test alone is enough to hide the
        /// entry.
        /// </summary>
        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // Distance constraints edit their Z stiffness through the spring elasticity property
            // instead.
            return base.GetDoubleConditionValue(wrapper, dos) && wrapper.CType != (int)ConstraintType.Distance;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            // Translational stiffness uses a linear unit, and the rotational base below uses an
            // angular one.
            return new LinearElasticityMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            // m_index selects the wrapper field; for the Y subclass this returns
            // LockElasticityYTranslation.
            switch (m_index)
            {
                case CartesianIndex.X:
                    return wrapper.LockElasticityXTranslation;
                case CartesianIndex.Y:
                    return wrapper.LockElasticityYTranslation;
                case CartesianIndex.Z:
                    return wrapper.LockElasticityZTranslation;
                default:
                    // An index outside X, Y and Z returns NaN instead of throwing.
                    return double.NaN;
            }
        }

        /// <summary>
        /// For example, 0 or -5 returns false before the switch, so nothing is written, while 250
        /// on the X subclass sets LockElasticityXTranslation and returns true.
        /// </summary>
        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // Zero or negative stiffness is rejected and the stored value stays unchanged.
            if (value <= 0)
            {
                return false;
            }

            switch (m_index)
            {
                case CartesianIndex.X:
                    wrapper.LockElasticityXTranslation = value;
                    break;
                case CartesianIndex.Y:
                    wrapper.LockElasticityYTranslation = value;
                    break;
                case CartesianIndex.Z:
                    wrapper.LockElasticityZTranslation = value;
                    break;
                default:
                    // A positive value with an unknown axis stores nothing and reports failure.
                    return false;
            }
            return true;
        }
        #endregion
    }

    /// <summary>
    /// This subclass only fixes the axis; all reading, writing and visibility come from the base.
    /// </summary>
    internal class ConstraintLockElasticityXTranslationProperty : ConstraintLockElasticityTranslationProperty
    {
        public ConstraintLockElasticityXTranslationProperty() : base(CartesianIndex.X)
        {}
    }

    internal class ConstraintLockElasticityYTranslationProperty : ConstraintLockElasticityTranslationProperty
    {
        public ConstraintLockElasticityYTranslationProperty() : base(CartesianIndex.Y)
        {}
    }

    /// <summary>
    /// Z translation stiffness is hidden for Prismatic and Cylindrical constraints, which slide
    /// freely along Z.
    /// </summary>
    internal class ConstraintLockElasticityZTranslationProperty : ConstraintLockElasticityTranslationProperty
    {
        public ConstraintLockElasticityZTranslationProperty() : base(CartesianIndex.Z)
        {}

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // The type checks run first with short-circuit AND, so the base is consulted only for
            // types other than Prismatic and Cylindrical; a Distance constraint is then still
            // hidden by the base.
            return wrapper.CType != (int) ConstraintType.Prismatic && wrapper.CType != (int)ConstraintType.Cylindrical && base.GetDoubleConditionValue(wrapper, dos);
        }
    }

    /// <summary>
    /// Base class for the X, Y and Z lock stiffness values on rotation.
    /// </summary>
    internal abstract class ConstraintLockElasticityRotationProperty : DoubleArraySimpleProperty<ConstraintWrapper>
    {
        public ConstraintLockElasticityRotationProperty(CartesianIndex index) : base(() => Properties.Resources.Elasticity,
                                                                                     index,
                                                                                     () => $"{Properties.Resources.RotationPropertyText} {index}")
        {}

        #region Implementing Abstract Methods

        protected override Interval GetInterval()
        {
            return Interval.ElasticityInterval;
        }

        /// <summary>
        /// Unlike the translation base, this does not call base.GetDoubleConditionValue, so only
        /// the constraint type decides visibility here.
        /// </summary>
        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // Cable and Distance constraints have no rotational lock, so all three entries are
            // hidden.
            return wrapper.CType != (int)ConstraintType.Cable && wrapper.CType != (int)ConstraintType.Distance;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            // Rotational stiffness uses an angular unit, unlike the linear unit of the translation
            // entries.
            return new AngularElasticityMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            switch (m_index)
            {
                case CartesianIndex.X:
                    return wrapper.LockElasticityXRotation;
                case CartesianIndex.Y:
                    return wrapper.LockElasticityYRotation;
                case CartesianIndex.Z:
                    return wrapper.LockElasticityZRotation;
                default:
                    // NaN marks an axis outside X, Y and Z, as in the translation switch.
                    return double.NaN;
            }
        }

        /// <summary>
        /// The same rule as for translation applies: non-positive values are refused before the
        /// axis switch, and the stored value stays as it was.
        /// </summary>
        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // Zero or negative rotational stiffness is rejected.
            if (value <= 0)
            {
                return false;
            }

            switch (m_index)
            {
                case CartesianIndex.X:
                    wrapper.LockElasticityXRotation = value;
                    break;
                case CartesianIndex.Y:
                    wrapper.LockElasticityYRotation = value;
                    break;
                case CartesianIndex.Z:
                    wrapper.LockElasticityZRotation = value;
                    break;
                default:
                    // An unknown axis stores nothing and returns false even for a valid positive
                    // value.
                    return false;
            }
            return true;
        }
        #endregion
    }

    internal class ConstraintLockElasticityXRotationProperty : ConstraintLockElasticityRotationProperty
    {
        public ConstraintLockElasticityXRotationProperty() : base(CartesianIndex.X)
        {}
    }

    internal class ConstraintLockElasticityYRotationProperty : ConstraintLockElasticityRotationProperty
    {
        public ConstraintLockElasticityYRotationProperty() : base(CartesianIndex.Y)
        {}
    }

    /// <summary>
    /// Z rotation stiffness is hidden for Hinge and Cylindrical constraints, which rotate freely
    /// about Z.
    /// </summary>
    internal class ConstraintLockElasticityZRotationProperty : ConstraintLockElasticityRotationProperty
    {
        public ConstraintLockElasticityZRotationProperty() : base(CartesianIndex.Z)
        {}

        /// <summary>
        /// A Hinge shows X and Y rotation stiffness but not Z. A Cylindrical hides Z here and also
        /// Z translation in its translation subclass, leaving both of its free motions without a
        /// lock stiffness entry.
        /// </summary>
        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return (wrapper.CType != (int) ConstraintType.Hinge && wrapper.CType != (int) ConstraintType.Cylindrical && base.GetDoubleConditionValue(wrapper, dos));
        }
    }
}
