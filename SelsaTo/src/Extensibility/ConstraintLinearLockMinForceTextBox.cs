/*
 * Text box control for the lower force limit of the linear lock spring, paired with the
 * maximum-force box but using Interval.ForceIntervalMin.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearLockMinForceTextBox : ConstraintTextBox<ConstraintLinearLockMinForceTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMinLockForce";

        /// <summary>
        /// Negative infinity is passed to the base, mirroring the positive infinity of the
        /// maximum-force box.
        /// </summary>
        public ConstraintLinearLockMinForceTextBox() : base(commandName, double.NegativeInfinity) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // Same two-placeholder hint format as the maximum box, filled with the force text and
            // then the spring text.
            command.Hint = string.Format(Properties.Resources.ConstraintMinForceTorqueHint, Properties.Resources.ForceText.ToLower(), Properties.Resources.SpringText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new ForceMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.ForceIntervalMin;
        }
    }
}
