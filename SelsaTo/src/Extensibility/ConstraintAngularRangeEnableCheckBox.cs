/*
 * Defines the enable check box for the angular range. It uses the shared enable label, and its
 * hint fills the enable-hint format with the lower-cased range text; both are passed to the base
 * as functions.
 */
using System;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;

using SelsaTo.Properties;

using SelsaTo.Utils.Physics;

namespace SelsaTo.Extensibility
{
    public class ConstraintAngularRangeEnableCheckBox : ConstraintControl<ConstraintAngularRangeEnableCheckBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularRangeEnable";
        public ConstraintAngularRangeEnableCheckBox() :
        base(commandName,
            () => Resources.ConstraintEnable,
            () => string.Format(Resources.ConstraintEnableHint, SelsaTo.Properties.Resources.RangeText.ToLower()))
        {

        }

        protected override void OnInitialized(SCommand command)
        {
            base.OnInitialized(command);
            // Starts unchecked after the base setup.
            command.IsChecked = false;
        }
    }
}
