/*
 * Abstract double property for a torque limit that keeps its own min flag, which chooses both the
 * label (TorqueLimitPropertyText for min, MaxTorquePropertyText for max) and the interval.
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
    abstract class RangeTorqueLimitProperty : DoubleSimpleProperty<ConstraintWrapper>
    {
        private bool m_min;

        public RangeTorqueLimitProperty(Func<string> category, bool min) :
            base(category, () => min ? SelsaTo.Properties.Resources.TorqueLimitPropertyText : SelsaTo.Properties.Resources.MaxTorquePropertyText)
        {
            // Stored because GetInterval runs after construction and needs the flag; the label
            // lambda captures the parameter itself.
            m_min = min;
        }

        /// <summary>
        /// Sealed, so every derived class shows torque units.
        /// </summary>
        protected sealed override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new TorqueMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            if (m_min)
                return Interval.TorqueIntervalMin;
            else
                return Interval.TorqueIntervalMax;
        }
    }
}
