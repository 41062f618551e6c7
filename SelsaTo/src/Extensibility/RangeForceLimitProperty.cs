/*
 * Abstract double property for a force limit that keeps its own min flag, which chooses both the
 * label (ForceLimitPropertyText for min, MaxForcePropertyText for max) and the interval.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;

namespace SelsaTo.Extensibility
{
    abstract class RangeForceLimitProperty : DoubleSimpleProperty<ConstraintWrapper>
    {
        private bool m_min;

        public RangeForceLimitProperty(Func<string> category, bool min) :
            base(category, () => min ? SelsaTo.Properties.Resources.ForceLimitPropertyText : SelsaTo.Properties.Resources.MaxForcePropertyText)
        {
            // Stored because GetInterval runs after construction and needs the flag; the label
            // lambda captures the parameter itself.
            m_min = min;
        }

        /// <summary>
        /// Sealed, so every derived class shows force units.
        /// </summary>
        protected sealed override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new ForceMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            if (m_min)
                return Interval.ForceIntervalMin;
            else
                return Interval.ForceIntervalMax;
        }
    }
}
