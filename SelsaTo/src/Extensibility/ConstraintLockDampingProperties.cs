/*
 * Provides per-axis damping editors for constraint locks, split into a translation family and a
 * rotation family. Each family is an abstract class keyed by a CartesianIndex, with one small
 * subclass per axis. The index passed by the subclass constructor sets the label and selects which
 * of the wrapper's three damping fields the getter and setter use. The conditions of both families
 * are false for distance constraints and whenever the simulation calculates damping automatically,
 * and the Z subclasses narrow them further by constraint type. The setters refuse values at or
 * below zero.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using static SelsaTo.PropertyUtils;

namespace SelsaTo.Extensibility
{
    internal abstract class ConstraintLockDampingTranslationProperty : DoubleArraySimpleProperty<ConstraintWrapper>
    {
        /// <summary>
        /// The group label is the damping text, and the display name is the translation text
        /// followed by the axis name; for example, index Y gives the translation text followed by "
        /// Y".
        /// </summary>
        public ConstraintLockDampingTranslationProperty(CartesianIndex index) : base(() => Properties.Resources.DampingPropertyText,
                                                                                     index,
                                                                                     () => $"{Properties.Resources.TranslationPropertyText} {index}")
        {}

        #region Implementing Abstract Methods

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // Distance constraints are excluded because ConstraintDistanceDampingProperty already
            // edits LockDampingZTranslation for them. Automatic damping also makes the condition
            // false, as does a false result from the base condition.
            return base.GetDoubleConditionValue(wrapper, dos) && wrapper.CType != (int)ConstraintType.Distance && !dos.SimWrapper.CalculateDampingAutomatically;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new LinearDampingMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            switch (m_index)
            {
                case CartesianIndex.X:
                    return wrapper.LockDampingXTranslation;
                case CartesianIndex.Y:
                    return wrapper.LockDampingYTranslation;
                case CartesianIndex.Z:
                    return wrapper.LockDampingZTranslation;
                default:
                    // An index other than X, Y or Z yields NaN rather than a field value.
                    return double.NaN;
            }
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // Values at or below zero are refused before the axis is examined. For example, 0
            // returns false and no field changes, while 0.3 with index Y writes
            // LockDampingYTranslation.
            if (value <= 0)
            {
                return false;
            }

            switch (m_index)
            {
                case CartesianIndex.X:
                    wrapper.LockDampingXTranslation = value;
                    break;
                case CartesianIndex.Y:
                    wrapper.LockDampingYTranslation = value;
                    break;
                case CartesianIndex.Z:
                    wrapper.LockDampingZTranslation = value;
                    break;
                default:
                    // For an unknown index, nothing is written and false is returned.
                    return false;
            }
            return true;
        }
        #endregion
    }

    internal class ConstraintLockDampingXTranslationProperty : ConstraintLockDampingTranslationProperty
    {
        public ConstraintLockDampingXTranslationProperty() : base(CartesianIndex.X)
        { }
    }

    internal class ConstraintLockDampingYTranslationProperty : ConstraintLockDampingTranslationProperty
    {
        public ConstraintLockDampingYTranslationProperty() : base(CartesianIndex.Y)
        { }
    }

    internal class ConstraintLockDampingZTranslationProperty : ConstraintLockDampingTranslationProperty
    {
        public ConstraintLockDampingZTranslationProperty() : base(CartesianIndex.Z)
        { }

        /// <summary>
        /// Z translation damping is additionally unavailable for prismatic and cylindrical
        /// constraints, the same types for which the linear position property is shown.
        /// </summary>
        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.CType != (int)ConstraintType.Prismatic && wrapper.CType != (int)ConstraintType.Cylindrical && base.GetDoubleConditionValue(wrapper, dos);
        }
    }

    internal abstract class ConstraintLockDampingRotationProperty : DoubleArraySimpleProperty<ConstraintWrapper>
    {
        public ConstraintLockDampingRotationProperty(CartesianIndex index) : base(() => Properties.Resources.DampingPropertyText,
                                                                                  index,
                                                                                  () => $"{Properties.Resources.RotationPropertyText} {index}")
        { }

        #region Implementing Abstract Methods

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // Unlike the translation family, this condition does not consult the base class
            // condition. It is false for cable and distance constraints and whenever damping is
            // calculated automatically.
            return wrapper.CType != (int)ConstraintType.Cable && wrapper.CType != (int)ConstraintType.Distance && !dos.SimWrapper.CalculateDampingAutomatically;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new AngularDampingMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            switch (m_index)
            {
                case CartesianIndex.X:
                    return wrapper.LockDampingXRotation;
                case CartesianIndex.Y:
                    return wrapper.LockDampingYRotation;
                case CartesianIndex.Z:
                    return wrapper.LockDampingZRotation;
                default:
                    return double.NaN;
            }
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // Same rule as the translation setter: zero or negative damping returns false and
            // leaves all three rotation fields untouched.
            if (value <= 0)
            {
                return false;
            }

            switch (m_index)
            {
                case CartesianIndex.X:
                    wrapper.LockDampingXRotation = value;
                    break;
                case CartesianIndex.Y:
                    wrapper.LockDampingYRotation = value;
                    break;
                case CartesianIndex.Z:
                    wrapper.LockDampingZRotation = value;
                    break;
                default:
                    return false;
            }
            return true;
        }
        #endregion
    }

    internal class ConstraintLockDampingXRotationProperty : ConstraintLockDampingRotationProperty
    {
        public ConstraintLockDampingXRotationProperty() : base(CartesianIndex.X)
        { }
    }

    internal class ConstraintLockDampingYRotationProperty : ConstraintLockDampingRotationProperty
    {
        public ConstraintLockDampingYRotationProperty() : base(CartesianIndex.Y)
        { }
    }

    internal class ConstraintLockDampingZRotationProperty : ConstraintLockDampingRotationProperty
    {
        public ConstraintLockDampingZRotationProperty() : base(CartesianIndex.Z)
        { }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // Z rotation damping additionally drops out for hinge and cylindrical constraints. For
            // a hinge, the condition is false here even though X and Y rotation stay available
            // when the shared rotation rules pass.
            return (wrapper.CType != (int) ConstraintType.Hinge && wrapper.CType != (int) ConstraintType.Cylindrical && base.GetDoubleConditionValue(wrapper, dos));
        }
    }
}
