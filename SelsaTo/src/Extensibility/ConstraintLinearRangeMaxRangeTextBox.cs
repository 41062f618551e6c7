/*
 * Text box control for the upper end of the linear range, shown as a distance and bounded by
 * Interval.RangeInterval.
 */
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearRangeMaxRangeTextBox : ConstraintTextBox<ConstraintLinearRangeMaxRangeTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMaxRange";

        public ConstraintLinearRangeMaxRangeTextBox() : base(commandName, double.PositiveInfinity) { }


        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // The hint is the prismatic range resource used as is, identical to the one in the
            // minimum range box.
            command.Hint = Properties.Resources.ConstraintPrismaticRangeHint;
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new DistanceMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.RangeInterval;
        }
    }
}
