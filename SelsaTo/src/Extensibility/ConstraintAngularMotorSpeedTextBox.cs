using System;
using System.Diagnostics.CodeAnalysis;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Text box for the target speed of the angular motor. The default is Math.PI, which is half a
    /// turn per second if the stored unit is radians.
    /// </summary>
    public class ConstraintAngularMotorSpeedTextBox : ConstraintTextBox<ConstraintAngularMotorSpeedTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularMotorSpeed";
        public ConstraintAngularMotorSpeedTextBox() : base(commandName, Math.PI)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command) {
            base.OnInitialized(command);
            // The hint is filled with the lower-case motor label, so the shared speed text names
            // the motor.
            command.Hint = string.Format(Resources.ConstraintSpeedHint, SelsaTo.Properties.Resources.MotorText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new AngularSpeedMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.VelocityInterval;
        }
    }
}
