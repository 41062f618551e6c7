using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Text box for the damping of the angular lock, defaulting to 1e7/3, about 3.33e6.
    /// </summary>
    public class ConstraintAngularLockDampingTextBox : ConstraintTextBox<ConstraintAngularLockDampingTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularLockDamping";
        public ConstraintAngularLockDampingTextBox() : base(commandName, 1e7/3)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command)
        {
            base.OnInitialized(command);
            // The shared damping hint is filled with the spring label, matching the lock's other
            // boxes.
            command.Hint = string.Format(Resources.ConstraintDampingHint, SelsaTo.Properties.Resources.SpringText.ToLower());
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
