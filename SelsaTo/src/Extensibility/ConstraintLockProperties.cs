/*
 * Exposes the lock settings of a ConstraintWrapper as editable properties: an enable flag, a lock
 * position and a min/max force pair. Each base class works on the single lock of a
 * one-degree-of-freedom constraint, and its Linear and Angular subclasses pass a text prefix and
 * send reads and writes to the separate linear or angular wrapper members instead. Every category
 * label is built lazily as prefix + ConstraintLockOptions through a Func<string>. The condition
 * methods decide whether a property applies to a given wrapper. The value accessors copy straight
 * to and from wrapper fields.
 */
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Boolean enable switch for the lock; subclasses keep the label logic and only swap which
    /// wrapper members are tested, read and written.
    /// </summary>
    internal class ConstraintLock1DEnableProperty : PropertyUtils.EnableBooleanSimpleProperty<ConstraintWrapper>
    {
        /// <summary>
        /// Passes PropertyUtils.EmptyString() as the prefix supplier, while the Linear and Angular
        /// subclasses pass their own prefix through the other constructor.
        /// </summary>
        public ConstraintLock1DEnableProperty() : this(PropertyUtils.EmptyString())
        {}

        /// <summary>
        /// The category lambda calls type() each time it is evaluated, so the resource text is
        /// looked up on demand rather than at construction; the Linear subclass, for example,
        /// yields LinearPropertyText + " " + ConstraintLockOptions.
        /// </summary>
        public ConstraintLock1DEnableProperty(Func<string> type) : base(() => { return type() + SelsaTo.Properties.Resources.ConstraintLockOptions; })
        {}

        /// <summary>
        /// The property applies only when the wrapper reports a single one-dimensional lock; the
        /// subclasses test HasLinearLock1D or HasAngularLock1D instead.
        /// </summary>
        protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
        {
            return wrapper.HasLock1D;
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.LockEnabled;
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.LockEnabled = value;
        }
    }

    /// <summary>
    /// Variant for constraints with a separate linear lock, backed by LinearLockEnabled instead of
    /// LockEnabled.
    /// </summary>
    internal class ConstraintLock1DLinearEnableProperty : ConstraintLock1DEnableProperty
    {
        /// <summary>
        /// The trailing space keeps the prefix apart from the ConstraintLockOptions text appended
        /// by the base constructor.
        /// </summary>
        public ConstraintLock1DLinearEnableProperty() : base(() => { return SelsaTo.Properties.Resources.LinearPropertyText + " "; })
        {}

        protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
        {
            return wrapper.HasLinearLock1D;
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.LinearLockEnabled;
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.LinearLockEnabled = value;
        }
    }

    /// <summary>
    /// Angular counterpart of the linear variant, backed by the AngularLock members.
    /// </summary>
    internal class ConstraintLock1DAngularEnableProperty : ConstraintLock1DEnableProperty
    {
        public ConstraintLock1DAngularEnableProperty() : base(() => { return SelsaTo.Properties.Resources.AngularPropertyText + " "; })
        {}

        protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
        {
            return wrapper.HasAngularLock1D;
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.AngularLockEnabled;
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.AngularLockEnabled = value;
        }
    }

    /// <summary>
    /// Lock position; the Linear and Angular subclasses inherit GetInterval, so all three share
    /// PositionInterval.
    /// </summary>
    internal class ConstraintLock1DPositionProperty : PropertyUtils.DoubleSimpleProperty<ConstraintWrapper>
    {
        public ConstraintLock1DPositionProperty() : this(PropertyUtils.EmptyString())
        {}

        public ConstraintLock1DPositionProperty(Func<string> type) : base(() => { return type() + SelsaTo.Properties.Resources.ConstraintLockOptions; }, () => { return SelsaTo.Properties.Resources.PositionPropertyText; })
        {}

        protected override Interval GetInterval()
        {
            return Interval.PositionInterval;
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasLock1D;
        }

        /// <summary>
        /// The unit follows the kind of joint: a HINGE lock position is an angle and a PRISMATIC
        /// one a distance, while any other type falls back to the base unit.
        /// </summary>
        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            switch (wrapper.CType)
            {
                case ConstraintWrapper.ConstraintType.HINGE:
                    return new AngleMeasurementUnit(units);
                case ConstraintWrapper.ConstraintType.PRISMATIC:
                    return new DistanceMeasurementUnit(units);
                default:
                    return base.GetDoubleUnit(wrapper, units);
            }
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LockPosition;
        }

        /// <summary>
        /// Stores any value passed in and reports success by returning true.
        /// </summary>
        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.LockPosition = value;
            return true;
        }
    }

    internal class ConstraintLock1DLinearPositionProperty : ConstraintLock1DPositionProperty
    {
        public ConstraintLock1DLinearPositionProperty() : base(() => { return SelsaTo.Properties.Resources.LinearPropertyText + " "; })
        {}

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasLinearLock1D;
        }

        /// <summary>
        /// Fixed to distance whatever CType is, since this property only addresses the linear lock.
        /// </summary>
        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new DistanceMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LinearLockPosition;
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.LinearLockPosition = value;
            return true;
        }
    }

    internal class ConstraintLock1DAngularPositionProperty : ConstraintLock1DPositionProperty
    {
        public ConstraintLock1DAngularPositionProperty() : base(() => { return SelsaTo.Properties.Resources.AngularPropertyText + " "; })
        {}

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasAngularLock1D;
        }

        /// <summary>
        /// Fixed to angle whatever CType is, since this property only addresses the angular lock.
        /// </summary>
        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new AngleMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.AngularLockPosition;
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.AngularLockPosition = value;
            return true;
        }
    }

    /// <summary>
    /// Shared base for the lock force bounds; the min flag given to ForceRangeProperty selects
    /// which bound a concrete instance edits, so the subclasses only supply that flag.
    /// </summary>
    internal abstract class ConstraintLock1DForceProperty : ForceRangeProperty
    {
        public ConstraintLock1DForceProperty(bool min) : this(PropertyUtils.EmptyString(), min)
        {}

        public ConstraintLock1DForceProperty(Func<string> type, bool min) : base(() => { return type() + SelsaTo.Properties.Resources.ConstraintLockOptions; }, min)
        {}

        /// <summary>
        /// Tests the joint type rather than HasLock1D, so a HINGE lock gets no force bound even
        /// though it has a position.
        /// </summary>
        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // Only Linear Locks
            return wrapper.CType == ConstraintWrapper.ConstraintType.PRISMATIC;
        }

        protected override double GetMinDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LockMinForce;
        }

        protected override double GetMaxDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LockMaxForce;
        }

        protected override bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.LockMinForce = value;
            return true;
        }

        protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.LockMaxForce = value;
            return true;
        }
    }

    internal class ConstraintLock1DMinForceProperty : ConstraintLock1DForceProperty
    {
        public ConstraintLock1DMinForceProperty() : base(true)
        {}
    }

    internal class ConstraintLock1DMaxForceProperty : ConstraintLock1DForceProperty
    {
        public ConstraintLock1DMaxForceProperty() : base(false)
        {}
    }
    /// <summary>
    /// Force bounds for the separate linear lock, gated on HasLinearLock1D and backed by the
    /// LinearLockMinForce and LinearLockMaxForce members.
    /// </summary>
    internal abstract class ConstraintLock1DLinearForceProperty : ConstraintLock1DForceProperty
    {
        public ConstraintLock1DLinearForceProperty(bool min) : base(() => { return SelsaTo.Properties.Resources.LinearPropertyText + " "; }, min)
        {}

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasLinearLock1D;
        }

        protected override double GetMinDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LinearLockMinForce;
        }

        protected override double GetMaxDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LinearLockMaxForce;
        }

        protected override bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.LinearLockMinForce = value;
            return true;
        }

        protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.LinearLockMaxForce = value;
            return true;
        }
    }

    internal class ConstraintLock1DLinearMinForceProperty : ConstraintLock1DLinearForceProperty
    {
        public ConstraintLock1DLinearMinForceProperty() : base(true)
        {}
    }

    internal class ConstraintLock1DLinearMaxForceProperty : ConstraintLock1DLinearForceProperty
    {
        public ConstraintLock1DLinearMaxForceProperty() : base(false)
        {}
    }
}
