/*
 * Check box for the motor's lock-at-zero-speed option, starting unchecked and carrying a
 * motor-specific hint.
 */
using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251.Extensibility;


namespace SelsaTo.Extensibility
{
    public class ConstraintMotorLockAtZeroSpeedCheckBox : ConstraintControl<ConstraintMotorLockAtZeroSpeedCheckBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.MotorLockAtZeroSpeed";
        public ConstraintMotorLockAtZeroSpeedCheckBox() : base(commandName,
            () => Properties.Resources.SpringAtZeroSpeedLabel, // Same label text as in the spring window
            () => Properties.Resources.ConstraintMotorLockAtZeroSpeedHint) { }

        protected override void OnInitialized(SpaceClaim.Api.V251.Command command)
        {
            // Base runs first and applies the placeholder hint; only the checked state is set
            // afterwards.
            base.OnInitialized(command);
            command.IsChecked = false;
        }
    }

}
