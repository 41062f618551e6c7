/*
 * Text box control for linear motor damping; it matches the lock damping box except that the hint
 * names the motor rather than the spring.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearMotorDampingTextBox : ConstraintTextBox<ConstraintLinearMotorDampingTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMotorDamping";

        public ConstraintLinearMotorDampingTextBox() : base(commandName, 3.3333333333333335E+06) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // The lowercased motor text fills the single placeholder of the shared damping hint
            // resource.
            command.Hint = string.Format(Properties.Resources.ConstraintDampingHint, Properties.Resources.MotorText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new LinearDampingMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            // DampingInterval is the same Interval member that the lock and range damping boxes
            // return.
            return Interval.DampingInterval;
        }
    }
}
