/*
 * Text box control for the maximum force of the linear range limit, shown in force units and
 * bounded by ForceIntervalMax.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearRangeMaxForceTextBox : ConstraintTextBox<ConstraintLinearRangeMaxForceTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMaxRangeForce";
        /// <summary>
        /// Positive infinity is passed to the base, as in the other maximum force boxes except the
        /// motor one, which passes 100.
        /// </summary>
        public ConstraintLinearRangeMaxForceTextBox() : base(commandName, double.PositiveInfinity) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // The second placeholder gets the lowercased max-force property text rather than a
            // spring or motor word.
            command.Hint = string.Format(Properties.Resources.ConstraintMaxForceTorqueHint, Properties.Resources.ForceText.ToLower(), Properties.Resources.MaxForcePropertyText.ToLower());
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
