/*
 * Shows the spring force a Distance constraint currently exerts as a read-only value under the
 * spring options group, presented with a force unit built from the active units.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;
using static SelsaTo.PropertyUtils;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Read-only spring force currently acting in a Distance constraint.
    /// </summary>
    internal class ConstraintDistanceCurrentForce : DoubleReadOnlyProperty<ConstraintWrapper>
    {
        public ConstraintDistanceCurrentForce() : base(() => Properties.Resources.SpringOptions,
                                                       () => Properties.Resources.CurrentConstraintForceText)
        {}

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper)
        {
            // Every other constraint type hides this value, because only Distance constraints act
            // as springs.
            return wrapper.CType == (int)ConstraintType.Distance;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new ForceMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            // Returned as stored on the wrapper, with no setter on this property.
            return wrapper.CurrentSpringForce;
        }

    }
}
