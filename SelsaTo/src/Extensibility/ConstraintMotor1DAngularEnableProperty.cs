/*
 * Angular variant of the motor enable property: it puts the angular text and a space before the
 * motor category and sends the condition, the read and the write to the wrapper's angular motor
 * members instead of the generic ones.
 */
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    class ConstraintMotor1DAngularEnableProperty : ConstraintMotor1DEnableProperty
    {
        public ConstraintMotor1DAngularEnableProperty() :
            base(() => SelsaTo.Properties.Resources.AngularPropertyText + " ")
        {
        }

        protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
        {
            // Replaces the base class's HasMotor1D check with HasAngularMotor1D.
            return wrapper.HasAngularMotor1D;
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.AngularMotorEnabled;
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.AngularMotorEnabled = value;
        }
    }
}
