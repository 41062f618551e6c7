/*
 * Exposes a constraint's enable flag as a boolean property under ConstraintOptions.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    class ConstraintEnableProperty : EnableBooleanSimpleProperty<ConstraintWrapper>
    {
        public ConstraintEnableProperty() :
            base(() => SelsaTo.Properties.Resources.ConstraintOptions)
        {
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // The getter reads GetHierarchicalEnable with the dynamics objects, while
            // SetBooleanValue assigns only the wrapper's own Enable flag, so reading and writing
            // use different members.
            return wrapper.GetHierarchicalEnable(dos);
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.Enable = value;
        }
    }
}
