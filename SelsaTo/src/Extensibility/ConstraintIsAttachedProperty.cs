/*
 * Shows whether a constraint still sits at its design mesh location, displayed as the inverse of
 * HasMovedFromOriginal.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers;
using SelsaTo.Wrappers.V1;
using static SelsaTo.PropertyUtils;

namespace SelsaTo.Extensibility
{
    internal class ConstraintIsAttachedProperty : BooleanSimpleProperty<ConstraintWrapper>
    {
        public ConstraintIsAttachedProperty() : base(() => Properties.Resources.ConstraintOptions, 
                                                     () => Properties.Resources.ConstraintAtDesignMeshLocation)
        {}

        #region Impelmenting Abstract Methods

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return !wrapper.HasMovedFromOriginal;
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            // Only a true value has an effect: the moved flag is cleared first, and then the
            // constraint is rebuilt from its original data. Setting false changes nothing.
            if (value)
            {
                wrapper.HasMovedFromOriginal = false;
                wrapper.GenerateFromOriginal(dos, false);
            }
        }

        #endregion
    }

}
