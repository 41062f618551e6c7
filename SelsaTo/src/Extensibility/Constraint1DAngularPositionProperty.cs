/*
 * Shows a constraint's current rotation angle as a read-only number in the constraint options
 * group. GetDoubleConditionValue limits it to rotating constraint types, GetDoubleUnit supplies an
 * angle presentation built from the given units, and GetDoubleValue passes AngularPosition through
 * unchanged.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using static SelsaTo.PropertyUtils;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Read-only angle of a Hinge or Cylindrical constraint.
    /// </summary>
    internal class Constraint1DAngularPositionProperty : DoubleReadOnlyProperty<ConstraintWrapper>
    {
        /// <summary>
        /// Group and label are passed as lambdas, so the resource text is read when they are
        /// invoked, not when the property is built.
        /// </summary>
        public Constraint1DAngularPositionProperty() : base(() => Properties.Resources.ConstraintOptions,
                                                           () => Properties.Resources.AngularPositionText)
        { }

        #region Implementing Abstract Methods

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper)
        {
            // Only these two types have a rotational degree of freedom.
            return wrapper.CType == (int)ConstraintType.Hinge || wrapper.CType == (int)ConstraintType.Cylindrical;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            // A new angle unit object is made on each call from the units passed in.
            return new AngleMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            // Read straight from the wrapper; this property never writes the angle back.
            return wrapper.AngularPosition;
        }
        #endregion
    }
}
