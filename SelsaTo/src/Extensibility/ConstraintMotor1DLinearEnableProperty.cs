/*
 * Linear variant of the motor enable property, with the linear text and a space before the motor
 * category, and with HasLinearMotor1D and LinearMotorEnabled in place of the generic motor
 * members.
 */
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    class ConstraintMotor1DLinearEnableProperty : ConstraintMotor1DEnableProperty
    {
        public ConstraintMotor1DLinearEnableProperty() :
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
            return wrapper.LinearMotorEnabled;
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.LinearMotorEnabled = value;
        }
    }
}
