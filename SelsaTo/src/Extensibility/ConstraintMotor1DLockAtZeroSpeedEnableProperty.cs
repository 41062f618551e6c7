/*
 * Boolean property for the generic 1D motor's lock-at-zero-speed flag, labelled
 * SpringAtZeroSpeedLabel and gated by HasMotor1D; the linear and angular variants derive from it
 * and replace the condition and accessors.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using System;

namespace SelsaTo.Extensibility
{
    class ConstraintMotor1DLockAtZeroSpeedEnableProperty : BooleanSimpleProperty<ConstraintWrapper>
    {
        public ConstraintMotor1DLockAtZeroSpeedEnableProperty() : this(PropertyUtils.EmptyString())
        {
        }

        /// <summary>
        /// Unlike the enable properties, this derives from BooleanSimpleProperty and passes its own
        /// label delegate as well as the category.
        /// </summary>
        public ConstraintMotor1DLockAtZeroSpeedEnableProperty(Func<string> type) :
            base(() => type() + SelsaTo.Properties.Resources.ConstraintMotorOptions, () => SelsaTo.Properties.Resources.SpringAtZeroSpeedLabel)
        {
        }

        protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
        {
            return wrapper.HasMotor1D;
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.MotorLockAtZeroSpeed;
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.MotorLockAtZeroSpeed = value;
        }
    }
}
