/*
 * Text box control for linear motor speed, presented through a linear speed unit and ranged by
 * Interval.VelocityInterval.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearMotorSpeedTextBox : ConstraintTextBox<ConstraintLinearMotorSpeedTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMotorSpeed";

        public ConstraintLinearMotorSpeedTextBox() : base(commandName, 0.1) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // The speed hint takes the lowercased motor text as its only argument.
            command.Hint = string.Format(Properties.Resources.ConstraintSpeedHint, Properties.Resources.MotorText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            // Each call builds a fresh LinearSpeedMeasurementUnit for the units it is given.
            return new LinearSpeedMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.VelocityInterval;
        }
    }
}
