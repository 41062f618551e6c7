/*
 * Defines the enable check box for the angular motor. It uses the shared enable label, and its
 * hint fills the enable-hint format with the lower-cased motor text; both are passed to the base
 * as functions.
 */
using System;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;

using SelsaTo.Properties;

using SelsaTo.Utils.Physics;

namespace SelsaTo.Extensibility
{
    public class ConstraintAngularMotorEnableCheckBox : ConstraintControl<ConstraintAngularMotorEnableCheckBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularMotorEnable";
        public ConstraintAngularMotorEnableCheckBox() :
        base(commandName,
            () => Resources.ConstraintEnable,
            () => string.Format(Resources.ConstraintEnableHint, SelsaTo.Properties.Resources.MotorText.ToLower()))
        {

        }

        protected override void OnInitialized(SCommand command)
        {
            base.OnInitialized(command);
            // Each time the command initializes, the box is reset to unchecked after the base
            // setup.
            command.IsChecked = false;
        }
    }
}
