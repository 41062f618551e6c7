using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Text box for the damping of the angular range limit, defaulting to 1e7/3, about 3.33e6.
    /// </summary>
    public class ConstraintAngularRangeDampingTextBox : ConstraintTextBox<ConstraintAngularRangeDampingTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularRangeDamping";
        public ConstraintAngularRangeDampingTextBox() : base(commandName, 1e7/3)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command) {
            base.OnInitialized(command);
            // The shared damping hint is filled with the range label, keeping it consistent with
            // the other damping boxes.
            command.Hint = string.Format(Resources.ConstraintDampingHint, SelsaTo.Properties.Resources.RangeText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new AngularDampingMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }
    }
}
