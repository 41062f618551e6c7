/*
 * Text box control for the lower end of the linear range; it differs from the maximum range box
 * only in its command name and the negative infinity passed to the base.
 */
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearRangeMinRangeTextBox : ConstraintTextBox<ConstraintLinearRangeMinRangeTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMinRange";

        public ConstraintLinearRangeMinRangeTextBox() : base(commandName, double.NegativeInfinity) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            command.Hint = Properties.Resources.ConstraintPrismaticRangeHint;
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new DistanceMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            // Both range ends return RangeInterval, so one interval governs the minimum and the
            // maximum.
            return Interval.RangeInterval;
        }
    }
}
