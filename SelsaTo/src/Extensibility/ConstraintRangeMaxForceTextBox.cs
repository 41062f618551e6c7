/*
 * Text box control for the maximum force of the range limit, identical in hint, unit and interval
 * to the linear range max-force box but with its own command name.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintRangeMaxForceTextBox : ConstraintTextBox<ConstraintRangeMaxForceTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.MaxRangeForce";

        public ConstraintRangeMaxForceTextBox() : base(commandName, double.PositiveInfinity) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // The force text and the max-force property text, both lowercased, fill the two hint
            // placeholders.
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
