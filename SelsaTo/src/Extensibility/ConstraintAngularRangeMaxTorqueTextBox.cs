/*
 * Defines the text box command for the angular range's maximum torque. It gives the base positive
 * infinity, torque formatting, and the maximum-torque interval. Its hint fills the max
 * force/torque format with the torque text and the max-torque property text instead of a spring or
 * motor text.
 */
using System;

using SelsaTo.Properties;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;

namespace SelsaTo.Extensibility
{
    public class ConstraintAngularRangeMaxTorqueTextBox : ConstraintTextBox<ConstraintAngularRangeMaxTorqueTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularMaxRangeTorque";
        /// <summary>
        /// Positive infinity is handed to the base constructor, matching the angular lock's maximum
        /// torque box.
        /// </summary>
        public ConstraintAngularRangeMaxTorqueTextBox() : base(commandName, Double.PositiveInfinity)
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
                SelsaTo.Properties.Resources.MaxTorquePropertyText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            // Presents the value as a torque in the given units.
            return new TorqueMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            // This is the same maximum-torque interval used by the lock and motor maximum torque
            // boxes.
            return Interval.TorqueIntervalMax;
        }
    }
}
