/*
 * Motor speed properties for constraints: a generic class plus linear and angular subclasses, each
 * reading and writing a wrapper speed within VelocityInterval. The generic class chooses its
 * display unit from the constraint type. Each subclass fixes its unit and uses its own has-motor
 * condition and speed member. Every setter writes the value, then calls DoCommit(true), then
 * returns true.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Extensibility;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;

namespace SelsaTo.Extensibility
{
    class ConstraintMotor1DSpeedProperty : DoubleSimpleProperty<ConstraintWrapper>
    {
        public ConstraintMotor1DSpeedProperty() : this(PropertyUtils.EmptyString())
        {
        }

        /// <summary>
        /// The category is the prefix delegate's text followed by ConstraintMotorOptions, and the
        /// label is SimulationSpeedPropertyText for all three classes.
        /// </summary>
        public ConstraintMotor1DSpeedProperty(Func<string> type) :
            base(() => type() + SelsaTo.Properties.Resources.ConstraintMotorOptions,
                 () => SelsaTo.Properties.Resources.SimulationSpeedPropertyText)
        {
        }

        protected override Interval GetInterval()
        {
            return Interval.VelocityInterval;
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasMotor1D;
        }

        /// <summary>
        /// A HINGE constraint shows the speed in angular units and a PRISMATIC one in linear units;
        /// any other type falls back to the base class's unit.
        /// </summary>
        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            switch (wrapper.CType)
            {
                case ConstraintWrapper.ConstraintType.HINGE:
                    return new AngularSpeedMeasurementUnit(units);
                case ConstraintWrapper.ConstraintType.PRISMATIC:
                    return new LinearSpeedMeasurementUnit(units);
                default:
                    return base.GetDoubleUnit(wrapper, units);
            }
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.MotorSpeed;
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.MotorSpeed = value;
            // The commit follows the assignment, so the new speed is committed at once, whereas
            // the force and enable setters only assign.
            wrapper.DoCommit(true);
            return true;
        }

        
    }

    class ConstraintMotor1DLinearSpeedProperty : ConstraintMotor1DSpeedProperty
    {
        public ConstraintMotor1DLinearSpeedProperty() :
            base(() => SelsaTo.Properties.Resources.LinearPropertyText + " ")
        {
        }

        /// <summary>
        /// Gated by HasLinearMotor1D instead of HasMotor1D.
        /// </summary>
        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.HasLinearMotor1D;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            // Always linear, whatever CType is, because the value is the linear motor's speed.
            return new LinearSpeedMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LinearMotorSpeed;
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // Writes LinearMotorSpeed and commits, in the same order as the generic setter.
            wrapper.LinearMotorSpeed = value;
            wrapper.DoCommit(true);
            return true;
        }
    }

    class ConstraintMotor1DAngularSpeedProperty : ConstraintMotor1DSpeedProperty
    {
        public ConstraintMotor1DAngularSpeedProperty() :
            base(() => SelsaTo.Properties.Resources.AngularPropertyText + " ")
        {
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // Gated by HasAngularMotor1D instead of HasMotor1D.
            return wrapper.HasAngularMotor1D;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            // Always angular, whatever CType is, because the value is the angular motor's speed.
            return new AngularSpeedMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.AngularMotorSpeed;
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // Writes AngularMotorSpeed and commits, in the same order as the generic setter.
            wrapper.AngularMotorSpeed = value;
            wrapper.DoCommit(true);
            return true;
        }
    }
}
