/*
 * Base for range-limit properties, labelled with RangePropertyText and using RangeInterval for
 * both the min and max sides; GetInterval is sealed, so subclasses cannot change it.
 */
using SelsaTo.Extensibility;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;

namespace SelsaTo.Extensibility
{
    internal abstract class RangeRangeProperty : RangeProperty
    {
        public RangeRangeProperty(Func<string> category, bool min)
            : base(category, min, () => { return Properties.Resources.RangePropertyText; })
        {
        }

        protected sealed override Interval GetInterval()
        {
            return Interval.RangeInterval;
        }
    }
}
