/*
 * Shows and sets a constraint's type by name, mapping between CType values and
 * ConstraintWrapper.typeStringList, and offers that list as the allowed values.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;
using System;
using System.Collections.Generic;

namespace SelsaTo.Extensibility
{
    class ConstraintTypeProperty : DynamicsSimpleProperty<ConstraintWrapper>
    {
        public ConstraintTypeProperty() :
            base(() => SelsaTo.Properties.Resources.ConstraintOptions, () => SelsaTo.Properties.Resources.TypePropertyText)
        {
        }

        protected override string GetDynamicsValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            int type = wrapper.CType;
            // A DISTANCE constraint yields null instead of a name.
            if (type == ConstraintWrapper.ConstraintType.DISTANCE)
                return null;

            // CType indexes the name list directly; the first character is upper-cased and the
            // rest lowered, so an entry "hinge" would display as "Hinge".
            var typestring = ConstraintWrapper.typeStringList[type];
            return typestring.Substring(0, 1).ToUpper() + typestring.Substring(1).ToLower();
        }

        protected override bool SetDynamicsValue(ConstraintWrapper constraint, string value, DynamicsObjects dos)
        {
            // Case-insensitive lookup; the index picks the stored type from typeArray, so
            // typeArray and typeStringList must match by position. An unknown name changes nothing
            // but still returns true.
            var i = ConstraintWrapper.typeStringList.FindIndex(s => s.ToLower() == value.ToLower());
            if (i != -1)
                constraint.CType = ConstraintWrapper.typeArray[i];
            return true;
        }

        public override System.Collections.Generic.ICollection<string> AllowableValues
        {
            get
            {
                return ConstraintWrapper.typeStringList;
            }
        }
    }

}
