/*
 * Two check boxes for the constraint tool: one enables the joint itself and starts checked, the
 * other enables collision and starts unchecked. Both reuse the ConstraintEnable label text.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Selsato CheckBox
    /// </summary>
    public class ConstraintEnableCheckBox : ConstraintControl<ConstraintEnableCheckBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.ConstraintEnable";
        public ConstraintEnableCheckBox() : base(commandName, () => Properties.Resources.ConstraintEnable, () => string.Format(Properties.Resources.ConstraintEnableHint, Properties.Resources.JointText.ToLower())) { }

        /// <summary>
        /// Does not call base, so ConstraintControl's placeholder hint is not applied here; only
        /// the checked state is set.
        /// </summary>
        protected override void OnInitialized(SpaceClaim.Api.V251.Command command)
        {
            command.IsChecked = true;
        }
    }

    /// <summary>
    /// Selsato CheckBox
    /// </summary>
    public class ConstraintCollisionEnableCheckBox : ConstraintControl<ConstraintCollisionEnableCheckBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.CollisionEnabledCheckBox";
        public ConstraintCollisionEnableCheckBox() : base(commandName, () => Properties.Resources.ConstraintEnable, () => Properties.Resources.ConstraintCollisionEnableHint) { }

        /// <summary>
        /// Also skips base, so only the initial unchecked state is set.
        /// </summary>
        protected override void OnInitialized(SpaceClaim.Api.V251.Command command)
        {
            command.IsChecked = false;
        }
    }
}
