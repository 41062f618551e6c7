/*
 * Exposes the one-dimensional motor settings of a ConstraintWrapper as properties: a torque
 * min/max range, elasticity, damping, gamepad button and axis indices, and read-only current force
 * and torque values. Most settings have a base class for the single motor and Linear and Angular
 * subclasses that add a text prefix to the ConstraintMotorOptions category and redirect to the
 * separate linear or angular wrapper members. The setters reject invalid input by returning false
 * without touching the wrapper: elasticity must be positive, and gamepad indices must not be
 * negative. The current-value readouts record at construction whether a prefix was supplied and
 * use that flag to choose which wrapper flags gate them.
 */
using SpaceClaim.Api.V251;
using System;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Shared base for the motor torque bounds; the min flag selects which bound an instance edits,
    /// and the concrete subclasses only supply that flag.
    /// </summary>
    internal abstract class ConstraintMotor1DTorqueProperty : TorqueRangeProperty
    {
        public ConstraintMotor1DTorqueProperty(bool min) : this(PropertyUtils.EmptyString(), min)
        {}

        public ConstraintMotor1DTorqueProperty(Func<string> type, bool min) : base(() => { return type() + SelsaTo.Properties.Resources.ConstraintMotorOptions; }, min)
        {}

        /// <summary>
        /// Torque applies only to HINGE joints, mirroring the lock force bounds, which apply only
        /// to PRISMATIC ones.
        /// </summary>
        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.CType == ConstraintWrapper.ConstraintType.HINGE;
        }

        protected override double GetMinDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.MotorMinForce;
        }

        protected override double GetMaxDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.MotorMaxForce;
        }

        protected override bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.MotorMinForce = value;
            return true;
        }

        protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.MotorMaxForce = value;
            return true;
        }
    }

    internal class ConstraintMotor1DMinTorqueProperty : ConstraintMotor1DTorqueProperty
    {
        public ConstraintMotor1DMinTorqueProperty() : base(true)
        {}
    }

    internal class ConstraintMotor1DMaxTorqueProperty : ConstraintMotor1DTorqueProperty
    {
        public ConstraintMotor1DMaxTorqueProperty() : base(false)
        {}
    }

    /// <summary>
    /// Torque bounds for the separate angular motor, gated on HasAngularMotor1D and backed by the
    /// AngularMotorMinForce and AngularMotorMaxForce members.
    /// </summary>
    internal abstract class ConstraintMotor1DAngularTorqueProperty : ConstraintMotor1DTorqueProperty
    {
        public ConstraintMotor1DAngularTorqueProperty(bool min) : base(() => { return SelsaTo.Properties.Resources.AngularPropertyText + " "; }, min)
        {}

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasAngularMotor1D;
        }

        protected override double GetMinDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.AngularMotorMinForce;
        }

        protected override double GetMaxDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.AngularMotorMaxForce;
        }

        protected override bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.AngularMotorMinForce = value;
            return true;
        }

        protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.AngularMotorMaxForce = value;
            return true;
        }
    }

    internal class ConstraintMotor1DAngularMinTorqueProperty : ConstraintMotor1DAngularTorqueProperty
    {
        public ConstraintMotor1DAngularMinTorqueProperty() : base(true)
        {}
    }

    internal class ConstraintMotor1DAngularMaxTorqueProperty : ConstraintMotor1DAngularTorqueProperty
    {
        public ConstraintMotor1DAngularMaxTorqueProperty() : base(false)
        {}
    }

    /// <summary>
    /// Motor elasticity, limited by ElasticityInterval; the Linear and Angular subclasses inherit
    /// this interval.
    /// </summary>
    internal class ConstraintMotor1DElasticityProperty : PropertyUtils.DoubleSimpleProperty<ConstraintWrapper>
    {
        public ConstraintMotor1DElasticityProperty() : this(PropertyUtils.EmptyString())
        {}

        public ConstraintMotor1DElasticityProperty(Func<string> type) : base(() => { return type() + SelsaTo.Properties.Resources.ConstraintMotorOptions; }, () => { return SelsaTo.Properties.Resources.ElasticityPropertyText; })
        {}

        protected override Utils.Physics.Interval GetInterval()
        {
            return Utils.Physics.Interval.ElasticityInterval;
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasMotor1D;
        }

        /// <summary>
        /// The unit follows the joint: HINGE uses angular elasticity, PRISMATIC uses linear
        /// elasticity, and any other type uses the base unit.
        /// </summary>
        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            switch (wrapper.CType)
            {
                case ConstraintWrapper.ConstraintType.HINGE:
                    return new AngularElasticityMeasurementUnit(units);
                case ConstraintWrapper.ConstraintType.PRISMATIC:
                    return new LinearElasticityMeasurementUnit(units);
                default:
                    return base.GetDoubleUnit(wrapper, units);
            }
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.MotorElasticity;
        }

        /// <summary>
        /// Returning false leaves the stored elasticity unchanged; for example, 0 or -1 is refused
        /// while 0.5 is stored.
        /// </summary>
        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            if (value <= 0)
                return false;
            wrapper.MotorElasticity = value;
            return true;
        }
    }

    internal class ConstraintMotor1DLinearElasticityProperty : ConstraintMotor1DElasticityProperty
    {
        public ConstraintMotor1DLinearElasticityProperty() : base(() => { return SelsaTo.Properties.Resources.LinearPropertyText + " "; })
        {}

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasLinearMotor1D;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new LinearElasticityMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LinearMotorElasticity;
        }

        /// <summary>
        /// Same positivity rule as the base setter, applied to the linear motor member.
        /// </summary>
        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            if (value <= 0)
                return false;
            wrapper.LinearMotorElasticity = value;
            return true;
        }
    }

    internal class ConstraintMotor1DAngularElasticityProperty : ConstraintMotor1DElasticityProperty
    {
        public ConstraintMotor1DAngularElasticityProperty() : base(() => { return SelsaTo.Properties.Resources.AngularPropertyText + " "; })
        {}

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasAngularMotor1D;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new AngularElasticityMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.AngularMotorElasticity;
        }

        /// <summary>
        /// Same positivity rule as the base setter, applied to the angular motor member.
        /// </summary>
        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            if (value <= 0)
                return false;
            wrapper.AngularMotorElasticity = value;
            return true;
        }
    }

    /// <summary>
    /// Motor damping, limited by DampingInterval, with a unit chosen per joint type in the same way
    /// as elasticity.
    /// </summary>
    internal class ConstraintMotor1DDampingProperty : PropertyUtils.DoubleSimpleProperty<ConstraintWrapper>
    {
        public ConstraintMotor1DDampingProperty() : this(PropertyUtils.EmptyString())
        {
        }

        public ConstraintMotor1DDampingProperty(Func<string> type) : base(() => { return type() + SelsaTo.Properties.Resources.ConstraintMotorOptions; }, () => { return SelsaTo.Properties.Resources.DampingPropertyText; })
        {
        }

        protected override Utils.Physics.Interval GetInterval()
        {
            return Utils.Physics.Interval.DampingInterval;
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasMotor1D;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            switch (wrapper.CType)
            {
                case ConstraintWrapper.ConstraintType.HINGE:
                    return new AngularDampingMeasurementUnit(units);
                case ConstraintWrapper.ConstraintType.PRISMATIC:
                    return new LinearDampingMeasurementUnit(units);
                default:
                    return base.GetDoubleUnit(wrapper, units);
            }
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.MotorDamping;
        }

        /// <summary>
        /// Unlike the elasticity setter, this one has no check of its own and stores the value
        /// given.
        /// </summary>
        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.MotorDamping = value;
            return true;
        }
    }

    internal class ConstraintMotor1DLinearDampingProperty : ConstraintMotor1DDampingProperty
    {
        public ConstraintMotor1DLinearDampingProperty() : base(() => { return SelsaTo.Properties.Resources.LinearPropertyText + " "; })
        {}

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasLinearMotor1D;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new LinearDampingMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LinearMotorDamping;
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.LinearMotorDamping = value;
            return true;
        }
    }

    internal class ConstraintMotor1DAngularDampingProperty : ConstraintMotor1DDampingProperty
    {
        public ConstraintMotor1DAngularDampingProperty() : base(() => { return SelsaTo.Properties.Resources.AngularPropertyText + " "; })
        {}

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasAngularMotor1D;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new AngularDampingMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.AngularMotorDamping;
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.AngularMotorDamping = value;
            return true;
        }
    }

    /// <summary>
    /// Read-only readout of the motor's current force, shown only while the relevant motor is
    /// enabled.
    /// </summary>
    internal class ConstraintMotor1DCurrentForceProperty : PropertyUtils.DoubleReadOnlyProperty<ConstraintWrapper>
    {
        private bool m_isCylindrical;

        public ConstraintMotor1DCurrentForceProperty() : this(PropertyUtils.EmptyString())
        {}

        public ConstraintMotor1DCurrentForceProperty(Func<string> type) : base(() => { return type() + SelsaTo.Properties.Resources.ConstraintMotorOptions; }, () => { return SelsaTo.Properties.Resources.CurrentConstraintForceText + " "; })
        {
            // Evaluates type() once here and is true only for a non-null supplier yielding
            // non-empty text, as with the Linear subclass passing LinearPropertyText + " ".
            m_isCylindrical = type != null && type().Length > 0;
        }

        /// <summary>
        /// A prefixed instance follows the linear motor of a combined constraint; an unprefixed one
        /// needs a single motor that is linear and enabled. Both cases read CurrentMotorForce,
        /// because the Linear subclass does not override GetDoubleValue.
        /// </summary>
        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper)
        {
            // Only if enabled //
            if (m_isCylindrical)
                return wrapper.HasLinearMotor1D && wrapper.LinearMotorEnabledWithAttribute;
            return wrapper.HasMotor1D && wrapper.IsLinear && wrapper.MotorEnabledWithAttribute;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new ForceMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.CurrentMotorForce;
        }
    }

    /// <summary>
    /// Read-only readout of the motor's current torque.
    /// </summary>
    internal class ConstraintMotor1DCurrentTorqueProperty : PropertyUtils.DoubleReadOnlyProperty<ConstraintWrapper>
    {
        /// <summary>
        /// Protected so the angular subclass can read the flag and invert the base gating.
        /// </summary>
        protected bool m_isCylindrical;

        public ConstraintMotor1DCurrentTorqueProperty() : this(PropertyUtils.EmptyString())
        {}

        public ConstraintMotor1DCurrentTorqueProperty(Func<string> type) : base(() => { return type() + SelsaTo.Properties.Resources.ConstraintMotorOptions; }, () => { return SelsaTo.Properties.Resources.CurrentConstraintTorqueText + " "; })
        {
            m_isCylindrical = type != null && type().Length > 0;
        }

        /// <summary>
        /// Applies only to an unprefixed instance whose single motor is not linear and is enabled,
        /// so together with the force readout IsLinear picks exactly one of the two.
        /// </summary>
        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper)
        {
            // Only if enabled //
            return !m_isCylindrical && wrapper.HasMotor1D && !wrapper.IsLinear && wrapper.MotorEnabledWithAttribute;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new TorqueMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.CurrentMotorTorque;
        }
    }

    internal class ConstraintMotor1DLinearCurrentForceProperty : ConstraintMotor1DCurrentForceProperty
    {
        public ConstraintMotor1DLinearCurrentForceProperty() : base(() => { return SelsaTo.Properties.Resources.LinearPropertyText + " "; })
        {}
    }

    internal class ConstraintMotor1DAngularCurrentTorqueProperty : ConstraintMotor1DCurrentTorqueProperty
    {
        public ConstraintMotor1DAngularCurrentTorqueProperty() : base(() => { return SelsaTo.Properties.Resources.AngularPropertyText + " "; })
        {}

        /// <summary>
        /// Requires the prefix flag that the base condition rejects, and gates on the angular motor
        /// instead; the value still comes from CurrentMotorTorque.
        /// </summary>
        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper)
        {
            // Only if enabled //
            return m_isCylindrical && wrapper.HasAngularMotor1D && wrapper.AngularMotorEnabledWithAttribute;
        }
    }

    /// <summary>
    /// Gamepad button index for the motor.
    /// </summary>
    internal class ConstraintMotor1DGamepadButtonProperty : PropertyUtils.IntSimpleProperty<ConstraintWrapper>
    {
        /// <summary>
        /// Unlike the other parameterless constructors, this one builds the category from
        /// ConstraintMotorOptions directly instead of chaining with PropertyUtils.EmptyString().
        /// </summary>
        public ConstraintMotor1DGamepadButtonProperty() : base(() => { return SelsaTo.Properties.Resources.ConstraintMotorOptions; }, () => { return SelsaTo.Properties.Resources.MotorGamepadButtonPropertyText; })
        {}

        public ConstraintMotor1DGamepadButtonProperty(Func<string> type) : base(() => { return type() + SelsaTo.Properties.Resources.ConstraintMotorOptions; }, () => { return SelsaTo.Properties.Resources.MotorGamepadButtonPropertyText; })
        {}

        protected override bool GetIntConditionValue(ConstraintWrapper wrapper)
        {
            return wrapper.HasMotor1D;
        }

        protected override int GetIntValue(ConstraintWrapper wrapper)
        {
            return wrapper.MotorGamepadButton;
        }

        /// <summary>
        /// Negative indices are refused and leave the wrapper unchanged; 0 and above are stored, so
        /// -1 returns false while 3 is saved.
        /// </summary>
        protected override bool SetIntValue(ConstraintWrapper wrapper, int value)
        {
            if (value < 0)
                return false;
            wrapper.MotorGamepadButton = value;
            return true;
        }
    }

    internal class ConstraintMotor1DLinearGamepadButtonProperty : ConstraintMotor1DGamepadButtonProperty
    {
        public ConstraintMotor1DLinearGamepadButtonProperty() : base(() => { return SelsaTo.Properties.Resources.LinearPropertyText + " "; })
        {}

        protected override bool GetIntConditionValue(ConstraintWrapper wrapper)
        {
            return wrapper.HasLinearMotor1D;
        }

        protected override int GetIntValue(ConstraintWrapper wrapper)
        {
            return wrapper.LinearMotorGamepadButton;
        }

        protected override bool SetIntValue(ConstraintWrapper wrapper, int value)
        {
            if (value < 0)
                return false;
            wrapper.LinearMotorGamepadButton = value;
            return true;
        }
    }

    internal class ConstraintMotor1DAngularGamepadButtonProperty : ConstraintMotor1DGamepadButtonProperty
    {
        public ConstraintMotor1DAngularGamepadButtonProperty() : base(() => { return SelsaTo.Properties.Resources.AngularPropertyText + " "; })
        {}

        protected override bool GetIntConditionValue(ConstraintWrapper wrapper)
        {
            return wrapper.HasAngularMotor1D;
        }

        protected override int GetIntValue(ConstraintWrapper wrapper)
        {
            return wrapper.AngularMotorGamepadButton;
        }

        protected override bool SetIntValue(ConstraintWrapper wrapper, int value)
        {
            if (value < 0)
                return false;
            wrapper.AngularMotorGamepadButton = value;
            return true;
        }
    }

    /// <summary>
    /// Gamepad axis index for the motor, with the same non-negative rule as the button index.
    /// </summary>
    internal class ConstraintMotor1DGamepadAxisProperty : PropertyUtils.IntSimpleProperty<ConstraintWrapper>
    {
        public ConstraintMotor1DGamepadAxisProperty() : this(PropertyUtils.EmptyString())
        {}

        public ConstraintMotor1DGamepadAxisProperty(Func<string> type) : base(() => { return type() + SelsaTo.Properties.Resources.ConstraintMotorOptions; }, () => { return SelsaTo.Properties.Resources.MotorGamepadAxisPropertyText; })
        {}

        protected override bool GetIntConditionValue(ConstraintWrapper wrapper)
        {
            return wrapper.HasMotor1D;
        }

        protected override int GetIntValue(ConstraintWrapper wrapper)
        {
            return wrapper.MotorGamepadAxis;
        }

        /// <summary>
        /// Negative axis indices return false without a write; the Linear and Angular overrides
        /// repeat this check for their own members.
        /// </summary>
        protected override bool SetIntValue(ConstraintWrapper wrapper, int value)
        {
            if (value < 0)
                return false;
            wrapper.MotorGamepadAxis = value;
            return true;
        }
    }

    internal class ConstraintMotor1DLinearGamepadAxisProperty : ConstraintMotor1DGamepadAxisProperty
    {
        public ConstraintMotor1DLinearGamepadAxisProperty() : base(() => { return SelsaTo.Properties.Resources.LinearPropertyText + " "; })
        {}

        protected override bool GetIntConditionValue(ConstraintWrapper wrapper)
        {
            return wrapper.HasLinearMotor1D;
        }

        protected override int GetIntValue(ConstraintWrapper wrapper)
        {
            return wrapper.LinearMotorGamepadAxis;
        }

        protected override bool SetIntValue(ConstraintWrapper wrapper, int value)
        {
            if (value < 0)
                return false;
            wrapper.LinearMotorGamepadAxis = value;
            return true;
        }
    }

    internal class ConstraintMotor1DAngularGamepadAxisProperty : ConstraintMotor1DGamepadAxisProperty
    {
        public ConstraintMotor1DAngularGamepadAxisProperty() : base(() => { return SelsaTo.Properties.Resources.AngularPropertyText + " "; })
        {}

        protected override bool GetIntConditionValue(ConstraintWrapper wrapper)
        {
            return wrapper.HasAngularMotor1D;
        }

        protected override int GetIntValue(ConstraintWrapper wrapper)
        {
            return wrapper.AngularMotorGamepadAxis;
        }

        protected override bool SetIntValue(ConstraintWrapper wrapper, int value)
        {
            if (value < 0)
                return false;
            wrapper.AngularMotorGamepadAxis = value;
            return true;
        }
    }
}
