/*
 * Lets the user reverse a constraint's direction through the wrapper's Flipped flag, which is read
 * and written directly without any check.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    internal class ConstraintFlippedProperty : BooleanSimpleProperty<ConstraintWrapper>
    {
        public ConstraintFlippedProperty() : base(() => Properties.Resources.ConstraintOptions,
                                                  () => Properties.Resources.ConstraintReverseDirectionProperty)
        {}

        #region Implementing Abstract Methods
        protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
        {
            // Only constraints with InWorld false satisfy this condition, so the reverse-direction
            // toggle applies only to constraints that are not in-world.
            return !wrapper.InWorld;
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.Flipped;
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.Flipped = value;
        }

        #endregion
    }

}
