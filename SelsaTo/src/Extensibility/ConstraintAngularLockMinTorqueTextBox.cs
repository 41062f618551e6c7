/*
 * Defines the text box command for the angular lock's minimum torque, mirroring the maximum box.
 * It gives the base negative infinity, torque formatting, and the minimum-torque interval. The
 * hint fills the min force/torque format with the lower-cased torque and spring texts.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;
using System.Diagnostics.CodeAnalysis;

namespace SelsaTo.Extensibility
{
    public class ConstraintAngularLockMinTorqueTextBox : ConstraintTextBox<ConstraintAngularLockMinTorqueTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularMinLockTorque";
        /// <summary>
        /// Negative infinity is the value handed to the base constructor and pairs with positive
        /// infinity in the maximum box.
        /// </summary>
        public ConstraintAngularLockMinTorqueTextBox() : base(commandName, Double.NegativeInfinity)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command) {
            base.OnInitialized(command);
            command.Hint = string.Format(Resources.ConstraintMinForceTorqueHint,
                SelsaTo.Properties.Resources.TorqueText.ToLower(),
                SelsaTo.Properties.Resources.SpringText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new TorqueMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            // The minimum-torque interval is also returned by the motor minimum torque box.
            return Interval.TorqueIntervalMin;
        }
    }
}
