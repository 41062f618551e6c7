/*
 * Base for torque limit range properties: it labels them with TorqueLimitPropertyText, shows
 * values in torque units, and picks the minimum or maximum torque interval from the IsMin flag set
 * through RangeProperty.
 */
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;

namespace SelsaTo.Extensibility
{
    internal abstract class TorqueRangeProperty : RangeProperty
    {
        public TorqueRangeProperty(Func<string> category, bool min)
            : base(category, min, () => { return Properties.Resources.TorqueLimitPropertyText; })
        {
        }

        /// <summary>
        /// Sealed, so derived classes cannot change the torque unit.
        /// </summary>
        protected sealed override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new TorqueMeasurementUnit(units);
        }

        protected override SelsaTo.Utils.Physics.Interval GetInterval()
        {
            if (IsMin)
                return SelsaTo.Utils.Physics.Interval.TorqueIntervalMin;
            else
                return SelsaTo.Utils.Physics.Interval.TorqueIntervalMax;
        }
    }
}
