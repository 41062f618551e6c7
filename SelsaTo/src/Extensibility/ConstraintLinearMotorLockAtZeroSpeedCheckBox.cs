/*
 * Check box for locking the linear motor at zero speed; it uses the spring-at-zero-speed label and
 * the motor lock hint, both unformatted, and starts unchecked.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using Point = System.Drawing.Point;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearMotorLockAtZeroSpeedCheckBox : ConstraintControl<ConstraintLinearMotorLockAtZeroSpeedCheckBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMotorLockAtZeroSpeed";
        public ConstraintLinearMotorLockAtZeroSpeedCheckBox() : base(commandName, () => Properties.Resources.SpringAtZeroSpeedLabel,
                          () => Properties.Resources.ConstraintMotorLockAtZeroSpeedHint) { }
        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // Unchecked is applied only after the base has initialized the command.
            command.IsChecked = false;
        }
    }
}
