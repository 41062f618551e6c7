/*
 * Check box that enables the spring. It starts unchecked, and its hint is formatted from the
 * lower-cased spring text.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251.Extensibility;


namespace SelsaTo.Extensibility
{
    public class ConstraintLockEnableCheckBox : ConstraintControl<ConstraintLockEnableCheckBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LockEnable";
        public ConstraintLockEnableCheckBox() : base(commandName, () => Properties.Resources.ConstraintEnable, () => string.Format(Properties.Resources.ConstraintEnableHint, Properties.Resources.SpringText.ToLower())) { }

        protected override void OnInitialized(SpaceClaim.Api.V251.Command command)
        {
            // Calls base, which sets ConstraintControl's placeholder hint, before setting the
            // unchecked state.
            base.OnInitialized(command);
            command.IsChecked = false;
        }
    }

}
