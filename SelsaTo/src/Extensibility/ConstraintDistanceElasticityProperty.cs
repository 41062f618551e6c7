/*
 * Edits the spring stiffness of a distance constraint, shown under spring options in linear
 * elasticity units and stored in the wrapper's LockElasticityZTranslation field. The condition
 * holds only for distance constraints, and the allowed range comes from ElasticityInterval.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;
using SelsaTo.Utils.Physics;
using static SelsaTo.PropertyUtils;

namespace SelsaTo.Extensibility
{
    internal class ConstraintDistanceElasticityProperty : DoubleSimpleProperty<ConstraintWrapper>
    {
        public ConstraintDistanceElasticityProperty() : base(() => Properties.Resources.SpringOptions,
                                                             () => Properties.Resources.ElasticityPropertyText)
        {}

        #region Implementing Abstract Methods

        protected override Interval GetInterval()
        {
            return Interval.ElasticityInterval;
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.CType == (int)ConstraintType.Distance;
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return new LinearElasticityMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LockElasticityZTranslation;
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // Zero or negative input is refused: 0 or -5 returns false and leaves the stored
            // elasticity as it was, while 2.5 is written and returns true.
            if (value <= 0)
            {
                return false;
            }
            else
            {
                wrapper.LockElasticityZTranslation = value;
                return true;
            }
        }
        #endregion
    }
}
