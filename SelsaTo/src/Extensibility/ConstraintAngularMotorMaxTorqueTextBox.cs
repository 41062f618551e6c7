/*
 * Defines the text box command for the angular motor's maximum torque. It passes 100 to the base,
 * formats the value as torque, and uses the maximum-torque interval. The box can only be edited
 * while ConstraintTool.AngularMotorAutoGenerateTorque is false.
 */
using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    public class ConstraintAngularMotorMaxTorqueTextBox : ConstraintTextBox<ConstraintAngularMotorMaxTorqueTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularMaxMotorTorque";
        /// <summary>
        /// 100 is the value given to the base here, and the minimum box uses -100.
        /// </summary>
        public ConstraintAngularMotorMaxTorqueTextBox() : base(commandName, 100)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command) {
            base.OnInitialized(command);
            // The motor text replaces the spring text used by the lock's torque hints.
            command.Hint = string.Format(Resources.ConstraintMaxForceTorqueHint,
                SelsaTo.Properties.Resources.TorqueText.ToLower(),
                SelsaTo.Properties.Resources.MotorText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new TorqueMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.TorqueIntervalMax;
        }

        /// <summary>
        /// Re-evaluated on each update: the box is enabled exactly when auto-generate torque is
        /// off. For example, when the flag is true, IsEnabled is set to false and the typed limit
        /// cannot be edited.
        /// </summary>
        protected override void OnUpdating(object sender, System.EventArgs e)
        {
            (sender as SCommand).IsEnabled = !ConstraintTool.AngularMotorAutoGenerateTorque;
        }
    }
}
