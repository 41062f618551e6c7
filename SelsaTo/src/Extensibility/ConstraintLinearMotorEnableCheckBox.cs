/*
 * Check box that enables the linear motor, initialized unchecked; its hint formats the enable
 * resource with the lowercased motor text.
 */
using System;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using Point = System.Drawing.Point;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearMotorEnableCheckBox : ConstraintControl<ConstraintLinearMotorEnableCheckBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMotorEnable";

        public ConstraintLinearMotorEnableCheckBox() : base(commandName, () => Properties.Resources.ConstraintEnable,
                          () => string.Format(Properties.Resources.ConstraintEnableHint, Properties.Resources.MotorText.ToLower())) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // Unchecked after base initialization, matching the other enable boxes.
            command.IsChecked = false;
        }
    }
}
