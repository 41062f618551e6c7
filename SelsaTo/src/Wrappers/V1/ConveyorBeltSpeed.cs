/*
 * Exposes a conveyor belt's speed as a numeric property bounded by a shared velocity interval and
 * shown in linear-speed units. Values are read from and written to a ConveyorBeltWrapper, and each
 * write is committed at once.
 */
using System;
using SelsaTo.Properties;
using SpaceClaim.Api.V251;
using SelsaTo.Utils.Physics;

namespace SelsaTo.Wrappers.V1
{
    class ConveyorBeltSpeed : PropertyUtils.DoubleSimpleProperty<ConveyorBeltWrapper>
    {
        public ConveyorBeltSpeed() : this(PropertyUtils.EmptyString())
        {
        }

        public ConveyorBeltSpeed(Func<string> type) : base(() => type() + Resources.ConveyorBeltOptions, () => Resources.ConveyorBeltSpeed)
        {
        }

        protected override Interval GetInterval()
        {
            return Interval.ConveyorBeltVelocityInterval;
        }

        protected override bool GetDoubleConditionValue(ConveyorBeltWrapper wrapper, DynamicsObjects dos)
        {
            // This returns true for every wrapper, so the speed condition never depends on the
            // belt's state.
            return true;
        }

        protected override INumericPresentation GetDoubleUnit(ConveyorBeltWrapper wrapper, Units units)
        {
            return new LinearSpeedMeasurementUnit(units);
        }

        protected override double GetDoubleValue(ConveyorBeltWrapper wrapper)
        {
            return wrapper.Speed;
        }

        protected override bool SetDoubleValue(ConveyorBeltWrapper wrapper, double value)
        {
            wrapper.Speed = value;
            // Commit runs after the assignment so that the new speed is included in the commit.
            wrapper.Commit();
            return true;
        }
    }
}
