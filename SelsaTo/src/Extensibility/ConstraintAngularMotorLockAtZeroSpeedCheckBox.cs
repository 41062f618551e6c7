/*
 * Defines the check box for the angular motor's lock-at-zero-speed option. Its label and hint are
 * read from resources through the functions passed to the base, and the box starts unchecked.
 */
using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;

using SelsaTo.Utils.Physics;

namespace SelsaTo.Extensibility
{
    public class ConstraintAngularMotorLockAtZeroSpeedCheckBox : ConstraintControl<ConstraintAngularMotorLockAtZeroSpeedCheckBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularMotorLockAtZeroSpeed";
        public ConstraintAngularMotorLockAtZeroSpeedCheckBox() :
        base(commandName,
            () => Properties.Resources.SpringAtZeroSpeedLabel,
            () => Properties.Resources.ConstraintMotorLockAtZeroSpeedHint)
        {

        }

        protected override void OnInitialized(SCommand command)
        {
            base.OnInitialized(command);
            // Starts unchecked after the base setup has run.
            command.IsChecked = false;
        }
    }
}
