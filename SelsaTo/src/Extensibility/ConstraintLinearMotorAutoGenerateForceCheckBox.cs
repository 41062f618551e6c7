/*
 * Check box for automatic force generation on the linear motor; unlike the enable boxes it starts
 * checked, and its hint is a plain resource string with no formatting.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using Point = System.Drawing.Point;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearMotorAutoGenerateForceCheckBox : ConstraintControl<ConstraintLinearMotorAutoGenerateForceCheckBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMotorAutoGenerateForce";

        public ConstraintLinearMotorAutoGenerateForceCheckBox() : base(commandName, () => Properties.Resources.MotorAutoGenerateForceText,
                          () => Properties.Resources.MotorAutoGenerateForceHint) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // Checked is set after base initialization, so it overrides whatever state the base
            // leaves.
            command.IsChecked = true;
        }
    }
}
