/*
 * Text box control for the lower range limit, mirroring the maximum range box, with negative
 * infinity passed to the base.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintRangeMinRangeTextBox : ConstraintTextBox<ConstraintRangeMinRangeTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.MinRange";

        public ConstraintRangeMinRangeTextBox() : base(commandName, double.NegativeInfinity) { }

        /// <summary>
        /// On each update the base runs first and then the hint is chosen: HINGE gets the hinge
        /// range hint, and every other type gets the prismatic one.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
            base.OnUpdating(sender, e);
            Command.Hint = ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE
                               ? Properties.Resources.ConstraintHingeRangeHint
                               : Properties.Resources.ConstraintPrismaticRangeHint;
        }

        /// <summary>
        /// For a HINGE default, input is shown as an angle; for PRISMATIC, as a distance; any other
        /// type yields null.
        /// </summary>
        public override INumericPresentation NumericPresentation(Units units)
        {
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE) return new AngleMeasurementUnit(units);
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.PRISMATIC) return new DistanceMeasurementUnit(units);
            return null;
        }

        protected override Interval GetInterval()
        {
            return Interval.RangeInterval;
        }
    }
}
