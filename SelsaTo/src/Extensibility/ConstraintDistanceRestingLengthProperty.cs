/*
 * Edits the resting length of a distance constraint's spring, shown under spring options in
 * distance units and bounded by LengthInterval.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;
using SelsaTo.Utils.Physics;
using static SelsaTo.PropertyUtils;

namespace SelsaTo.Extensibility
{
    internal class ConstraintDistanceRestingLengthProperty : DoubleSimpleProperty<ConstraintWrapper>
    {
        public ConstraintDistanceRestingLengthProperty() : base(() => Properties.Resources.SpringOptions,
                                                                () => Properties.Resources.RestingLengthPropertyText)
        {}

        protected override Interval GetInterval()
        {
            return Interval.LengthInterval;
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // The condition holds only for constraints whose CType is Distance.
            return wrapper.CType == (int)ConstraintType.Distance;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new DistanceMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.RestingLength;
        }

        /// <summary>
        /// Any value reaching this method is written to RestingLength and true is returned. There
        /// is no zero or sign test here, unlike the elasticity setter, which refuses values at or
        /// below zero.
        /// </summary>
        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.RestingLength = value;
            return true;
        }
    }
}
