/*
 * Base for force limit range properties: it labels them with ForceLimitPropertyText, shows values
 * in force units, and picks the minimum or maximum force interval from the IsMin flag set through
 * RangeProperty.
 */
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;

namespace SelsaTo.Extensibility
{
    internal abstract class ForceRangeProperty : RangeProperty
    {
        public ForceRangeProperty(Func<string> category, bool min)
            : base(category, min, () => { return Properties.Resources.ForceLimitPropertyText; })
        {
        }

        protected override SelsaTo.Utils.Physics.Interval GetInterval()
        {
            if (IsMin)
                return SelsaTo.Utils.Physics.Interval.ForceIntervalMin;
            else
                return SelsaTo.Utils.Physics.Interval.ForceIntervalMax;
        }

        /// <summary>
        /// Sealed, so derived motor force properties cannot change the force unit.
        /// </summary>
        protected sealed override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new ForceMeasurementUnit(units);
        }
    }
}
