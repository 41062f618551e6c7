/*
 * Defines the text box command for the angular motor's minimum torque, mirroring the maximum box.
 * It passes -100 to the base, formats the value as torque, and uses the minimum-torque interval.
 * It is disabled whenever ConstraintTool.AngularMotorAutoGenerateTorque is true.
 */
using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;

using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    public class ConstraintAngularMotorMinTorqueTextBox : ConstraintTextBox<ConstraintAngularMotorMinTorqueTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularMinMotorTorque";
        /// <summary>
        /// -100 is the value given to the base and is symmetric with the maximum box's 100.
        /// </summary>
        public ConstraintAngularMotorMinTorqueTextBox() : base(commandName, -100)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command) {
            base.OnInitialized(command);
            command.Hint = string.Format(Resources.ConstraintMinForceTorqueHint,
                SelsaTo.Properties.Resources.TorqueText.ToLower(),
                SelsaTo.Properties.Resources.MotorText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new TorqueMeasurementUnit(units);
        }

        /// <summary>
        /// Uses the same rule as the maximum box, so both torque limits are enabled or disabled
        /// together by the one flag.
        /// </summary>
        protected override void OnUpdating(object sender, System.EventArgs e)
        {
            (sender as SCommand).IsEnabled = !ConstraintTool.AngularMotorAutoGenerateTorque;
        }

        protected override Interval GetInterval()
        {
            // The minimum-torque interval is shared with the angular lock's minimum torque box.
            return Interval.TorqueIntervalMin;
        }
    }
}
