/*
 * Reports a Distance spring's current length as a read-only distance under the spring options
 * group, next to the editable resting length, stiffness and damping entries, which share the same
 * Distance-only visibility test.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;
using static SelsaTo.PropertyUtils;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Read-only current length of a Distance spring, shown in the same group as its editable
    /// settings.
    /// </summary>
    internal class ConstraintDistanceCurrentLengthProperty : DoubleReadOnlyProperty<ConstraintWrapper>
    {
        public ConstraintDistanceCurrentLengthProperty() : base(() => Properties.Resources.SpringOptions,
                                                                () => Properties.Resources.CurrentLengthPropertyText)
        {}

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper)
        {
            // Uses the same test as the current force readout, so both appear and disappear
            // together.
            return wrapper.CType == (int)ConstraintType.Distance;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new DistanceMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            // This is the read-only counterpart to RestingLength. That value is set through a
            // separate property, while this one is only ever read.
            return wrapper.CurrentLength;
        }
    }
}
