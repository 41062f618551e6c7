/*
 * Force limit properties for a constraint's generic 1D motor. The abstract class supplies both min
 * and max accessors on MotorMinForce and MotorMaxForce. The two concrete classes differ only in
 * the flag they pass to ForceRangeProperty, and the linear force classes derive from the abstract
 * one and override its members.
 */
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;

namespace SelsaTo.Extensibility
{
    abstract class ConstraintMotor1DForceProperty : ForceRangeProperty
    {
        public ConstraintMotor1DForceProperty(bool min) : this(PropertyUtils.EmptyString(), min)
        {
        }

        public ConstraintMotor1DForceProperty(Func<string> type, bool min) :
            base(() => type() + SelsaTo.Properties.Resources.ConstraintMotorOptions, min)
        {
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // The condition checks whether the constraint type is PRISMATIC, rather than calling
            // HasMotor1D as the enable and speed properties do.
            return wrapper.CType == ConstraintWrapper.ConstraintType.PRISMATIC;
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
            // Assigns the wrapper value and reports success without calling DoCommit, unlike the
            // speed setters.
            wrapper.MotorMinForce = value;
            return true;
        }

        protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.MotorMaxForce = value;
            return true;
        }
    }

    /// <summary>
    /// Passes true, selecting the minimum side through the base's min flag.
    /// </summary>
    class ConstraintMotor1DMinForceProperty : ConstraintMotor1DForceProperty
    {
        public ConstraintMotor1DMinForceProperty() :
            base(true)
        {
        }
    }

    /// <summary>
    /// Passes false, selecting the maximum side.
    /// </summary>
    class ConstraintMotor1DMaxForceProperty : ConstraintMotor1DForceProperty
    {
        public ConstraintMotor1DMaxForceProperty() :
            base(false)
        {
        }
    }
}
