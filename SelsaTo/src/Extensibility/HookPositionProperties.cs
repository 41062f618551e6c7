/*
 * Shows a hook's location as three read-only distance values in the hook options group, one class
 * per coordinate. Each class reads a fixed element of the wrapper's Location: 0 for X, 1 for Y and
 * 2 for Z, so Location must hold at least three elements. No setters are defined, and each label
 * is the position text followed by the axis letter.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;
using static SelsaTo.PropertyUtils;

namespace SelsaTo.Extensibility
{
    internal class HookPositionXProperty : DoubleReadOnlyProperty<HookWrapper>
    {
        public HookPositionXProperty() : base(() => Properties.Resources.HookOptions,
                                              () => $"{Properties.Resources.PositionPropertyText} X")
        {}

        #region Implementing Abstract Methods

        protected override INumericPresentation GetDoubleUnit(HookWrapper wrapper, Units units)
        {
            return new DistanceMeasurementUnit(units);
        }

        protected override double GetDoubleValue(HookWrapper wrapper)
        {
            // Element 0 of Location is presented as the X coordinate, through a distance unit
            // built from the current units.
            return wrapper.Location[0];
        }
        #endregion
    }

    internal class HookPositionYProperty : DoubleReadOnlyProperty<HookWrapper>
    {
        public HookPositionYProperty() : base(() => Properties.Resources.HookOptions,
                                            () => $"{Properties.Resources.PositionPropertyText} Y")
        { }

        #region Implementing Abstract Methods

        protected override INumericPresentation GetDoubleUnit(HookWrapper wrapper, Units units)
        {
            return new DistanceMeasurementUnit(units);
        }

        protected override double GetDoubleValue(HookWrapper wrapper)
        {
            // Element 1 of Location gives the Y coordinate.
            return wrapper.Location[1];
        }
        #endregion
    }

        internal class HookPositionZProperty : DoubleReadOnlyProperty<HookWrapper>
        {
            public HookPositionZProperty() : base(() => Properties.Resources.HookOptions,
                                                () => $"{Properties.Resources.PositionPropertyText} Z")
            { }

            #region Implementing Abstract Methods

            protected override INumericPresentation GetDoubleUnit(HookWrapper wrapper, Units units)
            {
                return new DistanceMeasurementUnit(units);
            }

            protected override double GetDoubleValue(HookWrapper wrapper)
            {
                // Element 2 of Location gives the Z coordinate, labelled with the position text
                // and the letter Z.
                return wrapper.Location[2];
            }
            #endregion
        }
}
