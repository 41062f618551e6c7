/*
 * Defines the check box for the angular motor's auto-generate torque option. Its label and hint
 * come straight from resources, passed as functions, and the box starts checked.
 */
using SpaceClaim.Api.V251;

using SelsaTo.Properties;

using SCommand = SpaceClaim.Api.V251.Command;


namespace SelsaTo.Extensibility
{
    public class ConstraintAngularMotorAutoGenerateTorqueCheckBox : ConstraintControl<ConstraintAngularMotorAutoGenerateTorqueCheckBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularMotorAutoGenerateTorque";
        public ConstraintAngularMotorAutoGenerateTorqueCheckBox() :
        base(commandName,
            () => Resources.MotorAutoGenerateTorqueText,
            () => Resources.MotorAutoGenerateTorqueHint)
        {
        }

        protected override void OnInitialized(SCommand command)
        {
            base.OnInitialized(command);
            // Starts checked, unlike the enable and lock-at-zero-speed check boxes, which start
            // unchecked.
            command.IsChecked = true;
        }
    }
}
