/*
 * Maps a constraint's integer solver type to and from the names in
 * ConstraintWrapper.solverTypeStringList, and offers that same list as the allowed values.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;
using System;
using System.Collections.Generic;

namespace SelsaTo.Extensibility
{
    class ConstraintSolverTypeProperty : DynamicsSimpleProperty<ConstraintWrapper>
    {
        public ConstraintSolverTypeProperty() :
            base(() => SelsaTo.Properties.Resources.ConstraintOptions, () => SelsaTo.Properties.Resources.SolverTypeText)
        {
        }

        protected override string GetDynamicsValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            int solverType = wrapper.SolverType;
            // SolverType is used directly as an index into the name list; the first character
            // keeps its case and the rest is lowered, so an entry "ABC" would show as "Abc".
            var solverTypeString = ConstraintWrapper.solverTypeStringList[solverType];
            return solverTypeString.Substring(0, 1) + solverTypeString.Substring(1).ToLower();
        }

        protected override bool SetDynamicsValue(ConstraintWrapper constraint, string value, DynamicsObjects dos)
        {
            // Matching ignores case, and the matched index selects the stored value from
            // solverTypeArray, so the two lists must line up by position. An unmatched string
            // leaves SolverType unchanged, yet the method still returns true.
            var i = ConstraintWrapper.solverTypeStringList.FindIndex(s => s.ToLower() == value.ToLower());
            if (i != -1)
                constraint.SolverType = ConstraintWrapper.solverTypeArray[i];
            return true;
        }

        public override System.Collections.Generic.ICollection<string> AllowableValues
        {
            get
            {
                return ConstraintWrapper.solverTypeStringList;
            }
        }
    }

}
