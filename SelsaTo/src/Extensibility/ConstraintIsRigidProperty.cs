/*
 * Lets the user mark a constraint as rigid from the constraint options group. The getter and
 * setter pass IsRigid straight through to and from the wrapper, and the condition hides the option
 * for Distance constraints.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Wrappers;
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Whether or not a generic constraint is rigid.
    /// </summary>
    internal class ConstraintIsRigidProperty : BooleanSimpleProperty<ConstraintWrapper>
    {
        public ConstraintIsRigidProperty() : base(() => Properties.Resources.ConstraintOptions, 
                                                  () => Properties.Resources.ConstraintIsRigidPropertyText)
        { }

        #region Implementing Abstract Methods

        /// <summary>
        /// Distance constraints are springs and are never offered as rigid.
        /// </summary>
        protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
        {
            // Any type other than Distance passes, Cable included.
            return wrapper.CType != (int)ConstraintType.Distance;
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.IsRigid;
        }

        /// <summary>
        /// No validation is done and dos is not used; the flag is written directly, so any change
        /// to IsRigid is made by the wrapper itself.
        /// </summary>
        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.IsRigid = value;
        }
        #endregion
    }

}
