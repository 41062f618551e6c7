/*
 * Min and max force limits for the linear 1D motor. The abstract class puts the linear text and a
 * space before the motor category and points the condition and all four accessors at the wrapper's
 * linear motor members. The two concrete classes differ only in the min flag they pass up.
 */
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility
{
    abstract class ConstraintMotor1DLinearForceProperty : ConstraintMotor1DForceProperty
    {
        public ConstraintMotor1DLinearForceProperty(bool min) :
            base(() => SelsaTo.Properties.Resources.LinearPropertyText + " ", min)
        {
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // Replaces the parent's PRISMATIC type check with HasLinearMotor1D.
            return wrapper.HasLinearMotor1D;
        }

        protected override double GetMinDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LinearMotorMinForce;
        }

        protected override double GetMaxDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LinearMotorMaxForce;
        }

        protected override bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // Like the parent, these setters return true after assigning and do not commit.
            wrapper.LinearMotorMinForce = value;
            return true;
        }

        protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.LinearMotorMaxForce = value;
            return true;
        }
    }

    class ConstraintMotor1DLinearMinForceProperty : ConstraintMotor1DLinearForceProperty
    {
        public ConstraintMotor1DLinearMinForceProperty() :
            base(true)
        {
        }
    }

    class ConstraintMotor1DLinearMaxForceProperty : ConstraintMotor1DLinearForceProperty
    {
        public ConstraintMotor1DLinearMaxForceProperty() :
            base(false)
        {
        }
    }
}
