/*
 * Exposes a constraint's violation tolerance as a choice among the entries of thresholdStringList.
 * The index of the chosen entry is stored in the wrapper, and the entry at that index is shown
 * back.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Wrappers;
using SpaceClaim.Api.V251;
using System;
using System.Collections.Generic;
using SelsaTo.Wrappers.V1;
using static SelsaTo.Wrappers.V1.ConstraintWrapper;

namespace SelsaTo.Extensibility
{
    internal class ConstraintDisplacementThresholdProperty : DynamicsSimpleProperty<ConstraintWrapper>
    {
        public ConstraintDisplacementThresholdProperty() : base(() => Properties.Resources.ConstraintOptions,
                                                                () => Properties.Resources.DisplacementThresholdPropertyText)
        { }

        #region Implementing Abstract Methods

        protected override string GetDynamicsValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // With rigid conditions switched off in the simulation settings, the getter yields
            // null instead of a list entry.
            if (!dos.SimWrapper.UseRigidConditions)
            {
                return null;
            }
            return thresholdStringList[wrapper.ViolationTolerance];
        }

        protected override bool SetDynamicsValue(ConstraintWrapper constraint, string value, DynamicsObjects dos)
        {
            // Matching ignores letter case, so input that differs from an entry only in case
            // selects that entry's index. Input that matches no entry leaves the tolerance
            // unchanged, but the method still returns true.
            var index = thresholdStringList.FindIndex(s => s.ToLower() == value.ToLower());
            if (index != -1)
            {
                constraint.ViolationTolerance = index;
            }
            return true;
        }

        public override ICollection<string> AllowableValues => thresholdStringList;
        #endregion
    }

}
