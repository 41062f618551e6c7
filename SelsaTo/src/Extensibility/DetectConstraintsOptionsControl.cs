/*
 * Defines four text box commands for the constraint-detection tool's tolerances, each taking its
 * starting value from a DetectConstraintsTool constant. The diameter difference, axial distance
 * and cylinder overlap boxes show percentages and share the overlap interval. The angle box shows
 * an angle limited to the half-circle interval.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Properties;
using SelsaTo.Utils.Physics;
using static SelsaTo.OptionUtils;


namespace SelsaTo.Extensibility
{
    public class MaxDiameterDifferenceTextBox : DynamicsTextBox<MaxDiameterDifferenceTextBox>
    {
        const string commandName = "SelsaTo.DetectConstraintsTool.MaxDiameterDifference";
        /// <summary>
        /// The value passed to the base is the tool's default diameter-difference factor.
        /// </summary>
        public MaxDiameterDifferenceTextBox() : base(commandName, DetectConstraintsTool.DEFAULT_MAX_DIAMETER_DIFFERENCE_FACTOR)
        {
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            // The axial distance box also passes false here; only the cylinder overlap box passes
            // true.
            return new PercentMeasurementUnit(units, false);
        }

        protected override Interval GetInterval()
        {
            // Shares the overlap interval with the two boxes below.
            return Interval.OverlapInterval;
        }
    }

    public class MaxAxialDistanceTextBox : DynamicsTextBox<MaxAxialDistanceTextBox>
    {
        const string commandName = "SelsaTo.DetectConstraintsTool.MaxAxialDistance";
        public MaxAxialDistanceTextBox() : base(commandName, DetectConstraintsTool.DEFAULT_MAX_AXIAL_DISTANCE_FACTOR)
        {
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new PercentMeasurementUnit(units, false);
        }

        protected override Interval GetInterval()
        {
            return Interval.OverlapInterval;
        }
    }

    public class MinCylinderOverlapTextBox : DynamicsTextBox<MinCylinderOverlapTextBox>
    {
        const string commandName = "SelsaTo.DetectConstraintsTool.MinCylinderOverlap";
        /// <summary>
        /// The value passed to the base is the tool's default minimum cylinder overlap factor.
        /// </summary>
        public MinCylinderOverlapTextBox() : base(commandName, DetectConstraintsTool.DEFAULT_MIN_CYLINDER_OVERLAP_FACTOR)
        {
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            // This box differs from the two above only in passing true to the percent unit.
            return new PercentMeasurementUnit(units, true);
        }

        protected override Interval GetInterval()
        {
            return Interval.OverlapInterval;
        }
    }

    public class MaxAngleTextBox : DynamicsTextBox<MaxAngleTextBox>
    {
        const string commandName = "SelsaTo.DetectConstraintsTool.MaxAngle";
        public MaxAngleTextBox() : base(commandName, DetectConstraintsTool.DEFAULT_MAX_ANGLE)
        {
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            // Angle formatting replaces percent, so the value follows the angle units passed in.
            return new AngleMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            // The half-circle interval replaces the overlap interval used by the other three
            // boxes.
            return Interval.HalfCircleInterval;
        }
    }
}
