using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Text box for the damping of a linear range limit; the default is 1e7 / 3, about 3.33e6.
    /// </summary>
    public class ConstraintLinearRangeDampingTextBox : ConstraintTextBox<ConstraintLinearRangeDampingTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.LinearRangeDamping";
        public ConstraintLinearRangeDampingTextBox() : base(commandName, 1e7 / 3)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command) {
            base.OnInitialized(command);
            // The shared damping hint is filled with the lower-case range label, so all damping
            // boxes keep the same wording.
            command.Hint = string.Format(Resources.ConstraintDampingHint, SelsaTo.Properties.Resources.RangeText.ToLower());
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
