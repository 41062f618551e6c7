/*
 * Defines the text box command for the angular lock's maximum torque. It gives the base its
 * command name and positive infinity, torque formatting in the current units, and the
 * maximum-torque interval. The hint fills the shared max force/torque format with the lower-cased
 * torque and spring texts.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;
using System.Diagnostics.CodeAnalysis;

namespace SelsaTo.Extensibility
{
    public class ConstraintAngularLockMaxTorqueTextBox : ConstraintTextBox<ConstraintAngularLockMaxTorqueTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularMaxLockTorque";
        /// <summary>
        /// Positive infinity is the value handed to the base constructor, where the matching
        /// minimum box passes negative infinity.
        /// </summary>
        public ConstraintAngularLockMaxTorqueTextBox() : base(commandName, Double.PositiveInfinity)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command) {
            base.OnInitialized(command);
            command.Hint = string.Format(Resources.ConstraintMaxForceTorqueHint,
                SelsaTo.Properties.Resources.TorqueText.ToLower(),
                SelsaTo.Properties.Resources.SpringText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            // Presents the value as a torque in the units the caller passes in.
            return new TorqueMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            // This interval is the one the base class gets for this box, and it is also used by
            // the motor and range maximum torque boxes.
            return Interval.TorqueIntervalMax;
        }
    }
}
