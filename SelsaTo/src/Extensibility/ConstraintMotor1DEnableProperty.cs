/*
 * Boolean property for a constraint's generic 1D motor enable flag, gated by HasMotor1D and backed
 * by MotorEnabled; the linear and angular enable classes derive from it.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using System;

namespace SelsaTo.Extensibility
{
    class ConstraintMotor1DEnableProperty : EnableBooleanSimpleProperty<ConstraintWrapper>
    {
        public ConstraintMotor1DEnableProperty() : this(PropertyUtils.EmptyString())
        {
        }

        /// <summary>
        /// The prefix delegate is called inside the category lambda, so for the angular subclass
        /// the category is built as the angular text, a space, then ConstraintMotorOptions.
        /// </summary>
        public ConstraintMotor1DEnableProperty(Func<string> type) :
            base(() => type() + SelsaTo.Properties.Resources.ConstraintMotorOptions)
        {
        }

        protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
        {
            return wrapper.HasMotor1D;
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.MotorEnabled;
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.MotorEnabled = value;
        }
    }
}
