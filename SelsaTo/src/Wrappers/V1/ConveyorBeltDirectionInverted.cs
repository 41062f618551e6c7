/*
 * Exposes a conveyor belt's inverted-direction flag as a boolean property. The getter reads
 * DirectionInverted from a ConveyorBeltWrapper, and the setter writes it and then commits the
 * wrapper; neither uses the DynamicsObjects argument.
 */
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using System;
using SelsaTo.Properties;

namespace SelsaTo.Wrappers.V1
{
    class ConveyorBeltDirectionInverted : PropertyUtils.BooleanSimpleProperty<ConveyorBeltWrapper>
    {
        public ConveyorBeltDirectionInverted() : this(PropertyUtils.EmptyString())
        {
        }

        /// <summary>
        /// The group label is built on each call: the caller's type text followed by the
        /// conveyor-belt options resource.
        /// </summary>
        public ConveyorBeltDirectionInverted(Func<string> type) : base(() => type() + Resources.ConveyorBeltOptions, () => Resources.ConveyorBeltDirectionInverted)
        {
        }

        protected override bool GetBooleanValue(ConveyorBeltWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.DirectionInverted;
        }

        protected override void SetBooleanValue(ConveyorBeltWrapper wrapper, bool value, DynamicsObjects dos)
        {
            // Assign before Commit so that the commit includes the new flag.
            wrapper.DirectionInverted = value;
            wrapper.Commit();
        }
    }
}
