/*
 * Check box that enables the linear lock spring; ConstraintControl gets the command name plus two
 * delegates for label and hint, and initialization leaves it unchecked.
 */
using System;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using Point = System.Drawing.Point;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearLockEnableCheckBox : ConstraintControl<ConstraintLinearLockEnableCheckBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearLockEnable";

        /// <summary>
        /// The label and hint are lambdas, so the resource strings are read when the base invokes
        /// them, not when this object is built.
        /// </summary>
        public ConstraintLinearLockEnableCheckBox() : base(commandName, () => Properties.Resources.ConstraintEnable,
                          () => string.Format(Properties.Resources.ConstraintEnableHint, Properties.Resources.SpringText.ToLower())) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            command.IsChecked = false;
        }
    }
}
