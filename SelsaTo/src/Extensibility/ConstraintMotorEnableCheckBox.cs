/*
 * Check box that enables the motor. It starts unchecked, and its hint is formatted from the
 * lower-cased motor text.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251.Extensibility;


namespace SelsaTo.Extensibility
{
    public class ConstraintMotorEnableCheckBox : ConstraintControl<ConstraintMotorEnableCheckBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.MotorEnable";
        public ConstraintMotorEnableCheckBox() : base(commandName, () => Properties.Resources.ConstraintEnable, () => string.Format(Properties.Resources.ConstraintEnableHint, Properties.Resources.MotorText.ToLower())) { }

        protected override void OnInitialized(SpaceClaim.Api.V251.Command command)
        {
            // Calls base, which sets ConstraintControl's placeholder hint, before setting the
            // unchecked state.
            base.OnInitialized(command);
            command.IsChecked = false;
        }
    }

}
