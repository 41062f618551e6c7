/*
 * Edits the damping of a distance constraint's spring in the spring options group. The value is
 * kept in the wrapper's LockDampingZTranslation field, the same field the lock damping Z
 * translation property reads and writes.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;
using SelsaTo.Utils.Physics;
using static SelsaTo.PropertyUtils;

namespace SelsaTo.Extensibility
{
    internal class ConstraintDistanceDampingProperty : DoubleSimpleProperty<ConstraintWrapper>
    {
        public ConstraintDistanceDampingProperty() : base(() => Properties.Resources.SpringOptions,
                                                             () => Properties.Resources.DampingPropertyText)
        {}

        #region Implementing Abstract Methods

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // Only distance constraints pass this condition. The lock damping translation
            // properties exclude distance constraints, so the shared Z translation field is edited
            // through only one property for any given constraint.
            return wrapper.CType == (int)ConstraintType.Distance;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new LinearDampingMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LockDampingZTranslation;
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.LockDampingZTranslation = value;
            return true;
        }
        #endregion
    }
}
