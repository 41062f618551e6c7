/*
 * Text box for the motor's target speed within VelocityInterval. Its units are angular for a hinge
 * and linear for a prismatic constraint.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintMotorSpeedTextBox : ConstraintTextBox<ConstraintMotorSpeedTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.MotorSpeed";
        /// <summary>
        /// The start value is fixed when the instance is constructed: Math.PI (about 3.1416) if the
        /// default type is hinge at that moment, otherwise 0.1. Later type changes do not alter it.
        /// </summary>
        public ConstraintMotorSpeedTextBox() : base(commandName, ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE ? Math.PI : 0.1) { }

        protected override void OnInitialized(Command command)
        {
            // Base first, because its placeholder hint would otherwise replace the speed hint.
            base.OnInitialized(command);
            command.Hint = string.Format(Properties.Resources.ConstraintSpeedHint, Properties.Resources.MotorText.ToLower());
        }

        public override INumericPresentation NumericPresentation(SpaceClaim.Api.V251.Units units)
        {
            // Hinge gives angular speed units, prismatic gives linear speed units, and any other
            // type gives null.
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE)
            {
                return new AngularSpeedMeasurementUnit(units);
            }
            else if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.PRISMATIC)
            {
                return new LinearSpeedMeasurementUnit(units);
            }
            return null;
        }

        protected override Interval GetInterval()
        {
            return Interval.VelocityInterval;
        }
    }
}
