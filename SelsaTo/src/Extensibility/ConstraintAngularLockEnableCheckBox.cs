/*
 * Defines the enable check box for the angular lock. It gives the base its command name, a label
 * from the shared enable resource, and a hint that fills the enable-hint format with the
 * lower-cased spring text, all passed as functions.
 */
using System;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    public class ConstraintAngularLockEnableCheckBox : ConstraintControl<ConstraintAngularLockEnableCheckBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularLockEnable";
        public ConstraintAngularLockEnableCheckBox() :
        base(commandName,
            () => Resources.ConstraintEnable,
            () => string.Format(Resources.ConstraintEnableHint, SelsaTo.Properties.Resources.SpringText.ToLower()))
        {

        }

        protected override void OnInitialized(SCommand command)
        {
            base.OnInitialized(command);
            // The base setup runs first, then the box is set to start unchecked.
            command.IsChecked = false;
        }
    }
}
