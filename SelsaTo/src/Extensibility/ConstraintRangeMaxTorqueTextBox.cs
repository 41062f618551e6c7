/*
 * Text box control for the maximum torque of the range limit, the torque counterpart of the range
 * max-force box, using TorqueMeasurementUnit and TorqueIntervalMax.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintRangeMaxTorqueTextBox : ConstraintTextBox<ConstraintRangeMaxTorqueTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.MaxRangeTorque";

        /// <summary>
        /// Positive infinity is passed to the base, as for the max-force boxes.
        /// </summary>
        public ConstraintRangeMaxTorqueTextBox() : base(commandName, double.PositiveInfinity) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // The lowercased torque text and max-torque property text fill the two placeholders of
            // the shared max force/torque hint.
            command.Hint = string.Format(Properties.Resources.ConstraintMaxForceTorqueHint, Properties.Resources.TorqueText.ToLower(), Properties.Resources.MaxTorquePropertyText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new TorqueMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.TorqueIntervalMax;
        }
    }
}
