/*
 * Shows whether the two bodies joined by this joint may collide, as a checkbox under constraint
 * options that reads and writes the wrapper's CollisionEnable flag.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Checkbox for whether the bodies joined by this joint may collide with each other.
    /// </summary>
    class ConstraintEnableCollisionProperty : BooleanSimpleProperty<ConstraintWrapper>
    {
        public ConstraintEnableCollisionProperty() :
            base(() => SelsaTo.Properties.Resources.ConstraintOptions, () => SelsaTo.Properties.Resources.ConstraintCollisions)
        {
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // Reads the joint's own flag, with no hierarchical check as the enable switch has.
            return wrapper.CollisionEnable;
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            // No DoCommit follows, unlike the motor speed setters.
            wrapper.CollisionEnable = value;
        }
    }
}
