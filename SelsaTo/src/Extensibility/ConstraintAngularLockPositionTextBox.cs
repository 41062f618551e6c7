/*
 * Defines the text box command for the angular lock's target position. It passes zero to the base,
 * formats the value as an angle in the current units, and limits it with the position interval.
 * The hint combines the lower-cased angle-property and motor texts.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    public class ConstraintAngularLockPositionTextBox : ConstraintTextBox<ConstraintAngularLockPositionTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularLockPosition";
        /// <summary>
        /// Zero is the value handed to the base constructor for this box.
        /// </summary>
        public ConstraintAngularLockPositionTextBox() : base(commandName, 0)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command) {
            base.OnInitialized(command);
            command.Hint = string.Format(Resources.ConstraintPositionHint,
                SelsaTo.Properties.Resources.AnglePropertyText.ToLower(),
                SelsaTo.Properties.Resources.MotorText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            // Angle formatting makes the value follow whatever angle units are passed in.
            return new AngleMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            // The position interval applies here; the range boxes use the separate range interval.
            return Interval.PositionInterval;
        }
    }
}
