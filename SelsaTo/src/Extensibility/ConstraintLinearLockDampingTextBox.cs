/*
 * Text box control for linear lock spring damping; ConstraintTextBox receives the command name and
 * a fixed number, and this class adds the hint, the display unit and the allowed range.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearLockDampingTextBox : ConstraintTextBox<ConstraintLinearLockDampingTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearLockDamping";

        public ConstraintLinearLockDampingTextBox() : base(commandName, 3.3333333333333335E+06) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // The base runs first, then the hint is set; the lowercased spring text fills the
            // resource's format placeholder, with casing taken from the current culture.
            command.Hint = string.Format(Properties.Resources.ConstraintDampingHint, Properties.Resources.SpringText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new LinearDampingMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }
    }
}
