/*
 * Text box control for range limit elasticity; like the range damping box, it chooses angular or
 * linear units from the default constraint type.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintRangeElasticityTextBox : ConstraintTextBox<ConstraintRangeElasticityTextBox>
    {
        #region Private Fields

        private const string commandName = "SelsaTo.ConstraintTool.RangeElasticity";

        #endregion

        #region Public Constructor

        public ConstraintRangeElasticityTextBox() : base(commandName, 1E+08f) { }

        #endregion

        #region Protected Methods

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // The elasticity hint resource is formatted with the lowercased range text.
            command.Hint = string.Format(Properties.Resources.ConstraintElasticityHint, Properties.Resources.RangeText.ToLower());
        }

        /// <summary>
        /// For a HINGE default the unit is AngularElasticityMeasurementUnit and for PRISMATIC it is
        /// LinearElasticityMeasurementUnit; every other constraint type returns null, leaving no
        /// presentation.
        /// </summary>
        public override INumericPresentation NumericPresentation(Units units)
        {
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE)
                return new AngularElasticityMeasurementUnit(units);
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.PRISMATIC)
                return new LinearElasticityMeasurementUnit(units);
            return null;
        }

        protected override Interval GetInterval()
        {
            // ElasticityInterval applies regardless of the constraint type.
            return Interval.ElasticityInterval;
        }

        #endregion
    }
}
