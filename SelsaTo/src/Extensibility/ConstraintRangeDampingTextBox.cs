/*
 * Text box control for range limit damping, whose display unit depends on the default constraint
 * type reported by ConstraintTool; the hint and the damping interval stay fixed whatever that type
 * is.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintRangeDampingTextBox : ConstraintTextBox<ConstraintRangeDampingTextBox>
    {
        #region Private Fields

        private const string commandName = "SelsaTo.ConstraintTool.RangeDamping";

        #endregion

        #region Public Constructor

        public ConstraintRangeDampingTextBox() : base(commandName, 3.3333333333333335E+06) { }

        #endregion

        #region Protected Methods

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // The range text fills the damping hint placeholder.
            command.Hint = string.Format(Properties.Resources.ConstraintDampingHint, Properties.Resources.RangeText.ToLower());
        }
        /// <summary>
        /// Picks the unit from ConstraintTool.GetDefaultConstraintType(): HINGE yields
        /// AngularDampingMeasurementUnit, PRISMATIC yields LinearDampingMeasurementUnit, and any
        /// other type falls through to null; the type is queried separately for each test.
        /// </summary>
        public override INumericPresentation NumericPresentation(Units units)
        {
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE)
                return new AngularDampingMeasurementUnit(units);
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.PRISMATIC)
                return new LinearDampingMeasurementUnit(units);
            return null;
        }

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }

        #endregion
    }
}
