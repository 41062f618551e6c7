/*
 * Linear variant of the lock-at-zero-speed property, with the linear text and a space before the
 * motor category, HasLinearMotor1D as the condition and LinearMotorLockAtZeroSpeed as the value.
 */
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    class ConstraintMotor1DLinearLockAtZeroSpeedEnableProperty : ConstraintMotor1DLockAtZeroSpeedEnableProperty
    {
        public ConstraintMotor1DLinearLockAtZeroSpeedEnableProperty() :
            base(() => SelsaTo.Properties.Resources.LinearPropertyText + " ")
        {
        }

        protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
        {
            // Replaces the base class's HasMotor1D check with HasLinearMotor1D.
            return wrapper.HasLinearMotor1D;
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.LinearMotorLockAtZeroSpeed;
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.LinearMotorLockAtZeroSpeed = value;
        }
    }
}
