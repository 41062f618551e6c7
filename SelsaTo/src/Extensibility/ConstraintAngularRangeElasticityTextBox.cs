using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Text box for the elasticity of the angular range limit, defaulting to 1e8.
    /// </summary>
    public class ConstraintAngularRangeElasticityTextBox : ConstraintTextBox<ConstraintAngularRangeElasticityTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularRangeElasticity";
        public ConstraintAngularRangeElasticityTextBox() : base(commandName, 1e8)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command) {
            base.OnInitialized(command);
            // The shared elasticity hint is filled with the range label, so the same wording
            // serves every elasticity box.
            command.Hint = string.Format(Resources.ConstraintElasticityHint, SelsaTo.Properties.Resources.RangeText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new AngularElasticityMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.ElasticityInterval;
        }
    }
}
