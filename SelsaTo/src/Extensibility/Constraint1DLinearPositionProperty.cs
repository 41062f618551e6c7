/*
 * Shows a constraint's linear position as a read-only distance in the constraint options group.
 * Its condition is true only for prismatic and cylindrical constraints. The value comes straight
 * from the wrapper's LinearPosition, presented through a distance unit built from the current
 * units. No setter is defined here.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using static SelsaTo.PropertyUtils;

namespace SelsaTo.Extensibility
{
    internal class Constraint1DLinearPositionProperty : DoubleReadOnlyProperty<ConstraintWrapper>
    {
        public Constraint1DLinearPositionProperty() : base(() => Properties.Resources.ConstraintOptions,
                                                           () => Properties.Resources.LinearPositionText)
        {}

        #region Implementing Abstract Methods

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper)
        {
            return wrapper.CType == (int)ConstraintType.Prismatic || wrapper.CType == (int)ConstraintType.Cylindrical;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new DistanceMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LinearPosition;
        }
        #endregion
    }
}
