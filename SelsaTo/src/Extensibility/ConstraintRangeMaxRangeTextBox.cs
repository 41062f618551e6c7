/*
 * Text box control for the upper range limit, whose hint and unit both follow the default
 * constraint type: the hint is refreshed on each update and the unit on each call.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintRangeMaxRangeTextBox : ConstraintTextBox<ConstraintRangeMaxRangeTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.MaxRange";

        public ConstraintRangeMaxRangeTextBox() : base(commandName, double.PositiveInfinity) { }

        /// <summary>
        /// The hint is reassigned on every update: HINGE selects the hinge range hint, and any
        /// other type, PRISMATIC included, selects the prismatic one.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
            base.OnUpdating(sender, e);
            Command.Hint = ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE
                               ? Properties.Resources.ConstraintHingeRangeHint
                               : Properties.Resources.ConstraintPrismaticRangeHint;
        }

        /// <summary>
        /// HINGE gives angles and PRISMATIC gives distances; other types return null even though
        /// the hint treats them as prismatic.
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
