/*
 * Numeric text box for the spring's damping, starting at 1e7 / 3 (about 3.33e6) and bounded by the
 * damping interval, with units that follow the default constraint type.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLockDampingTextBox : ConstraintTextBox<ConstraintLockDampingTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LockDamping";
        public ConstraintLockDampingTextBox() : base(commandName, 1e7 / 3) { }

        protected override void OnInitialized(Command command)
        {
            // Base comes first, because its placeholder hint would otherwise replace the damping
            // hint set next.
            base.OnInitialized(command);
            command.Hint = string.Format(Properties.Resources.ConstraintDampingHint, Properties.Resources.SpringText.ToLower());
        }

        public override INumericPresentation NumericPresentation(SpaceClaim.Api.V251.Units units)
        {
            // Hinge gives angular damping units, prismatic gives linear damping units, and any
            // other type gets null.
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE)
            {
                return new AngularDampingMeasurementUnit(units);
            }
            else if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.PRISMATIC)
            {
                return new LinearDampingMeasurementUnit(units);
            }
            return null;
        }

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }
    }
}
