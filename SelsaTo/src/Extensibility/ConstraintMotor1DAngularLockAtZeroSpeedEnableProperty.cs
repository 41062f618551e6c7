/*
 * Angular variant of the lock-at-zero-speed property, with the angular text and a space before the
 * motor category, HasAngularMotor1D as the condition and AngularMotorLockAtZeroSpeed as the value.
 */
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    class ConstraintMotor1DAngularLockAtZeroSpeedEnableProperty : ConstraintMotor1DLockAtZeroSpeedEnableProperty
    {
        public ConstraintMotor1DAngularLockAtZeroSpeedEnableProperty() :
            base(() => SelsaTo.Properties.Resources.AngularPropertyText + " ")
        {
        }

        protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
        {
            // The label stays the base's SpringAtZeroSpeedLabel; only the category prefix and the
            // wrapper members change.
            return wrapper.HasAngularMotor1D;
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.AngularMotorLockAtZeroSpeed;
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.AngularMotorLockAtZeroSpeed = value;
        }
    }
}
