/*
 * Edits a constraint's display name in the constraint options group, reading and writing the
 * wrapper's Name.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Wrappers;
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    internal class ConstraintNameProperty : DynamicsSimpleProperty<ConstraintWrapper>
    {
        public ConstraintNameProperty(): base(() => Properties.Resources.ConstraintOptions, 
                                              () => Properties.Resources.ConstraintPropertiesName)
        { }

        #region Implementing Abstract Methods

        protected override string GetDynamicsValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.Name;
        }

        protected override bool SetDynamicsValue(ConstraintWrapper wrapper, string value, DynamicsObjects dos)
        {
            // Only the exact empty string is refused, returning false with the name unchanged. A
            // string of spaces or a null value is not caught by this test and is assigned.
            if (value == "")
            {
                return false;
            }
            else
            {
                wrapper.Name = value;
                return true;
            }
        }
        #endregion
    }

}
