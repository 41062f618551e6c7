/*
 * Exposes whether a conveyor belt is enabled as a boolean property. The getter reads Enable from a
 * ConveyorBeltWrapper, and the setter writes it and then commits; the DynamicsObjects argument
 * goes unused.
 */
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using System;
using SelsaTo.Properties;

namespace SelsaTo.Wrappers.V1
{
    class ConveyorBeltEnabled : PropertyUtils.BooleanSimpleProperty<ConveyorBeltWrapper>
    {
        public ConveyorBeltEnabled() : this(PropertyUtils.EmptyString())
        {
        }

        /// <summary>
        /// The label text is rebuilt on each call from the caller's type text and the options
        /// resource.
        /// </summary>
        public ConveyorBeltEnabled(Func<string> type) : base(() => type() + Resources.ConveyorBeltOptions, () => Resources.ConveyorBeltEnabled)
        {
        }

        protected override bool GetBooleanValue(ConveyorBeltWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.Enable;
        }

        protected override void SetBooleanValue(ConveyorBeltWrapper wrapper, bool value, DynamicsObjects dos)
        {
            // The assignment must precede Commit so that the committed state carries it.
            wrapper.Enable = value;
            wrapper.Commit();
        }
    }
}
