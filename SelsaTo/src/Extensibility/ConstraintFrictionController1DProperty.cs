/*
 * Exposes a constraint's one-dimensional friction-controller coefficients as editable double
 * properties over ConstraintWrapper. A general property reads and writes FrictionCoefficient and
 * is shown only when the friction controller is both enabled and present. Linear and angular
 * subclasses reuse its labels by passing a prefix, and they redirect the condition, getter and
 * setter to their own wrapper members. Each setter refuses negative coefficients and then leaves
 * the wrapper as it was.
 */
using System;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;


using SelsaTo.Wrappers.V1;

using SelsaTo.Utils.Physics;
using Interval = SelsaTo.Utils.Physics.Interval;

namespace SelsaTo.Extensibility
{
    #region Friction controller property
    class ConstraintFrictionController1DFrictionCoefficientProperty : PropertyUtils.DoubleSimpleProperty<ConstraintWrapper>
    {
        /// <summary>
        /// Both label delegates call type() each time they run, so the prefix is read lazily. The
        /// subclasses pass the linear or angular text plus a space, which goes in front of the
        /// friction-options and coefficient resource strings.
        /// </summary>
        public ConstraintFrictionController1DFrictionCoefficientProperty(Func<String> type) : base(
            () => type() + SelsaTo.Properties.Resources.ConstraintFrictionControllerOptions,
            () => type() + SelsaTo.Properties.Resources.FrictionCoefficient)
        { }
        protected override SelsaTo.Utils.Physics.Interval GetInterval()
        {
            return Interval.LengthInterval;
        }
        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // Both flags must hold: a controller that is enabled but that the wrapper does not
            // report as present still hides the value.
            return wrapper.FrictionControllerEnabled && wrapper.HasFrictionController1D;
        }
        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            // Only HINGE constraints get a unit here; any other CType falls through to null.
            switch (wrapper.CType)
            {
                case ConstraintWrapper.ConstraintType.HINGE:
                    return new LengthMeterMeasuremntUnit();
            }
            return (null);
        }
        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.FrictionCoefficient;
        }
        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // A negative value returns false before the assignment. For example, -0.1 leaves
            // FrictionCoefficient unchanged, while 0 is stored.
            if (value < 0) return (false);
            wrapper.FrictionCoefficient = value;
            return (true);
        }
    }

    class ConstraintFrictionController1DLinearFrictionCoefficientProperty : ConstraintFrictionController1DFrictionCoefficientProperty
    {
        public ConstraintFrictionController1DLinearFrictionCoefficientProperty () : base(() => SelsaTo.Properties.Resources.LinearPropertyText + " ")
        { }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            // Reads the linear enable and presence flags in place of the general ones, so this
            // property's visibility does not depend on FrictionControllerEnabled.
            return wrapper.LinearFrictionControllerEnabled && wrapper.HasLinearFrictionController1D;
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.LinearFrictionCoefficient;
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            if (value < 0) return (false);
            wrapper.LinearFrictionCoefficient = value;
            return (true);
        }
    }

    class ConstraintFrictionController1DAngularFrictionCoefficientProperty : ConstraintFrictionController1DFrictionCoefficientProperty
    {
        public ConstraintFrictionController1DAngularFrictionCoefficientProperty() : base(() => SelsaTo.Properties.Resources.AngularPropertyText + " ")
        { }

        protected override SelsaTo.Utils.Physics.Interval GetInterval()
        {
            return Interval.LengthInterval;
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.AngularFrictionControllerEnabled && wrapper.HasAngularFrictionController1D;
        }
        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            // Unlike the base, this returns a unit for every CType, not only for HINGE.
            return new LengthMeterMeasuremntUnit();
        }
        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return wrapper.AngularFrictionCoefficient;
        }
        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            if (value < 0) return (false);
            wrapper.AngularFrictionCoefficient = value;
            return (true);
        }
    }
    #endregion
}
