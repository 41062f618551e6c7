using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Text box for the elasticity of a linear range limit, with a default of 1e8 that stays inside
    /// the elasticity interval.
    /// </summary>
    public class ConstraintLinearRangeElasticityTextBox : ConstraintTextBox<ConstraintLinearRangeElasticityTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.LinearRangeElasticity";
        public ConstraintLinearRangeElasticityTextBox() : base(commandName, 1e8)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command) {
            base.OnInitialized(command);
            // The hint reuses the shared elasticity text, filled with the lower-case range label,
            // so one resource string serves every elasticity box.
            command.Hint = string.Format(Resources.ConstraintElasticityHint, SelsaTo.Properties.Resources.RangeText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new LinearElasticityMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.ElasticityInterval;
        }
    }
}
