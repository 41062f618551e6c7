/*
 * Text box control for the upper force limit of the linear lock spring, shown in force units and
 * bounded by Interval.ForceIntervalMax.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearLockMaxForceTextBox : ConstraintTextBox<ConstraintLinearLockMaxForceTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMaxLockForce";

        /// <summary>
        /// The base receives positive infinity here, the counterpart of the negative infinity used
        /// by the minimum-force box.
        /// </summary>
        public ConstraintLinearLockMaxForceTextBox() : base(commandName, double.PositiveInfinity) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // The format takes two placeholders: the lowercased force text first and the
            // lowercased spring text second.
            command.Hint = string.Format(Properties.Resources.ConstraintMaxForceTorqueHint, Properties.Resources.ForceText.ToLower(), Properties.Resources.SpringText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new ForceMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.ForceIntervalMax;
        }
    }
}
